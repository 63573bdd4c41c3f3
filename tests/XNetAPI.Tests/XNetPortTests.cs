using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Xunit;

namespace XNetAPI.Tests
{
    /// <summary>
    /// XNetPort against the server stand-in, whose simulated devices are listed in the README.
    /// </summary>
    [Collection("server")]
    public class XNetPortTests : IDisposable
    {
        /// <summary>
        /// Device ids are 17 characters. UnknownId is not registered with the server, so requests
        /// to it fail.
        /// </summary>
        const string XdId = "10000300100010001";
        const string XeId = "10000400200010002";
        const string UnknownId = "99900100100010001";

        readonly XNetPort port = new XNetPort();

        public XNetPortTests()
        {
            Assert.Equal(0, port.ConnectServer());
        }

        public void Dispose()
        {
            Assert.Equal(0, port.CloseConnectServer());
        }

        [Fact]
        public void ConnectsAndCloses()
        {
            XNetPort other = new XNetPort();
            Assert.Equal(0, other.ConnectServer());
            other.SetComPort(1);
            Assert.Equal(0, other.CloseConnectServer());
            // After CloseConnectServer, port calls throw instead of returning a status.
            Assert.ThrowsAny<Exception>(() => other.SetComPort(1));
        }

        [Fact]
        public void BindsAndReleasesPorts()
        {
            port.SetComPort(1);
            port.SetComPort("COM2");
            port.FindDevice(2, 3, 0, 0);

            port.ReleaseComPort();
            port.ReleaseComPort(1);
            // After both releases above, releasing "com2" fails with "Error code:1".
            Assert.Equal("Error code:1", Assert.Throws<Exception>(() => port.ReleaseComPort("com2")).Message);
            Assert.Equal("COMx error", Assert.Throws<Exception>(() => port.SetComPort("LPT1")).Message);
            // Only COMx names are accepted as strings here. "网口" is rejected although FindDevice
            // accepts it below.
            Assert.Equal("COMx error", Assert.Throws<Exception>(() => port.SetComPort("网口")).Message);
            Assert.Equal("COMx error", Assert.Throws<Exception>(() => port.ReleaseComPort("网口")).Message);
        }

        [Fact]
        public void MessagesFollowTheUiLanguage()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            // Error text follows the thread's UI culture. The finally block restores it so later
            // tests on this thread see English messages.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-CN");
            try
            {
                Assert.Equal("不支持的端口", Assert.Throws<Exception>(() => port.SetComPort("LPT1")).Message);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }

        [Fact]
        public void FindsDevicesInEveryForm()
        {
            port.SetComPort("COM1");

            port.FindDevice(1, 4, 2, 1);
            // Type 4, serial 2, model 1 resolves to the device at net 1, station 2, the same as
            // XeId below.
            Assert.Equal(new St_deviceInfo { type = 4, serial = 2, model = 1, net = 1, station = 2, commNo = 1 }, port.DeviceInfo);

            port.FindDevice(1, XdId);
            Assert.Equal(new St_deviceInfo { type = 3, serial = 1, model = 1, net = 1, station = 1, commNo = 1 }, port.DeviceInfo);

            port.FindDevice("COM1", XeId);
            Assert.Equal(2, port.DeviceInfo.station);

            port.FindDevice("auto", XNetDevice.WBox);
            Assert.Equal(new St_deviceInfo { type = 0x14, serial = 2, model = 1, net = 2, station = 2, commNo = 1 }, port.DeviceInfo);

            port.FindDevice("COM1", XNetDevice.TouchWin);
            Assert.Equal(5, port.DeviceInfo.type);

            // With port 0x81 bound, FindDevice("网口") reports commNo 0x81 for XdId, while the
            // PLC_XE search reports commNo 1.
            port.SetComPort(0x81);
            port.FindDevice("网口", XdId);
            Assert.Equal(0x81, port.DeviceInfo.commNo);
            port.FindDevice("网口", XNetDevice.PLC_XE);
            Assert.Equal(new St_deviceInfo { type = 4, serial = 2, model = 1, net = 1, station = 2, commNo = 1 }, port.DeviceInfo);
        }

        [Fact]
        public void FindDeviceReportsPortAndMissingDevice()
        {
            // commNo 0 works without SetComPort. commNo 7 is illegal until bound, and then the
            // lookup fails. Failed finds leave DeviceInfo at the last success (type 3).
            port.FindDevice(0, XdId);
            Assert.Equal("Illegal commNo.", Assert.Throws<Exception>(() => port.FindDevice(7, 3, 0, 0)).Message);
            port.SetComPort(7);
            Assert.Equal("Can't find the commNo.", Assert.Throws<Exception>(() => port.FindDevice(7, UnknownId)).Message);
            Assert.Equal("Can't find the commNo.", Assert.Throws<Exception>(() => port.FindDevice(7, 9, 0, 0)).Message);
            Assert.Equal(3, port.DeviceInfo.type);
        }

