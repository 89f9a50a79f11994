/*
 * Turns raw spectrometer readings into a windowed spectrum and per-band trend values.
 * SetRangeIndex picks a wavelength window from DriverInfo and fixes Pixels, RangeStartPos and
 * RangeLength. ResetSelected then maps each WavePair to an index span inside Pixels and empties
 * the smoothing history, so it must run after SetRangeIndex. ReadData pulls a fresh spectrum
 * through the virtual ResolveActData, cuts it to the window, averages each band, smooths the
 * result over recent reads and applies scale and offset. One static lock is shared by every
 * instance and serialises ResetSelected, ClearListLight and ReadData.
 */
using System;
using log4net;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;

namespace OceanLib
{
    /// <summary>
    /// OceanDataBase
    /// </summary>
    public class OceanDataBase
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Static, so reads and reconfiguration on any instance wait on each other, not only calls
        /// on the same device.
        /// </summary>
        private static readonly object dataselect = new object();
        /// <summary>
        /// 驱动基本信息
        /// </summary>
        public OceanDriverInfo DriverInfo;
        /// <summary>
        /// 可视化范围像素
        /// </summary>
        public double[] Pixels;
        /// <summary>
        /// 可视化范围光量
        /// </summary>
        public double[] Lights;

        /// <summary>
        /// 可视化集合范围索引 [n,2] [,0]选点波长开始索引 [,1]选点波长结束索引
        /// </summary>
        public int[,] SelectedIndex;
        /// <summary>
        /// Holds one history list per band in SelectedIndex, with the most recent band averages
        /// that feed the moving average in ReadData; ResetSelected rebuilds these lists empty.
        /// </summary>
        private List<double>[] listLight;

        /// <summary>
        /// 趋势数据滤波
        /// </summary>
        public int Smoothing
        {
            get { return smoothing; }
            // Values outside 0..99 are ignored and the previous value is kept; 0 turns smoothing
            // off.
            set { if ((value >= 0) && (value < 100)) smoothing = value; }
        }
        /// <summary>
        /// 可视化范围开始索引
        /// </summary>
        public int RangeStartPos = 0;
        /// <summary>
        /// 可视化范围长度
        /// </summary>
        public int RangeLength = 0;

        /// <summary>
        /// 光量最小值过滤
        /// </summary>
        public double MinLight = 0;

