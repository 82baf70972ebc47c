/*
 * Wraps a native MTP device handle from Device.dll in a managed channel, and adds a serializable
 * exception that carries both the HResult of a failed call and the device's MTP response code. The
 * constructor creates the native handle. Connect and Disconnect open and close a device by its ID,
 * and the data methods pass buffers across the native boundary. Every public method except
 * GetAllDevices and Dispose takes commLock, so only one thread drives the handle at a time.
 * Dispose or the finalizer disconnects and deletes the handle once, then zeroes it.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

using PortableDeviceApiLib;

namespace DeviceNet.Channels.MTP
{
    /// <summary>
    /// Thrown by device wrappers when either the transport HResult or the device's response code
    /// shows failure; when no response code was read, the callers in this code pass
    /// MTPResponseCode.NULL.
    /// </summary>
    [Serializable]
    public class MTPChannelException : Exception
    {
        private HResult hresult;
        public HResult HRes { get { return hresult; } set { hresult = value; } }
        private MTPResponseCode responseCode;
        public MTPResponseCode ResponseCode { get { return responseCode; } set { responseCode = value; } }

        public MTPChannelException(HResult hresult, MTPResponseCode responseCode)
            : base()
        {
            this.hresult = hresult;
            this.responseCode = responseCode;
        }

        public MTPChannelException(HResult hresult, MTPResponseCode responseCode, string message)
            : base(message)
        {
            this.hresult = hresult;
            this.responseCode = responseCode;
        }

        public MTPChannelException(HResult hresult, MTPResponseCode responseCode,
            string message, Exception innerException) :
            base(message, innerException)
        {
            this.hresult = hresult;
            this.responseCode = responseCode;
        }

        /// <summary>
        /// Counterpart of GetObjectData: it reads back the HRes and ResponseCode entries, so the
        /// key strings in both methods must stay identical for a round trip to work.
        /// </summary>
        protected MTPChannelException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) :
            base(info, context)
        {
            if (info != null)
            {
                hresult = (HResult)info.GetValue("HRes", typeof(HResult));
                responseCode = (MTPResponseCode)info.GetValue("ResponseCode", typeof(MTPResponseCode));
            }
        }

        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("HRes", hresult);
            info.AddValue("ResponseCode", responseCode);
        }

        /// <summary>
        /// Prints the type and message, then each code in hex with its enum name, then the stack
        /// trace; for a uint-backed enum "X" pads to eight digits, so 0x2019 prints as
        /// "ResponseCode: 0x00002019 MTP_RESPONSE_DEVICE_BUSY". Enum.GetName returns null for a
        /// value with no named member, which concatenates as nothing.
        /// </summary>
        public override string ToString()
        {
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.AppendLine(this.GetType().ToString() + ": " + this.Message);
            strBuilder.AppendLine("HResult: 0x" + hresult.ToString("X")
                + " " + Enum.GetName(typeof(HResult), hresult));
            strBuilder.AppendLine("ResponseCode: 0x" + responseCode.ToString("X")
                + " " + Enum.GetName(typeof(MTPResponseCode), responseCode));
            strBuilder.Append(this.StackTrace);
            return strBuilder.ToString();
        }
    }

    public class MTPChannel : IDisposable, IMTPChannel
    {
        /// <summary>
        /// Every native entry point below is resolved from this library name.
        /// </summary>
        private const string DLLName = @"Device.dll";

        /// <summary>
        /// Native handle owned by this instance; IntPtr.Zero means it was never created or has
        /// already been released by Dispose.
        /// </summary>
        private IntPtr mtpDevice = IntPtr.Zero;

        [DllImport(DLLName, EntryPoint = "MTPDevice_Create")]
        private static extern IntPtr MTPDevice_Create();
        [DllImport(DLLName, EntryPoint = "MTPDevice_Delete")]
        private static extern void MTPDevice_Delete(IntPtr device);
        [DllImport(DLLName, EntryPoint = "MTPDevice_Connect")]
        private static extern bool MTPDevice_Connect(IntPtr device, [In][MarshalAs(UnmanagedType.LPWStr)] string deviceID);
        [DllImport(DLLName, EntryPoint = "MTPDevice_Disconnect")]
        private static extern void MTPDevice_Disconnect(IntPtr device);

        [DllImport(DLLName, EntryPoint = "MTPDevice_SendData")]
        private static extern HResult MTPDevice_SendData(IntPtr device, Guid content, Guid format,
            [In] byte[] data, uint size, [In][MarshalAs(UnmanagedType.LPWStr)] string targetname);
        [DllImport(DLLName, EntryPoint = "MTPDevice_SendObject")]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern HResult MTPDevice_SendObject(IntPtr device, uint command, uint object_id,
            [In][MarshalAs(UnmanagedType.LPWStr)] string filename);
        [DllImport(DLLName, EntryPoint = "MTPDevice_RetrieveObject")]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern HResult MTPDevice_RetrieveObject(IntPtr device, uint command, uint object_id,
            [In][MarshalAs(UnmanagedType.LPWStr)] string filename);

        [DllImport(DLLName, EntryPoint = "MTPDevice_SendObject2")]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern HResult MTPDevice_SendObject2(IntPtr device, uint command, uint object_id,
            [In] byte[] object_buffer, uint object_size);
        [DllImport(DLLName, EntryPoint = "MTPDevice_RetrieveObject2")]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern HResult MTPDevice_RetrieveObject2(IntPtr device, uint command, uint object_id,
            [In][Out] ref IntPtr object_buffer, ref uint object_size);
        [DllImport(DLLName, EntryPoint = "MTPDevice_ReleaseObject")]
        private static extern void MTPDevice_ReleaseObject(IntPtr device, [In][Out] ref IntPtr object_buffer);

        [DllImport(DLLName, EntryPoint = "MTPDevice_GetLastResponseCode")]
        [return: MarshalAs(UnmanagedType.U4)]
        private static extern MTPResponseCode MTPDevice_GetLastResponseCode(IntPtr device);

        /// <summary>
        /// Serializes native calls on mtpDevice; each public method holds it for a single native
        /// call only, so a caller's pair of calls such as a transfer followed by
        /// GetLastResponseCode is not atomic across threads.
        /// </summary>
        private object commLock = new object();

        public MTPChannel()
            : base()
        {
            mtpDevice = MTPDevice_Create();
        }

        /// <summary>
        /// Builds the COM device manager from its CLSID and returns the PnP device ID strings it
        /// lists; it does not touch mtpDevice, so it takes no lock.
        /// </summary>
        public string[] GetAllDevices()
        {
            PortableDeviceApiLib.PortableDeviceManager deviceManager =
                (PortableDeviceApiLib.PortableDeviceManager)Activator.CreateInstance(
                 Marshal.GetTypeFromCLSID(new Guid("0AF10CEC-2ECD-4B92-9581-34F6AE0637F3")));

            // Refreshes the manager's cached list so devices attached since the last query are
            // counted.
            deviceManager.RefreshDeviceList();

            // Retrieve the count of connected devices
            uint numDevices = 1;
            deviceManager.GetDevices(null, ref numDevices);
            // Retrieve the devices' id
            string[] pnpDeviceIDs = new string[numDevices];
            // The second call fills an array sized from the first count; with no devices the count
            // is zero and an empty array is returned.
            deviceManager.GetDevices(pnpDeviceIDs, ref numDevices);

            return pnpDeviceIDs;
        }

        /// <summary>
        /// Returns the native library's success flag unchanged; a false result raises nothing here.
        /// </summary>
        public bool Connect(string deviceID)
        {
            lock (commLock)
            {
                return MTPDevice_Connect(mtpDevice, deviceID);
            }
        }

        public void Disconnect()
        {
            lock (commLock)
            {
                MTPDevice_Disconnect(mtpDevice);
            }
        }

        /// <summary>
        /// data must not be null, because its Length is read for the size argument before the
        /// native call; filename is passed through as the native targetname.
        /// </summary>
        public HResult SendData(Guid content, Guid format, byte[] data, string filename)
        {
            lock (commLock)
            {
                return MTPDevice_SendData(mtpDevice, content, format, data, (uint)data.Length, filename);
            }
        }

        /// <summary>
        /// Uses the buffer-based SendObject2 entry point, passing command and object_id through
        /// unchanged with the buffer length as the size.
        /// </summary>
        public HResult SendObject(uint command, uint object_id, byte[] object_buffer)
        {
            lock (commLock)
            {
                return MTPDevice_SendObject2(mtpDevice, command, object_id, object_buffer,
                    (uint)object_buffer.Length);
            }
        }

        /// <summary>
        /// The native side allocates the result buffer and reports its size; this method copies it
        /// into a managed array and then hands the pointer back to MTPDevice_ReleaseObject. On a
        /// failing HResult the out array is empty and the release step is skipped; on success with
        /// a size of zero the array is also empty but the pointer is still released.
        /// </summary>
        public HResult RetrieveObject(uint command, uint object_id, out byte[] object_buffer)
        {
            lock (commLock)
            {
                HResult hresult = HResult.S_OK;
                IntPtr tmp_object_buffer = IntPtr.Zero;
                uint object_size = 0;

                if ((hresult = MTPDevice_RetrieveObject2(mtpDevice, command, object_id,
                    ref tmp_object_buffer, ref object_size)) != HResult.S_OK)
                {
                    object_buffer = new byte[0];
                    return hresult;
                }

                if (object_size > 0)
                {
                    object_buffer = new byte[object_size];
                    // object_size is cast to int for Marshal.Copy, so a reported size above
                    // int.MaxValue becomes negative and the copy throws.
                    Marshal.Copy(tmp_object_buffer, object_buffer, 0, (int)object_size);
                }
                else
                {
                    object_buffer = new byte[0];
                }

                // The managed array now holds its own copy of the bytes, so the native buffer can
                // be released before returning.
                MTPDevice_ReleaseObject(mtpDevice, ref tmp_object_buffer);

                return hresult;
            }
        }

        public MTPResponseCode GetLastResponseCode()
        {
            lock (commLock)
            {
                return MTPDevice_GetLastResponseCode(mtpDevice);
            }
        }

        /// <summary>
        /// Finalizer path: frees the native handle when Dispose was never called.
        /// </summary>
        ~MTPChannel()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Disconnects before deleting the handle, then zeroes it so a second Dispose does nothing;
        /// SuppressFinalize runs only on the explicit Dispose path.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if (mtpDevice != IntPtr.Zero)
            {
                MTPDevice_Disconnect(mtpDevice);
                MTPDevice_Delete(mtpDevice);

                mtpDevice = IntPtr.Zero;
            }
            if (bDisposing)
            {
                GC.SuppressFinalize(this);
            }
        }
    }
}