        [Fact]
        public void AddressesDevicesDirectly()
        {
            port.AdderLink("127.0.0.2");
            Assert.Equal(new St_deviceInfo { type = 0xFF, serial = 0xFF, model = 0xFF, net = 0x7F00, station = 0x0002 }, port.DeviceInfo);
            port.WriteRegs(XNetRegs.D, 5, new ushort[] { 11, 22 });

            XNetPort other = new XNetPort();
            Assert.Equal(0, other.ConnectServer());
            // A second connection using the same net and station reads the registers written
            // through the IP form.
            other.AdderLink(0x7F00, 0x0002);
            ushort[] regs = new ushort[2];
            other.ReadRegs(XNetRegs.D, 5, regs);
            other.CloseConnectServer();
            Assert.Equal(new ushort[] { 11, 22 }, regs);
        }

        [Fact]
        public void LogsOnToRemoteDevices()
        {
            port.ButldRemoteLink(XeId, "pass");
            Assert.Equal("Device not register.", Assert.Throws<Exception>(() => port.ButldRemoteLink(UnknownId, "pass")).Message);
            // An id that is too short throws ArgumentOutOfRangeException. A non-digit character
            // throws a plain Exception.
            Assert.Throws<ArgumentOutOfRangeException>(() => port.ButldRemoteLink("1000030010001", "pass"));
            Assert.Throws<Exception>(() => port.ButldRemoteLink("1000030010001000x", "pass"));
        }

        [Fact]
        public void ListsAdaptersAndScansOne()
        {
            var adapters = port.GetAdapterMap();
            Assert.All(adapters.Keys, name => Assert.Contains(name, port.GetAdapterInfoMap().Keys));
            // Falls back to a loopback adapter when no adapter is listed.
            NetAdapterInfo adapter = adapters.Values.FirstOrDefault() ?? new NetAdapterInfo("lo", "127.0.0.1", new byte[6]);

            byte[] reply = port.XmpScan(adapter.ip, adapter.mac);

            // The first two reply bytes are a big-endian length: 1 + 7 * 8 = 57.
            Assert.Equal(1 + 7 * 8, (reply[0] << 8) + reply[1]);
            Assert.Equal(new byte[] { 0x00, 0x64, 3, 1, 0x00, 0x01, 0x00, 0x01 }, reply.Skip(3).Take(8));
        }

        [Fact]
        public void WritesAndReadsConfiguration()
        {
            port.FindDevice(0, XdId);
            port.WriteConfig(1, 2, new byte[] { 1, 2, 3 }, 3);
            port.WriteConfig(5, 0, new byte[] { 9, 8 }, 2);
            // Bytes beyond the three written read as zero.
            Assert.Equal(new byte[] { 1, 2, 3, 0 }, port.ReadConfig(1, 2).Take(4));
            Assert.Equal(new byte[] { 9, 8, 0 }, port.ReadConfig(5, 0).Take(3));
            // The remote read of XdId sees what the local write stored while XdId was selected.
            Assert.Equal(new byte[] { 1, 2, 3 }, port.ReadConfig_Remote(XdId, 1, 2).Take(3));

            port.WriteConfig_Remote(XeId, 1, 1, new byte[] { 7, 7 }, 2);
            // Each device keeps its own configuration, so XeId's write is visible only once XeId
            // is selected.
            port.FindDevice(0, XeId);
            Assert.Equal(new byte[] { 7, 7 }, port.ReadConfig(1, 1).Take(2));
        }

        [Fact]
        public void ConfigurationErrorsAreReported()
        {
            port.FindDevice(0, XdId);
            Assert.Equal("Read error:1", Assert.Throws<Exception>(() => port.ReadConfig(1, 9)).Message);
            // A 4097-byte write fails with "Write error:4".
            Assert.Equal("Write error:4", Assert.Throws<Exception>(() => port.WriteConfig(2, 0, new byte[4097], 4097)).Message);
            Assert.Equal("Write error:1", Assert.Throws<Exception>(() => port.WriteConfig_Remote(UnknownId, 2, 0, new byte[1], 1)).Message);
            // A short id fails here with an "id error" message, unlike ButldRemoteLink's
            // ArgumentOutOfRangeException.
            Assert.StartsWith("id error", Assert.Throws<Exception>(() => port.ReadConfig_Remote("1000030010001", 2, 0)).Message);
        }

