/*
 * Connects the data pipeline to a shared OceanEquipment, which reads spectra from the hardware.
 */
using log4net;
using OmniDriver;

namespace OceanLib
{
    /// <summary>
    /// OceanDevice
    /// </summary>
    public class OceanDevice:OceanDataBase
    {
        private readonly OceanEquipment Equipment;
        public OceanDevice(string uri, OceanEquipment equipment, int smoothing) : base(uri, smoothing)
        {
            Equipment = equipment;
        }
        public override void ResetData()
        {
        }
        public override  double[] ResolveActData(int index)
        {
            // Ignores the index argument and reads the device recorded in DriverInfo.
            return Equipment.ResolveActData(DriverInfo.DeviceIdx);
        }
        public override double[] ResolveNowActData(int index)
        {
            // Performs the same read as ResolveActData, so ReadNowData and ReadData receive the
            // same kind of spectrum.
            return Equipment.ResolveActData(DriverInfo.DeviceIdx);
        }
    }
}
