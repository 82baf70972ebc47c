// Stands in for MTPChannel: answers the unit's commands in the layouts that GCQuad reads.
using System;
using System.IO;
using System.Text;

using DeviceNet.Channels.MTP;

namespace UnitStandIn
{
    public class StandInChannel : IMTPChannel
    {
        private const HResult E_FAIL = unchecked((HResult)0x80004005);

        private readonly StandInBus mBus;
        private StandInUnit mUnit;
        private MTPResponseCode mLastResponseCode = MTPResponseCode.NULL;

        internal StandInChannel(StandInBus bus)
        {
            mBus = bus;
        }

        public string[] GetAllDevices()
        {
            return mBus.DeviceIDs();
        }

        public bool Connect(string deviceID)
        {
            mUnit = mBus.Find(deviceID);
            return mUnit != null;
        }

        public void Disconnect()
        {
            mUnit = null;
        }

        public HResult SendData(Guid content, Guid format, byte[] data, string filename)
        {
            if (mUnit == null)
                return E_FAIL;

            mUnit.Files[filename] = (byte[])data.Clone();
            mLastResponseCode = MTPResponseCode.MTP_RESPONSE_OK;
            return HResult.S_OK;
        }

        public HResult SendObject(uint command, uint object_id, byte[] object_buffer)
        {
            if (mUnit == null)
                return E_FAIL;

            mLastResponseCode = MTPResponseCode.MTP_RESPONSE_OPERATION_NOT_SUPPORTED;
            return HResult.S_OK;
        }

        public HResult RetrieveObject(uint command, uint object_id, out byte[] object_buffer)
        {
            object_buffer = new byte[0];
            if (mUnit == null)
                return E_FAIL;

            mLastResponseCode = mUnit.Response;
            if (mLastResponseCode != MTPResponseCode.MTP_RESPONSE_OK)
                return HResult.S_OK;

            switch (command)
            {
                case 0x9005:
                    object_buffer = DeviceInfoRecord();
                    break;
                case 0x9006:
                    object_buffer = VersionRecord();
                    break;
                case 0x9007:
                    mUnit.Restarts++;
                    break;
                default:
                    mLastResponseCode = MTPResponseCode.MTP_RESPONSE_OPERATION_NOT_SUPPORTED;
                    break;
            }
            return HResult.S_OK;
        }

        public MTPResponseCode GetLastResponseCode()
        {
            return mLastResponseCode;
        }

        private byte[] DeviceInfoRecord()
        {
            byte[] record = new byte[49];
            Field(record, 0, 20, mUnit.Info.ProductName);
            Field(record, 20, 8, mUnit.Info.SerialNumber);
            Field(record, 28, 8, mUnit.Info.ModelNumber);
            Field(record, 36, 9, mUnit.Info.DateOfManufacture);
            Field(record, 45, 4, mUnit.Info.HWVersion);
            return record;
        }

        private static void Field(byte[] record, int offset, int width, string value)
        {
            byte[] text = Encoding.ASCII.GetBytes(value ?? "");
            Array.Copy(text, 0, record, offset, Math.Min(width, text.Length));
        }

        private byte[] VersionRecord()
        {
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(mUnit.Versions.TivaFirmwareVersion);
                writer.Write(mUnit.Versions.TivaBuildNumber);
                writer.Write(mUnit.Versions.DSPVersion);
                writer.Write(mUnit.Versions.RadioFirmwareVersion);
                writer.Write(mUnit.Versions.Unused);
                return stream.ToArray();
            }
        }
    }
}
