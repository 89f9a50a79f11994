/*
 * Each test gets a fresh temporary folder with two fake spectrometer files, B2 with 8 pixels and
 * A1 with 6, both starting at 500 nm. The environment variable points the stub driver at that
 * folder, and equipment is opened with a wait of up to 5 s; Dispose deletes the folder. The
 * variable is process-wide, so these tests rely on xUnit running the tests of one class one after
 * another. Several tests rewrite a file between reads to check that each read takes the current
 * spectrum.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace OceanLib
{
    /// <summary>
    /// 经 OceanEquipment 与 OmniDriver 替身测试各项功能（同一类内，不并行）
    /// </summary>
    public class OceanEquipmentTests : IDisposable
    {
        /// <summary>
        /// A GUID-named folder keeps each test instance's files apart.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly OceanEquipment equipment = new OceanEquipment();

        public OceanEquipmentTests()
        {
            Directory.CreateDirectory(dir);
            // B2 is written first, but the stub sorts names ordinally, so A1 gets index 0 and B2
            // index 1.
            WriteSpectrum("B2", 1, 2, 3, 4, 5, 6, 7, 8);
            WriteSpectrum("A1", 10, 20, 30, 40, 50, 60);
            // Must be set before OpenEquipment, because the stub reads it when spectrometers are
            // opened.
            Environment.SetEnvironmentVariable("OMNIDRIVER_SPECTROMETERS", dir);
            equipment.OpenEquipment();
            Stopwatch sw = Stopwatch.StartNew();
            while (!equipment.EquipmentDone && sw.Elapsed.TotalSeconds < 5) Thread.Sleep(10);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// 写入光谱文件，波长从 500 nm 起每像素 1 nm
        /// </summary>
        private void WriteSpectrum(string serial, params double[] counts)
        {
            // For example, counts 10, 20 give the lines "500,10" and "501,20".
            File.WriteAllLines(Path.Combine(dir, serial + ".csv"), counts.Select((c, i) => $"{500 + i},{c}"));
        }

        [Fact]
        public void OpenEquipmentListsSerialsInNameOrder()
        {
            Assert.True(equipment.EquipmentDone);
            Assert.Equal(new[] { "A1", "B2" }, OceanEquipment.WrapperDevice.WrapperList);
        }

        [Fact]
        public void OpenWrapperSetsRangeAndBands()
        {
            OceanDevice od = equipment.OpenWrapper("B2", true, 502, 505, new List<WavePair>() { new WavePair() { Wave = 503, Offset = 1 } }, 0);
            Assert.Equal(1, od.DriverInfo.DeviceIdx);
            Assert.Equal(8, od.DriverInfo.ActNumberOfPixels);
            // 502 to 505 nm are B2 pixels 2 to 5, with both ends included.
            Assert.Equal(new double[] { 502, 503, 504, 505 }, od.Pixels);
            // Band 503±1 spans 502 to 504 nm, expected as positions 0 to 2 within Pixels, not
            // within the whole spectrum.
            Assert.Equal(new[,] { { 0, 2 } }, od.SelectedIndex);

            // A reversed range is expected to keep all 8 pixels.
            Assert.Equal(8, equipment.OpenWrapper("B2", true, 505, 502, new List<WavePair>(), 0).Pixels.Length);
            // An unknown serial is expected to give null.
            Assert.Null(equipment.OpenWrapper("C3", true, 502, 505, new List<WavePair>(), 0));
        }

        [Fact]
        public void ReadDataGivesVisibleRangeAndSmoothedTrends()
        {
            List<WavePair> waves = new List<WavePair>() { new WavePair() { Wave = 502.5, Offset = 1 }, new WavePair() { Wave = 900, Offset = 1 } };
            OceanDevice od = equipment.OpenWrapper("A1", true, 501, 504, waves, 2);
            od.MinLight = 35;
            // No pixel lies within 899 to 901 nm, so the second band's mean counts as 0 and gives
            // (0 - 3) * 2 = -6.
            double[] scale = { 2, 2 }, offset = { 5, 3 };

            OceanDataType data = od.ReadData(scale, offset);
            Assert.Equal(new double[] { 20, 30, 40, 50 }, data.Light);
            Assert.Equal(new double[] { 501, 502, 503, 504 }, data.FullList.Select(w => w.X));
            Assert.Equal(new double[] { 20, 30, 40, 50 }, data.FullList.Select(w => w.Y));
            // 502、503 nm 光量 30、40，30 < MinLight 记为 0：均值 20，(20 - 5) * 2
            Assert.Equal(new double[] { 30, -6 }, data.TrendData);

            // Raises the 502 and 503 nm counts to 60 and 80, a band mean of 70. The test expects
            // the trend to average the two most recent means before offset and scale: (45 - 5) * 2
            // = 80, then (70 - 5) * 2 = 130.
            WriteSpectrum("A1", 10, 20, 60, 80, 50, 60);
            Assert.Equal(80, od.ReadData(scale, offset).TrendData[0]); // (20 + 70) / 2
            Assert.Equal(130, od.ReadData(scale, offset).TrendData[0]); // (70 + 70) / 2

            WriteSpectrum("A1", 10, 20, 30, 40, 50, 60);
            // Expected to drop the stored means, so the next trend comes from the fresh reading
            // alone and is 30 again.
            od.ClearListLight();
            Assert.Equal(30, od.ReadData(scale, offset).TrendData[0]);
        }

        [Fact]
        public void ReadNowDataGivesWholeCurrentSpectrum()
        {
            // Expected to return all 6 pixels, ignoring the 501 to 504 nm range.
            OceanDevice od = equipment.OpenWrapper("A1", true, 501, 504, new List<WavePair>(), 0);
            Assert.Equal(new double[] { 10, 20, 30, 40, 50, 60 }, od.ReadNowData());
            // The rewrite shows each call reads the current spectrum rather than a stored one.
            WriteSpectrum("A1", 6, 5, 4, 3, 2, 1);
            Assert.Equal(new double[] { 6, 5, 4, 3, 2, 1 }, od.ReadNowData());
        }
    }
}