        private int smoothing = 0;
        /// <summary>
        /// OceanDataBase Construct
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="smoothing"></param>
        public OceanDataBase(string uri, int smoothing = 5)
        {
            // Goes through the property, so an out-of-range argument such as 150 leaves smoothing
            // at its initial 0.
            Smoothing = smoothing;
        }
        /// <summary>
        /// 设置可视范围
        /// </summary>
        /// <param name="en"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        public void SetRangeIndex(bool en, double min, double max)
        {
            try
            {
                int sstart = 0, send = 0;//开始索引 结束索引
                if (en)
                {
                    // Example: ActPixels 400,410,420,430,440 with min 405 and max 432 give sstart
                    // 1 and send 3, so RangeStartPos is 1, RangeLength is 3 and Pixels is
                    // 410,420,430.
                    for (int i = 0; i < DriverInfo.ActNumberOfPixels; i++)
                    {
                        if (DriverInfo.ActPixels[i] >= min)
                        {
                            sstart = i;
                            break;
                        }
                    }
                    for (int i = DriverInfo.ActNumberOfPixels - 1; i >= 0; i--)
                    {
                        if (DriverInfo.ActPixels[i] <= max)
                        {
                            send = i;
                            break;
                        }
                    }
                    // Falls back to the full spectrum when the window would hold a single point or
                    // be inverted. This includes the case where no pixel is at or below max and
                    // send stays 0.
                    if (sstart >= send) en = false;
                }
                RangeStartPos = en ? sstart : 0;
                RangeLength = en ? send - sstart + 1 : DriverInfo.ActNumberOfPixels;
                if (RangeLength == DriverInfo.ActNumberOfPixels)
                {
                    // The full range reuses the driver's wavelength array without copying it, so
                    // Pixels and DriverInfo.ActPixels are the same array.
                    Pixels = DriverInfo.ActPixels;
                }
                else
                {
                    Pixels = new double[RangeLength];
                    Array.Copy(DriverInfo.ActPixels, RangeStartPos, Pixels, 0, RangeLength);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }

        }
        /// <summary>
        /// 重新计算光谱索引配置
        /// </summary>
        public void ResetSelected(List<WavePair> waves)
        {
            try
            {
                lock (dataselect)
                {
                    // Each row is one band, with column 0 as the first index and column 1 as the
                    // last, both inclusive; -1 marks a band with no matching pixel.
                    SelectedIndex = new int[waves.Count, 2];
                    for (int i = 0; i < waves.Count; i++)
                    {
                        SelectedIndex[i, 0] = -1;
                        SelectedIndex[i, 1] = -1;
                    }

                    for (int i = 0; i < waves.Count; i++)
                    {
                        for (int j = 0; j < Pixels.Length; j++)
                        {
                            // The start is the first pixel at or above Wave - Offset. The end
                            // keeps being overwritten and settles on the last pixel at or below
                            // Wave + Offset.
                            if ((Pixels[j] >= (waves[i].Wave - waves[i].Offset)) && (SelectedIndex[i, 0] == -1)) SelectedIndex[i, 0] = j;
                            if (Pixels[j] <= (waves[i].Wave + waves[i].Offset)) SelectedIndex[i, 1] = j;
                        }
                        // If either bound was never found, the band is marked empty, and
                        // CalcAverageTrend returns 0 for it.
                        if ((SelectedIndex[i, 0] < 0) || (SelectedIndex[i, 1] < 0))
                        {
                            SelectedIndex[i, 0] = -1;
                            SelectedIndex[i, 1] = -1;
                        }
                        // A window narrower than the pixel spacing puts start after end, and
                        // swapping keeps the two neighbouring pixels. Example: Pixels 410,420,430
                        // with Wave 415 and Offset 2 give start 1 and end 0, which become 0..1.
                        if (SelectedIndex[i, 0] > SelectedIndex[i, 1])
                        {
                            int e = SelectedIndex[i, 0];
                            SelectedIndex[i, 0] = SelectedIndex[i, 1];
                            SelectedIndex[i, 1] = e;
                        }
                    }
                    // Length of a two-column array counts both columns, so halving it gives the
                    // band count. The new empty lists drop any smoothing history from the old band
                    // layout.
                    listLight = new List<double>[SelectedIndex.Length / 2];
                    for (int i = 0; i < listLight.Length; i++) listLight[i] = new List<double>();
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }
        /// <summary>
        /// 计算单个颜色线段光量均值
        /// </summary>
        /// <param name="lights"></param>
        /// <param name="index"></param>
        /// <param name="idx"></param>
        /// <returns></returns>
        private double CalcAverageTrend(double[] lights, int[,] index, int idx)
        {
            try
            {
                int index1 = index[idx, 0];
                int index2 = index[idx, 1];
                // Empty bands, marked -1, yield 0.
                if ((index2 < 0) || (index1 < 0)) return 0;
                double sum = 0;
                for (int i = index1; i <= index2; i++)
                {
                    // Readings below MinLight count as zero but still count in the divisor.
                    // Example: lights 5,1,9 with MinLight 2 give 14 / 3 ≈ 4.67.
                    if (lights[i] >= MinLight) sum += lights[i];
                    else sum += 0;
                }
                return sum / (index2 - index1 + 1);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                // An index beyond the lights array lands here, and the band reads 0.
                return 0;
            }
        }
        /// <summary>
        /// 清空光谱累加
        /// </summary>
        public void ClearListLight()
        {
            // Takes the shared lock so that a clear cannot interleave with ReadData appending to
            // the same lists.
            lock (dataselect)
            {
                if (listLight != null)
                {
                    foreach (var l in listLight)
                    {
                        l.Clear();
                    }
                }
            }
        }

        public double[] ReadNowData()
        {
            // Returns the raw device spectrum without the range cut, the lock or any trend
            // processing.
            return ResolveNowActData(DriverInfo.DeviceIdx);
        }
        public OceanDataType ReadData(double[] scale, double[] offset, bool fullFlag = true)
        {
            lock (dataselect)
            {
                try
                {
                    // Refreshes Lights from the device; ResolveData logs its own failures and
                    // leaves the previous Lights in place.
                    ResolveData();
                }
                catch(Exception ex)
                {
                    log.Error(ex.Message);
                }
                if (Lights == null)
                {
                    // With no spectrum, the result has null Light, FullList and TrendData.
                    return default(OceanDataType);
                }
                int len = SelectedIndex.Length / 2;
                OceanDataType oct = new OceanDataType() { Light = new double[Lights.Length], FullList = new List<WaveData>(), TrendData = new double[len] };
                try
                {
                    // When fullFlag is false, Light stays a zero-filled array of the right length
                    // and FullList stays empty.
                    if (fullFlag) Array.Copy(Lights, oct.Light, Lights.Length);
                    if (fullFlag)
                    {
                        for (int i = 0; i < RangeLength; i++) oct.FullList.Add(new WaveData() { X = Pixels[i], Y = Lights[i] });
                    }
                    // Trend values are computed only when listLight matches the current
                    // SelectedIndex, which holds after ResetSelected; otherwise TrendData stays
                    // all zero.
                    if (oct.TrendData.Length == listLight.Length)
                    {
                        for (int i = 0; i < oct.TrendData.Length; i++)
                        {
                            double d = this.CalcAverageTrend(Lights, SelectedIndex, i);
                            if (Smoothing > 0)
                            {
                                try
                                {
                                    // Moving average over the last Smoothing reads. Example: with
                                    // Smoothing 3 and history 2,4,6, a new value 8 gives 4,6,8
                                    // with average 6.
                                    listLight[i].Add(d);
                                    while (listLight[i].Count > Smoothing) listLight[i].RemoveAt(0);
                                    d = listLight[i].Average();
                                }
                                catch (Exception)
                                {
                                }
                            }
                            // scale and offset need an entry for each band. With d 6, offset 1 and
                            // scale 2 the result is 10. A shorter array throws, which leaves later
                            // bands at 0 and logs the error.
                            oct.TrendData[i] = (d - offset[i]) * scale[i];
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error(ex.Message);
                }
                return oct;
            }
        }
        /// <summary>
        /// 复位设备
        /// </summary>
        public virtual void ResetData()
        {
        }

        /// <summary>
        /// The base returns null, so a plain OceanDataBase never produces data and ReadData returns
        /// the default result; subclasses supply the spectrum.
        /// </summary>
        public virtual double[] ResolveActData(int index)
        {
            return null;
        }
        public virtual double[] ResolveNowActData(int index)
        {
            return null;
        }
        public void ResolveData()
        {
            try
            {
                // DriverInfo is a struct field, so this updates the stored copy in place.
                DriverInfo.ActLights = ResolveActData(DriverInfo.DeviceIdx);
                // The full range shares the device array directly, even when it is null. A partial
                // range copies the slice starting at RangeStartPos.
                if (RangeLength == DriverInfo.ActNumberOfPixels) Lights = DriverInfo.ActLights;
                else if (DriverInfo.ActLights != null)
                {
                    Lights = new double[RangeLength];
                    Array.Copy(DriverInfo.ActLights, RangeStartPos, Lights, 0, RangeLength);
                }
                else Lights = null;
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }
    }
}
