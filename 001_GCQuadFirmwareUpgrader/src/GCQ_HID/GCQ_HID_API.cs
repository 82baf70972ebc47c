using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace GCQ_HID
{
    class GCQ_HID_API
    {
        /// <summary>
        /// Find first connected device with GCQuad's VID/PID
        /// </summary>
        /// <returns>Path to device</returns>
        public static string FindDevice()
        {
            string vidPid = "vid_2c79&pid_0120";

            Guid hidGuid;
            Win32USB.HidD_GetHidGuid(out hidGuid);

            // DIGCF_PRESENT limits the list to attached devices, and DIGCF_DEVICEINTERFACE lists
            // interfaces of the HID class GUID read above.
            IntPtr hInfoSet = Win32USB.SetupDiGetClassDevs(ref hidGuid, null, IntPtr.Zero, (uint)(Win32USB.DIGCF_DEVICEINTERFACE | Win32USB.DIGCF_PRESENT));

            try
            {
                Win32USB.DeviceInterfaceData interfaceData = new Win32USB.DeviceInterfaceData();
                interfaceData.Size = Marshal.SizeOf(interfaceData);
                // Size must match the native structure size for this process's pointer width, so
                // 64-bit processes add 4. If it does not match, enumeration returns false at once.
                if (Marshal.SizeOf(typeof(IntPtr)) == 8)
                    interfaceData.Size += 4;

                uint deviceIndex = 0;
                // Returns false once deviceIndex passes the last interface, which ends the loop.
                while (Win32USB.SetupDiEnumDeviceInterfaces(hInfoSet, IntPtr.Zero, ref hidGuid, deviceIndex, ref interfaceData))
                {
                    string path = GetDevicePath(hInfoSet, ref interfaceData);

                    // The first interface whose path contains the id wins, and the rest are not
                    // checked.
                    if (path != null && path.IndexOf(vidPid) >= 0)
                    {
                        return path;
                    }
                    deviceIndex++;
                }
            }
            finally
            {
                // Runs on every exit, including the early return.
                Win32USB.SetupDiDestroyDeviceInfoList(hInfoSet);
            }
            // An empty string, not null, means no matching device.
            return "";
        }

        /// <summary>
        /// Get path to the device data.
        /// </summary>
        /// <param name="hInfoSet">IntPtr to the information set, returned from SetupDiGetClassDevs</param>
        /// <param name="oInterface">Device Interface Data</param>
        /// <returns>Device Path to device data.</returns>
        private static string GetDevicePath(IntPtr hInfoSet, ref Win32USB.DeviceInterfaceData oInterface)
        {
            uint bufferSize = 0;
            
            // call once with empty buffer just to get the bufferSize back.
            if (!Win32USB.SetupDiGetDeviceInterfaceDetail(hInfoSet, ref oInterface, IntPtr.Zero, 0, ref bufferSize, IntPtr.Zero))
            {
                Win32USB.DeviceInterfaceDetailData detData = new Win32USB.DeviceInterfaceDetailData();
                // Size is the fixed header size the API checks: 8 on 64-bit, and 5 on 32-bit (a
                // 4-byte length plus one character). It is not the buffer length.
                if (Marshal.SizeOf(typeof(IntPtr)) == 8) // for 64 bit operating systems
                    detData.Size = 8;
                else
                    detData.Size = 5; // for 32 bit systems

                // now call it with the correct size
                if (Win32USB.SetupDiGetDeviceInterfaceDetail(hInfoSet, ref oInterface, ref detData, bufferSize, ref bufferSize, IntPtr.Zero))
                {
                    return detData.DevicePath;
                }
            }

            // Either call failing ends here.
            return null;
        }
    }
}
