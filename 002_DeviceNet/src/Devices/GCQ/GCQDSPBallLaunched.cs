/*
 * Plain property bag for one ball-launch result: time since contact, shot number, speed, launch
 * angle, azimuth, back and side spin, and launch flags.
 */
using Newtonsoft.Json;

namespace DeviceNet.Devices.GCQ
{
    public class GCQDSPBallLaunched
    {
        public uint TimeSinceContact { get; set; }
        public uint ShotNumber { get; set; }
        public float BallSpeed { get; set; }
        public float LaunchAngle { get; set; }
        public float Azimuth { get; set; }
        public float BackSpin { get; set; }
        public float SideSpin { get; set; }
        public GCQDSPBallLaunchedLaunchFlags LaunchFlags { get; set; }
    }
}
