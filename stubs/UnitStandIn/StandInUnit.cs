// Stands in for one unit on the other end of the MTP channel: it reports what its attacher sets,
// and keeps what it is sent.
using System.Collections.Generic;

using DeviceNet.Channels.MTP;
using DeviceNet.Devices.GCQ;

namespace UnitStandIn
{
    public class StandInUnit
    {
        public GCQDeviceInfo Info { get; set; } = new GCQDeviceInfo();
        public GCQVersionData Versions { get; set; } = new GCQVersionData();

        /// <summary>
        /// The response code the unit answers its commands with; anything but MTP_RESPONSE_OK
        /// refuses them.
        /// </summary>
        public MTPResponseCode Response { get; set; } = MTPResponseCode.MTP_RESPONSE_OK;

        public int Restarts { get; internal set; }
        public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>();
    }
}
