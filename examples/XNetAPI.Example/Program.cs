using System;
using System.Threading;

namespace XNetAPI.Example
{
    /// <summary>
    /// Starts the gateway server, writes and reads registers of the XD PLC through XNetPort and of
    /// a Modbus TCP controller through ModbusPort, then stops the server.
    /// </summary>
    class Program
    {
        static int Main()
        {
            Serve serve = new Serve();
            serve.XnetServerStart();

            // The server takes a moment to listen after it starts.
            XNetPort xnet = new XNetPort();
            for (int tries = 1; xnet.ConnectServer() != 0; tries++)
            {
                if (tries == 50)
                {
                    Console.WriteLine("The server does not answer.");
                    return 1;
                }
                Thread.Sleep(100);
                xnet = new XNetPort();
            }

            xnet.SetComPort("COM1");
            xnet.FindDevice("COM1", XNetDevice.PLC_XD);
            xnet.WriteRegs(XNetRegs.D, 0, new ushort[] { 100, 200, 300 });
            ushort[] regs = new ushort[3];
            xnet.ReadRegs(XNetRegs.D, 0, regs);
            Console.WriteLine("XD PLC D0-D2: " + string.Join(" ", regs));

            ModbusPort modbus = new ModbusPort();
            modbus.ConnectServer();
            ModbusPort.ConnectTarget controller = new ModbusPort.ConnectTarget();
            modbus.XNS_MB_TCP_Connect("127.0.0.1", 502, ref controller, 1, 0);
            modbus.XNS_MB_WriteMultiRegister(controller, 0, 3, new byte[] { 11, 0, 22, 0, 33, 0 });
            byte[] holding = new byte[6];
            modbus.XNS_MB_ReadHoldingRegister(controller, 0, 3, ref holding);
            Console.WriteLine("Modbus holding registers 0-2: " + BitConverter.ToUInt16(holding, 0) + " "
                + BitConverter.ToUInt16(holding, 2) + " " + BitConverter.ToUInt16(holding, 4));

            xnet.CloseConnectServer();
            modbus.CloseConnectServer();
            serve.XnetServerClose();
            return 0;
        }
    }
}
