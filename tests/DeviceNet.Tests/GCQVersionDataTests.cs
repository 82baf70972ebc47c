using DeviceNet.Devices.GCQ;
using Xunit;

namespace DeviceNet.Tests
{
    public class GCQVersionDataTests
    {
        static GCQVersionData Version(string tiva, string radio)
        {
            return new GCQVersionData() { TivaVersion = tiva, RadioVersion = radio };
        }

        [Fact]
        public void VersionStringsPackIntoWords()
        {
            GCQVersionData version = Version("1.3.260.9", "1.2.300");

            // Major and minor take one byte each and the third segment the low 16 bits: 1.3.260
            // gives 0x01030104, and 1.2.300 gives 0x0102012C. The fourth Tiva segment goes to
            // TivaBuildNumber.
            Assert.Equal(0x01030104u, version.TivaFirmwareVersion);
            Assert.Equal(9u, version.TivaBuildNumber);
            Assert.Equal(0x0102012Cu, version.RadioFirmwareVersion);
            Assert.Equal("1.3.260.9", version.TivaVersion);
            Assert.Equal("1.2.300", version.RadioVersion);
        }

        [Fact]
        public void MissingSegmentsReadAsZero()
        {
            GCQVersionData version = Version("1.3.260.9", "1.2.300");

            // Missing segments are filled with zeros.
            version.TivaVersion = "2.1";
            version.RadioVersion = "4";

            Assert.Equal("2.1.0.0", version.TivaVersion);
            Assert.Equal("4.0.0", version.RadioVersion);
        }

        [Theory]
        [InlineData("1.3.0.0", "1.2.9.99", 1)]
        [InlineData("1.2.9.5", "1.2.9.7", -1)]
        [InlineData("1.2.9.7", "1.2.9.7", 0)]
        public void TivaCompareSignFollowsFirstDifference(string left, string right, int sign)
        {
            // Only the sign of the result is fixed.
            Assert.Equal(sign, System.Math.Sign(Version(left, "0").TivaVersionCompareTo(Version(right, "0"))));
        }

        [Fact]
        public void RadioCompareIgnoresTivaVersion()
        {
            // Segments compare as numbers, so 1.2.9 is lower than 1.10.0.
            Assert.True(Version("2", "1.2.9").RadioVersionCompareTo(Version("1", "1.10.0")) < 0);
            Assert.Equal(0, Version("2", "1.2.9").RadioVersionCompareTo(Version("1", "1.2.9")));
        }
    }
}
