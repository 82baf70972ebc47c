namespace DeviceNet.Channels.MTP
{
    /// <summary>
    /// Windows HRESULT as returned by Device.dll.
    /// </summary>
    public enum HResult : int
    {
        S_OK = 0x00000000
    }
}
