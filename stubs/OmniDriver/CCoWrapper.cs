// 替身：代替 Ocean Optics 的 OmniDriver 设备驱动（此处无法获得），只含 OceanLib 调用的成员。
// 以环境变量 OMNIDRIVER_SPECTROMETERS 指向的目录模拟光谱仪：每台一个 <序列号>.csv，每像素一行 wavelength,counts。
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace OmniDriver
{
    /// <summary>
    /// OmniDriver Wrapper 替身
    /// </summary>
    public class CCoWrapper
    {
        private List<string> files = new List<string>();

        public void closeAllSpectrometers()
        {
            files.Clear();
        }
        public int openAllSpectrometers()
        {
            string dir = Environment.GetEnvironmentVariable("OMNIDRIVER_SPECTROMETERS");
            files = Directory.Exists(dir) ? Directory.GetFiles(dir, "*.csv").OrderBy(f => f, StringComparer.Ordinal).ToList() : new List<string>();
            return files.Count;
        }
        /// <summary>
        /// Does nothing in this stub, whereas OmniDriver sets the spectrometer's integration time,
        /// so readings here never depend on it.
        /// </summary>
        public void setIntegrationTime(int index, int microseconds)
        {
        }
        public string getSerialNumber(int index)
        {
            return Path.GetFileNameWithoutExtension(files[index]);
        }
        public double[] getWavelengths(int index)
        {
            return ReadColumn(index, 0);
        }
        public int getNumberOfPixels(int index)
        {
            return ReadColumn(index, 0).Length;
        }
        /// <summary>
        /// 每次读取都重新读文件
        /// </summary>
        public double[] getSpectrum(int index)
        {
            return ReadColumn(index, 1);
        }
        private double[] ReadColumn(int index, int column)
        {
            return File.ReadAllLines(files[index]).Where(l => l.Trim().Length > 0)
                .Select(l => double.Parse(l.Split(',')[column], CultureInfo.InvariantCulture)).ToArray();
        }
    }
}
