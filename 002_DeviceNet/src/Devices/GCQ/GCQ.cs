/*
 * Drives one device over an IMTPChannel. The constructor connects to the device ID. Each query
 * sends a vendor command code through RetrieveObject and decodes the returned bytes at fixed
 * offsets. Every command checks the HResult first and reads the device's last response code only
 * when the transfer succeeded; otherwise it throws MTPChannelException with both values.
 * GCQVersionData packs major, minor and release numbers into one 32-bit word per firmware
 * component, and converts between that word, dotted strings and field-by-field comparisons.
 */
using System;
using System.IO;
using System.Text;

using DeviceNet.Channels.MTP;

namespace DeviceNet.Devices.GCQ
{
    public class GCQuad
    {
        private readonly string deviceID;
        /// <summary>
        /// Shared channel; it is not disposed here, so its owner decides when the native connection
        /// ends.
        /// </summary>
        private readonly IMTPChannel mtpChannel;

        public string DeviceID { get { return deviceID; } }

        /// <summary>
        /// Vendor operation codes sent as the command argument of RetrieveObject; every call here
        /// passes 0 as object_id.
        /// </summary>
        private enum MTPCommand : uint
        {
            CMD_GET_DEVICE_INFO = 0x00009005,
            CMD_GET_VERSION = 0x00009006,
            CMD_RESET_GCQ = 0x00009007,
        }

        /// <summary>
        /// Connects during construction, so the channel is in use as soon as the object exists.
        /// </summary>
        public GCQuad(string deviceID, IMTPChannel mtpChannel)
        {
            this.deviceID = deviceID;
            this.mtpChannel = mtpChannel;
            mtpChannel.Connect(deviceID);
        }

        public GCQDeviceInfo RetrieveDeviceInfo()
        {
            byte[] data;
            MTPResponseCode responseCode = MTPResponseCode.NULL;
            var ret = mtpChannel.RetrieveObject((uint)MTPCommand.CMD_GET_DEVICE_INFO, 0, out data);
            // The || short-circuits: when the HResult is not S_OK the response code is never read
            // and the exception carries NULL. Otherwise the response code must equal
            // MTP_RESPONSE_OK, which has the same value as GCQ_OK.
            if (ret != HResult.S_OK ||
                (responseCode = mtpChannel.GetLastResponseCode()) != MTPResponseCode.MTP_RESPONSE_OK)
                throw new MTPChannelException(ret, responseCode,
                    "Failed to retrieve device info!");

            // Fixed layout of at least 49 bytes: product name at 0 (20 bytes), serial at 20 (8),
            // model at 28 (8), date at 36 (9) and hardware version at 45 (4). A shorter buffer
            // makes GetString throw ArgumentOutOfRangeException. NUL padding is trimmed from both
            // ends of each field.
            return new GCQDeviceInfo()
            {
                ProductName = Encoding.ASCII.GetString(data, 0, 20).Trim('\0'),
                SerialNumber = Encoding.ASCII.GetString(data, 20, 8).Trim('\0'),
                ModelNumber = Encoding.ASCII.GetString(data, 28, 8).Trim('\0'),
                DateOfManufacture = Encoding.ASCII.GetString(data, 36, 9).Trim('\0'),
                HWVersion = Encoding.ASCII.GetString(data, 45, 4).Trim('\0'),
            };
        }

        public GCQVersionData RetrieveVersionData()
        {
            byte[] data;
            MTPResponseCode responseCode = MTPResponseCode.NULL;
            var ret = mtpChannel.RetrieveObject((uint)MTPCommand.CMD_GET_VERSION, 0, out data);
            if (ret != HResult.S_OK ||
                (responseCode = mtpChannel.GetLastResponseCode()) != MTPResponseCode.MTP_RESPONSE_OK)
                throw new MTPChannelException(ret, responseCode,
                    "Failed to retrieve version data!");

            // Five consecutive 32-bit values in machine byte order over the first 20 bytes; a
            // shorter buffer makes BitConverter throw.
            return new GCQVersionData()
            {
                TivaFirmwareVersion = BitConverter.ToUInt32(data, 0),
                TivaBuildNumber = BitConverter.ToUInt32(data, 4),
                DSPVersion = BitConverter.ToUInt32(data, 8),
                RadioFirmwareVersion = BitConverter.ToUInt32(data, 12),
                Unused = BitConverter.ToUInt32(data, 16)
            };
        }

        /// <summary>
        /// Reset goes through RetrieveObject like the queries; the returned bytes are ignored, and
        /// only the HResult and the response code decide success.
        /// </summary>
        public void Reset()
        {
            byte[] data;
            MTPResponseCode responseCode = MTPResponseCode.NULL;
            var ret = mtpChannel.RetrieveObject((uint)MTPCommand.CMD_RESET_GCQ, 0, out data);
            if (ret != HResult.S_OK ||
                (responseCode = mtpChannel.GetLastResponseCode()) != MTPResponseCode.MTP_RESPONSE_OK)
                throw new MTPChannelException(ret, responseCode,
                    "Failed to reset GCQ!");
        }

        /// <summary>
        /// Reads the whole file into memory and passes the same path string on as the destination
        /// name.
        /// </summary>
        public void SendFile(string filename)
        {
            byte[] data = File.ReadAllBytes(filename);
            SendFile(data, filename);
        }

