// Stands in for the COM interop of the Windows Portable Devices type library: only the two
// members that MTPChannel calls, declared in their vtable order. On Windows the cast of the object
// created from the manager's class ID works through it; other systems have no COM to create it.
using System.Runtime.InteropServices;

namespace PortableDeviceApiLib
{
    [ComImport]
    [Guid("a1567595-4c2f-4574-a6fa-ecef917b9a40")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface PortableDeviceManager
    {
        /// <summary>
        /// A null array asks only for the count.
        /// </summary>
        void GetDevices([In, Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] pPnPDeviceIDs,
            ref uint pcPnPDeviceIDs);

        void RefreshDeviceList();
    }
}
