using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

using DeviceNet.Channels.MTP;
using DeviceNet.Devices;
using DeviceNet.Devices.GCQ;
using UnitStandIn;
using Xunit;

namespace DeviceNet.Tests
{
    public class GCQuadTests
    {
        const string UnitID = @"\\?\usb#vid_2c79&pid_0120#00123#{6ac27878-a6fa-4155-ba85-f98f491d4f33}";
        const string OtherID = @"\\?\usb#vid_046d&pid_c52b#5&2f9a#{6ac27878-a6fa-4155-ba85-f98f491d4f33}";

        readonly StandInBus bus = new StandInBus();
        readonly StandInUnit unit = new StandInUnit();

        public GCQuadTests()
        {
            unit.Info.ProductName = "GC-Quad";
            unit.Info.SerialNumber = "00123";
            unit.Info.ModelNumber = "GCQ100";
            unit.Info.DateOfManufacture = "05MAR2024";
            unit.Info.HWVersion = "A1";
            unit.Versions.TivaVersion = "1.2.5.40";
            unit.Versions.RadioVersion = "1.1.7";
            bus.Attach(UnitID, unit);
            // No unit stands behind OtherID, so Connect fails for it and FindUnit can rely on
            // Single.
            bus.Attach(OtherID, null);
        }

        GCQuad FindUnit()
        {
            DeviceManager manager = new DeviceManager(() => bus.CreateChannel());
            manager.FindAllDevices();
            return manager.Devices.Single();
        }

        [Fact]
        public void FindAllDevicesKeepsOnlyUnits()
        {
            bus.Attach(UnitID.Replace("00123", "00456"), new StandInUnit());
            DeviceManager manager = new DeviceManager(() => bus.CreateChannel());

            // A second search must not add the units again, and the order must follow attachment.
            manager.FindAllDevices();
            manager.FindAllDevices();

            Assert.Equal(new[] { UnitID, UnitID.Replace("00123", "00456") },
                manager.Devices.Select(x => x.DeviceID));
        }

        [Fact]
        public void RetrieveDeviceInfoReadsIdentity()
        {
            GCQDeviceInfo info = FindUnit().RetrieveDeviceInfo();

            Assert.Equal(new[] { "GC-Quad", "00123", "GCQ100", "05MAR2024", "A1" },
                new[] { info.ProductName, info.SerialNumber, info.ModelNumber, info.DateOfManufacture, info.HWVersion });
        }

        [Fact]
        public void RetrieveVersionDataReadsVersions()
        {
            // Set directly on the unit because no version string carries it.
            unit.Versions.DSPVersion = 77;

            GCQVersionData version = FindUnit().RetrieveVersionData();

            Assert.Equal("1.2.5.40", version.TivaVersion);
            Assert.Equal("1.1.7", version.RadioVersion);
            Assert.Equal(77u, version.DSPVersion);
        }

        [Fact]
        public void ResetRestartsUnit()
        {
            FindUnit().Reset();

            Assert.Equal(1, unit.Restarts);
        }

        [Fact]
        public void SendFileFromDiskKeepsBytesUnderPath()
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, new byte[] { 1, 2, 3 });

            FindUnit().SendFile(path);

            // The bytes are stored under the path exactly as it was passed.
            Assert.Equal(new byte[] { 1, 2, 3 }, unit.Files[path]);
            File.Delete(path);
        }

        [Fact]
        public void RefusedCommandThrowsWithResponseCode()
        {
            GCQuad gcq = FindUnit();
            // Set after FindUnit, so only the commands below get the busy response.
            unit.Response = MTPResponseCode.MTP_RESPONSE_DEVICE_BUSY;

            var refused = Assert.Throws<MTPChannelException>(() => gcq.Reset());
            // OtherID has no unit, so the channel never connects: the send fails through its
            // HResult and the response code stays NULL.
            var unbound = Assert.Throws<MTPChannelException>(() => new GCQuad(OtherID, bus.CreateChannel()).SendFile(new byte[1], "TIVA.bin"));

            Assert.Equal(MTPResponseCode.MTP_RESPONSE_DEVICE_BUSY, refused.ResponseCode);
            Assert.Equal(MTPResponseCode.NULL, unbound.ResponseCode);
            Assert.NotEqual(HResult.S_OK, unbound.HRes);
            // The refused reset must not count as a restart.
            Assert.Equal(0, unit.Restarts);
        }

        [Fact]
        public void ExceptionTextShowsHexCodesAndNames()
        {
            // Both codes are printed as eight hex digits followed by their names.
            string text = new MTPChannelException(HResult.S_OK, MTPResponseCode.GCQ_DSP_TIMEOUT, "Failed").ToString();

            Assert.Contains("MTPChannelException: Failed", text);
            Assert.Contains("HResult: 0x00000000 S_OK", text);
            Assert.Contains("ResponseCode: 0x0000A005 GCQ_DSP_TIMEOUT", text);
        }

        [Fact]
        public void ExceptionCodesSurviveSerialization()
        {
#pragma warning disable SYSLIB0050, SYSLIB0051
            var sent = new MTPChannelException((HResult)unchecked((int)0x80070005), MTPResponseCode.GCQ_DSP_TIMEOUT, "Failed");
            var info = new SerializationInfo(typeof(MTPChannelException), new FormatterConverter());
            sent.GetObjectData(info, new StreamingContext());

            // The serialization constructor is not public, so it can only be reached through
            // reflection.
            var read = (MTPChannelException)Activator.CreateInstance(typeof(MTPChannelException),
                BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { info, new StreamingContext() }, null);

            Assert.Equal(new object[] { "Failed", sent.HRes, MTPResponseCode.GCQ_DSP_TIMEOUT },
                new object[] { read.Message, read.HRes, read.ResponseCode });
        }
    }
}
