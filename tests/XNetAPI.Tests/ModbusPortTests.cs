using System;
using System.Text;
using Xunit;

namespace XNetAPI.Tests
{
    /// <summary>
    /// ModbusPort against the gateway stand-in, whose controllers keep their memory while it runs.
    /// Each test uses a controller (station) of its own.
    /// </summary>
    [Collection("server")]
    public class ModbusPortTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test opens its own server connection
        /// in the constructor and must close it cleanly in Dispose.
        /// </summary>
        readonly ModbusPort gateway = new ModbusPort();

        public ModbusPortTests()
        {
            Assert.Equal(0, gateway.ConnectServer());
        }

        public void Dispose()
        {
            Assert.Equal(0, gateway.CloseConnectServer());
        }

        /// <summary>
        /// Opens a TCP link to the local gateway on port 502 for one station and asserts success,
        /// so callers can use the returned target directly.
        /// </summary>
        ModbusPort.ConnectTarget Tcp(byte station)
        {
            ModbusPort.ConnectTarget target = new ModbusPort.ConnectTarget();
            Assert.Equal(0, gateway.XNS_MB_TCP_Connect("127.0.0.1", 502, ref target, station, 0));
            return target;
        }

        /// <summary>
        /// Opens an RTU link at 115200 baud, 8 data bits, 1 stop bit and CheckBits 0 on the given
        /// COM number.
        /// </summary>
        ModbusPort.ConnectTarget Rtu(byte comPort, byte station)
        {
            ModbusPort.ConnectTarget target = new ModbusPort.ConnectTarget();
            ModbusPort.CommParameters parameters = new ModbusPort.CommParameters { ComProt = comPort, baud = 115200, CheckBits = 0, DataBits = 8, StopBits = 1 };
            Assert.Equal(0, gateway.XNS_MB_RTU_Connect(parameters, ref target, station, 0));
            return target;
        }

        [Fact]
        public void ConnectsAndCloses()
        {
            ModbusPort other = new ModbusPort();
            Assert.Equal(0, other.ConnectServer());
            Assert.Equal(0, other.XNS_MB_ShowError(1));
            Assert.Equal(0, other.CloseConnectServer());
            // A closed ModbusPort cannot reconnect: a second ConnectServer on the same instance
            // returns -1.
            Assert.Equal(-1, other.ConnectServer());
        }

        [Fact]
        public void OpensAndClosesTcpLinks()
        {
            ModbusPort.ConnectTarget first = Tcp(10);
            ModbusPort.ConnectTarget second = Tcp(10);
            Assert.Equal(1, first.type);
            // Two TCP links to one station get distinct Comm_num values. Closing the first must
            // leave the second usable and seeing the same station memory.
            Assert.NotEqual(first.Comm_num, second.Comm_num);
            Assert.Equal(0, gateway.XNS_MB_WriteSingleRegister(first, 4, 0x0102));

            Assert.Equal(0, gateway.XNS_MB_CloseConnect(first));
            byte[] data = new byte[2];
            Assert.Equal(0, gateway.XNS_MB_ReadHoldingRegister(second, 4, 1, ref data));
            // Register values come back low byte first, so 0x0102 reads as { 2, 1 }.
            Assert.Equal(new byte[] { 2, 1 }, data);
            Assert.Equal(0, gateway.XNS_MB_CloseConnect(second));
            // Closing a link twice is reported as a nonzero status.
            Assert.NotEqual(0, gateway.XNS_MB_CloseConnect(second));
        }

        [Fact]
        public void OpensAndClosesSerialLinks()
        {
            ModbusPort.ConnectTarget rtu = Rtu(1, 11);
            ModbusPort.ConnectTarget ascii = new ModbusPort.ConnectTarget();
            ModbusPort.CommParameters parameters = new ModbusPort.CommParameters { ComProt = 1, baud = 9600, CheckBits = 2, DataBits = 7, StopBits = 1 };
            Assert.Equal(0, gateway.XNS_MB_ASCII_Connect(parameters, ref ascii, 11, 0));
            // The link type is 1 for TCP (asserted above), 2 for RTU and 3 for ASCII.
            Assert.Equal(new[] { 2, 3 }, new[] { rtu.type, ascii.type });
            // RTU and ASCII links to station 11 share one memory, so the coil written through one
            // is read through the other.
            Assert.Equal(0, gateway.XNS_MB_WriteSingleCoil(rtu, 9, 1));

            byte[] data = new byte[1];
            Assert.Equal(0, gateway.XNS_MB_ReadCoil(ascii, 9, 1, ref data));
            Assert.Equal(new byte[] { 1 }, data);
            Assert.Equal(0, gateway.XNS_MB_CloseConnect(rtu));
            Assert.Equal(0, gateway.XNS_MB_CloseConnect(ascii));
            Assert.NotEqual(0, gateway.XNS_MB_CloseConnect(ascii));
        }

