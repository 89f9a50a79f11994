/*
 * Opens all attached spectrometers in the background, records their serial numbers and hands out
 * OceanDevice objects, each bound to one spectrometer by serial. The state lives in the static
 * WrapperDevice, so every OceanEquipment instance shares the same driver and device list.
 * OpenEquipment starts the initialisation without waiting for it. Callers should wait for
 * EquipmentDone before calling OpenWrapper.
 */
using System;
using log4net;
using System.Reflection;
using OmniDriver;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

namespace OceanLib
{
    /// <summary>
    /// 光谱硬件资源
    /// </summary>
    public class OceanEquipment
    {

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Wrapper硬件
        /// </summary>
        public static WrapperDevice WrapperDevice;

        /// <summary>
        /// Set true only at the end of the background initialisation.
        /// </summary>
        public bool EquipmentDone = false;
        public OceanEquipment()
        {
        }
        public void OpenEquipment()
        {
            EquipmentDone = false;
            // Clearing the static device first makes InitDriver always reinitialise.
            WrapperDevice = null;
            InitDriver();
        }

        public OceanDevice OpenWrapper(string wrapperName, bool rangeEn, double rangeMin, double rangMax, List<WavePair> waves, int smoothing)
        {

            try
            {
                // A serial's position in WrapperList equals its device index, because InitDriver
                // adds serials in index order. If WrapperDevice is still null, this throws, and
                // the catch logs the error and returns null.
                int deviceIdx = WrapperDevice.WrapperList.IndexOf(wrapperName);
                if(deviceIdx < 0)
                {
                    log.Error( $"Not Find Wrappper {wrapperName}, WrapperList is {string.Join(",", WrapperDevice.WrapperList)}");
                    return null;
                }
                OceanDevice od = new OceanDevice(wrapperName, this, smoothing);
                od.DriverInfo = new OceanDriverInfo()
                {
                    DeviceIdx = deviceIdx,
                    InterMillSecond = 100,
                    DeviceName = wrapperName,
                    ActPixels = WrapperDevice.Wrapper.getWavelengths(deviceIdx),
                    ActNumberOfPixels= WrapperDevice.Wrapper.getNumberOfPixels(deviceIdx)
                };


                // Order matters here: ResetSelected scans Pixels, which SetRangeIndex sets.
                od.SetRangeIndex(rangeEn,rangeMin,rangMax);
                od.ResetSelected(waves);

                return od;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                return null;
            }
        }


        /// <summary>
        /// 初始化Wrapper驱动
        /// </summary>
        private async void InitDriver()
        {
            try
            {
                if (WrapperDevice == null)
                {
                    // Exceptions thrown inside the task come back through await and are logged
                    // below. Because the method is async void, nothing reaches the caller.
                    await Task.Run(() =>
                    {
                        // WrapperDevice becomes non-null before the list is filled, so an
                        // OpenWrapper call in that window may not find the serial.
                        WrapperDevice = new WrapperDevice();
                        WrapperDevice.Wrapper = new OmniDriver.CCoWrapper();
                        WrapperDevice.Wrapper.closeAllSpectrometers();     //关闭所有探测器
                        int wrapperCnt = WrapperDevice.Wrapper.openAllSpectrometers();  //打开所有探测器
                        for (int i = 0; i < wrapperCnt; i++)              //初始化积分时间
                        {
                            WrapperDevice.Wrapper.setIntegrationTime(i, 50000);         //初始化时间为50ms
                            //初始化序列号
                            string sn = WrapperDevice.Wrapper.getSerialNumber(i);
                            WrapperDevice.WrapperList.Add(sn);
                        }
                        EquipmentDone = true;
                    });
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }
        /// <summary>
        /// 读取光谱数据
        /// </summary>
        /// <returns></returns>
        public double[] ResolveActData(int workIndex)
        {
            try
            {
                 // An index at or beyond the known device count returns null instead of calling
                 // the driver.
                 return workIndex < WrapperDevice.WrapperList.Count? WrapperDevice.Wrapper.getSpectrum(workIndex):null;
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return null;
            }
        }
    }
}
