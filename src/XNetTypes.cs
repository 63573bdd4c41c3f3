namespace XNetAPI
{
    /// <summary>
    /// The device XNetPort addresses: filled by FindDevice and AdderLink.
    /// </summary>
    public struct St_deviceInfo
    {
        public byte type;
        public byte serial;
        public byte model;
        public byte commNo;
        public ushort net;
        public ushort station;
    }

    /// <summary>
    /// Device kinds that FindDevice(string, XNetDevice) searches for.
    /// </summary>
    public enum XNetDevice
    {
        PLC_XD,
        PLC_XE,
        TouchWin,
        _4GBox,
        WBox,
        ABox,
        COBox
    }

    /// <summary>
    /// Coil areas; the value goes on the wire as the area byte.
    /// </summary>
    public enum XNetCoils
    {
        Y = 2
    }

    /// <summary>
    /// Register areas; the value goes on the wire as the area byte.
    /// </summary>
    public enum XNetRegs
    {
        D = 0
    }

    /// <summary>
    /// An adapter found by GetAdapterMap; ip and mac are what XmpScan takes.
    /// </summary>
    public class NetAdapterInfo
    {
        public string name;
        public string ip;
        public byte[] mac;

        public NetAdapterInfo(string name, string ip, byte[] mac)
        {
            this.name = name;
            this.ip = ip;
            this.mac = mac;
        }
    }
}