        [Fact]
        public void WritesAndReadsRegisters()
        {
            port.FindDevice(0, XeId);
            port.WriteRegs(XNetRegs.D, 100, new ushort[] { 0x1234, 0xFFFF, 7 });
            ushort[] regs = new ushort[4];
            // Reading from 99 gives a leading zero, and 0xFFFF survives the round trip.
            port.ReadRegs(XNetRegs.D, 99, regs);
            Assert.Equal(new ushort[] { 0, 0x1234, 0xFFFF, 7 }, regs);

            port.WriteRegs_Remote(XdId, XNetRegs.D, 100, new ushort[] { 1, 2 });
            // The reused four-entry buffer is fully overwritten: entries past the two written read
            // as zero. XdId and XeId keep separate D memory.
            port.ReadRegs_Remote(XdId, XNetRegs.D, 100, regs);
            Assert.Equal(new ushort[] { 1, 2, 0, 0 }, regs);
            port.ReadRegs_Remote(XeId, XNetRegs.D, 100, regs);
            Assert.Equal(new ushort[] { 0x1234, 0xFFFF, 7, 0 }, regs);
        }

        [Fact]
        public void RegisterErrorsAreReported()
        {
            // The 20000-register limit is checked without any device selected.
            Assert.Equal("You can read no more than 20000 regs once.", Assert.Throws<Exception>(() => port.ReadRegs(XNetRegs.D, 0, new ushort[20001])).Message);
            Assert.Equal("Read regs error,Error code:1", Assert.Throws<Exception>(() => port.ReadRegs_Remote(UnknownId, XNetRegs.D, 0, new ushort[1])).Message);
        }

        [Fact]
        public void WritesAndReadsCoils()
        {
            port.FindDevice(0, XdId);
            ushort[] written = { 1, 0, 1, 1, 0, 0, 0, 1, 1, 0, 1 };
            // Eleven coils, not a multiple of eight, must round-trip unchanged.
            port.WriteCoils(XNetCoils.Y, 20, written);
            ushort[] coils = new ushort[11];
            port.ReadCoils(XNetCoils.Y, 20, coils);
            Assert.Equal(written, coils);

            port.WriteCoils_Remote(XeId, XNetCoils.Y, 3, new ushort[] { 1, 1, 0, 1, 0, 0, 0, 0, 1 });
            port.ReadCoils_Remote(XeId, XNetCoils.Y, 2, coils);
            // Reading from 2 gives coil 2 as 0, then the nine written from 3, then coil 12 as 0.
            Assert.Equal(new ushort[] { 0, 1, 1, 0, 1, 0, 0, 0, 0, 1, 0 }, coils);

            ushort[] regs = new ushort[1];
            // Writing Y coils must not change D20.
            port.ReadRegs(XNetRegs.D, 20, regs);
            Assert.Equal(new ushort[] { 0 }, regs);
        }

        [Fact]
        public void CoilErrorsAreReported()
        {
            Assert.Equal("You can read no more than 500 coils once.", Assert.Throws<Exception>(() => port.ReadCoils(XNetCoils.Y, 0, new ushort[501])).Message);
            Assert.Equal("You can read no more than 500 regs once.", Assert.Throws<Exception>(() => port.WriteCoils_Remote(XdId, XNetCoils.Y, 0, new ushort[501])).Message);
        }

        [Fact]
        public void WritesAndReadsStreamObjects()
        {
            port.FindDevice(0, XdId);
            byte[] content = Enumerable.Range(0, 25000).Select(i => (byte)(i * 7)).ToArray();
            byte[] publicInfo = Enumerable.Range(0, 32).Select(i => (byte)i).ToArray();
            // The read returns the content followed by its CRC16, high byte first.
            int crc = CRC.GetCRC16(content, content.Length);

            port.WriteStreamObject(1, 300, publicInfo, new byte[] { 5, 5 }, content, "a.bin");
            byte[] info = new byte[32];
            byte[] read = port.ReadStreamObject(1, 300, ref info);

            Assert.Equal(content.Concat(new[] { (byte)(crc >> 8), (byte)crc }), read);
            Assert.Equal(publicInfo, info);

            port.WriteStreamObject_Remote(XeId, 2, 1, publicInfo, new byte[0], new byte[] { 4, 5, 6 }, "b.bin");
            Assert.Equal(new byte[] { 4, 5, 6 }, port.ReadStreamObject_Remote(XeId, 2, 1, ref info).Take(3));
        }

        [Fact]
        public void StreamObjectErrorsAreReported()
        {
            port.FindDevice(0, XdId);
            byte[] info = new byte[32];
            Assert.Equal("No this SO obj. errcode：4", Assert.Throws<Exception>(() => port.ReadStreamObject(9, 9, ref info)).Message);
            // Public info must be exactly 32 bytes; 31 is rejected before anything is written.
            Assert.Equal("SO public info Length error(!=32byte).", Assert.Throws<Exception>(() => port.WriteStreamObject(1, 1, new byte[31], new byte[0], new byte[1], "")).Message);
        }

        [Fact]
        public void Crc16IsTheModbusOne()
        {
            // Only the first 9 bytes, "123456789", are hashed, and "xyz" is ignored. 0x4B37 is the
            // CRC-16/MODBUS check value for that input.
            Assert.Equal(0x4B37, CRC.GetCRC16(System.Text.Encoding.ASCII.GetBytes("123456789xyz"), 9));
        }
    }
}
