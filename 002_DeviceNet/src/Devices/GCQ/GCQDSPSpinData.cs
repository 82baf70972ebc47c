/*
 * Plain property bag for one spin result: time since contact, shot number, back and side spin, and
 * spin flags.
 */
using Newtonsoft.Json;

namespace DeviceNet.Devices.GCQ
{
    public class GCQDSPSpinData
    {
        public uint TimeSinceContact { get; set; }
        public uint ShotNumber { get; set; }
        public float BackSpin { get; set; }
        public float SideSpin { get; set; }
        public GCQDSPSpinDataSpinFlags SpinFlags { get; set; }
    }
}
