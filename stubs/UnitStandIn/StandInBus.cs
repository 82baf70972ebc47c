// Stands in for units reached through the Windows MTP stack and Device.dll: what is attached here
// is seen by every channel that CreateChannel makes.
using System.Collections.Generic;
using System.Linq;

namespace UnitStandIn
{
    public class StandInBus
    {
        private readonly Dictionary<string, StandInUnit> mAttached = new Dictionary<string, StandInUnit>();

        /// <summary>
        /// A null unit attaches another kind of device, which is listed but cannot be connected.
        /// </summary>
        public void Attach(string deviceID, StandInUnit unit)
        {
            mAttached[deviceID] = unit;
        }

        public StandInChannel CreateChannel()
        {
            return new StandInChannel(this);
        }

        internal string[] DeviceIDs()
        {
            return mAttached.Keys.ToArray();
        }

        internal StandInUnit Find(string deviceID)
        {
            StandInUnit unit;
            mAttached.TryGetValue(deviceID, out unit);
            return unit;
        }
    }
}
