/*
 * Plain property bag of device identity strings: product, serial and model, manufacture date and
 * hardware version.
 */
using Newtonsoft.Json;

namespace DeviceNet.Devices.GCQ
{
    public class GCQDeviceInfo
    {
        public string ProductName { get; set; }
        public string SerialNumber { get; set; }
        public string ModelNumber { get; set; }
        public string DateOfManufacture { get; set; }
        public string HWVersion { get; set; }
    }
}
