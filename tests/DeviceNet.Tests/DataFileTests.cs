using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;

using DeviceNet.Devices.GCQ;
using Newtonsoft.Json;
using Xunit;

namespace DeviceNet.Tests
{
    public class DataFileTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own empty folder, and
        /// Dispose removes it with everything in it.
        /// </summary>
        readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The zero-filled prefix moves the point where saving starts, so the pad rule can be
        /// checked at every stream length from 0 to 63.
        /// </summary>
        static byte[] Saved(int prefix, Action<Stream> save)
        {
            MemoryStream stream = new MemoryStream();
            stream.Write(new byte[prefix], 0, prefix);
            save(stream);
            return stream.ToArray();
        }

        static MemoryStream Text(string json)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(json));
        }

        [Fact]
        public void EEPROMDataReopens()
        {
            GCQEEPROMData data = new GCQEEPROMData() { SerialNumber = "00777", Segment = 3, Compat = 4 };
            Assert.True(data.EMACTryParse("38-3A-21-A1-0B-FF"));
            data.LeftDisplayBoard.Rev = "C";
            string path = Path.Combine(folder, "eeprom.json");

            data.Save(path);
            GCQEEPROMData opened = GCQEEPROMData.Open(path);

            // DateOfManufacture is never set here, so its default has to survive the round trip
            // unchanged.
            Assert.Equal(new object[] { "00777", data.DateOfManufacture, 3, 4, "38-3A-21-A1-0B-FF" },
                new object[] { opened.SerialNumber, opened.DateOfManufacture, opened.Segment, opened.Compat, opened.EMACToString() });
            // LeftDisplayBoard lives in the part tree under B5070403, so its Rev has to come back
            // through RootPart.
            Assert.Equal("C", opened.RootPart.FindPartByID("B5070403").FindPartByID("B4092006").Rev);
        }

        [Fact]
        public void SaveAddsPadByteOnlyWhenLengthPlus12IsMultipleOf64()
        {
            // EEPROM data and reset data follow the same pad rule.
            foreach (Action<Stream> save in new Action<Stream>[] { new GCQEEPROMData().Save, new GCQResetData().Save })
            {
                // Saved JSON does not end in a zero byte, so a trailing 0 can only be the pad.
                var padded = Enumerable.Range(0, 64).Select(prefix => Saved(prefix, save))
                    .Where(bytes => bytes[bytes.Length - 1] == 0).ToList();

                Assert.Single(padded);
                // Example: a save whose stream reaches 116 bytes gets a pad, because 116 + 12 =
                // 128, so it ends at 117 bytes; exactly one prefix out of 64 hits this.
                Assert.Equal(0, (padded[0].Length - 1 + 12) % 64);
            }
        }

        [Fact]
        public void EMACTryParseRefusesBadTextAndKeepsEMAC()
        {
            GCQEEPROMData data = new GCQEEPROMData();

            // Five pairs, a non-hex pair, a three-digit pair and seven pairs are all refused.
            foreach (string bad in new[] { "38-3A-21-A1-00", "01-02-03-04-05-GG", "01-02-03-04-05-100", "01-02-03-04-05-06-07" })
                Assert.False(data.EMACTryParse(bad));

            // Failed parses leave EMAC at its default.
            Assert.Equal("38-3A-21-A1-00-00", data.EMACToString());
        }

        [Fact]
        public void BoardsCreateThemselvesUnderTheirParents()
        {
            GCQEEPROMData data = new GCQEEPROMData();

            // Reading a board property creates it under B5070403, and since left is read first it
            // is also listed first.
            GCQEEPROMPart left = data.LeftDisplayBoard;
            GCQEEPROMPart display = data.DisplayBoard;

            GCQEEPROMPart front = Assert.Single(data.RootPart.SubParts);
            Assert.Equal("B5070403", front.ID);
            Assert.Equal(new[] { left, display }, front.SubParts);
            // A second read returns the same part rather than creating another one.
            Assert.Same(left, data.LeftDisplayBoard);
        }

        [Fact]
        public void UnknownPropertySkippedByEEPROMButRefusedByCalibration()
        {
            // The unknown property is skipped along with its nested value, and the SerialNumber
            // after it is still read.
            GCQEEPROMData data = GCQEEPROMData.Open(Text("{\"Extra\":{\"SerialNumber\":[1]},\"SerialNumber\":\"00999\"}"));

            var error = Assert.Throws<JsonReaderException>(() => GCQAncillaryCalData.Open(Text("{\"Extra\":1}")));

            Assert.Equal("00999", data.SerialNumber);
            Assert.Equal("Invalid property name: Extra", error.Message);
        }

        [Fact]
        public void AncillaryCalDataReopens()
        {
            GCQAncillaryCalData data = new GCQAncillaryCalData();
            GCQRailData rail = new GCQRailData() { ID = "RAIL1", Voltage = 12.25 };
            rail.LEDBanks.Add(new GCQLEDBankData() { CameraID = "CAM2", Current = 0.1 });
            data.Rails.Add(rail);
            GCQLVDSCameraData camera = new GCQLVDSCameraData() { CameraID = "CAM3" };
            // Negative entries in DelayTapMask must also come back.
            camera.DelayTapMask.AddRange(new[] { 7, -1 });
            data.LVDSCameras.Add(camera);
            string path = Path.Combine(folder, "ancillary.json");

            data.Save(path);
            GCQAncillaryCalData opened = GCQAncillaryCalData.Open(path);

            GCQRailData openedRail = Assert.Single(opened.Rails);
            GCQLEDBankData openedBank = Assert.Single(openedRail.LEDBanks);
            GCQLVDSCameraData openedCamera = Assert.Single(opened.LVDSCameras);
            Assert.Equal(new object[] { "RAIL1", 12.25, "CAM2", 0.1, "CAM3" },
                new object[] { openedRail.ID, openedRail.Voltage, openedBank.CameraID, openedBank.Current, openedCamera.CameraID });
            Assert.Equal(new[] { 7, -1 }, openedCamera.DelayTapMask);
        }

        [Fact]
        public void RailAndLEDBankFilesReopenWholeNumbers()
        {
            // Whole numbers must read back as doubles, whether they are nested in a rail or saved
            // in a bank file of their own.
            GCQRailData rail = new GCQRailData() { ID = "RAIL5", Voltage = 5 };
            rail.LEDBanks.Add(new GCQLEDBankData() { CameraID = "CAM1", Current = -2 });
            string railPath = Path.Combine(folder, "rail.json");
            string bankPath = Path.Combine(folder, "bank.json");

            rail.Save(railPath);
            rail.LEDBanks[0].Save(bankPath);

            Assert.Equal(5.0, GCQRailData.Open(railPath).Voltage);
            Assert.Equal(-2.0, GCQRailData.Open(railPath).LEDBanks[0].Current);
            Assert.Equal(-2.0, GCQLEDBankData.Open(bankPath).Current);

            // Written by hand with integer literals and the file names RailID and LEDBank, which
            // differ from the property names ID and LEDBanks.
            GCQRailData plain = GCQRailData.Open(Text("{\"RailID\":\"RAIL6\",\"Voltage\":6,\"LEDBank\":[{\"CameraID\":\"CAM1\",\"Current\":3}]}"));
            Assert.Equal(new[] { 6.0, 3.0 }, new[] { plain.Voltage, plain.LEDBanks[0].Current });
        }

        [Fact]
        public void LVDSCameraFileReopens()
        {
            GCQLVDSCameraData camera = new GCQLVDSCameraData() { CameraID = "CAM4" };
            camera.DelayTapMask.AddRange(new[] { 1, 2, 3 });
            string path = Path.Combine(folder, "camera.json");

            camera.Save(path);
            GCQLVDSCameraData opened = GCQLVDSCameraData.Open(path);

            Assert.Equal("CAM4", opened.CameraID);
            Assert.Equal(new[] { 1, 2, 3 }, opened.DelayTapMask);
        }

        [Fact]
        public void PictureParametersReopen()
        {
            GCQPictureParameters data = new GCQPictureParameters()
            {
                CameraID = "CAM1", WindowTopLeft = new Point(16, 8), WindowWidth = 640, WindowHeight = 480,
                Exposure = 200, StrobeTime = 30, Decimate = true, SubSample = true, ModulatedPairs = 2, Gain = 1.5f
            };
            data.StrobeLowRail.Add("P1");
            data.StrobeHighRail.AddRange(new[] { "P2", "P3" });
            MemoryStream stream = new MemoryStream();

            data.Save(stream);
            GCQPictureParameters opened = GCQPictureParameters.Open(new MemoryStream(stream.ToArray()));

            // FullFrame and BlackSubtract are never set, so they come back false, while Decimate
            // and SubSample come back true.
            Assert.Equal(new object[] { "CAM1", new Point(16, 8), 640, 480, 200, 30, false, true, false, true, (byte)2, 1.5f },
                new object[] { opened.CameraID, opened.WindowTopLeft, opened.WindowWidth, opened.WindowHeight, opened.Exposure,
                    opened.StrobeTime, opened.FullFrame, opened.Decimate, opened.BlackSubtract, opened.SubSample, opened.ModulatedPairs, opened.Gain });
            Assert.Equal(new[] { "P1" }, opened.StrobeLowRail);
            Assert.Equal(new[] { "P2", "P3" }, opened.StrobeHighRail);
        }

        [Fact]
        public void TrueSizeHalvesUnderDecimate()
        {
            // Odd sizes halve by integer division: 641 gives 320 and 481 gives 240.
            GCQPictureParameters data = new GCQPictureParameters() { WindowWidth = 641, WindowHeight = 481 };

            Assert.Equal(new Size(641, 481), data.TrueSize);
            data.Decimate = true;
            Assert.Equal(new Size(320, 240), data.TrueSize);
        }

        [Fact]
        public void TemperaturesOpenReport()
        {
            // Only Current is kept from the FPGA object, and the file name BotLeft maps to
            // BottomLeftSensor.
            GCQTemperatures report = GCQTemperatures.Open(Text(
                "{\"Temperatures\":{\"Board\":31.5,\"Altimeter\":29,\"GasGauge\":27.25,\"FPGA\":{\"Current\":45.5,\"Max\":50,\"Min\":20}," +
                "\"Sensor\":{\"TopLeft\":40.5,\"TopRight\":41,\"BotLeft\":42,\"BotRight\":43.5}}}"));
            MemoryStream stream = new MemoryStream();
            report.Save(stream);
            GCQTemperatures opened = GCQTemperatures.Open(new MemoryStream(stream.ToArray()));

            Assert.Equal(new[] { 31.5f, 29f, 27.25f, 45.5f, 40.5f, 41f, 42f, 43.5f },
                new[] { opened.Board, opened.Altimeter, opened.GasGauge, opened.FPGA,
                    opened.TopLeftSensor, opened.TopRightSensor, opened.BottomLeftSensor, opened.BottomRightSensor });
        }

        [Fact]
        public void ResetDataReopens()
        {
            string path = Path.Combine(folder, "reset.json");

            new GCQResetData() { IsClubEnabled = true }.Save(path);

            Assert.True(GCQResetData.Open(path).IsClubEnabled);
        }
    }
}
