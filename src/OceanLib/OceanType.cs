/*
 * Plain data types passed between the equipment layer, the per-device processing and callers.
 */
using System;
using System.Collections.Generic;

namespace OceanLib
{
    /// <summary>
    /// 波长及偏移
    /// </summary>
    public struct WavePair
    {
        public double Wave { get; set; }
        /// <summary>
        /// Half-width of the band: a WavePair selects the pixels between Wave - Offset and Wave +
        /// Offset.
        /// </summary>
        public double Offset { get; set; }
    }
    /// <summary>
    /// 坐标映射
    /// </summary>
    public struct WaveData
    {
        /// <summary>
        /// X is a wavelength taken from Pixels, and Y is the light value at that wavelength.
        /// </summary>
        public double X { get; set; }
        public double Y { get; set; }
    }
    /// <summary>
    /// Wrapper驱动
    /// </summary>
    public class WrapperDevice
    {
        /// <summary>
        /// Wrapper
        /// </summary>
        public OmniDriver.CCoWrapper Wrapper;
        /// <summary>
        /// 序列号Wrapper列表
        /// </summary>
        public List<string> WrapperList;
        public WrapperDevice()
        {
            // Starts empty; InitDriver fills it in device index order.
            WrapperList = new List<string>();
        }
    }
    /// <summary>
    /// 装载数据
    /// </summary>
    public struct OceanDataType
    {
        /// <summary>
        /// 可视化范围光量
        /// </summary>
        public double[] Light;
        /// <summary>
        /// 可视范围映射表
        /// </summary>
        public IList<WaveData> FullList;
        /// <summary>
        /// 配置曲线光量数据
        /// </summary>
        public double[] TrendData;
    }
    /// <summary>
    /// Ocean驱动信息
    /// </summary>
    public struct OceanDriverInfo
    {
        /// <summary>
        /// Index used in every driver call for this device. OpenWrapper sets it from the serial's
        /// position in WrapperList.
        /// </summary>
        public int DeviceIdx;
        public DateTime StartDate;
        public string User;
        public string DeviceName;
        public string TriggerMode;
        public int ScanAverage;
        public bool EnDarkNoise;
        public bool EnNonLinear;
        public int SlideAverageWidth;
        public string X_Mode;
        public int InterMillSecond;
        public string CfgName;
        /// <summary>
        /// Because OceanDriverInfo is a struct, copying it copies these array references, not the
        /// arrays themselves.
        /// </summary>
        public int ActNumberOfPixels;
        public double[] ActPixels;
        public double[] ActLights;
    }
}
