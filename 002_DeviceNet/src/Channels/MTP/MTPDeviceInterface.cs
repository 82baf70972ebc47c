/*
 * Declares the response codes a device returns after an MTP transaction and the channel contract
 * that device classes program against. The codes fall into three bands: the standard 0x2000 range,
 * the MTP 1.1 object-property codes from 0xA801, and device-specific codes from 0xA000, two of
 * which reuse standard values.
 */
using System;

namespace DeviceNet.Channels.MTP
{
    /// <summary>
    /// uint-backed so it matches the unsigned 32-bit value that the native GetLastResponseCode
    /// marshals back.
    /// </summary>
    public enum MTPResponseCode : uint
    {
        /// <summary>
        /// Not a device code; GCQuad uses it when no response code was read, for example when the
        /// transport call itself failed.
        /// </summary>
        NULL = 0x00000000,
        MTP_RESPONSE_UNDEFINED = 0x00002000,
        MTP_RESPONSE_OK = 0x00002001,
        MTP_RESPONSE_GENERAL_ERROR = 0x00002002,
        MTP_RESPONSE_SESSION_NOT_OPEN = 0x00002003,
        MTP_RESPONSE_INVALID_TRANSACTION_ID = 0x00002004,
        MTP_RESPONSE_OPERATION_NOT_SUPPORTED = 0x00002005,
        MTP_RESPONSE_PARAMETER_NOT_SUPPORTED = 0x00002006,
        MTP_RESPONSE_INCOMPLETE_TRANSFER = 0x00002007,
        MTP_RESPONSE_INVALID_STORAGE_ID = 0x00002008,
        MTP_RESPONSE_INVALID_OBJECT_HANDLE = 0x00002009,
        MTP_RESPONSE_DEVICE_PROP_NOT_SUPPORTED = 0x0000200A,
        MTP_RESPONSE_INVALID_OBJECT_FORMAT_CODE = 0x0000200B,
        MTP_RESPONSE_STORAGE_FULL = 0x0000200C,
        MTP_RESPONSE_OBJECT_WRITE_PROTECTED = 0x0000200D,
        MTP_RESPONSE_STORE_READ_ONLY = 0x0000200E,
        MTP_RESPONSE_ACCESS_DENIED = 0x0000200F,
        MTP_RESPONSE_NO_THUMBNAIL_PRESENT = 0x00002010,
        MTP_RESPONSE_SELF_TEST_FAILED = 0x00002011,
        MTP_RESPONSE_PARTIAL_DELETION = 0x00002012,
        MTP_RESPONSE_STORE_NOT_AVAILABLE = 0x00002013,
        MTP_RESPONSE_SPECIFICATION_BY_FORMAT_UNSUPPORTED = 0x00002014,
        MTP_RESPONSE_NO_VALID_OBJECT_INFO = 0x00002015,
        MTP_RESPONSE_INVALID_CODE_FORMAT = 0x00002016,
        MTP_RESPONSE_UNKNOWN_VENDOR_CODE = 0x00002017,
        MTP_RESPONSE_CAPTURE_ALREADY_TERMINATED = 0x00002018,
        MTP_RESPONSE_DEVICE_BUSY = 0x00002019,
        MTP_RESPONSE_INVALID_PARENT_OBJECT = 0x0000201A,
        MTP_RESPONSE_INVALID_DEVICE_PROP_FORMAT = 0x0000201B,
        MTP_RESPONSE_INVALID_DEVICE_PROP_VALUE = 0x0000201C,
        MTP_RESPONSE_INVALID_PARAMETER = 0x0000201D,
        MTP_RESPONSE_SESSION_ALREADY_OPEN = 0x0000201E,
        MTP_RESPONSE_TRANSACTION_CANCELLED = 0x0000201F,
        MTP_RESPONSE_SPECIFICATION_OF_DESTINATION_UNSUPPORTED = 0x00002020,

        /* Added 1.1 Response Codes
         * */
        MTP_RESPONSE_INVALID_OBJECT_PROP_CODE = 0x0000A801,
        MTP_RESPONSE_INVALID_OBJECT_PROP_FORMAT = 0x0000A802,
        MTP_RESPONSE_INVALID_OBJECT_PROP_VALUE = 0x0000A803,
        MTP_RESPONSE_INVALID_OBJECT_REFERENCE = 0x0000A804,
        MTP_RESPONSE_GROUP_NOT_SUPPORTED = 0x0000A805,
        MTP_RESPONSE_INVALID_DATASET = 0x0000A806,
        MTP_RESPONSE_SPECIFICATION_BY_GROUP_UNSUPPORTED = 0x0000A807,
        MTP_RESPONSE_SPECIFICATION_BY_DEPTH_UNSUPPORTED = 0x0000A808,
        MTP_RESPONSE_OBJECT_TOO_LARGE = 0x0000A809,
        MTP_RESPONSE_OBJECT_PROP_NOT_SUPPORTED = 0x0000A80A,

        /* GCQuad MTP Response Codes
         * */
        GCQ_OK = 0x00002001,
        GCQ_ERROR = 0x00002002,
        /// <summary>
        /// The remaining device codes run from 0xA000 to 0xA006, below the 0xA801 band, so they do
        /// not collide with the 1.1 codes.
        /// </summary>
        GCQ_RESULT_NOT_READY = 0x0000A000,
        GCQ_INVALID_ACTION_CMD_PARAMS = 0x0000A001,
        GCQ_NO_ACTION_PENDING = 0x0000A002,
        GCQ_IMAGING_ERROR = 0x0000A003,
        GCQ_TRACKER_ERROR = 0x0000A004,
        GCQ_DSP_TIMEOUT = 0x0000A005,
        GCQ_INV_CHUNK = 0x0000A006
    }
    
    /// <summary>
    /// The operations GCQuad needs from a transport; MTPChannel implements it, and GCQuad receives
    /// the channel only through this interface.
    /// </summary>
    public interface IMTPChannel
    {
        bool Connect(string deviceID);
        void Disconnect();

        HResult SendData(Guid content, Guid format, byte[] data, string filename);
        /// <summary>
        /// MTPChannel sets object_buffer to an empty array rather than null, including on failure.
        /// </summary>
        HResult RetrieveObject(uint command, uint object_id, out byte[] object_buffer);
        HResult SendObject(uint command, uint object_id, byte[] object_buffer);

        /// <summary>
        /// Reports the response code of the most recent transaction, so callers read it right after
        /// the transfer whose outcome they want.
        /// </summary>
        MTPResponseCode GetLastResponseCode();

        string[] GetAllDevices();
    }
}
