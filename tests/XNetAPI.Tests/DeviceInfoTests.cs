using Xunit;

namespace XNetAPI.Tests
{
    public class DeviceInfoTests
    {
        [Theory]
        [InlineData(3, 1, 1, 2, 0)]   // XD: 2 ports from COM0 (support.ini lists XD)
        [InlineData(3, 1, 2, 4, 1)]   // XD_2: 4 ports from COM1 (support.ini names it apart)
        [InlineData(4, 2, 1, 3, 1)]   // XE: 3 ports from COM1
        [InlineData(3, 1, 9, 10, 1)]  // unknown model: the fallback
        public void ComPortsComeFromSerialAndSupportIni(byte type, byte serial, byte model, int comNum, int startCom)
        {
            XNetPort port = new XNetPort();
            port.DeviceInfo.type = type;
            port.DeviceInfo.serial = serial;
            port.DeviceInfo.model = model;

            Assert.Equal(comNum, port.ComNum);
            Assert.Equal(startCom, port.StartCom);
        }
    }
}
