/*
 * Plain property bag for one status update; MaxBallCount is fixed at five, but nothing here checks
 * BallCount against it.
 */
using Newtonsoft.Json;

namespace DeviceNet.Devices.GCQ
{
    public class GCQDSPStatus
    {
        public const byte MaxBallCount = 5;

        public uint UpdateID { get; set; }
        public GCQDSPStatusType Status { get; set; }
        public GCQDSPStatusShotDirection ShotDirection { get; set; }
        public GCQDSPStatusClubMode ClubMode { get; set; }
        public byte BallCount { get; set; }
    }
}