        /// <summary>
        /// Sends the bytes as a firmware-format object with an unspecified content type via
        /// SendData. Only the HResult is checked; the response code is not queried, so a failure
        /// carries MTPResponseCode.NULL.
        /// </summary>
        public void SendFile(byte[] data, string destinationFilename)
        {
            Guid WPD_CONTENT_TYPE_UNSPECIFIED = new Guid(0x28D8D31E, 0x249C, 0x454E, 0xAA, 0xBC, 0x34, 0x88, 0x31, 0x68, 0xE6, 0x34);
            Guid WPD_OBJECT_FORMAT_FIRMWARE = new Guid(0xB8020000, 0xAE6C, 0x4804, 0x98, 0xBA, 0xC5, 0x7B, 0x46, 0x96, 0x5F, 0xE7);

            HResult ret = mtpChannel.SendData(WPD_CONTENT_TYPE_UNSPECIFIED, WPD_OBJECT_FORMAT_FIRMWARE, data, destinationFilename);

            if (ret != HResult.S_OK)
                throw new MTPChannelException(ret, MTPResponseCode.NULL,
                    "Failed to send file");
        }
    }

    /// <summary>
    /// Holder filled by RetrieveVersionData; the raw words contain packed fields that the
    /// properties below decode.
    /// </summary>
    public class GCQVersionData
    {
        public GCQVersionData() { }

        public uint TivaFirmwareVersion { get; set; }
        public uint TivaBuildNumber { get; set; }
        public uint DSPVersion { get; set; }
        public uint RadioFirmwareVersion { get; set; }
        public uint Unused { get; set; }

        public string TivaVersion
        {
            get
            {
                return TivaMajorVersion.ToString() + "." +
                    TivaMinorVersion.ToString() + "." +
                    TivaReleaseVersion.ToString() + "." +
                    TivaBuildNumber.ToString();
            }
            set
            {
                string[] segments = value.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                TivaFirmwareVersion = 0;
                TivaBuildNumber = 0;
                if (segments.Length >= 1)
                {
                    TivaFirmwareVersion |= Convert.ToUInt32(segments[0]) << 24;
                }
                if (segments.Length >= 2)
                {
                    TivaFirmwareVersion |= (Convert.ToUInt32(segments[1]) & 0xFF) << 16;
                }
                if (segments.Length >= 3)
                {
                    TivaFirmwareVersion |= (Convert.ToUInt32(segments[2]) & 0xFFFF);
                }
                if (segments.Length >= 4)
                {
                    TivaBuildNumber = Convert.ToUInt32(segments[3]);
                }
            }
        }

        /// <summary>
        /// Same packing as TivaVersion, but with three fields and no build number.
        /// </summary>
        public string RadioVersion
        {
            get
            {
                return RadioMajorVersion.ToString() + "." +
                    RadioMinorVersion.ToString() + "." +
                    RadioReleaseVersion.ToString();
            }
            set
            {
                string[] segments = value.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                RadioFirmwareVersion = 0;
                if (segments.Length >= 1)
                {
                    RadioFirmwareVersion |= Convert.ToUInt32(segments[0]) << 24;
                }
                if (segments.Length >= 2)
                {
                    RadioFirmwareVersion |= (Convert.ToUInt32(segments[1]) & 0xFF) << 16;
                }
                if (segments.Length >= 3)
                {
                    RadioFirmwareVersion |= (Convert.ToUInt32(segments[2]) & 0xFFFF);
                }
            }
        }

        /// <summary>
        /// Decoders for the packed words: the top byte is the major version, the next byte the
        /// minor version, and the low 16 bits the release.
        /// </summary>
        public byte TivaMajorVersion { get { return (byte)(TivaFirmwareVersion >> 24); } }
        public byte TivaMinorVersion { get { return (byte)((TivaFirmwareVersion >> 16) & 0xFF); } }
        public ushort TivaReleaseVersion { get { return (ushort)(TivaFirmwareVersion & 0xFFFF); } }
        public byte RadioMajorVersion { get { return (byte)(RadioFirmwareVersion >> 24); } }
        public byte RadioMinorVersion { get { return (byte)((RadioFirmwareVersion >> 16) & 0xFF); } }
        public ushort RadioReleaseVersion { get { return (ushort)(RadioFirmwareVersion & 0xFFFF); } }

        /// <summary>
        /// verData must not be null, because its fields are read before comparing.
        /// </summary>
        public int TivaVersionCompareTo(GCQVersionData verData)
        {
            return TivaVersionCompareTo(verData.TivaMajorVersion, verData.TivaMinorVersion,
                verData.TivaReleaseVersion, verData.TivaBuildNumber);
        }

        public int TivaVersionCompareTo(byte majorVersion, byte minorVersion, ushort releaseVersion, uint buildNumber)
        {
            int result = TivaMajorVersion.CompareTo(majorVersion);
            if (result != 0)
            {
                return result;
            }
            result = TivaMinorVersion.CompareTo(minorVersion);
            if (result != 0)
            {
                return result;
            }
            result = TivaReleaseVersion.CompareTo(releaseVersion);
            if (result != 0)
            {
                return result;
            }
            result = TivaBuildNumber.CompareTo(buildNumber);
            return result;
        }

        public int RadioVersionCompareTo(GCQVersionData verData)
        {
            return RadioVersionCompareTo(verData.RadioMajorVersion, verData.RadioMinorVersion,
                verData.RadioReleaseVersion);
        }

        /// <summary>
        /// Same ordering over three fields; build numbers play no part in the radio comparison.
        /// </summary>
        public int RadioVersionCompareTo(byte majorVersion, byte minorVersion, ushort releaseVersion)
        {
            int result = RadioMajorVersion.CompareTo(majorVersion);
            if (result != 0)
            {
                return result;
            }
            result = RadioMinorVersion.CompareTo(minorVersion);
            if (result != 0)
            {
                return result;
            }
            result = RadioReleaseVersion.CompareTo(releaseVersion);
            return result;
        }
    }
}
