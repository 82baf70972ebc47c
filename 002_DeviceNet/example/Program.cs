using System;

using DeviceNet.Devices;
using DeviceNet.Devices.GCQ;
using UnitStandIn;

namespace DeviceNet.Example
{
    /// <summary>
    /// Finds the units attached to the stand-in, prints what they report, then sends the file named
    /// on the command line to the first one and restarts it.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Exit code 2 marks a usage error; success returns 0.
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: DeviceNet.Example <firmware file>");
                return 2;
            }

            StandInBus bus = new StandInBus();
            StandInUnit first = Unit("00123", "1.2.5.40", "1.1.0");
            bus.Attach(@"\\?\usb#vid_2c79&pid_0120#00123#{6ac27878-a6fa-4155-ba85-f98f491d4f33}", first);
            bus.Attach(@"\\?\usb#vid_2c79&pid_0120#00456#{6ac27878-a6fa-4155-ba85-f98f491d4f33}", Unit("00456", "1.3.0.12", "1.2.0"));
            // No unit stands behind this ID, so it cannot be connected and is left out of
            // manager.Devices.
            bus.Attach(@"\\?\usb#vid_046d&pid_c52b#5&2f9a#{6ac27878-a6fa-4155-ba85-f98f491d4f33}", null);

            // The manager gets a factory rather than one channel, so it can open as many channels
            // as it needs, all over the same bus.
            DeviceManager manager = new DeviceManager(() => bus.CreateChannel());
            manager.FindAllDevices();

            foreach (GCQuad gcq in manager.Devices)
            {
                GCQVersionData version = gcq.RetrieveVersionData();
                Console.WriteLine("serial {0}: firmware {1}, radio {2}",
                    gcq.RetrieveDeviceInfo().SerialNumber, version.TivaVersion, version.RadioVersion);
            }

            // Devices keep the order the units were attached in, so index 0 is the unit held in
            // first, whose files and restarts are printed below.
            manager.Devices[0].SendFile(args[0]);
            manager.Devices[0].Reset();

            foreach (var file in first.Files)
                Console.WriteLine("unit 00123 received {0} ({1} bytes)", file.Key, file.Value.Length);
            Console.WriteLine("unit 00123 restarted {0} time(s)", first.Restarts);
            return 0;
        }

        static StandInUnit Unit(string serial, string firmware, string radio)
        {
            StandInUnit unit = new StandInUnit();
            unit.Info.ProductName = "GC-Quad";
            unit.Info.SerialNumber = serial;
            unit.Info.ModelNumber = "GCQ100";
            unit.Info.DateOfManufacture = "05MAR2024";
            unit.Info.HWVersion = "A1";
            unit.Versions.TivaVersion = firmware;
            unit.Versions.RadioVersion = radio;
            return unit;
        }
    }
}
