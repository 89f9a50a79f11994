/*
 * Sets up log4net's basic logging, starts opening spectrometers through OceanEquipment and waits
 * up to 5 s for EquipmentDone. It then opens the spectrometer whose serial is the first argument,
 * using the wavelength range from arguments 2 and 3 and bands from the rest. It prints the visible
 * spectrum, the value of each band and the raw peak. It exits with 1 on timeout, too few arguments
 * or a null device, and with 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using log4net.Config;

namespace OceanLib
{
    /// <summary>
    /// 示例：连接光谱仪，按序列号打开一台并读取光谱
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            BasicConfigurator.Configure();
            OceanEquipment equipment = new OceanEquipment();
            equipment.OpenEquipment();
            Stopwatch sw = Stopwatch.StartNew();
            while (!equipment.EquipmentDone && sw.Elapsed.TotalSeconds < 5) Thread.Sleep(50);
            if (!equipment.EquipmentDone)
            {
                Console.WriteLine("Spectrometers not connected after 5 s");
                return 1;
            }
            // Printed before the argument check, so a run without arguments still lists the
            // serials to choose from.
            Console.WriteLine($"Spectrometers: {string.Join(",", OceanEquipment.WrapperDevice.WrapperList)}");
            if (args.Length < 3)
            {
                Console.WriteLine("Usage: OceanLib.Example SERIAL MIN MAX [WAVE:OFFSET ...]");
                return 1;
            }
            // Each extra argument such as "656.3:2" becomes Wave 656.3 and Offset 2. Invariant
            // culture makes '.' the decimal point. An argument without ':' throws at p[1].
            List<WavePair> waves = args.Skip(3).Select(a => a.Split(':'))
                .Select(p => new WavePair() { Wave = double.Parse(p[0], CultureInfo.InvariantCulture), Offset = double.Parse(p[1], CultureInfo.InvariantCulture) }).ToList();
            OceanDevice device = equipment.OpenWrapper(args[0], true, double.Parse(args[1], CultureInfo.InvariantCulture), double.Parse(args[2], CultureInfo.InvariantCulture), waves, 5);
            if (device == null) return 1;

            // One scale of 1 and one offset of 0 per band, in band order.
            OceanDataType data = device.ReadData(waves.Select(w => 1.0).ToArray(), new double[waves.Count]);
            // First() throws if no pixel lies in the chosen range.
            Console.WriteLine($"Visible: {data.FullList.Count} points, {data.FullList.First().X} - {data.FullList.Last().X} nm");
            for (int i = 0; i < waves.Count; i++) Console.WriteLine($"Band {waves[i].Wave}±{waves[i].Offset} nm: {data.TrendData[i]}");

            double[] raw = device.ReadNowData();
            // Index of the first highest count, used in both raw and ActPixels, so the two arrays
            // are taken as pixel-aligned.
            int peak = Array.IndexOf(raw, raw.Max());
            Console.WriteLine($"Raw: {raw.Length} pixels, peak {raw[peak]} at {device.DriverInfo.ActPixels[peak]} nm");
            return 0;
        }
    }
}