        [Fact]
        public void SetsTimeouts()
        {
            ModbusPort.ConnectTarget tcp = Tcp(12);
            ModbusPort.ConnectTarget rtu = Rtu(2, 12);
            Assert.Equal(0, gateway.XNS_MB_SetTimeout(tcp, 1, 500, 2, 0));
            Assert.Equal(0, gateway.XNS_MB_SetTimeout(rtu, 0, 100, 3, 0));
            // The close result is not checked here; only the failing SetTimeout on the closed link
            // is asserted.
            gateway.XNS_MB_CloseConnect(rtu);
            Assert.NotEqual(0, gateway.XNS_MB_SetTimeout(rtu, 0, 100, 3, 0));
        }

        [Fact]
        public void ReadsCoilsAndDiscreteInputs()
        {
            ModbusPort.ConnectTarget link = Tcp(13);
            Assert.Equal(0, gateway.XNS_MB_WriteMultiCoil(link, 100, 3, new byte[] { 1, 0, 1 }));
            byte[] coils = new byte[4];
            byte[] inputs = new byte[4];
            // Reading from 99, one below the written range, yields coils 99..102 as 0, 1, 0, 1.
            Assert.Equal(0, gateway.XNS_MB_ReadCoil(link, 99, 4, ref coils));
            // Discrete inputs read back the same values as the coils just written.
            Assert.Equal(0, gateway.XNS_MB_ReadDisperseCoil(link, 99, 4, ref inputs));
            Assert.Equal(new byte[] { 0, 1, 0, 1 }, coils);
            Assert.Equal(coils, inputs);
        }

        [Fact]
        public void ReadsHoldingAndInputRegisters()
        {
            ModbusPort.ConnectTarget link = Rtu(3, 14);
            // Two bytes per register, low byte first: register 50 holds 0x1234 and register 51
            // holds 0xABCD. Register 52 was never written and reads as zero.
            Assert.Equal(0, gateway.XNS_MB_WriteMultiRegister(link, 50, 2, new byte[] { 0x34, 0x12, 0xCD, 0xAB }));
            byte[] holding = new byte[6];
            byte[] input = new byte[6];
            Assert.Equal(0, gateway.XNS_MB_ReadHoldingRegister(link, 50, 3, ref holding));
            Assert.Equal(0, gateway.XNS_MB_ReadInputRegister(link, 50, 3, ref input));
            Assert.Equal(new byte[] { 0x34, 0x12, 0xCD, 0xAB, 0, 0 }, holding);
            Assert.Equal(holding, input);
        }

        [Fact]
        public void WritesOneOrSeveralCoils()
        {
            ModbusPort.ConnectTarget link = Rtu(4, 15);
            Assert.Equal(0, gateway.XNS_MB_WriteSingleCoil(link, 0, 1));
            // The single write of coil 1 comes after the multi write, so coil 1 must end at 0.
            Assert.Equal(0, gateway.XNS_MB_WriteMultiCoil(link, 1, 2, new byte[] { 1, 1 }));
            Assert.Equal(0, gateway.XNS_MB_WriteSingleCoil(link, 1, 0));
            byte[] coils = new byte[3];
            Assert.Equal(0, gateway.XNS_MB_ReadCoil(link, 0, 3, ref coils));
            Assert.Equal(new byte[] { 1, 0, 1 }, coils);
        }

        [Fact]
        public void WritesOneOrSeveralRegisters()
        {
            ModbusPort.ConnectTarget link = Tcp(16);
            Assert.Equal(0, gateway.XNS_MB_WriteMultiRegister(link, 7, 3, new byte[] { 1, 0, 2, 0, 3, 0 }));
            // This overwrites the middle register of the three, which then reads as EF BE.
            Assert.Equal(0, gateway.XNS_MB_WriteSingleRegister(link, 8, 0xBEEF));
            byte[] regs = new byte[6];
            Assert.Equal(0, gateway.XNS_MB_ReadHoldingRegister(link, 7, 3, ref regs));
            Assert.Equal(new byte[] { 1, 0, 0xEF, 0xBE, 3, 0 }, regs);
        }

