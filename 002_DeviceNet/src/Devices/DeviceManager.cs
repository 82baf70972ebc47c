/*
 * Finds matching devices over an MTP channel and wraps each one in a GCQuad. The factory runs once
 * in the constructor to make the channel used for listing devices. It then runs once more for each
 * match, so each GCQuad gets its own channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DeviceNet.Devices.GCQ;
using DeviceNet.Channels.MTP;

namespace DeviceNet.Devices
{
    public class DeviceManager
    {
        readonly Func<IMTPChannel> mtpChannelFactory;
        readonly IMTPChannel mtpChannel;

        readonly List<GCQuad> devices;
        public List<GCQuad> Devices { get { return devices; } }

        public DeviceManager(Func<IMTPChannel> mtpChannelFactory)
        {
            this.mtpChannelFactory = mtpChannelFactory;
            this.mtpChannel = this.mtpChannelFactory();
            this.devices = new List<GCQuad>();
        }

        public void FindAllDevices()
        {
            // The query is deferred, so GetAllDevices runs inside AddRange, after Clear; if it
            // throws, Devices is left empty.
            var devStrings = from x in mtpChannel.GetAllDevices()
                             where x.Contains("vid_2c79&pid_0120")
                             select x;
            devices.Clear();
            devices.AddRange(from x in devStrings
                            select new GCQuad(x, mtpChannelFactory()));
        }
    }
}