        [Fact]
        public void ReadsAndWritesFileRecords()
        {
            ModbusPort.ConnectTarget link = Tcp(17);
            // Record 10 of file 1 gets 2 registers (4 bytes). Writing the same record of file 2
            // must not touch file 1, and the third register read back is zero.
            Assert.Equal(0, gateway.XNS_MB_WriteFile(link, 1, 10, 2, new byte[] { 1, 2, 3, 4 }));
            Assert.Equal(0, gateway.XNS_MB_WriteFile(link, 2, 10, 1, new byte[] { 9, 9 }));
            byte[] records = new byte[6];
            Assert.Equal(0, gateway.XNS_MB_ReadFile(link, 1, 10, 3, ref records));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 0, 0 }, records);
        }

        [Fact]
        public void MaskWritesARegister()
        {
            ModbusPort.ConnectTarget link = Rtu(5, 18);
            Assert.Equal(0, gateway.XNS_MB_WriteSingleRegister(link, 3, 0x12F0));
            // Modbus mask write gives (0x12F0 & 0xFF00) | (0x000F & ~0xFF00) = 0x120F, read back
            // as { 0x0F, 0x12 }.
            Assert.Equal(0, gateway.XNS_MB_ShieldWriteReg(link, 3, 0xFF00, 0x000F));
            byte[] reg = new byte[2];
            Assert.Equal(0, gateway.XNS_MB_ReadHoldingRegister(link, 3, 1, ref reg));
            Assert.Equal(new byte[] { 0x0F, 0x12 }, reg);
        }

        [Fact]
        public void WritesThenReadsInOneRequest()
        {
            ModbusPort.ConnectTarget link = Tcp(19);
            byte[] read = new byte[6];
            // The write to 21..22 is applied before the read of 20..22, so the read returns 0, 5,
            // 6.
            Assert.Equal(0, gateway.XNS_MB_ReadAndWriteReg(link, 20, 3, 21, 2, new byte[] { 5, 0, 6, 0 }, ref read));
            Assert.Equal(new byte[] { 0, 0, 5, 0, 6, 0 }, read);
        }

        [Fact]
        public void ExtendedAccessKeepsEachTypeApart()
        {
            ModbusPort.ConnectTarget link = Tcp(20);
            // Address 70000 does not fit in 16 bits. Coils and registers at the same address and
            // fourth argument must not overwrite each other.
            Assert.Equal(0, gateway.XNS_MB_ExtendWriteCoil(link, 70000, 2, 1, new byte[] { 1, 1 }));
            Assert.Equal(0, gateway.XNS_MB_ExtendWriteMultiRegister(link, 70000, 2, 1, new byte[] { 1, 2, 3, 4 }));
            byte[] coils = new byte[2];
            byte[] regs = new byte[4];
            Assert.Equal(0, gateway.XNS_MB_ExtendReadCoil(link, 70000, 2, 1, ref coils));
            Assert.Equal(0, gateway.XNS_MB_ExtendReadHoldingRegister(link, 70000, 2, 1, ref regs));
            Assert.Equal(new byte[] { 1, 1 }, coils);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, regs);

            // The same address with the fourth argument 2 has nothing written. The read overwrites
            // every byte of the reused buffer with zero.
            Assert.Equal(0, gateway.XNS_MB_ExtendReadHoldingRegister(link, 70000, 2, 2, ref regs));
            Assert.Equal(new byte[4], regs);
        }

        [Fact]
        public void ReportsVersions()
        {
            string windows = null, api = null;
            Assert.Equal(0, gateway.XNS_MB_Modbus_GetVersionInfo(ref windows, ref api));
            Assert.Equal("v1.0.0.0", windows);
            Assert.Equal("v1.0.0.3", api);

            // The buffer is exactly as long as the seven ASCII characters expected.
            byte[] controller = new byte[7];
            Assert.Equal(0, gateway.XNS_MB_GetXmodbusVersionInfo(Rtu(6, 21), ref controller));
            Assert.Equal("XD V1.0", Encoding.ASCII.GetString(controller));
        }

        [Fact]
        public void WritesAndReadsControllerConfiguration()
        {
            ModbusPort.ConnectTarget link = Tcp(22);
            Assert.Equal(0, gateway.XNS_MB_XJ_WriteConfig(link, 0x100, 3, new byte[] { 7, 8, 9 }));
            byte[] config = new byte[4];
            Assert.Equal(0, gateway.XNS_MB_XJ_ReadConfig(link, 0x100, 4, ref config));
            Assert.Equal(new byte[] { 7, 8, 9, 0 }, config);
        }

        [Fact]
        public void ShowsAnErrorCode()
        {
            Assert.Equal(0, gateway.XNS_MB_ShowError(10002));
            Assert.Equal(0, gateway.XNS_MB_ShowError(7));
        }

        [Fact]
        public void ARequestOnAClosedLinkReturnsItsStatus()
        {
            ModbusPort.ConnectTarget link = Tcp(23);
            Assert.Equal(0, gateway.XNS_MB_CloseConnect(link));
            byte[] data = new byte[2];
            // Reads and writes on a closed link both return status 1 instead of throwing.
            Assert.Equal(1, gateway.XNS_MB_ReadHoldingRegister(link, 0, 1, ref data));
            Assert.Equal(1, gateway.XNS_MB_WriteSingleRegister(link, 0, 1));
        }
    }
}
