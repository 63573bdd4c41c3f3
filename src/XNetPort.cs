using System;
using System.Collections.Generic;
using System.Linq;

using System.Net.Sockets;
using System.Net.NetworkInformation;

using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;



namespace XNetAPI
{
    /// <summary>
    /// One instance owns one connection and one DeviceInfo. Calls that wait on the semaphore need
    /// ConnectServer to have succeeded first, because the semaphore is only created there.
    /// </summary>
    public class XNetPort
    {

        [DllImport("kernel32")]
        private static extern bool WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, byte[] retVal, int size, string filePath);

        /// <summary>
        /// The single socket shared by every request and by the keep-alive thread. Replies are
        /// matched to requests only by order, so each request must read its whole reply before the
        /// next one is sent.
        /// </summary>
        private TcpClient tcpClient = new TcpClient();

        //自动检测
        private XNetDevInfo XDI = new XNetDevInfo();

        /// <summary>
        /// Recomputed on every read from DeviceInfo.type, serial and model, so it follows the last
        /// FindDevice or AdderLink. For example type 0x14 with serial 1 gives 1. After AdderLink,
        /// type 0xFF takes the default branch and gives 10.
        /// </summary>
        public byte ComNum { get {
            int startCom;
            int comNum;

            XDI.GetComPortInfo(DeviceInfo.type, DeviceInfo.serial, DeviceInfo.model,out startCom, out comNum);
            return (byte)comNum;
        } }

        /// <summary>
        /// Same lookup as ComNum, but returns the first port number: 0 for type 0x14 with serial 1,
        /// and 1 for serial 2 or for unknown types. For types 3 and 4 the value comes from the ini
        /// tables.
        /// </summary>
        public int StartCom { get {
            int startCom;
            int comNum;

            XDI.GetComPortInfo(DeviceInfo.type, DeviceInfo.serial, DeviceInfo.model, out startCom, out comNum);
            return startCom;        
        } }


        /// <summary>
        /// Upper bound on registers per ReadRegs or WriteRegs call, and the chunk size for
        /// stream-object transfers. 20000 registers are 40000 data bytes, which still fits the
        /// 16-bit length field.
        /// </summary>
        private const int PacketMaxLength = 20000;
        /// <summary>
        /// Number of one-second ticks between two keep-alive frames.
        /// </summary>
        private const int AliveTimeOut_s = 120;

        /// <summary>
        /// Created with a single slot in ConnectServer and used as a mutex around each
        /// request/reply exchange. Until ConnectServer succeeds it is null, so the locked calls
        /// fail with NullReferenceException at WaitOne.
        /// </summary>
        private Semaphore sema;
        /// <summary>
        /// Target addressing. Net and station go big-endian into every register, coil,
        /// configuration and stream frame. FindDevice and AdderLink fill it, and ReleaseComPort()
        /// uses commNo.
        /// </summary>
        public St_deviceInfo DeviceInfo;


        /// <summary>
        /// Returns 0 on success and -1 when anything throws, including a refused connection. The
        /// semaphore and the keep-alive thread exist only after a successful connect.
        /// </summary>
        public int ConnectServer()
        {
            try{

                tcpClient.Connect("127.0.0.1", 2323);//连接本地主机

                // Created only after Connect returns, so a failed connect leaves sema null and
                // starts no thread.
                sema = new Semaphore(1, 1);
                StartAliveThread();

                return 0;
            }
            catch{
                return -1;
            }
        }

        /// <summary>
        /// Returns 0, or -1 if Close throws. The keep-alive thread sees the flag only after its
        /// current one-second sleep. If it is inside its send or receive when the socket closes,
        /// the resulting exception ends it as well.
        /// </summary>
        public int CloseConnectServer()
        {
            try
            {

                // Set before the socket is closed so the loop stops on its next check rather than
                // pinging again.
                ReleaseThread = true;//释放线程
                tcpClient.Close();

                return 0;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Stop flag that KeepAliveThread checks once per second. Only CloseConnectServer sets it,
        /// and nothing clears it.
        /// </summary>
        private bool ReleaseThread = false;


        public XNetPort()
        {

        }

        /// <summary>
        /// 建立网络链(Windows下使用)
        /// </summary>
        public void ButldRemoteLink(string _id,string _password)
        {
            // The request is a fixed 61-byte frame: length 59, command 0x05, the ten-byte id block
            // at 3..12, zeros up to 52, then the password's UTF-8 bytes from index 53. Only the
            // first 8 password bytes fall inside the 61 bytes sent.
            byte[] XNetFrame = new byte[200];
            byte[] Response = new byte[200];

            Array.Clear(XNetFrame, 0, XNetFrame.Length);
            Array.Clear(Response, 0, Response.Length);

            #region choose ip

            XNetFrame[0] = 0x00;
            XNetFrame[1] = 59;


            //XNetHeader部分
            XNetFrame[2] = 0x05;


            // The id is cut into fixed fields of 3, 3, 3, 4 and 4 characters, so it must have at
            // least 17 characters. A shorter one throws ArgumentOutOfRangeException here, before
            // the try.
            string[] id = { _id.Substring(0, 3), _id.Substring(3, 3), _id.Substring(6, 3), _id.Substring(9, 4), _id.Substring(13, 4) };
            try
            {
                // Fields 0, 1, 2 and 4 are parsed as decimal and field 3 as hex. Field 0 fills two
                // big-endian bytes, fields 1 and 2 one byte each with higher bits dropped, field 3
                // two bytes and field 4 two bytes, then two zero bytes follow. For
                // "00100200300AB0005" the block is 00 01, 02, 03, 00 AB, 00 05, 00 00.
                XNetFrame[3] = (byte)(Convert.ToInt32(id[0]) >> 8);
                XNetFrame[4] = (byte)Convert.ToInt32(id[0]);
                XNetFrame[5] = (byte)Convert.ToInt32(id[1]);
                XNetFrame[6] = (byte)Convert.ToInt32(id[2]);
                XNetFrame[7] = (byte)((Convert.ToInt32(id[3], 16)) >> 8);
                XNetFrame[8] = (byte)Convert.ToInt32(id[3], 16);
                XNetFrame[9] = (byte)((Convert.ToInt32(id[4])) >> 8);
                XNetFrame[10] = (byte)Convert.ToInt32(id[4]);
                XNetFrame[11] = 0x00;
                XNetFrame[12] = 0x00;
            }
            catch (Exception e)
            {
                // A parse failure is rethrown as a plain Exception that carries only the original
                // message.
                throw (new Exception(e.Message));
            }

            //XNetData
            byte[] id_pc = System.Text.Encoding.UTF8.GetBytes(_password);
            Array.Copy(id_pc, 0, XNetFrame, 53, id_pc.Length);

            //发送数据包
            tcpClient.Client.Send(XNetFrame, 53 + 8, SocketFlags.None);

            //接收数据包，先长度
            int recv_length = 0;
            // The reply length comes first. The loop runs until both header bytes have arrived,
            // since one Receive may return a single byte. A return of 0 means the server closed
            // the connection.
            while (recv_length < 2)
            {
                int tmp_recv = 0;
                // Each pass asks only for the bytes still missing and writes them after those
                // already received.
                tmp_recv = tcpClient.Client.Receive(Response, recv_length, 2 - recv_length, SocketFlags.None);
                if (tmp_recv == 0)
                {
                    throw (new Exception(Language.GetString("远程主机积极拒绝。", "Connection disconnected.")));
                }
                else
                {
                    recv_length += tmp_recv;
                }
            }

            // The body length is big-endian, for example 00 05 gives 5. The body is read into
            // Response from index 2, so Response[2] is its first byte, the status.
            int DataLength = (Response[0] << 8) + Response[1];
            recv_length = 0;
            while (recv_length < DataLength)
            {
                int tmp_recv = 0;
                // The body has to fit the 200-byte buffer after the two header bytes.
                tmp_recv = tcpClient.Client.Receive(Response, 2 + recv_length, DataLength - recv_length, SocketFlags.None);
                if (tmp_recv == 0)
                {
                    throw (new Exception(Language.GetString("远程主机积极拒绝。", "Connection disconnected.")));
                }
                else
                {
                    recv_length += tmp_recv;
                }
            }

            // Status 0 means the link was built. Every other value becomes an exception whose text
            // depends on the code; unlisted codes are reported by number.
            if (Response[2] != 0)
            {
                switch (Response[2])
                {
                    case 1: throw (new Exception(Language.GetString("设备未响应。", "Device no answer.")));

                    case 0x10: throw (new Exception(Language.GetString("发起方未登录。", "PC logon failed.")));
                    case 0x11: throw (new Exception(Language.GetString("接收方未登录。", "device not logon.")));
                    case 0x12: throw (new Exception(Language.GetString("安全模式不匹配。", "Different safemode.")));

                    case 0x13: throw (new Exception(Language.GetString("密码错误。", "Password error.")));

                    case 0x20: throw (new Exception(Language.GetString("未注册的发起方。", "PC not register.")));
                    case 0x21: throw (new Exception(Language.GetString("发起方口令错误。", "PC cmd error.")));
                    case 0x22: throw (new Exception(Language.GetString("不被允许的接收方。", "ABox no answer.")));
                    case 0x23: throw (new Exception(Language.GetString("未注册的接收方。", "Device not register.")));
                    case 0x24: throw (new Exception(Language.GetString("接收方口令错误。", "Device cmd error")));
                    case 0xFF: throw (new Exception(Language.GetString("登录失败，请检查服务器域名、电脑网络状况、及协议栈配置的本地连接是否正确。", "Logon error.")));
                    default: throw (new Exception("Error code:" + Response[2]));
                }
            }

            #endregion
        }

        /// <summary>
        /// 配置和端口匹配
        /// </summary>
        /// <param name="_com">端口号，1为COM1，以此类推</param>
        public void SetComPort(byte _com)
        {
            // The request is four bytes: length 2, command 0x81 and the port number. For port 3
            // that is 00 02 81 03. The reply uses the same length-then-body framing into the
            // 20-byte buffer.
            byte[] txBuf = new byte[20];
            byte[] rxBuf = new byte[20];

            Array.Clear(txBuf, 0, txBuf.Length);
            Array.Clear(rxBuf, 0, rxBuf.Length);

            //配置页命令
            //包长
            txBuf[0] = 0x00;
            // The length counts only the bytes after the two-byte header: command and port.
            txBuf[1] = 2;
            //命令体
            txBuf[2] = 0x81;
            //配置通讯口
            txBuf[3] = _com;

            //发送数据包
            tcpClient.Client.Send(txBuf, 4, SocketFlags.None);

            //接收数据包
            //先包长度
            int recv_length = 0;
            // Header loop as in ButldRemoteLink. A zero-byte receive means the server closed the
            // socket.
            while (recv_length < 2)
            {
                int tmp_recv = 0;
                tmp_recv = tcpClient.Client.Receive(rxBuf, recv_length, 2 - recv_length, SocketFlags.None);
                if (tmp_recv == 0)
                {
                    throw (new Exception(Language.GetString("远程主机积极拒绝。", "Connection disconnected.")));
                }
                else
                {
                    recv_length += tmp_recv;
                }
            }
            //再包体
            int DataLength = (rxBuf[0] << 8) + rxBuf[1];
            recv_length = 0;
            while (recv_length < DataLength)
            {
                int tmp_recv = 0;
                tmp_recv = tcpClient.Client.Receive(rxBuf, 2 + recv_length, DataLength - recv_length, SocketFlags.None);
                if (tmp_recv == 0)
                {
                    throw (new Exception(Language.GetString("远程主机积极拒绝。", "Connection disconnected.")));
                }
                else
                {
                    recv_length += tmp_recv;
                }
            }

            // rxBuf[2] is the first body byte, the status. Any nonzero value is thrown as its
            // number.
            if (rxBuf[2] != 0)
            {
                throw (new Exception("Error code:" + rxBuf[2]));
            }
        }

        /// <summary>
        /// 配置和端口匹配
        /// </summary>
        /// <param name="_comPort">端口号，"com+数字"</param>
        public void SetComPort(string _comPort)
        {
            byte port;
            // Accepts "COM" in any case followed by a number that fits a byte, so "com7" gives 7.
            // The text is split at 'm' and the second piece is parsed. "COM" alone (empty piece)
            // and "COM300" (over 255) both end in the COMx error, and anything after a second 'm'
            // is ignored: "com1m2" gives 1.
            if (_comPort.ToLower().StartsWith("com", StringComparison.Ordinal))
            {
                try
                {
                    port = Convert.ToByte(_comPort.ToLower().Split('m')[1]);
                }
                catch
                {
                    throw (new Exception(Language.GetString("不支持的端口", "COMx error")));
                }
            }
            else
            {
                throw (new Exception(Language.GetString("不支持的端口", "COMx error")));
            }

            // Passes the parsed number to the byte overload, so framing and reply handling are the
            // same.
            SetComPort(port);
        }

        /// <summary>
        /// 释放绑定的通讯端口
        /// </summary>
        /// <param name="_com">端口号</param>
        public void ReleaseComPort(byte _com)
        {
            // Same four-byte exchange as SetComPort(byte) but with command 0x82, for example 00 02
            // 82 03 to free port 3.
            byte[] txBuf = new byte[20];
            byte[] rxBuf = new byte[20];

            Array.Clear(txBuf, 0, txBuf.Length);
            Array.Clear(rxBuf, 0, rxBuf.Length);

            //配置页命令
            //包长
            txBuf[0] = 0x00;
            // Two body bytes follow the header: command and port.
            txBuf[1] = 2;
            //命令体
            txBuf[2] = 0x82;
            //释放通讯口
            txBuf[3] = _com;

            //发送数据包
            tcpClient.Client.Send(txBuf, 4, SocketFlags.None);

            //接收数据包
            //先包长度
            int recv_length = 0;
            while (recv_length < 2)
            {
                int tmp_recv = 0;
                tmp_recv = tcpClient.Client.Receive(rxBuf, recv_length, 2 - recv_length, SocketFlags.None);
                if (tmp_recv == 0)
                {
                    throw (new Exception(Language.GetString("远程主机积极拒绝。", "Connection disconnected.")));
                }
                else
                {
                    recv_length += tmp_recv;
                }
            }
            //再包体
            int DataLength = (rxBuf[0] << 8) + rxBuf[1];
            recv_length = 0;
            while (recv_length < DataLength)
            {
                int tmp_recv = 0;
                tmp_recv = tcpClient.Client.Receive(rxBuf, 2 + recv_length, DataLength - recv_length, SocketFlags.None);
                if (tmp_recv == 0)
                {
                    throw (new Exception(Language.GetString("远程主机积极拒绝。", "Connection disconnected.")));
                }
                else
                {
                    recv_length += tmp_recv;
                }
            }

            if (rxBuf[2] != 0)
            {
                throw (new Exception("Error code:" + rxBuf[2]));
            }
        }

        /// <summary>
        /// 释放绑定的通讯端口(程序初始化时绑定的端口)
        /// </summary>
        public void ReleaseComPort()
        {
            // Uses the commNo stored by the last successful FindDevice.
            ReleaseComPort(DeviceInfo.commNo);
        }

        /// <summary>
        /// 释放绑定的通讯端口
        /// </summary>
        /// <param name="_comPort">"com+数字"</param>
        public void ReleaseComPort(string _comPort)
        {
            byte port;
            // Same COM-name parsing and error as SetComPort(string).
            if (_comPort.ToLower().StartsWith("com", StringComparison.Ordinal))
            {
                try
                {
                    port = Convert.ToByte(_comPort.ToLower().Split('m')[1]);
                }
                catch
                {
                    throw (new Exception(Language.GetString("不支持的端口", "COMx error")));
                }
            }
            else
            {
                throw (new Exception(Language.GetString("不支持的端口", "COMx error")));
            }

            ReleaseComPort(port);
        }

        /// <summary>
        /// 查找设备(应用层特殊操作，需要填好_type、_serial、_model,关闭转发时自动填写ip)
        /// </summary>
        /// <param name="_comPort">端口号</param>
        /// <param name="_type">设备类型</param>
        /// <param name="_serial">系列</param>
        /// <param name="_model">型号</param>
        public void FindDevice(byte _comPort,byte _type, byte _serial, byte _model)
        {
            // The search request is 7 bytes: length 5, command 0x00, port, then the type, serial
            // and model to look for. For port 2, type 3, serial 1, model 0 the bytes are 00 05 00
            // 02 03 01 00.
            byte[] txBuf = new byte[20];
            byte[] rxBuf = new byte[20];

            Array.Clear(txBuf, 0, txBuf.Length);
            Array.Clear(rxBuf, 0, rxBuf.Length);

            //配置页命令
            //包长
            txBuf[0] = 0x00;
            // Five body bytes: command, port, type, serial and model.
            txBuf[1] = 5;
            //命令体
            txBuf[2] = 0x00;
            //通讯口
            txBuf[3] = _comPort;
            //查找信息
            txBuf[4] = _type;
            txBuf[5] = _serial;
            txBuf[6] = _model;

            //发送数据包
            tcpClient.Client.Send(txBuf, 7, SocketFlags.None);

            //接收数据包
            //先包长度
            int recv_length = 0;
            while (recv_length < 2)
            {
                int tmp_recv = 0;
                tmp_recv = tcpClient.Client.Receive(rxBuf, recv_length, 2 - recv_length, SocketFlags.None);
                if (tmp_recv == 0)
                {
                    throw (new Exception(Language.GetString("远程主机积极拒绝。", "Connection disconnected.")));
                }
                else
                {
                    recv_length += tmp_recv;
                }
            }
            //再包体
            int DataLength = (rxBuf[0] << 8) + rxBuf[1];
            recv_length = 0;
            while (recv_length < DataLength)
            {
                int tmp_recv = 0;
                tmp_recv = tcpClient.Client.Receive(rxBuf, 2 + recv_length, DataLength - recv_length, SocketFlags.None);
                if (tmp_recv == 0)
                {
                    throw (new Exception(Language.GetString("远程主机积极拒绝。", "Connection disconnected.")));
                }
                else
                {
                    recv_length += tmp_recv;
                }
            }

            // rxBuf[2] is the status. DeviceInfo is overwritten from body bytes 3..10 only on
            // status 0, so a failed search leaves the previous target in place.
            switch (rxBuf[2])
            {
                case 0://成功
                    DeviceInfo.type = rxBuf[3];
                    DeviceInfo.serial = rxBuf[4];
                    DeviceInfo.model = rxBuf[5];
                    // Net and station come back big-endian: bytes 0x12, 0x34 give 0x1234.
                    DeviceInfo.net = Byte2Word(rxBuf[6], rxBuf[7]);
                    DeviceInfo.station = Byte2Word(rxBuf[8], rxBuf[9]);
                    // Stored so that ReleaseComPort() can free the same port later.
                    DeviceInfo.commNo = rxBuf[10];
                    break;
                case 1://其他
                    throw (new Exception("Default error."));
                case 2://非法的端口
                    throw (new Exception("Illegal commNo."));
                case 3://不匹配
                    throw (new Exception("Can't find the commNo."));
                case 4://超时
                    throw (new Exception("Find timeout."));
                default:
                    throw (new Exception("Default error."));
            }

        }

        /// <summary>
        /// 查找设备   (注意:用该方法不需要用XmpScan写入IP地址，但用该方法写入的IP地址是临时的，断电重启后丢失)
        /// </summary>
        /// <param name="_comPort">"COMx"或设备类型数值</param>
        /// <param name="_id">id003000009180</param>
        public void FindDevice(byte _comPort, string _id)
        {
            // Search by id with a 14-byte request: length 12, command 0x07, the port, and the
            // ten-byte id block at 4..13. The block layout is the one ButldRemoteLink uses, moved
            // up by one byte.
            byte[] txBuf = new byte[20];
            byte[] rxBuf = new byte[20];

            Array.Clear(txBuf, 0, txBuf.Length);
            Array.Clear(rxBuf, 0, rxBuf.Length);

            //包长
            txBuf[0] = 0x00;
            txBuf[1] = 12;

            //命令体
            txBuf[2] = 0x07;//指定ID
            
            //通讯口
            txBuf[3] = _comPort;

            // Needs at least 17 characters. A shorter id throws from Substring here, outside the
            // try.
            string[] id = { _id.Substring(0, 3), _id.Substring(3, 3), _id.Substring(6, 3), _id.Substring(9, 4), _id.Substring(13, 4) };
            try
            {
                txBuf[4] = (byte)(Convert.ToInt32(id[0]) >> 8);
                txBuf[5] = (byte)Convert.ToInt32(id[0]);
                txBuf[6] = (byte)Convert.ToInt32(id[1]);
                txBuf[7] = (byte)Convert.ToInt32(id[2]);
                txBuf[8] = (byte)((Convert.ToInt32(id[3], 16)) >> 8);
                txBuf[9] = (byte)Convert.ToInt32(id[3], 16);
                txBuf[10] = (byte)((Convert.ToInt32(id[4])) >> 8);
                txBuf[11] = (byte)Convert.ToInt32(id[4]);
                txBuf[12] = 0x00;
                txBuf[13] = 0x00;
            }
            catch (Exception err)
            {
                throw (new Exception(err.Message));
            }

            //发送数据包
            tcpClient.Client.Send(txBuf, 14, SocketFlags.None);

            //接收数据包
            //先包长度
            int recv_length = 0;
            while (recv_length < 2)
            {
                int tmp_recv = 0;
                tmp_recv = tcpClient.Client.Receive(rxBuf, recv_length, 2 - recv_length, SocketFlags.None);
                if (tmp_recv == 0)
                {
                    throw (new Exception(Language.GetString("远程主机积极拒绝。", "Connection disconnected.")));
                }
                else
                {
                    recv_length += tmp_recv;
                }
            }
            //再包体
            int DataLength = (rxBuf[0] << 8) + rxBuf[1];
            recv_length = 0;
            while (recv_length < DataLength)
            {
                int tmp_recv = 0;
                tmp_recv = tcpClient.Client.Receive(rxBuf, 2 + recv_length, DataLength - recv_length, SocketFlags.None);
                if (tmp_recv == 0)
                {
                    throw (new Exception(Language.GetString("远程主机积极拒绝。", "Connection disconnected.")));
                }
                else
                {
                    recv_length += tmp_recv;
                }
            }

            // Same reply handling as the other FindDevice: DeviceInfo changes only on status 0,
            // and each failure code has its own message.
            switch (rxBuf[2])
            {
                case 0://成功
                    DeviceInfo.type = rxBuf[3];
                    DeviceInfo.serial = rxBuf[4];
                    DeviceInfo.model = rxBuf[5];
                    DeviceInfo.net = Byte2Word(rxBuf[6], rxBuf[7]);
                    DeviceInfo.station = Byte2Word(rxBuf[8], rxBuf[9]);
                    DeviceInfo.commNo = rxBuf[10];
                    break;
                case 1://其他
                    throw (new Exception("Default error."));
                case 2://非法的端口
                    throw (new Exception("Illegal commNo."));
                case 3://不匹配
                    throw (new Exception("Can't find the commNo."));
                case 4://超时
                    throw (new Exception("Find timeout."));
                default:
                    throw (new Exception("Default error."));
            }
        }

        /// <summary>
        /// 查找设备
        /// </summary>
        /// <param name="_commuPort">"COMx"或设备类型数值</param>
        /// <param name="_id">id003000009180</param>
        public void FindDevice(string _commuPort, string _id)
        {
            byte port;
            // Port names map to codes: "COMn" to n, the Ethernet aliases to 0x81, the remote
            // aliases to 0xF0, and the auto names or any unrecognised text to 0. Only some
            // comparisons lower-case the input. "Auto" matches the auto branch, while "AutoTry"
            // falls through to the final branch and also becomes 0.
            if (_commuPort.ToLower().StartsWith("com", StringComparison.Ordinal))
            {
                // Parsed outside any try, so "COM" alone throws FormatException and "COM300"
                // throws OverflowException directly, not the COMx error.
                port = Convert.ToByte(_commuPort.ToLower().Split('m')[1]);
            }
            else if (_commuPort.ToLower() == "ethernet" || _commuPort == "以太网" || _commuPort == "以太网口" || _commuPort == "网口")
            {
                port = 0x81;
            }
            else if (_commuPort.ToLower() == "remote" || _commuPort == "远程通信口")
            {
                port = 0xF0;
            }
            else if (_commuPort.ToLower() == "auto" || _commuPort == "autotry" || _commuPort == "自动查找")
            {
                port = 0;
            }
            else
            {
                port = 0;
            }

            FindDevice(port, _id);
            
        }



        /// <summary>
        /// 6：自动搜索设备
        /// 6：自动搜索XD设备
        /// 6：自动搜索融合设备
        /// </summary>
        /// <param name="_commuPort"></param>
        /// <param name="_dev"></param>
        public void FindDevice(string _commuPort, XNetDevice _dev)
        {

            // Model stays 0, and type and serial stay 0 unless the switch below sets them. An
            // XNetDevice value without a case therefore searches with all three zero.
            byte port;
            byte app_type=0;
            byte app_serial=0;
            byte app_model=0;
           
            //求端口
            if (_commuPort.ToLower().StartsWith("com", StringComparison.Ordinal))
            {
                // A bad COM number throws FormatException or OverflowException directly, as in the
                // string/id overload.
                port = Convert.ToByte(_commuPort.ToLower().Split('m')[1]);
            }
            else if (_commuPort.ToLower() == "ethernet" || _commuPort == "以太网"||_commuPort=="以太网口")
            {
                // Unlike the string/id overload, the short Ethernet alias "网口" is not listed here,
                // so it reaches the final branch and maps to 0.
                port = 0x81;
            }
            else if (_commuPort.ToLower() == "remote" || _commuPort == "远程通信口")
            {
                port = 0xF0;
            }
            else if (_commuPort.ToLower() == "auto" || _commuPort == "autotry" || _commuPort == "自动查找")
            {
                port = 0;
            }
            else
            {
                port = 0;
            }

            // Device kind sets the search fields. The first two cases give types 3 and 4 and
            // TouchWin gives type 5. The four box cases share type 0x14 with serial 1 to 4, so
            // XNetDevice.WBox searches type 0x14, serial 2, model 0.
            switch (_dev)
            {
                case XNetDevice.PLC_XD: app_type = 3; break;
                case XNetDevice.PLC_XE: app_type = 4; break;

                case XNetDevice.TouchWin: app_type = 5; break;

                case XNetDevice._4GBox: app_type = 0x14; app_serial = 1; break;
                case XNetDevice.WBox: app_type = 0x14; app_serial = 2; break;
                case XNetDevice.ABox: app_type = 0x14; app_serial = 3; break;
                case XNetDevice.COBox: app_type = 0x14; app_serial = 4; break;    
            }

            FindDevice(port, app_type, app_serial, app_model);
        }



        public void AdderLink(string _ipStr)
        {
            // Each dotted part is parsed into a ushort. Fewer than four parts throw
            // IndexOutOfRangeException, and non-numeric parts throw FormatException, both before
            // any frame is sent.
            ushort[] ipBytes = new ushort[4];
            string[] ipsStrs = _ipStr.Split('.');
            for (int i = 0; i < 4; i++)
            {
                ipBytes[i] = ushort.Parse(ipsStrs[i]);
            }

            // Binds the Ethernet port code 0x81 first. If that exchange throws, DeviceInfo keeps
            // its previous values.
            SetComPort((byte)0x81);

            DeviceInfo.net = (ushort)(((ipBytes[0]) << 8) | (ipBytes[1]));
            DeviceInfo.station = (ushort)(((ipBytes[2]) << 8) | (ipBytes[3]));

			// Type, serial and model become 0xFF, so ComNum and StartCom fall back to 10 ports
			// starting at 1.
			DeviceInfo.type = 0xFF;
            DeviceInfo.serial = 0xff;
            DeviceInfo.model = 0xff;
        }

        /// <summary>
        /// 需要在绑定通讯口为Ethernet的情况下使用
        /// </summary>
        /// <param name="_net">网络位</param>
        /// <param name="_station">工作站位</param>
        public void AdderLink(ushort _net, ushort _station)
        {
            // Port 0x81 is bound before net and station are stored, and type, serial and model are
            // then set to 0xFF as in the string overload.
            SetComPort((byte)0x81);

            DeviceInfo.net = _net;
            DeviceInfo.station = _station;
			DeviceInfo.type = 0xFF;
            DeviceInfo.serial = 0xff;
            DeviceInfo.model = 0xff;
        }


        public byte[] XmpScan(string _adapterIp, byte[] _mac)
        {
            // The request is 52 bytes: length 50, command 9 at index 2, the adapter address as
            // UTF-8 text from index 3, and the six MAC bytes at 23..28. The text has 20 bytes of
            // room before the MAC starts.
            byte[] XNetFrame = new byte[1024];
            // 65530 bytes. The reply body is read from index 2, so this is the room the whole
            // reply can take.
            byte[] Response = new byte[1024 * 64-6];
            Array.Clear(XNetFrame, 0, XNetFrame.Length);
            Array.Clear(Response, 0, Response.Length);

            // The lock is taken before the try, so each exit releases it once: the catch releases
            // and rethrows, and the normal path releases after the try.
            sema.WaitOne();
            try
            {
                XNetFrame[0] = 0x00;
                // Length 50 covers everything after the header in the 52 bytes sent.
                XNetFrame[1] = 50;

                byte[] ipBytes_big = System.Text.Encoding.UTF8.GetBytes(_adapterIp);
                Array.Copy(ipBytes_big, 0, XNetFrame, 3, ipBytes_big.Length);

                // _mac needs at least six bytes. A shorter array throws inside the try, and the
                // catch releases the semaphore.
                for (int i = 0; i < 6; i++)
                {
                    XNetFrame[23 + i] = _mac[i];
                }


                //XNetHeader部分

                XNetFrame[2] = 9;

                //发送数据包
                tcpClient.Client.Send(XNetFrame, 52, SocketFlags.None);

                //接收数据包，先长度
                int recv_length = 0;
                while (recv_length < 2)
                {
                    int tmp_recv = 0;
                    tmp_recv = tcpClient.Client.Receive(Response, recv_length, 2 - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("远程主机积极拒绝。", "Connection disconnected.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }

                int DataLength = (Response[0] << 8) + Response[1];
                recv_length = 0;
                while (recv_length < DataLength)
                {
                    int tmp_recv = 0;
                    tmp_recv = tcpClient.Client.Receive(Response, 2 + recv_length, DataLength - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("远程主机积极拒绝。", "Connection disconnected.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }



            }
            catch (Exception e)
            {
                sema.Release();
                throw (new Exception(e.Message));
            }

            // Released before the status is checked, so a nonzero status throws without holding
            // the lock.
            sema.Release();

            switch (Response[2])
            {
                case 0:
                    // Returns the whole reply buffer, length header and status byte included,
                    // zero-padded to 65530 bytes. The caller finds the body length in bytes 0 and
                    // 1.
                    return Response;
                default: throw (new Exception("Write error:" + Response[2]));
            }

        }

        /// <summary>
        /// 向设备写入配置或参数
        /// </summary>
        /// <param name="_deviceCommNo">写入变量的第几个通讯口配置(程序初始化时绑定的端口)，GPRS等只有1个通讯口</param>
        /// <param name="_data">配置或参数内容</param>
        /// <param name="_datalen">内容长度，小于4096</param>
        public void WriteConfig(byte _type, byte _deviceCommNo, byte[] _data, int _datalen)
        {
            // Frame layout: length at 0..1, the value 1 at index 2, net and station at 3..6, 0x01
            // (write) at 7 and _type at 8. For type 1 the port number is at 9 and data starts at
            // 10; for other types data starts at 9.
            byte[] XNetFrame = new byte[1024 * 64-6];
            byte[] Response = new byte[200];
            Array.Clear(XNetFrame, 0, XNetFrame.Length);
            Array.Clear(Response, 0, Response.Length);

            // Held from the first send to the last received byte so no other exchange interleaves
            // on the socket.
            sema.WaitOne();
            try
            {


                XNetFrame[2] = 1;


                //XNetHeader部分
                XNetFrame[3] = (byte)(DeviceInfo.net >> 8);
                XNetFrame[4] = (byte)DeviceInfo.net;
                XNetFrame[5] = (byte)(DeviceInfo.station >> 8);
                XNetFrame[6] = (byte)DeviceInfo.station;


                XNetFrame[7] = 0x01;//写配置命令

                XNetFrame[8] = _type;


                // Type 1 with 100 data bytes sends 110 bytes with length field 108 (00 6C). Any
                // other type with 100 bytes sends 109 bytes with length 107.
                if (_type == 1)
                {

                    XNetFrame[9] = _deviceCommNo;


                    // _data must hold at least _datalen bytes. The copy runs inside the try, so a
                    // short array throws and the lock is still released.
                    Array.Copy(_data, 0, XNetFrame, 10, _datalen);


                    XNetFrame[0] = (byte)((_datalen + 10 - 2) >> 8);
                    XNetFrame[1] = (byte)(_datalen + 10 - 2);


                    //发送数据包
                    tcpClient.Client.Send(XNetFrame, _datalen + 10, SocketFlags.None);
                }
                else
                {
                    XNetFrame[0] = (byte)((_datalen + 9 - 2) >> 8);
                    XNetFrame[1] = (byte)(_datalen + 9 - 2);
                    Array.Copy(_data, 0, XNetFrame, 9, _datalen);

                    //发送数据包
                    tcpClient.Client.Send(XNetFrame, _datalen + 9, SocketFlags.None);

                }

                //接收数据包，先长度
                int recv_length = 0;
                while (recv_length < 2)
                {
                    int tmp_recv = 0;
                    tmp_recv = tcpClient.Client.Receive(Response, recv_length, 2 - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("远程主机积极拒绝。", "Connection disconnected.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }

                // The reply body goes into Response from index 2 and must fit the 200-byte buffer.
                // Response[2] is the status.
                int DataLength = (Response[0] << 8) + Response[1];
                recv_length = 0;
                while (recv_length < DataLength)
                {
                    int tmp_recv = 0;
                    tmp_recv = tcpClient.Client.Receive(Response, 2 + recv_length, DataLength - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("远程主机积极拒绝。", "Connection disconnected.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }



            }
            catch (Exception e)
            {
                sema.Release();
                throw (new Exception(e.Message));
            }

            sema.Release();

            // Status 0 returns. Any other value is thrown as "Write error:" followed by the code.
            switch (Response[2])
            {
                case 0:

                    return;
                default: throw (new Exception("Write error:" + Response[2]));
            }

        }

        /// <summary>
        /// 读取设备配置或参数
        /// </summary>
        /// <param name="_deviceCommNo">读取变量的第几个通讯口的配置参数(程序初始化时绑定的端口)，GPRS等只有1个通讯口</param>
        /// <returns>常见错误码(string):
        /// 0：成功
        /// 1：mmffile.cfg文件中找不到需要写入的参数的编号
        /// 2：发送端发起的写操作突然停止
        /// 3：内置的ROM文件的标记错误
        /// 4：要写入的文件太大（最大为4096）
        /// 5：用户程序运行中，不允许写配置
        /// 65535：用户在xnetdemo程序中输入的命令行参数格式错误 </returns>
        public byte[] ReadConfig(byte _type, byte _deviceCommNo)
        {
            // Request of at most 10 bytes: the value 1 at index 2, net and station, 0x00 (read) at
            // 7, type at 8, and the port at 9 for type 1 only.
            byte[] XNetFrame = new byte[200];
            // The reply body is read from index 2, so this buffer limits the whole reply.
            byte[] Response = new byte[65530];
            
            Array.Clear(XNetFrame, 0, XNetFrame.Length);
            Array.Clear(Response, 0, Response.Length);

            int DataLength = 0;
            sema.WaitOne();
            try
            {
                //包长

                XNetFrame[2] = 0x1;

                //XNetHeader部分
                XNetFrame[3] = (byte)(DeviceInfo.net >> 8);
                XNetFrame[4] = (byte)DeviceInfo.net;
                XNetFrame[5] = (byte)(DeviceInfo.station >> 8);
                XNetFrame[6] = (byte)DeviceInfo.station;

                                        //XNetData
                XNetFrame[7] = 0x00;//读配置命令

                XNetFrame[8] = _type;

                // Type 1 adds the port number at 9, giving a 10-byte request with length 8. Other
                // types send 9 bytes with length 7.
                if (_type == 1)
                {
                    XNetFrame[9] = _deviceCommNo;

                    XNetFrame[0] = 0x00;
                    XNetFrame[1] = 8;
                    //发送数据包
                    tcpClient.Client.Send(XNetFrame, 10, SocketFlags.None);
                }
                else
                {
                    XNetFrame[0] = 0x00;
                    XNetFrame[1] = 7;
                    //发送数据包
                    tcpClient.Client.Send(XNetFrame, 9, SocketFlags.None);
                }


                //接收数据包，先长度
                int recv_length = 0;
                while (recv_length < 2)
                {
                    int tmp_recv = 0;
                    tmp_recv = tcpClient.Client.Receive(Response, recv_length, 2 - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("远程主机积极拒绝。", "Connection disconnected.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }

                // Declared outside the try so the copy after the switch knows how many body bytes
                // arrived.
                DataLength = (Response[0] << 8) + Response[1];
                recv_length = 0;
                while (recv_length < DataLength)
                {
                    int tmp_recv = 0;
                    tmp_recv = tcpClient.Client.Receive(Response, 2+recv_length, DataLength - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("远程主机积极拒绝。", "Connection disconnected.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }

            }
            catch (Exception e)
            {
                sema.Release();
                throw (new Exception(e.Message));
            }
            sema.Release();

            // A nonzero status is thrown as "Read error:" followed by the code.
            switch (Response[2])
            {
                case 0:

                    byte[] tmpResponse = new byte[65530];
                    Array.Clear(tmpResponse, 0, tmpResponse.Length);

                    // The body minus its status byte goes to the front of a fresh 65530-byte
                    // buffer. A body length of 101 gives 100 data bytes at 0..99 followed by
                    // zeros, so the returned array does not show the data length.
                    Array.Copy(Response, 3, tmpResponse, 0, DataLength - 1);

                    return tmpResponse;
                default: throw (new Exception("Read error:" + Response[2]));
            }


        }

        /// <summary>
        /// 向设备写入配置或参数
        /// </summary>
        /// <param name="_deviceCommNo">写入变量的第几个通讯口配置(程序初始化时绑定的端口)，GPRS等只有1个通讯口</param>
        /// <param name="_data">配置或参数内容</param>
        /// <param name="_datalen">内容长度，小于4096</param>
        public void WriteConfig_Remote(string _id, byte _type, byte _deviceCommNo, byte[] _data, int _datalen)
        {
            byte[] XNetFrame = new byte[1024 * 64-6];
            byte[] Response = new byte[200];
            Array.Clear(XNetFrame, 0, XNetFrame.Length);
            Array.Clear(Response, 0, Response.Length);


            // Command 0x21 marks the remote form. The id block fills 3..12, and every WriteConfig
            // field moves up by 10.
            XNetFrame[2] = 0x21;
            // The id is parsed before the lock is taken, so a bad id throws "id error" without
            // touching the semaphore. Here Substring runs inside the try, so a short id ends in
            // that error too.
            try
            {
                string[] id = { _id.Substring(0, 3), _id.Substring(3, 3), _id.Substring(6, 3), _id.Substring(9, 4), _id.Substring(13, 4) };
                XNetFrame[3] = (byte)(Convert.ToInt32(id[0]) >> 8);
                XNetFrame[4] = (byte)Convert.ToInt32(id[0]);
                XNetFrame[5] = (byte)Convert.ToInt32(id[1]);
                XNetFrame[6] = (byte)Convert.ToInt32(id[2]);
                XNetFrame[7] = (byte)((Convert.ToInt32(id[3], 16)) >> 8);
                XNetFrame[8] = (byte)Convert.ToInt32(id[3], 16);
                XNetFrame[9] = (byte)((Convert.ToInt32(id[4])) >> 8);
                XNetFrame[10] = (byte)Convert.ToInt32(id[4]);
                XNetFrame[11] = 0x00;
                XNetFrame[12] = 0x00;
            }
            catch (Exception e)
            {
                throw (new Exception("id error :" + e.Message));
            }


            // The lock covers only the part that touches the socket; id parsing above cannot leave
            // it held.
            sema.WaitOne();
            try
            {

                
                //包长



                //XNetHeader部分
                XNetFrame[13] = (byte)(DeviceInfo.net >> 8);
                XNetFrame[14] = (byte)DeviceInfo.net;
                XNetFrame[15] = (byte)(DeviceInfo.station >> 8);
                XNetFrame[16] = (byte)DeviceInfo.station;


                XNetFrame[17] = 0x01;//写配置命令

                XNetFrame[18] = _type;


                // Type 1 with 100 data bytes sends 120 bytes with length field 118. Other types
                // send 119 bytes with length 117.
                if (_type == 1)
                {

                    XNetFrame[19] = _deviceCommNo;


                    Array.Copy(_data, 0, XNetFrame, 20, _datalen);


                    XNetFrame[0] = (byte)((_datalen + 20 - 2) >> 8);
                    XNetFrame[1] = (byte)(_datalen + 20 - 2);


                    //发送数据包
                    tcpClient.Client.Send(XNetFrame, _datalen + 20, SocketFlags.None);
                }
                else
                {
                    XNetFrame[0] = (byte)((_datalen + 19 - 2) >> 8);
                    XNetFrame[1] = (byte)(_datalen + 19 - 2);
                    Array.Copy(_data, 0, XNetFrame, 19, _datalen);

                    //发送数据包
                    tcpClient.Client.Send(XNetFrame, _datalen + 19, SocketFlags.None);

                }

                //接收数据包，先长度
                int recv_length = 0;
                while (recv_length < 2)
                {
                    int tmp_recv = 0;
                    tmp_recv = tcpClient.Client.Receive(Response, recv_length, 2 - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("远程主机积极拒绝。", "Connection disconnected.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }

                int DataLength = (Response[0] << 8) + Response[1];
                recv_length = 0;
                while (recv_length < DataLength)
                {
                    int tmp_recv = 0;
                    tmp_recv = tcpClient.Client.Receive(Response, 2 + recv_length, DataLength - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("远程主机积极拒绝。", "Connection disconnected.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }



            }
            catch (Exception e)
            {
                sema.Release();
                throw (new Exception(e.Message));
            }

            sema.Release();

            // Same status handling as WriteConfig, with the reply status at Response[2].
            switch (Response[2])
            {
                case 0:

                    return;
                default: throw (new Exception("Write error:" + Response[2]));
            }

        }

        /// <summary>
        /// 读取设备配置或参数
        /// </summary>
        /// <param name="_deviceCommNo">读取变量的第几个通讯口的配置参数(程序初始化时绑定的端口)，GPRS等只有1个通讯口</param>
        /// <returns>常见错误码(string):
        /// 0：成功
        /// 1：mmffile.cfg文件中找不到需要写入的参数的编号
        /// 2：发送端发起的写操作突然停止
        /// 3：内置的ROM文件的标记错误
        /// 4：要写入的文件太大（最大为4096）
        /// 5：用户程序运行中，不允许写配置
        /// 65535：用户在xnetdemo程序中输入的命令行参数格式错误 </returns>
        public byte[] ReadConfig_Remote(string _id, byte _type, byte _deviceCommNo)
        {
            byte[] XNetFrame = new byte[200];
            byte[] Response = new byte[65530];
            
            Array.Clear(XNetFrame, 0, XNetFrame.Length);
            Array.Clear(Response, 0, Response.Length);



            // Remote read: command 0x21, id at 3..12, net and station at 13..16, 0x00 (read) at
            // 17, type at 18, and the port at 19 for type 1.
            XNetFrame[2] = 0x21;
            try
            {
                string[] id = { _id.Substring(0, 3), _id.Substring(3, 3), _id.Substring(6, 3), _id.Substring(9, 4), _id.Substring(13, 4) };
                XNetFrame[3] = (byte)(Convert.ToInt32(id[0]) >> 8);
                XNetFrame[4] = (byte)Convert.ToInt32(id[0]);
                XNetFrame[5] = (byte)Convert.ToInt32(id[1]);
                XNetFrame[6] = (byte)Convert.ToInt32(id[2]);
                XNetFrame[7] = (byte)((Convert.ToInt32(id[3], 16)) >> 8);
                XNetFrame[8] = (byte)Convert.ToInt32(id[3], 16);
                XNetFrame[9] = (byte)((Convert.ToInt32(id[4])) >> 8);
                XNetFrame[10] = (byte)Convert.ToInt32(id[4]);
                XNetFrame[11] = 0x00;
                XNetFrame[12] = 0x00;
            }
            catch (Exception e)
            {
                throw (new Exception("id error :" + e.Message));
            }

            // Kept outside the locked block so the copy after the switch can use it.
            int DataLength = 0;
            sema.WaitOne();
            try
            {

                //包长

                XNetFrame[13] = (byte)(DeviceInfo.net >> 8);
                XNetFrame[14] = (byte)DeviceInfo.net;
                XNetFrame[15] = (byte)(DeviceInfo.station >> 8);
                XNetFrame[16] = (byte)DeviceInfo.station;

                //XNetData
                
                XNetFrame[17] = 0x00;//读配置命令

                XNetFrame[18] = _type;

                // Type 1 sends 20 bytes with length 18; other types send 19 bytes with length 17,
                // ten more than ReadConfig.
                if (_type == 1)
                {
                    XNetFrame[19] = _deviceCommNo;

                    XNetFrame[0] = 0x00;
                    XNetFrame[1] = 18;
                    //发送数据包
                    tcpClient.Client.Send(XNetFrame, 20, SocketFlags.None);
                }
                else
                {
                    XNetFrame[0] = 0x00;
                    XNetFrame[1] = 17;
                    //发送数据包
                    tcpClient.Client.Send(XNetFrame, 19, SocketFlags.None);
                }


                //接收数据包，先长度
                int recv_length = 0;
                while (recv_length < 2)
                {
                    int tmp_recv = 0;
                    tmp_recv = tcpClient.Client.Receive(Response, recv_length, 2 - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("远程主机积极拒绝。", "Connection disconnected.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }

                DataLength = (Response[0] << 8) + Response[1];
                recv_length = 0;
                while (recv_length < DataLength)
                {
                    int tmp_recv = 0;
                    tmp_recv = tcpClient.Client.Receive(Response, 2 + recv_length, DataLength - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("远程主机积极拒绝。", "Connection disconnected.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }

            }
            catch (Exception e)
            {
                sema.Release();
                throw (new Exception(e.Message));
            }
            sema.Release();

            switch (Response[2])
            {
                case 0:

                    byte[] tmpResponse = new byte[65530];
                    Array.Clear(tmpResponse, 0, tmpResponse.Length);

                    // Same result shape as ReadConfig: the body without its status byte,
                    // zero-padded to 65530 bytes.
                    Array.Copy(Response, 3, tmpResponse, 0, DataLength - 1);

                    return tmpResponse;
                default: throw (new Exception("Read error:" + Response[2]));
            }


        }

        /// <summary>
        /// 读XD系列寄存器
        /// </summary>
        /// <param name="_regType">寄存器种类</param>
        /// <param name="_offSet">偏移地址</param>
        /// <param name="_regs">输出寄存器，len：max=500</param>
        public void ReadRegs(XNetRegs _regType, uint _offSet, ushort[] _regs)
        {
            // The array's length sets how many registers are requested, and the array receives the
            // values. A length of zero is allowed and requests none.
            int regnum = _regs.Length;
            //用于接收响应
            byte[] Response = new byte[2];
            // Reply body buffer, with the status at index 0 and register data from index 1. 65535
            // bytes covers the largest body the 16-bit length field can announce.
            byte[] tmpBuf = new byte[65535];

            // The limit is PacketMaxLength, 20000 registers or 40000 data bytes.
            if (regnum > PacketMaxLength)
            {
                throw (new Exception(Language.GetString("每次读取寄存器个数不能超过20000个。", "You can read no more than 20000 regs once.")));
            }

            byte[] XNetFrame = new byte[24];

            // The request is a fixed 14 bytes, so the length field is 12.
            int DataLength = 14 - 2;

            XNetFrame[0] = (byte)(DataLength >> 8);
            XNetFrame[1] = (byte)DataLength;

            #region Read Sys or IO Registers

            //包长

            //XNetHeader部分
            XNetFrame[2] = 0x02;

            // Net and station, high byte first, taken from DeviceInfo as it is at call time.
            XNetFrame[3] = (byte)(DeviceInfo.net >> 8);
            XNetFrame[4] = (byte)DeviceInfo.net;
            XNetFrame[5] = (byte)(DeviceInfo.station >> 8);
            XNetFrame[6] = (byte)DeviceInfo.station;

            XNetFrame[7] = 0x01;//读寄存器命令

            XNetFrame[8] = (byte)_regType;


            // The offset goes out as three big-endian bytes and bits above 23 are dropped, so
            // 0x01234567 is sent as 23 45 67.
            XNetFrame[9] = (byte)(_offSet >> 16);
            XNetFrame[10] = (byte)(_offSet >> 8);
            XNetFrame[11] = (byte)(_offSet);

            // The count goes out as two big-endian bytes: 300 registers give 01 2C.
            XNetFrame[12] = (byte)(regnum >> 8);
            XNetFrame[13] = (byte)regnum;

            // The frame is fully built before the lock is taken, so the lock covers only the
            // socket exchange.
            sema.WaitOne();
            try
            {
                //发送数据包
                tcpClient.Client.Send(XNetFrame, 14, SocketFlags.None);

                int recv_length = 0;
                while (recv_length < 2)
                {
                    int tmp_recv = 0;
                    tmp_recv = tcpClient.Client.Receive(Response, recv_length, 2 - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("读取寄存器失败,tcpClient recv到0个字节", "Read regs error,tcpClient recv 0 bytes.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }

                int len = Response[0] << 8;
                len += Response[1];

                recv_length = 0;
                while (recv_length < len)
                {
                    int tmp_recv = 0;
                    // Unlike the configuration calls, the body is read into tmpBuf from index 0,
                    // so the status is tmpBuf[0] and not index 2.
                    tmp_recv = tcpClient.Client.Receive(tmpBuf, recv_length, len - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("读取寄存器失败,tcpClient recv到0个字节", "Read regs error,tcpClient recv 0 bytes.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }
            }
            catch (Exception e)
            {
                sema.Release();
                throw (new Exception(e.Message));
            }
            sema.Release();
            #endregion

            //对数据包分析
            if (tmpBuf[0] == 0)
            {
                // Values are decoded from just after the status byte, two bytes each with the low
                // byte first, into the caller's array.
                BufToRegs(tmpBuf, 1, _regs, regnum);
            }
            else
            {
                // The status check runs after the lock is released. A nonzero status puts its code
                // in the message.
                throw (new Exception(Language.GetString("读取寄存器失败，错误码" + tmpBuf[0], "Read regs error,Error code:" + tmpBuf[0])));
            }

        }

        /// <summary>
        /// 读远程XD系列寄存器
        /// 可支持HMI与XD(HMI)的全速链接，读速度与SetTimeOut(一秒最大500次)
        /// 使用触摸屏转发功能需要关闭防火墙，VC++6.0编译的程序也要关闭防火墙
        /// </summary>
        /// <param name="_id">"id003000009180"</param>
        /// <param name="_regType">寄存器种类</param>
        /// <param name="_offSet">偏移地址</param>
        /// <param name="_regs">输出寄存器，len：max=500</param>
        public void ReadRegs_Remote(string _id, XNetRegs _regType, uint _offSet, ushort[] _regs)
        {
            // Remote form of ReadRegs with the same limit and reply handling. Only the request
            // grows, by the ten-byte id block.
            int regnum = _regs.Length;

            //用于接收响应
            byte[] Response = new byte[2];
            byte[] tmpBuf = new byte[65535];


            if (regnum > PacketMaxLength)
            {
                throw (new Exception(Language.GetString("每次读取寄存器个数不能超过20000个。", "You can read no more than 20000 regs once.")));
            }

            byte[] XNetFrame = new byte[24];

            // The request is 24 bytes (length field 22): command 0x22, the id at 3..12, then the
            // ReadRegs fields moved up by 10.
            int DataLength = 24 - 2;

            XNetFrame[0] = (byte)(DataLength >> 8);
            XNetFrame[1] = (byte)DataLength;

            #region Read Sys or IO Registers

            //包长



            //XNetHeader部分
            XNetFrame[2] = 0x22;
            // Id errors, including a short id, throw here before the lock is taken.
            try
            {
                string[] id = { _id.Substring(0, 3), _id.Substring(3, 3), _id.Substring(6, 3), _id.Substring(9, 4), _id.Substring(13, 4) };
                XNetFrame[3] = (byte)(Convert.ToInt32(id[0]) >> 8);
                XNetFrame[4] = (byte)Convert.ToInt32(id[0]);
                XNetFrame[5] = (byte)Convert.ToInt32(id[1]);
                XNetFrame[6] = (byte)Convert.ToInt32(id[2]);
                XNetFrame[7] = (byte)((Convert.ToInt32(id[3], 16)) >> 8);
                XNetFrame[8] = (byte)Convert.ToInt32(id[3], 16);
                XNetFrame[9] = (byte)((Convert.ToInt32(id[4])) >> 8);
                XNetFrame[10] = (byte)Convert.ToInt32(id[4]);
                XNetFrame[11] = 0x00;
                XNetFrame[12] = 0x00;
            }
            catch (Exception e)
            {
                throw (new Exception("id error :" + e.Message));
            }

            // Net and station at 13..16, right after the id block.
            XNetFrame[13] = (byte)(DeviceInfo.net >> 8);
            XNetFrame[14] = (byte)DeviceInfo.net;
            XNetFrame[15] = (byte)(DeviceInfo.station >> 8);
            XNetFrame[16] = (byte)DeviceInfo.station;



            XNetFrame[17] = 0x01;//读寄存器命令

            XNetFrame[18] = (byte)_regType;


            // Offset at 19..21 and count at 22..23, with the same big-endian truncation as
            // ReadRegs.
            XNetFrame[19] = (byte)(_offSet >> 16);
            XNetFrame[20] = (byte)(_offSet >> 8);
            XNetFrame[21] = (byte)(_offSet);

            XNetFrame[22] = (byte)(regnum >> 8);
            XNetFrame[23] = (byte)regnum;

            // From here on the method matches ReadRegs: one locked send, then length and body into
            // tmpBuf.
            sema.WaitOne();
            try
            {
                //发送数据包
                tcpClient.Client.Send(XNetFrame, 24, SocketFlags.None);

                int recv_length = 0;
                while (recv_length < 2)
                {
                    int tmp_recv = 0;
                    tmp_recv = tcpClient.Client.Receive(Response, recv_length, 2 - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("读取寄存器失败,tcpClient recv到0个字节", "Read regs error,tcpClient recv 0 bytes.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }

                int len = Response[0] << 8;
                len += Response[1];

                recv_length = 0;
                while (recv_length < len)
                {
                    int tmp_recv = 0;
                    // The body goes into tmpBuf from index 0, so the status is tmpBuf[0] and the
                    // values start at 1.
                    tmp_recv = tcpClient.Client.Receive(tmpBuf, recv_length, len - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("读取寄存器失败,tcpClient recv到0个字节", "Read regs error,tcpClient recv 0 bytes.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }
            }
            catch (Exception e)
            {
                sema.Release();
                throw (new Exception(e.Message));
            }
            sema.Release();
            #endregion


            //对数据包分析
            if (tmpBuf[0] == 0)
            {
                BufToRegs(tmpBuf, 1, _regs, regnum);
            }
            else
            {
                throw (new Exception(Language.GetString("读取寄存器失败，错误码" + tmpBuf[0], "Read regs error,Error code:" + tmpBuf[0])));
            }

        }


        /// <summary>
        /// 写XD系列寄存器
        /// </summary>
        /// <param name="_regType">寄存器种类</param>
        /// <param name="_offSet">偏移地址</param>
        /// <param name="_regs">要写入的值，len：max=500</param>
        public void WriteRegs(XNetRegs _regType, uint _offSet, ushort[] _regs)
        {
            int regnum = _regs.Length;

            // The frame is 14 header bytes plus two per register. 3 registers give 20 bytes and a
            // length field of 18; 20000 registers give 40014 bytes, within the 65536-byte frame.
            int FullPacketLen = 0, DataLength;
            byte[] XNetFrame = new byte[65536];
            //用于接收响应
            byte[] Response = new byte[2];
            byte[] tmpBuf = new byte[9000];


            if (regnum > PacketMaxLength)
            {
                throw (new Exception(Language.GetString("每次读取寄存器个数不能超过20000个。", "You can read no more than 20000 regs once.")));
            }
            //计算buf长度
            FullPacketLen = regnum * 2 + 14;
            //计算QMCMD长度
            DataLength = FullPacketLen - 2;

            //包长度
            XNetFrame[0] = (byte)(DataLength >> 8);
            XNetFrame[1] = (byte)(DataLength);

            #region Write Sys or IO Registers

            //XNetHeader部分
            XNetFrame[2] = 0x02;

            XNetFrame[3] = (byte)(DeviceInfo.net >> 8);
            XNetFrame[4] = (byte)DeviceInfo.net;
            XNetFrame[5] = (byte)(DeviceInfo.station >> 8);
            XNetFrame[6] = (byte)DeviceInfo.station;


            // 0x81 is the write command. ReadRegs uses 0x01 with the same header fields.
            XNetFrame[7] = 0x81;//写寄存器命令

            XNetFrame[8] = (byte)_regType;

            XNetFrame[9] = (byte)(_offSet >> 16);
            XNetFrame[10] = (byte)(_offSet >> 8);
            XNetFrame[11] = (byte)_offSet;

            XNetFrame[12] = (byte)(regnum >> 8);
            XNetFrame[13] = (byte)(regnum);

            //XNetData
            RegsToBuf(_regs, XNetFrame, 14, regnum);

            // The frame, values included, is built before the lock is taken.
            sema.WaitOne();

            // Declared before the try and reused by both the header loop and the body loop.
            int recv_length = 0;
            try
            {

                //发送数据包
                tcpClient.Client.Send(XNetFrame, FullPacketLen, SocketFlags.None);


                while (recv_length < 2)
                {
                    int tmp_recv = 0;
                    tmp_recv = tcpClient.Client.Receive(Response, recv_length, 2 - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("写寄存器失败,tcpClient recv到0个字节", "Write regs error,tcpClient recv 0 bytes.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }

                int len = Response[0] << 8;
                len += Response[1];

                recv_length = 0;
                while (recv_length < len)
                {
                    int tmp_recv = 0;
                    // The reply body goes into the 9000-byte tmpBuf from index 0, and only its
                    // status byte is examined.
                    tmp_recv = tcpClient.Client.Receive(tmpBuf, recv_length, len - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("读取寄存器失败,tcpClient recv到0个字节", "Read regs error,tcpClient recv 0 bytes.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }
            }
            catch (Exception e)
            {
                sema.Release();
                throw (new Exception(e.Message));
            }
            sema.Release();
            #endregion

            //对数据包分析
            switch (tmpBuf[0])
            {
                // Status 0 means the device took the values. Anything else is thrown as "Write
                // error:" followed by the code.
                case 0:

                    return;
                default: throw (new Exception("Write error:" + tmpBuf[0]));
            }

        }

        /// <summary>
        /// 写远程XD系列寄存器
        /// </summary>
        /// <param name="_id">"id003000009180"</param>
        /// <param name="_regType">寄存器种类</param>
        /// <param name="_offSet">偏移地址</param>
        /// <param name="_regs">要写入的值，len：max=500</param>
        public void WriteRegs_Remote(string _id, XNetRegs _regType, uint _offSet, ushort[] _regs)
        {
            int regnum = _regs.Length;

            // The remote frame is 24 header bytes plus two per register: 3 registers give 30 bytes
            // and a length field of 28.
            int FullPacketLen, DataLength;
            byte[] XNetFrame = new byte[65536];
            //用于接收响应
            byte[] Response = new byte[2];
            byte[] tmpBuf = new byte[9000];


            if (regnum > PacketMaxLength)
            {
                throw (new Exception(Language.GetString("每次读取寄存器个数不能超过20000个。", "You can read no more than 20000 regs once.")));
            }
            //计算buf长度
            FullPacketLen = regnum * 2 + 24;
            //计算QMCMD长度
            DataLength = FullPacketLen - 2;

            //包长度
            XNetFrame[0] = (byte)(DataLength >> 8);
            XNetFrame[1] = (byte)(DataLength);

            #region Write Sys or IO Registers

            //XNetHeader部分
            XNetFrame[2] = 0x22;
            // Command 0x22 and the id block at 3..12. A bad or short id throws before the lock is
            // taken.
            try
            {
                string[] id = { _id.Substring(0, 3), _id.Substring(3, 3), _id.Substring(6, 3), _id.Substring(9, 4), _id.Substring(13, 4) };
                XNetFrame[3] = (byte)(Convert.ToInt32(id[0]) >> 8);
                XNetFrame[4] = (byte)Convert.ToInt32(id[0]);
                XNetFrame[5] = (byte)Convert.ToInt32(id[1]);
                XNetFrame[6] = (byte)Convert.ToInt32(id[2]);
                XNetFrame[7] = (byte)((Convert.ToInt32(id[3], 16)) >> 8);
                XNetFrame[8] = (byte)Convert.ToInt32(id[3], 16);
                XNetFrame[9] = (byte)((Convert.ToInt32(id[4])) >> 8);
                XNetFrame[10] = (byte)Convert.ToInt32(id[4]);
                XNetFrame[11] = 0x00;
                XNetFrame[12] = 0x00;
            }
            catch (Exception e)
            {
                throw (new Exception("id error :" + e.Message));
            }

            // Header fields follow the id block: net and station at 13..16, 0x81 at 17, type at
            // 18, offset at 19..21, count at 22..23, values from 24.
            XNetFrame[13] = (byte)(DeviceInfo.net >> 8);
            XNetFrame[14] = (byte)DeviceInfo.net;
            XNetFrame[15] = (byte)(DeviceInfo.station >> 8);
            XNetFrame[16] = (byte)DeviceInfo.station;



            XNetFrame[17] = 0x81;//写寄存器命令

            XNetFrame[18] = (byte)_regType;

            XNetFrame[19] = (byte)(_offSet >> 16);
            XNetFrame[20] = (byte)(_offSet >> 8);
            XNetFrame[21] = (byte)_offSet;

            XNetFrame[22] = (byte)(regnum >> 8);
            XNetFrame[23] = (byte)(regnum);

            //XNetData
            RegsToBuf(_regs, XNetFrame, 24, regnum);

            // As in WriteRegs, the lock covers only the send and the reply.
            sema.WaitOne();

            int recv_length = 0;
            try
            {

                //发送数据包
                tcpClient.Client.Send(XNetFrame, FullPacketLen, SocketFlags.None);


                while (recv_length < 2)
                {
                    int tmp_recv = 0;
                    tmp_recv = tcpClient.Client.Receive(Response, recv_length, 2 - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("写寄存器失败,tcpClient recv到0个字节", "Write regs error,tcpClient recv 0 bytes.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }

                int len = Response[0] << 8;
                len += Response[1];

                recv_length = 0;
                while (recv_length < len)
                {
                    int tmp_recv = 0;
                    tmp_recv = tcpClient.Client.Receive(tmpBuf, recv_length, len - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("读取寄存器失败,tcpClient recv到0个字节", "Read regs error,tcpClient recv 0 bytes.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }
            }
            catch (Exception e)
            {
                sema.Release();
                throw (new Exception(e.Message));
            }
            sema.Release();
            #endregion

            //对数据包分析
            switch (tmpBuf[0])
            {
                case 0:

                    return;
                default: throw (new Exception("Write error:" + tmpBuf[0]));
            }

        }

        #region 私有函数

        #region regs

        /// <summary>
        /// Decodes _num little-endian 16-bit values from _buf starting at _bufStartIndex: bytes 34
        /// 12 become 0x1234. _regs must have at least _num slots.
        /// </summary>
        private void BufToRegs(byte[] _buf, int _bufStartIndex, ushort[] _regs, int _num)
        {
            for (int i = 0; i < _num; i++)
            {
                _regs[i] = (ushort)(_buf[_bufStartIndex + i * 2] + (_buf[_bufStartIndex + i * 2 + 1] << 8));
            }
        }

        /// <summary>
        /// Inverse of BufToRegs. 0x1234 is written as 34 12, low byte first, two bytes per value.
        /// </summary>
        private void RegsToBuf(ushort[] _regs, byte[] _buf, int _bufStartIndex, int _num)
        {
            for (int i = 0; i < _num; i++)
            {
                _buf[i * 2 + _bufStartIndex] = (byte)_regs[i];
                _buf[i * 2 + 1 + _bufStartIndex] = (byte)(_regs[i] >> 8);
            }
        }
        #endregion

        #region Coils



        /// <summary>
        /// 读XD系列线圈
        /// </summary>
        /// <param name="_coilType">线圈种类，2 is Y</param>
        /// <param name="_offSet">偏移地址</param>
        /// <param name="_coils">输出线圈，>0 is true;len：max=500</param>
        public void ReadCoils(XNetCoils _coilType, uint _offSet, ushort[] _coils)
        {
            // The array length is the coil count, at most 500 per call. The array receives one
            // value per coil.
            int coilnum = _coils.Length;
            //用于接收响应
            byte[] Response = new byte[2];
            // The reply body is read here from index 0. 500 coils need only 63 packed bytes after
            // the status and start-bit bytes.
            byte[] tmpBuf = new byte[9000];

            if (coilnum > 500)
            {
                throw (new Exception(Language.GetString("每次读取线圈个数不能超过500个。", "You can read no more than 500 coils once.")));
            }

            byte[] XNetFrame = new byte[24];

            int DataLength = 14 - 2;

            XNetFrame[0] = (byte)(DataLength >> 8);
            XNetFrame[1] = (byte)DataLength;

            #region Read Sys or IO Registers

            //包长

            //XNetHeader部分
            XNetFrame[2] = 0x02;

            XNetFrame[3] = (byte)(DeviceInfo.net >> 8);
            XNetFrame[4] = (byte)DeviceInfo.net;
            XNetFrame[5] = (byte)(DeviceInfo.station >> 8);
            XNetFrame[6] = (byte)DeviceInfo.station;

            // Same read command 0x01 and header layout as ReadRegs; only the type byte differs.
            XNetFrame[7] = 0x01;//读命令

            XNetFrame[8] = (byte)_coilType;


            XNetFrame[9] = (byte)(_offSet >> 16);
            XNetFrame[10] = (byte)(_offSet >> 8);
            XNetFrame[11] = (byte)(_offSet);

            XNetFrame[12] = (byte)(coilnum >> 8);
            XNetFrame[13] = (byte)coilnum;

            sema.WaitOne();
            try
            {
                //发送数据包
                tcpClient.Client.Send(XNetFrame, 14, SocketFlags.None);

                int recv_length = 0;
                while (recv_length < 2)
                {
                    int tmp_recv = 0;
                    tmp_recv = tcpClient.Client.Receive(Response, recv_length, 2 - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("读取线圈失败,tcpClient recv到0个字节", "Read coils error,tcpClient recv 0 bytes.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }

                int len = Response[0] << 8;
                len += Response[1];

                recv_length = 0;
                while (recv_length < len)
                {
                    int tmp_recv = 0;
                    tmp_recv = tcpClient.Client.Receive(tmpBuf, recv_length, len - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("读取线圈失败,tcpClient recv到0个字节", "Read coils error,tcpClient recv 0 bytes.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }

            }
            catch (Exception e)
            {
                sema.Release();
                throw (new Exception(e.Message));
            }
            sema.Release();
            #endregion

            //对数据包分析
            if (tmpBuf[0] == 0)
            {
                // Body layout: status at 0, a start-bit count at 1, packed bits from 2. BufToCoils
                // unpacks them into _coils.
                BufToCoils(tmpBuf, 2, tmpBuf[1], _coils, coilnum);
            }
            else
            {
                throw (new Exception(Language.GetString("读取线圈失败，错误码" + tmpBuf[0], "Read coils error,Error code:" + tmpBuf[0])));
            }

        }

		public void ReadCoils_Remote(string _id,XNetCoils _coilType, uint _offSet, ushort[] _coils)
		{
            // Remote form of ReadCoils, with the same 500-coil limit and reply handling. The
            // request is 24 bytes, with command 0x22 and the id block ahead of the header fields.
            int coilnum = _coils.Length;
            //用于接收响应
            byte[] Response = new byte[2];
            byte[] tmpBuf = new byte[9000];

            if (coilnum > 500)
            {
                throw (new Exception(Language.GetString("每次读取线圈个数不能超过500个。", "You can read no more than 500 coils once.")));
            }

            byte[] XNetFrame = new byte[24];

            int DataLength = 24 - 2;

            XNetFrame[0] = (byte)(DataLength >> 8);
            XNetFrame[1] = (byte)DataLength;

            #region Read Sys or IO Registers

            //包长



            //XNetHeader部分
            XNetFrame[2] = 0x22;
            try
            {
                string[] id = { _id.Substring(0, 3), _id.Substring(3, 3), _id.Substring(6, 3), _id.Substring(9, 4), _id.Substring(13, 4) };
                XNetFrame[3] = (byte)(Convert.ToInt32(id[0]) >> 8);
                XNetFrame[4] = (byte)Convert.ToInt32(id[0]);
                XNetFrame[5] = (byte)Convert.ToInt32(id[1]);
                XNetFrame[6] = (byte)Convert.ToInt32(id[2]);
                XNetFrame[7] = (byte)((Convert.ToInt32(id[3], 16)) >> 8);
                XNetFrame[8] = (byte)Convert.ToInt32(id[3], 16);
                XNetFrame[9] = (byte)((Convert.ToInt32(id[4])) >> 8);
                XNetFrame[10] = (byte)Convert.ToInt32(id[4]);
                XNetFrame[11] = 0x00;
                XNetFrame[12] = 0x00;
            }
            catch (Exception e)
            {
                throw (new Exception("id error :" + e.Message));
            }

            XNetFrame[13] = (byte)(DeviceInfo.net >> 8);
            XNetFrame[14] = (byte)DeviceInfo.net;
            XNetFrame[15] = (byte)(DeviceInfo.station >> 8);
            XNetFrame[16] = (byte)DeviceInfo.station;



            // Read command at 17, coil type at 18, offset at 19..21 and count at 22..23, each ten
            // places later than in ReadCoils.
            XNetFrame[17] = 0x01;//读命令

            XNetFrame[18] = (byte)_coilType;


            XNetFrame[19] = (byte)(_offSet >> 16);
            XNetFrame[20] = (byte)(_offSet >> 8);
            XNetFrame[21] = (byte)(_offSet);

            XNetFrame[22] = (byte)(coilnum >> 8);
            XNetFrame[23] = (byte)coilnum;

            sema.WaitOne();
            try
            {
                //发送数据包
                tcpClient.Client.Send(XNetFrame, 24, SocketFlags.None);

                int recv_length = 0;
                while (recv_length < 2)
                {
                    int tmp_recv = 0;
                    tmp_recv = tcpClient.Client.Receive(Response, recv_length, 2 - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("读取线圈失败,tcpClient recv到0个字节", "Read coils error,tcpClient recv 0 bytes.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }

                int len = Response[0] << 8;
                len += Response[1];

                recv_length = 0;
                while (recv_length < len)
                {
                    int tmp_recv = 0;
                    tmp_recv = tcpClient.Client.Receive(tmpBuf, recv_length, len - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("读取线圈失败,tcpClient recv到0个字节", "Read coils error,tcpClient recv 0 bytes.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }

            }
            catch (Exception e)
            {
                sema.Release();
                throw (new Exception(e.Message));
            }
            sema.Release();
            #endregion

            //对数据包分析
            if (tmpBuf[0] == 0)
            {
                // Same unpacking as ReadCoils: start-bit count at tmpBuf[1], bits from tmpBuf[2].
                BufToCoils(tmpBuf, 2, tmpBuf[1], _coils, coilnum);
            }
            else
            {
                throw (new Exception(Language.GetString("读取线圈失败，错误码" + tmpBuf[0], "Read coils error,Error code:" + tmpBuf[0])));
            }
		}


        /// <summary>
        /// 写XD系列线圈
        /// </summary>
        /// <param name="_coilType">线圈种类</param>
        /// <param name="_offSet">偏移地址</param>
        /// <param name="_coils">要写入的线圈，0 is false;len：max=500</param>
		public void WriteCoils(XNetCoils _coilType, uint _offSet, ushort[] _coils)
        {
            int coilnum = _coils.Length;
            int FullPacketLen, DataLength;
            // 1500 bytes. 500 coils pack into 63 bytes, plus 15 header bytes.
            byte[] XNetFrame = new byte[1500];
            //用于接收响应
            byte[] Response = new byte[2];
            byte[] tmpBuf = new byte[9000];
     
            if (coilnum > 500)
            {
                throw (new Exception(Language.GetString("每次读取寄存器个数不能超过500个。", "You can read no more than 500 regs once.")));
            }

            //计算buf长度
            if (coilnum % 8 == 0)
            {
                // Coils are packed eight per byte behind a 15-byte header. 16 coils give 2 + 15 =
                // 17 bytes, and 10 coils round up to 2 bytes and also give 17; both have a length
                // field of 15.
                FullPacketLen = coilnum / 8 + 15;
            }
            else
            {
                FullPacketLen = coilnum / 8 + 1 + 15;
            }
            
            //计算QMCMD长度
            DataLength = FullPacketLen - 2;

            //包长度
            XNetFrame[0] = (byte)(DataLength >> 8);
            XNetFrame[1] = (byte)(DataLength);

            #region Write Sys or IO Registers

            //XNetHeader部分
            XNetFrame[2] = 0x02;

            XNetFrame[3] = (byte)(DeviceInfo.net >> 8);
            XNetFrame[4] = (byte)DeviceInfo.net;
            XNetFrame[5] = (byte)(DeviceInfo.station >> 8);
            XNetFrame[6] = (byte)DeviceInfo.station;

            
            XNetFrame[7] = 0x81;//写命令

            XNetFrame[8] = (byte)_coilType;

            XNetFrame[9] = (byte)(_offSet >> 16);
            XNetFrame[10] = (byte)(_offSet >> 8);
            XNetFrame[11] = (byte)_offSet;

            XNetFrame[12] = (byte)(coilnum >> 8);
            XNetFrame[13] = (byte)(coilnum);
            // A start bit of 0 puts coil 0 at bit 0 of byte 15.
            XNetFrame[14] = 0;//起始位

            //XNetData
            CoilsToBuf(_coils, XNetFrame, 15, coilnum);

            // The packed frame is complete before the lock is taken.
            sema.WaitOne();

            int recv_length = 0;
            try
            {

                //发送数据包
                tcpClient.Client.Send(XNetFrame, FullPacketLen, SocketFlags.None);


                while (recv_length < 2)
                {
                    int tmp_recv = 0;
                    tmp_recv = tcpClient.Client.Receive(Response, recv_length, 2 - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("写寄存器失败,tcpClient recv到0个字节", "Write regs error,tcpClient recv 0 bytes.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }

                int len = Response[0] << 8;
                len += Response[1];

                recv_length = 0;
                while (recv_length < len)
                {
                    int tmp_recv = 0;
                    tmp_recv = tcpClient.Client.Receive(tmpBuf, recv_length, len - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("读取寄存器失败,tcpClient recv到0个字节", "Read regs error,tcpClient recv 0 bytes.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }
            }
            catch (Exception e)
            {
                sema.Release();
                throw (new Exception(e.Message));
            }
            sema.Release();
            #endregion

            //对数据包分析
            switch (tmpBuf[0])
            {
                // Status 0 returns. Any other value is thrown with its code.
                case 0:

                    return;
                default: throw (new Exception("Write error:" + tmpBuf[0]));
            }

        }
		/// <summary>
        /// 写远程XD系列线圈
        /// </summary>
        /// <param name="_id">"id003000009180"</param>
        /// <param name="_coilType">线圈种类</param>
        /// <param name="_offSet">偏移地址</param>
        /// <param name="_coils">要写入的线圈，0 is false;len：max=500</param>
		public void WriteCoils_Remote(string _id,XNetCoils _coilType, uint _offSet, ushort[] _coils)
		{
            int coilnum = _coils.Length;
            int FullPacketLen, DataLength;
            byte[] XNetFrame = new byte[1500];
            //用于接收响应
            byte[] Response = new byte[2];
            byte[] tmpBuf = new byte[9000];
     
            if (coilnum > 500)
            {
                throw (new Exception(Language.GetString("每次读取寄存器个数不能超过500个。", "You can read no more than 500 regs once.")));
            }

            //计算buf长度
            if (coilnum % 8 == 0)
            {
                // Ten more bytes than WriteCoils for the id block. 16 coils give 27 bytes with a
                // length field of 25.
                FullPacketLen = coilnum / 8 + 15+10;
            }
            else
            {
                FullPacketLen = coilnum / 8 + 1 + 15+10;
            }
            
            //计算QMCMD长度
            DataLength = FullPacketLen - 2;

            //包长度
            XNetFrame[0] = (byte)(DataLength >> 8);
            XNetFrame[1] = (byte)(DataLength);

            #region Write Sys or IO Registers

            //XNetHeader部分
			XNetFrame[2] = 0x22;
            try
            {
                string[] id = { _id.Substring(0, 3), _id.Substring(3, 3), _id.Substring(6, 3), _id.Substring(9, 4), _id.Substring(13, 4) };
                XNetFrame[3] = (byte)(Convert.ToInt32(id[0]) >> 8);
                XNetFrame[4] = (byte)Convert.ToInt32(id[0]);
                XNetFrame[5] = (byte)Convert.ToInt32(id[1]);
                XNetFrame[6] = (byte)Convert.ToInt32(id[2]);
                XNetFrame[7] = (byte)((Convert.ToInt32(id[3], 16)) >> 8);
                XNetFrame[8] = (byte)Convert.ToInt32(id[3], 16);
                XNetFrame[9] = (byte)((Convert.ToInt32(id[4])) >> 8);
                XNetFrame[10] = (byte)Convert.ToInt32(id[4]);
                XNetFrame[11] = 0x00;
                XNetFrame[12] = 0x00;
            }
            catch (Exception e)
            {
                throw (new Exception("id error :" + e.Message));
            }

            XNetFrame[13] = (byte)(DeviceInfo.net >> 8);
            XNetFrame[14] = (byte)DeviceInfo.net;
            XNetFrame[15] = (byte)(DeviceInfo.station >> 8);
            XNetFrame[16] = (byte)DeviceInfo.station;

            
            XNetFrame[17] = 0x81;//写命令

            XNetFrame[18] = (byte)_coilType;

            XNetFrame[19] = (byte)(_offSet >> 16);
            XNetFrame[20] = (byte)(_offSet >> 8);
            XNetFrame[21] = (byte)_offSet;

            XNetFrame[22] = (byte)(coilnum >> 8);
            XNetFrame[23] = (byte)(coilnum);
            // Start bit at 24 and packed coils from 25, both ten places later than in WriteCoils.
            XNetFrame[24] = 0;//起始位

            //XNetData
            CoilsToBuf(_coils, XNetFrame, 25, coilnum);

            sema.WaitOne();

            int recv_length = 0;
            try
            {

                //发送数据包
                tcpClient.Client.Send(XNetFrame, FullPacketLen, SocketFlags.None);


                while (recv_length < 2)
                {
                    int tmp_recv = 0;
                    tmp_recv = tcpClient.Client.Receive(Response, recv_length, 2 - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("写寄存器失败,tcpClient recv到0个字节", "Write regs error,tcpClient recv 0 bytes.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }

                int len = Response[0] << 8;
                len += Response[1];

                recv_length = 0;
                while (recv_length < len)
                {
                    int tmp_recv = 0;
                    tmp_recv = tcpClient.Client.Receive(tmpBuf, recv_length, len - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("读取寄存器失败,tcpClient recv到0个字节", "Read regs error,tcpClient recv 0 bytes.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }
            }
            catch (Exception e)
            {
                sema.Release();
                throw (new Exception(e.Message));
            }
            sema.Release();
            #endregion

            //对数据包分析
            switch (tmpBuf[0])
            {
                case 0:

                    return;
                default: throw (new Exception("Write error:" + tmpBuf[0]));
            }
		}
        #endregion

        #region Coil

        /// <summary>
        /// Index i reads bit i%8 of byte _bufStartIndex + i/8, lowest bit first. While _startBit is
        /// nonzero, the index is skipped, _startBit counts down, and that slot of _coils keeps its
        /// old value. With _startBit 2 and byte 0x0D, indexes 0 and 1 are skipped, and indexes 2
        /// and 3 both get 1.
        /// </summary>
        private void BufToCoils(byte[] _buf, int _bufStartIndex, byte _startBit, ushort[] _coils, int _num)
        {
            byte tmp = 0;
            for (int i = 0; i < _num; i++)
            {
                if (_startBit != 0)
                {
                    _startBit--;
                    continue;
                }

                // tmp is 0 or 1, so both branches store the bit value itself.
                tmp = (byte)((_buf[_bufStartIndex + i / 8] >> (i % 8)) & 0x01);
                if (tmp > 0)
                {
                    _coils[i] = tmp;
                }
                else
                {
                    _coils[i] = 0;
                }
            }
        }

        /// <summary>
        /// Packs _num coils eight per byte, lowest bit first, using only bit 0 of each value.
        /// {1,0,1,1} becomes 0x0D, and a value of 2 is packed as 0.
        /// </summary>
        private void CoilsToBuf(ushort[] _coils, byte[] _buf, int _bufStartIndex, int _num)
        {
            // Clears exactly the (num+7)/8 bytes the bits will occupy, because the loop only ORs
            // bits in. 10 coils clear 2 bytes.
            Array.Clear(_buf, _bufStartIndex, (_num + 7) / 8);

            byte tmp;
            for (int i = 0; i < _num; i++)
            {
                tmp = (byte)(_coils[i] & 0x01);

                _buf[_bufStartIndex + i / 8] |= (byte)(tmp << (i % 8));

            }


        }
        #endregion


        #endregion

        #region StreamObject

        /// <summary>
        /// 写流对象
        /// </summary>
        /// <param name="_soClass"></param>
        /// <param name="_soNo"></param>
        /// <param name="_soPublicInfo">不得长于32字节</param>
        /// <param name="_soPrivateInfo"></param>
        /// <param name="_objContent"></param>
        /// <param name="_fileName"></param>
        public void WriteStreamObject(byte _soClass, uint _soNo, byte[] _soPublicInfo, byte[] _soPrivateInfo, byte[] _objContent, string _fileName)
        {
            // Appends a two-byte CRC to the content, announces the total length with ApplyWrite,
            // then sends the bytes in chunks. 1000 content bytes are announced and sent as 1002.
            byte[] objContent=AddCRC16(_objContent);
            //申请写
            ApplyWrite(_soClass, _soNo, (uint)objContent.Length, _soPublicInfo, _soPrivateInfo);

            // Reached only if ApplyWrite got status 0, since it throws on any other status.
            SOWrite(_soClass, _soNo, objContent);

        }
        /// <summary>
        /// 申请写
        /// </summary>
        /// <param name="_soClass"></param>
        /// <param name="_soNo"></param>
        /// <param name="_objLength"></param>
        /// <param name="_soPublicInfo">不得长于32字节</param>
        /// <param name="_soPrivateInfo"></param>
        private void ApplyWrite(byte _soClass, uint _soNo, uint _objLength, byte[] _soPublicInfo, byte[] _soPrivateInfo)
        {
            // The public part must be exactly 32 bytes. The private part may be any length,
            // including empty.
            if (_soPublicInfo.Length != 32)
            {
                throw (new Exception(Language.GetString("流对象信息公共部分长度异常，必须为32字节。", "SO public info Length error(!=32byte).")));
            }
            // 56 fixed bytes plus the private info. 8 private bytes give a 64-byte frame with a
            // length field of 62.
            int FullPacketLen = 3 + 1 + 4 + 4 + 4 + 4 + 4 + 32 + _soPrivateInfo.Length;//包长度
            byte[] XNetFrame = new byte[FullPacketLen];
            //用于接收响应
            byte[] Response = new byte[2];
            byte[] tmpBuf = new byte[50];

            int DataLength = FullPacketLen - 2;//QMCMD长度


            XNetFrame[0] = (byte)(DataLength >> 8);
            XNetFrame[1] = (byte)DataLength;

            #region 申请写XD系列流对象

            //XNetHeader部分
            XNetFrame[2] = 0x03;

            XNetFrame[3] = (byte)(DeviceInfo.net >> 8);
            XNetFrame[4] = (byte)DeviceInfo.net;
            XNetFrame[5] = (byte)(DeviceInfo.station >> 8);
            XNetFrame[6] = (byte)DeviceInfo.station;


            XNetFrame[7] = 0x02;//申请写

            XNetFrame[8] = _soClass;

            // Object number as three big-endian bytes, with bits above 23 dropped.
            XNetFrame[9] = (byte)(_soNo >> 16);
            XNetFrame[10] = (byte)(_soNo >> 8);
            XNetFrame[11] = (byte)_soNo;

            XNetFrame[12] = (byte)0;
            XNetFrame[13] = (byte)0;
            XNetFrame[14] = (byte)0;
            XNetFrame[15] = (byte)0;//偏移量

            // The total length is sent twice, at 16..19 and again at 20..23, both big-endian.
            XNetFrame[16] = (byte)(_objLength >> 24);
            XNetFrame[17] = (byte)(_objLength >> 16);
            XNetFrame[18] = (byte)(_objLength >> 8);
            XNetFrame[19] = (byte)_objLength;

            XNetFrame[20] = (byte)(_objLength >> 24);
            XNetFrame[21] = (byte)(_objLength >> 16);
            XNetFrame[22] = (byte)(_objLength >> 8);
            XNetFrame[23] = (byte)_objLength;

            // Public info fills 24..55, and private info starts at 56.
            Array.Copy(_soPublicInfo, 0, XNetFrame, 24, _soPublicInfo.Length);
            Array.Copy(_soPrivateInfo, 0, XNetFrame, 24 + _soPublicInfo.Length, _soPrivateInfo.Length);

            // The lock covers the send and the reply only.
            sema.WaitOne();
            try
            { 
                //发送数据包
                tcpClient.Client.Send(XNetFrame, FullPacketLen, SocketFlags.None);


                int recv_length = 0;
                while (recv_length < 2)
                {
                    int tmp_recv = 0;
                    tmp_recv = tcpClient.Client.Receive(Response, recv_length, 2 - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("读失败,tcpClient recv到0个字节", "Read error,tcpClient recv 0 bytes.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }

                int len = Response[0] << 8;
                len += Response[1];

                recv_length = 0;
                while (recv_length < len)
                {
                    int tmp_recv = 0;
                    // The reply body goes into tmpBuf from index 0, with the status at index 0.
                    // The 50-byte buffer must hold the whole body.
                    tmp_recv = tcpClient.Client.Receive(tmpBuf, recv_length, len - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("读失败,tcpClient recv到0个字节", "Read error,tcpClient recv 0 bytes.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }
            }
            catch (Exception e)
            {
                sema.Release();
                throw (new Exception(e.Message));
            }
            sema.Release();
            #endregion

            //对数据包分析
            switch (tmpBuf[0])
            {
                // Status 0 continues to the chunked write. Codes 3, 4 and 5 have their own
                // messages; others are reported by number.
                case 0: break;
                case 3: throw (new Exception(Language.GetString("正在写流对象。 errcode：3", "Writing. errcode：3")));
                case 4: throw (new Exception(Language.GetString("正在读该流对象。 errcode：4", "Reading. errcode：4")));
                case 5: throw (new Exception(Language.GetString("流对象太大,内存不够.", "SO object out of value")));
                default: throw (new Exception(Language.GetString("申请写失败:", "Apply write error:") + tmpBuf[0]));
            }

        }

        /// <summary>
        /// 开始写位置流对象(备用函数)
        /// </summary>
        /// <param name="_fileName"></param>
        private void SOStartWrite(byte _soClass, uint _soNo, string _fileName)
        {
            byte[] tmpFileName = System.Text.Encoding.Default.GetBytes(_fileName);
            if (tmpFileName.Length >= 256)
            {
                throw (new Exception(Language.GetString("流对象文件名长度异常，必须小于256字节。", "SO file name length error(>=256byte).")));
            }

            int FullPacketLen = tmpFileName.Length + 17;
            int DataLength = FullPacketLen - 2;//QMCMD长度
            byte[] XNetFrame = new byte[FullPacketLen];
            //用于接收响应
            byte[] Response = new byte[2];
            byte[] tmpBuf = new byte[50];

            //包长度
            XNetFrame[0] = (byte)(DataLength >> 8);
            XNetFrame[1] = (byte)DataLength;

            #region 申请位置流对象写FileName

            //XNetHeader部分
            XNetFrame[2] = 0x03;

            XNetFrame[3] = (byte)(DeviceInfo.net >> 8);
            XNetFrame[4] = (byte)DeviceInfo.net;
            XNetFrame[5] = (byte)(DeviceInfo.station >> 8);
            XNetFrame[6] = (byte)DeviceInfo.station;


            XNetFrame[7] = 0x12;//申请写文件名

            XNetFrame[8] = _soClass;

            XNetFrame[9] = (byte)(_soNo >> 16);
            XNetFrame[10] = (byte)(_soNo >> 8);
            XNetFrame[11] = (byte)_soNo;

            //偏移量
            XNetFrame[12] = (byte)0;
            XNetFrame[13] = (byte)0;
            XNetFrame[14] = (byte)0;
            XNetFrame[15] = (byte)0;


            XNetFrame[16] = (byte)tmpFileName.Length;

            Array.Copy(tmpFileName, 0, XNetFrame, 17, tmpFileName.Length);


            sema.WaitOne();
            try
            { 
                //发送数据包
                tcpClient.Client.Send(XNetFrame, FullPacketLen, SocketFlags.None);


                int recv_length = 0;
                while (recv_length < 2)
                {
                    int tmp_recv = 0;
                    tmp_recv = tcpClient.Client.Receive(Response, recv_length, 2 - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("读失败,tcpClient recv到0个字节", "Read error,tcpClient recv 0 bytes.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }

                int len = Response[0] << 8;
                len += Response[1];

                recv_length = 0;
                while (recv_length < len)
                {
                    int tmp_recv = 0;
                    tmp_recv = tcpClient.Client.Receive(tmpBuf, recv_length, len - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("读失败,tcpClient recv到0个字节", "Read error,tcpClient recv 0 bytes.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }

            }
            catch (Exception e)
            {
                sema.Release();
                throw (new Exception(e.Message));
            }
            sema.Release();
            #endregion

            //对数据包分析
            switch (tmpBuf[0])
            {
                case 0: break;
                case 3: throw (new Exception(Language.GetString("设备无法打开文件。 errcode：3", "Device can't open the file. errcode：3")));
                default: throw (new Exception(Language.GetString("失败:", "error:") + tmpBuf[0]));
            }

        }

        /// <summary>
        /// 写位置流对象内容分包
        /// </summary>
        /// <param name="_objContent"></param>
        private void SOWrite(byte _soClass, uint _soNo, byte[] _objContent)
        {
            // Splits the content into PacketMaxLength chunks, each sent with its byte offset.
            // 45000 bytes go as 20000 at 0, 20000 at 20000 and 5000 at 40000. An exact multiple
            // such as 40000 ends with a full final chunk rather than an empty one.
            uint startIndex = 0;
            //包的最大长度
            uint length = 0;
            uint packetsLenth = (uint)_objContent.Length;
            // Each chunk is its own locked exchange, so other calls on this instance may run
            // between chunks.
            while (packetsLenth > PacketMaxLength)
            {
                length = PacketMaxLength;
                packetsLenth -= PacketMaxLength;
                SOWriteOnePacket(_soClass, _soNo, startIndex, length, _objContent, (int)startIndex);

                startIndex += PacketMaxLength;

            }

            // The last chunk is always sent. For content of 20000 bytes or fewer it is the only
            // one.
            SOWriteOnePacket(_soClass, _soNo, startIndex, packetsLenth, _objContent, (int)startIndex);
        }
        /// <summary>
        /// 写位置流对象内容具体实现函数
        /// </summary>
        /// <param name="_offset"></param>
        /// <param name="_objContent"></param>
        /// <param name="_startIndex"></param>
        /// <param name="_length">_objContent-_startIndex必须大于等于_length</param>
        private void SOWriteOnePacket(byte _soClass, uint _soNo, uint _offset, uint _length, byte[] _objContent, int _startIndex)
        {

            // Guards the chunk size. SOWrite never passes more than 20000.
            if (_length > PacketMaxLength)
            {
                throw (new Exception(Language.GetString("分包过大，不得大于20k。", "Too large packet.(>20k)")));
            }


            // 20 header bytes plus the chunk. 5000 bytes give a 5020-byte frame with a length
            // field of 5018 (13 9A).
            int FullPacketLen = 3 + 1 + 4 + 4 + 4 + 4 + (int)_length;//包长度
            int DataLength = FullPacketLen - 2;//QMCMD长度
            byte[] XNetFrame = new byte[FullPacketLen];
            //用于接收响应
            byte[] Response = new byte[2];
            byte[] tmpBuf = new byte[50];


            XNetFrame[0] = (byte)(DataLength >> 8);
            XNetFrame[1] = (byte)DataLength;
            #region 写XD系列流对象

            //XNetHeader部分
            XNetFrame[2] = 0x03;

            XNetFrame[3] = (byte)(DeviceInfo.net >> 8);
            XNetFrame[4] = (byte)DeviceInfo.net;
            XNetFrame[5] = (byte)(DeviceInfo.station >> 8);
            XNetFrame[6] = (byte)DeviceInfo.station;


            // Command 0x14 carries data at an offset. The offset at 12..15 and the length at
            // 16..19 are both four big-endian bytes.
            XNetFrame[7] = 0x14;//写流对象

            XNetFrame[8] = _soClass;

            XNetFrame[9] = (byte)(_soNo >> 16);
            XNetFrame[10] = (byte)(_soNo >> 8);
            XNetFrame[11] = (byte)_soNo;


            // SOWrite passes the chunk's position in the content, so the device offset matches the
            // source index.
            XNetFrame[12] = (byte)(_offset >> 24);
            XNetFrame[13] = (byte)(_offset >> 16);
            XNetFrame[14] = (byte)(_offset >> 8);
            XNetFrame[15] = (byte)(_offset);


            XNetFrame[16] = (byte)(_length >> 24);
            XNetFrame[17] = (byte)(_length >> 16);
            XNetFrame[18] = (byte)(_length >> 8);
            XNetFrame[19] = (byte)(_length);

            // Copies _length bytes starting at _startIndex into the frame from index 20.
            Array.Copy(_objContent, _startIndex, XNetFrame, 20, _length);

            sema.WaitOne();
            try
            { 
                //发送数据包
                tcpClient.Client.Send(XNetFrame, FullPacketLen, SocketFlags.None);


                int recv_length = 0;
                while (recv_length < 2)
                {
                    int tmp_recv = 0;
                    tmp_recv = tcpClient.Client.Receive(Response, recv_length, 2 - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("读失败,tcpClient recv到0个字节", "Read error,tcpClient recv 0 bytes.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }

                int len = Response[0] << 8;
                len += Response[1];

                recv_length = 0;
                while (recv_length < len)
                {
                    int tmp_recv = 0;
                    tmp_recv = tcpClient.Client.Receive(tmpBuf, recv_length, len - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("读失败,tcpClient recv到0个字节", "Read error,tcpClient recv 0 bytes.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }
            }
            catch (Exception e)
            {
                sema.Release();
                throw (new Exception(e.Message));
            }
            #endregion

            // Released before the status check. A nonzero status throws with its code.
            sema.Release();

            //对数据包分析
            switch (tmpBuf[0])
            {
                case 0: return;
                default: throw (new Exception(Language.GetString("写失败:", "Apply write error:") + tmpBuf[0]));
            }

        }


        public void WriteStreamObject_Remote(string _id, byte _soClass, uint _soNo, byte[] _soPublicInfo, byte[] _soPrivateInfo, byte[] _objContent, string _fileName)
        {
            // Remote form of WriteStreamObject. It uses the same CRC append, apply step and
            // chunking, with the id carried in every frame.
            byte[] objContent = AddCRC16(_objContent);


            //申请写
            ApplyWrite_Remote(_id, _soClass, _soNo, (uint)objContent.Length, _soPublicInfo, _soPrivateInfo);

            SOWrite_Remote(_id, _soClass, _soNo, objContent);
        }
        /// <summary>
        /// 申请写
        /// </summary>
        /// <param name="_soClass"></param>
        /// <param name="_soNo"></param>
        /// <param name="_objLength"></param>
        /// <param name="_soPublicInfo">不得长于32字节</param>
        /// <param name="_soPrivateInfo"></param>
        private void ApplyWrite_Remote(string _id, byte _soClass, uint _soNo, uint _objLength, byte[] _soPublicInfo, byte[] _soPrivateInfo)
        {
            if (_soPublicInfo.Length != 32)
            {
                throw (new Exception(Language.GetString("流对象信息公共部分长度异常，必须为32字节。", "SO public info Length error(!=32byte).")));
            }
            // Ten bytes longer than ApplyWrite for the id block. 8 private bytes give a 74-byte
            // frame with a length field of 72.
            int FullPacketLen = 3 + 1 + 4 + 4 + 4 + 4 + 4 + 32 + 10 + _soPrivateInfo.Length;//包长度
            byte[] XNetFrame = new byte[FullPacketLen];
            //用于接收响应
            byte[] Response = new byte[2];
            byte[] tmpBuf = new byte[50];

            int DataLength = FullPacketLen - 2;//QMCMD长度


            XNetFrame[0] = (byte)(DataLength >> 8);
            XNetFrame[1] = (byte)DataLength;

            #region 申请写XD系列流对象

            //XNetHeader部分
            XNetFrame[2] = 0x23;

            // Id block at 3..12. Errors here throw before the lock is taken.
            try
            {
                string[] id = { _id.Substring(0, 3), _id.Substring(3, 3), _id.Substring(6, 3), _id.Substring(9, 4), _id.Substring(13, 4) };
                XNetFrame[3] = (byte)(Convert.ToInt32(id[0]) >> 8);
                XNetFrame[4] = (byte)Convert.ToInt32(id[0]);
                XNetFrame[5] = (byte)Convert.ToInt32(id[1]);
                XNetFrame[6] = (byte)Convert.ToInt32(id[2]);
                XNetFrame[7] = (byte)((Convert.ToInt32(id[3], 16)) >> 8);
                XNetFrame[8] = (byte)Convert.ToInt32(id[3], 16);
                XNetFrame[9] = (byte)((Convert.ToInt32(id[4])) >> 8);
                XNetFrame[10] = (byte)Convert.ToInt32(id[4]);
                XNetFrame[11] = 0x00;
                XNetFrame[12] = 0x00;
            }
            catch (Exception e)
            {
                throw (new Exception("id error :" + e.Message));
            }

            XNetFrame[13] = (byte)(DeviceInfo.net >> 8);
            XNetFrame[14] = (byte)DeviceInfo.net;
            XNetFrame[15] = (byte)(DeviceInfo.station >> 8);
            XNetFrame[16] = (byte)DeviceInfo.station;




            XNetFrame[17] = 0x02;//申请写

            XNetFrame[18] = _soClass;

            XNetFrame[19] = (byte)(_soNo >> 16);
            XNetFrame[20] = (byte)(_soNo >> 8);
            XNetFrame[21] = (byte)_soNo;

            XNetFrame[22] = (byte)0;
            XNetFrame[23] = (byte)0;
            XNetFrame[24] = (byte)0;
            XNetFrame[25] = (byte)0;//偏移量

            // The total length is written twice, at 26..29 and at 30..33.
            XNetFrame[26] = (byte)(_objLength >> 24);
            XNetFrame[27] = (byte)(_objLength >> 16);
            XNetFrame[28] = (byte)(_objLength >> 8);
            XNetFrame[29] = (byte)_objLength;

            XNetFrame[30] = (byte)(_objLength >> 24);
            XNetFrame[31] = (byte)(_objLength >> 16);
            XNetFrame[32] = (byte)(_objLength >> 8);
            XNetFrame[33] = (byte)_objLength;

            // Public info fills 34..65, and private info starts at 66.
            Array.Copy(_soPublicInfo, 0, XNetFrame, 34, _soPublicInfo.Length);
            Array.Copy(_soPrivateInfo, 0, XNetFrame, 34 + _soPublicInfo.Length, _soPrivateInfo.Length);

            sema.WaitOne();
            try
            {
                //发送数据包
                tcpClient.Client.Send(XNetFrame, FullPacketLen, SocketFlags.None);


                int recv_length = 0;
                while (recv_length < 2)
                {
                    int tmp_recv = 0;
                    tmp_recv = tcpClient.Client.Receive(Response, recv_length, 2 - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("读失败,tcpClient recv到0个字节", "Read error,tcpClient recv 0 bytes.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }

                int len = Response[0] << 8;
                len += Response[1];

                recv_length = 0;
                while (recv_length < len)
                {
                    int tmp_recv = 0;
                    tmp_recv = tcpClient.Client.Receive(tmpBuf, recv_length, len - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("读失败,tcpClient recv到0个字节", "Read error,tcpClient recv 0 bytes.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }


            }
            catch (Exception e)
            {
                sema.Release();
                throw (new Exception(e.Message));
            }
            #endregion
            sema.Release();

            //对数据包分析
            switch (tmpBuf[0])
            {
                case 0: break;
                case 3: throw (new Exception(Language.GetString("正在写流对象。 errcode：3", "Writing. errcode：3")));
                case 4: throw (new Exception(Language.GetString("正在读该流对象。 errcode：4", "Reading. errcode：4")));
                case 5: throw (new Exception(Language.GetString("流对象太大,内存不够.", "SO object out of value")));
                default: throw (new Exception(Language.GetString("申请写失败:", "Apply write error:") + tmpBuf[0]));
            }

        }

        /// <summary>
        /// 写位置流对象内容分包
        /// </summary>
        /// <param name="_objContent"></param>
        private void SOWrite_Remote(string _id, byte _soClass, uint _soNo, byte[] _objContent)
        {
            // Same chunking as SOWrite, with each chunk sent through SOWriteOnePacket_Remote.
            uint startIndex = 0;
            //包的最大长度
            uint length = 0;
            uint packetsLenth = (uint)_objContent.Length;
            while (packetsLenth > PacketMaxLength)
            {
                length = PacketMaxLength;
                packetsLenth -= PacketMaxLength;
                SOWriteOnePacket_Remote(_id, _soClass, _soNo, startIndex, length, _objContent, (int)startIndex);

                startIndex += PacketMaxLength;

            }

            SOWriteOnePacket_Remote(_id, _soClass, _soNo, startIndex, packetsLenth, _objContent, (int)startIndex);
        }
        /// <summary>
        /// 写位置流对象内容具体实现函数
        /// </summary>
        /// <param name="_offset"></param>
        /// <param name="_objContent"></param>
        /// <param name="_startIndex"></param>
        /// <param name="_length">_objContent-_startIndex必须大于等于_length</param>
        private void SOWriteOnePacket_Remote(string _id, byte _soClass, uint _soNo, uint _offset, uint _length, byte[] _objContent, int _startIndex)
        {

            if (_length > PacketMaxLength)
            {
                throw (new Exception(Language.GetString("分包过大，不得大于20k。", "Too large packet.(>20k)")));
            }


            // 30 header bytes plus the chunk. 5000 bytes give 5030 bytes with a length field of
            // 5028.
            int FullPacketLen = 3 + 1 + 4 + 4 + 4 + 4 + (int)_length+10;//包长度
            byte[] XNetFrame = new byte[FullPacketLen];
            //用于接收响应
            byte[] Response = new byte[2];
            byte[] tmpBuf = new byte[50];



            #region 写XD系列流对象

            //XNetHeader部分
            XNetFrame[2] = 0x23;

            try
            {
                string[] id = { _id.Substring(0, 3), _id.Substring(3, 3), _id.Substring(6, 3), _id.Substring(9, 4), _id.Substring(13, 4) };
                XNetFrame[3] = (byte)(Convert.ToInt32(id[0]) >> 8);
                XNetFrame[4] = (byte)Convert.ToInt32(id[0]);
                XNetFrame[5] = (byte)Convert.ToInt32(id[1]);
                XNetFrame[6] = (byte)Convert.ToInt32(id[2]);
                XNetFrame[7] = (byte)((Convert.ToInt32(id[3], 16)) >> 8);
                XNetFrame[8] = (byte)Convert.ToInt32(id[3], 16);
                XNetFrame[9] = (byte)((Convert.ToInt32(id[4])) >> 8);
                XNetFrame[10] = (byte)Convert.ToInt32(id[4]);
                XNetFrame[11] = 0x00;
                XNetFrame[12] = 0x00;
            }
            catch (Exception e)
            {
                throw (new Exception("id error :" + e.Message));
            }

            XNetFrame[13] = (byte)(DeviceInfo.net >> 8);
            XNetFrame[14] = (byte)DeviceInfo.net;
            XNetFrame[15] = (byte)(DeviceInfo.station >> 8);
            XNetFrame[16] = (byte)DeviceInfo.station;



            //XNetData
            XNetFrame[17] = 0x14;//写流对象

            XNetFrame[18] = _soClass;

            XNetFrame[19] = (byte)(_soNo >> 16);
            XNetFrame[20] = (byte)(_soNo >> 8);
            XNetFrame[21] = (byte)_soNo;


            XNetFrame[22] = (byte)(_offset >> 24);
            XNetFrame[23] = (byte)(_offset >> 16);
            XNetFrame[24] = (byte)(_offset >> 8);
            XNetFrame[25] = (byte)(_offset);


            XNetFrame[26] = (byte)(_length >> 24);
            XNetFrame[27] = (byte)(_length >> 16);
            XNetFrame[28] = (byte)(_length >> 8);
            XNetFrame[29] = (byte)(_length);

            // Data starts at 30. The length field is written after the copy; it only has to be in
            // place before the send below.
            Array.Copy(_objContent, _startIndex, XNetFrame, 30, _length);
            XNetFrame[0] = (byte)((FullPacketLen-2) >> 8);
            XNetFrame[1] = (byte)(FullPacketLen-2);

            sema.WaitOne();
            try
            {
                //发送数据包
                tcpClient.Client.Send(XNetFrame, FullPacketLen, SocketFlags.None);


                int recv_length = 0;
                while (recv_length < 2)
                {
                    int tmp_recv = 0;
                    tmp_recv = tcpClient.Client.Receive(Response, recv_length, 2 - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("读失败,tcpClient recv到0个字节", "Read error,tcpClient recv 0 bytes.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }

                int len = Response[0] << 8;
                len += Response[1];

                recv_length = 0;
                while (recv_length < len)
                {
                    int tmp_recv = 0;
                    tmp_recv = tcpClient.Client.Receive(tmpBuf, recv_length, len - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("读失败,tcpClient recv到0个字节", "Read error,tcpClient recv 0 bytes.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }
            }
            catch (Exception e)
            {
                sema.Release();
                throw (new Exception(e.Message));
            }
            #endregion

            sema.Release();

            //对数据包分析
            switch (tmpBuf[0])
            {
                case 0: return;
                default: throw (new Exception(Language.GetString("写失败:", "Apply write error:") + tmpBuf[0]));
            }
        }

        /// <summary>
        /// Returns a new array: the content, then the CRC high byte, then the low byte. A CRC of
        /// 0xABCD appends AB CD.
        /// </summary>
        private byte[] AddCRC16(byte[] _objContent)
        {
            // Computed over the whole content, before the two CRC bytes are added.
            int crc = CRC.GetCRC16(_objContent, _objContent.Length);
            List<byte> withCrc=_objContent.ToList<byte>();
            withCrc.Add((byte)(crc >> 8));
            withCrc.Add((byte)(crc & 0xff));
            return withCrc.ToArray();
        }

        /// <summary>
        /// 读位置流对象
        /// </summary>
        /// <param name="_soPublicInfo">长度不小于32字节</param>
        /// <returns></returns>
        public byte[] ReadStreamObject(byte _soClass, uint _soNo, ref byte[] _soPublicInfo)
        {
            // ApplyRead returns the reply body without its status byte. Bytes 0..3 hold the object
            // length big-endian, and bytes 4..35 the public info, which is copied into the
            // caller's array; that array needs room for 32 bytes.
            byte[] soInfo = ApplyRead(_soClass, _soNo);
            Array.Copy(soInfo, 4, _soPublicInfo, 0, 32);
            //获取文件大小等信息
            //查看申请返回结构
            int objLength = (soInfo[0] << 24) + (soInfo[1] << 16) + (soInfo[2] << 8) + soInfo[3];

            // Bytes 00 00 4E 20 give 20000. A length of 0 is reported as the object not existing.
            if (objLength == 0)
            {
                throw (new Exception(Language.GetString("设备：请求读取的对象不存在。", "Device：Object not exist.")));
            }

            //建立与流对象等长的buf
            byte[] tmpbuf = new byte[objLength];

            //从设备上读取文件内容块
            SORead(_soClass, _soNo, ref tmpbuf);

            // Returns a buffer of exactly the announced length, filled chunk by chunk at matching
            // offsets.
            return tmpbuf;
        }

        /// <summary>
        /// 申请读
        /// </summary>
        private byte[] ApplyRead(byte _soClass, uint _soNo)
        {

            // 12-byte request: length 10, command class 0x03, net and station, 0x01 (apply read),
            // class and the three-byte object number.
            int FullPacketLen = 3 + 1 + 4 + 4 ;//包长度
            byte[] XNetFrame = new byte[FullPacketLen];
            //用于接收响应
            byte[] Response = new byte[2];
            byte[] tmpBuf = new byte[2048];

            int DataLength = FullPacketLen - 2;//QMCMD长度

            XNetFrame[0] = (byte)(DataLength >> 8);
            XNetFrame[1] = (byte)DataLength;

            #region 申请读XD系列流对象

            //XNetHeader部分
            XNetFrame[2] = 0x03;

            XNetFrame[3] = (byte)(DeviceInfo.net >> 8);
            XNetFrame[4] = (byte)DeviceInfo.net;
            XNetFrame[5] = (byte)(DeviceInfo.station >> 8);
            XNetFrame[6] = (byte)DeviceInfo.station;


            
            XNetFrame[7] = 0x01;//申请读

            XNetFrame[8] = _soClass;

            XNetFrame[9] = (byte)(_soNo >> 16);
            XNetFrame[10] = (byte)(_soNo >> 8);
            XNetFrame[11] = (byte)_soNo;

            sema.WaitOne();
            try
            {
                //发送数据包
                tcpClient.Client.Send(XNetFrame, FullPacketLen, SocketFlags.None);


                int recv_length = 0;
                while (recv_length < 2)
                {
                    int tmp_recv = 0;
                    tmp_recv = tcpClient.Client.Receive(Response, recv_length, 2 - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("读失败,tcpClient recv到0个字节", "Read error,tcpClient recv 0 bytes.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }

                int len = Response[0] << 8;
                len += Response[1];

                recv_length = 0;
                while (recv_length < len)
                {
                    int tmp_recv = 0;
                    tmp_recv = tcpClient.Client.Receive(tmpBuf, recv_length, len - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("读失败,tcpClient recv到0个字节", "Read error,tcpClient recv 0 bytes.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }
            }
            catch (Exception e)
            {
                sema.Release();
                throw (new Exception(e.Message));
            }
            sema.Release();
            #endregion

            // Status 3 and 4 have their own messages. Any other nonzero code is reported by
            // number.
            switch (tmpBuf[0])
            {
                case 0: break;
                case 3: throw (new Exception(Language.GetString("对象不存在。 errcode：4", "No this SO obj. errcode：4")));
                case 4: throw (new Exception(Language.GetString("正在写流对象。 errcode：4", "Writing. errcode：4")));
                default: throw (new Exception(Language.GetString("申请读失败:", "Apply read error:") + tmpBuf[0]));
            }


            // Drops the status byte and returns the remaining 2047 bytes of the buffer, whatever
            // the actual body length. Bytes past the body are zero.
            byte[] otherBuf = new byte[tmpBuf.Length-1];
            Array.Copy(tmpBuf, 1, otherBuf, 0, tmpBuf.Length-1);

            return otherBuf;
        }


        /// <summary>
        /// 读位置流对象内容分包
        /// </summary>
        /// <param name="_objContent"></param>
        private void SORead(byte _soClass, uint _soNo, ref byte[] _objContent)
        {
            // Same chunking as SOWrite, but each chunk's reply is written straight into
            // _objContent at its offset. A 45000-byte object is fetched as 20000 at 0, 20000 at
            // 20000 and 5000 at 40000.
            uint startIndex = 0;
            //包的最大长度
            uint length = 0;

            uint packetsLenth = (uint)_objContent.Length;
            while (packetsLenth > PacketMaxLength)
            {
                length = PacketMaxLength;
                packetsLenth -= PacketMaxLength;
                SOReadOnePacket(_soClass, _soNo, startIndex, length, ref _objContent, (int)startIndex);

                startIndex += PacketMaxLength;

            }
            SOReadOnePacket(_soClass, _soNo, startIndex, packetsLenth, ref _objContent, (int)startIndex);
        }
        /// <summary>
        /// 读位置流对象内容具体实现函数
        /// </summary>
        /// <param name="_offset"></param>
        /// <param name="_objContent"></param>
        /// <param name="_startIndex"></param>
        /// <param name="_length">_objContent-_startIndex必须大于等于_length</param>
        private void SOReadOnePacket(byte _soClass, uint _soNo, uint _offset, uint _length, ref byte[] _objContent, int _startIndex)
        {

            
            // Fixed 20-byte request: length 18, then command 0x13 with class, object number, a
            // four-byte offset and a four-byte length, all big-endian.
            int PacketLen = 20;//包长度
            int DataLength = PacketLen - 2;//QMCMD长度
            byte[] txBuf = new byte[PacketLen];
            //用于接收响应
            byte[] Response = new byte[2];
            byte[] tmpBuf = new byte[1];

            //包长度
            txBuf[0] = (byte)(DataLength >> 8);
            txBuf[1] = (byte)DataLength;

            #region 读XD系列流对象

            //XNetHeader部分
            txBuf[2] = 0x03;

            txBuf[3] = (byte)(DeviceInfo.net >> 8);
            txBuf[4] = (byte)DeviceInfo.net;
            txBuf[5] = (byte)(DeviceInfo.station >> 8);
            txBuf[6] = (byte)DeviceInfo.station;


            
            txBuf[7] = 0x13;//读流对象

            txBuf[8] = _soClass;

            txBuf[9] = (byte)(_soNo >> 16);
            txBuf[10] = (byte)(_soNo >> 8);
            txBuf[11] = (byte)_soNo;

            txBuf[12] = (byte)(_offset >> 24);
            txBuf[13] = (byte)(_offset >> 16);
            txBuf[14] = (byte)(_offset >> 8);
            txBuf[15] = (byte)(_offset);


            txBuf[16] = (byte)(_length >> 24);
            txBuf[17] = (byte)(_length >> 16);
            txBuf[18] = (byte)(_length >> 8);
            txBuf[19] = (byte)(_length);

            sema.WaitOne();
            try
            {
                //发送数据包
                tcpClient.Client.Send(txBuf, PacketLen, SocketFlags.None);


                int recv_length = 0;
                int tmp_recv = 0;
                //先接收包长度
                while (recv_length < 2)
                {
                    tmp_recv = 0;
                    tmp_recv = tcpClient.Client.Receive(Response, recv_length, 2 - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("读失败,tcpClient recv到0个字节", "Read error,tcpClient recv 0 bytes.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }
                // The announced body includes the status byte, which is read on its own next, so
                // len counts only the data bytes. A body of 20001 gives 20000.
                int len = ((Response[0] << 8) + Response[1]) - 1;//去除命令字节
                //再接收包分析标志
                tmp_recv = 0;
                // Reads at most one byte, the status. A return of 0 means the connection closed.
                tmp_recv = tcpClient.Client.Receive(tmpBuf, 1, SocketFlags.None);
                if (tmp_recv == 0)
                {
                    throw (new Exception(Language.GetString("读失败,tcpClient recv到0个字节", "Read error,tcpClient recv 0 bytes.")));
                }
                else
                {
                    switch (tmpBuf[0])
                    {
                        case 0://成功
                            break;
                        default:
                            throw (new Exception(Language.GetString("读失败:", "Read error:") + tmpBuf[0]));
                    }
                }

                //读取内容
                recv_length = 0;
                // Data is received directly into _objContent from _startIndex, so the reply must
                // not carry more bytes than the array has room for past that index.
                while (recv_length < len)
                {
                    tmp_recv = 0;
                    tmp_recv = tcpClient.Client.Receive(_objContent, _startIndex + recv_length, len - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("读失败,tcpClient recv到0个字节", "Read error,tcpClient recv 0 bytes.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }
            }
            catch (Exception e)
            {
                sema.Release();
                throw (new Exception(e.Message));
            }
            #endregion

            sema.Release();

        }






        public byte[] ReadStreamObject_Remote(string _id, byte _soClass, uint _soNo, ref byte[] _soPublicInfo)
        {
            // Remote form of ReadStreamObject with the same reply layout: length at 0..3 and
            // public info at 4..35.
            byte[] soInfo = ApplyRead_Remote(_id, _soClass, _soNo);
            Array.Copy(soInfo, 4, _soPublicInfo, 0, 32);
            //获取文件大小等信息
            //查看申请返回结构
            int objLength = (soInfo[0] << 24) + (soInfo[1] << 16) + (soInfo[2] << 8) + soInfo[3];

            if (objLength == 0)
            {
                throw (new Exception(Language.GetString("设备：请求读取的对象不存在。", "Device：Object not exist.")));
            }

            //建立与流对象等长的buf
            byte[] tmpbuf = new byte[objLength];

            //从设备上读取文件内容块
            SORead_Remote(_id, _soClass, _soNo, ref tmpbuf);


            return tmpbuf;
        }
        /// <summary>
        /// 申请读
        /// </summary>
        private byte[] ApplyRead_Remote(string _id, byte _soClass, uint _soNo)
        {

            // 22-byte request: the ApplyRead fields moved up by the ten-byte id block. The length
            // field, 20, is filled in just before sending.
            int FullPacketLen = 3 + 1 + 4 + 4+10;//包长度
            byte[] XNetFrame = new byte[FullPacketLen];
            //用于接收响应
            byte[] Response = new byte[2];
            byte[] tmpBuf = new byte[2048];

            // Placeholder zeros, overwritten once the frame is complete.
            XNetFrame[0] = 0x00;
            XNetFrame[1] = 0x00;

            #region 申请读XD系列流对象

            //XNetHeader部分
            XNetFrame[2] = 0x23;

            try
            {
                string[] id = { _id.Substring(0, 3), _id.Substring(3, 3), _id.Substring(6, 3), _id.Substring(9, 4), _id.Substring(13, 4) };
                XNetFrame[3] = (byte)(Convert.ToInt32(id[0]) >> 8);
                XNetFrame[4] = (byte)Convert.ToInt32(id[0]);
                XNetFrame[5] = (byte)Convert.ToInt32(id[1]);
                XNetFrame[6] = (byte)Convert.ToInt32(id[2]);
                XNetFrame[7] = (byte)((Convert.ToInt32(id[3], 16)) >> 8);
                XNetFrame[8] = (byte)Convert.ToInt32(id[3], 16);
                XNetFrame[9] = (byte)((Convert.ToInt32(id[4])) >> 8);
                XNetFrame[10] = (byte)Convert.ToInt32(id[4]);
                XNetFrame[11] = 0x00;
                XNetFrame[12] = 0x00;
            }
            catch (Exception e)
            {
                throw (new Exception("id error :" + e.Message));
            }

            XNetFrame[13] = (byte)(DeviceInfo.net >> 8);
            XNetFrame[14] = (byte)DeviceInfo.net;
            XNetFrame[15] = (byte)(DeviceInfo.station >> 8);
            XNetFrame[16] = (byte)DeviceInfo.station;


            
            XNetFrame[17] = 0x01;//申请读

            XNetFrame[18] = _soClass;

            XNetFrame[19] = (byte)(_soNo >> 16);
            XNetFrame[20] = (byte)(_soNo >> 8);
            XNetFrame[21] = (byte)_soNo;
            //包长度
            XNetFrame[0] = (byte)((FullPacketLen - 2) >> 8);
            XNetFrame[1] = (byte)(FullPacketLen - 2);
            sema.WaitOne();
            try
            {
                //发送数据包
                tcpClient.Client.Send(XNetFrame, FullPacketLen, SocketFlags.None);


                int recv_length = 0;
                while (recv_length < 2)
                {
                    int tmp_recv = 0;
                    tmp_recv = tcpClient.Client.Receive(Response, recv_length, 2 - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("读失败,tcpClient recv到0个字节", "Read error,tcpClient recv 0 bytes.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }

                int len = Response[0] << 8;
                len += Response[1];

                recv_length = 0;
                while (recv_length < len)
                {
                    int tmp_recv = 0;
                    tmp_recv = tcpClient.Client.Receive(tmpBuf, recv_length, len - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("读失败,tcpClient recv到0个字节", "Read error,tcpClient recv 0 bytes.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }
            }
            catch (Exception e)
            {
                sema.Release();
                throw (new Exception(e.Message));
            }
            sema.Release();
            #endregion

            switch (tmpBuf[0])
            {
                case 0: break;
                case 3: throw (new Exception(Language.GetString("对象不存在。 errcode：4", "No this SO obj. errcode：4")));
                case 4: throw (new Exception(Language.GetString("正在写流对象。 errcode：4", "Writing. errcode：4")));
                default: throw (new Exception(Language.GetString("申请读失败:", "Apply read error:") + tmpBuf[0]));
            }

            // As in ApplyRead, returns the 2047 bytes after the status whatever the body length.
            byte[] otherBuf = new byte[tmpBuf.Length - 1];
            Array.Copy(tmpBuf, 1, otherBuf, 0, tmpBuf.Length - 1);

            return otherBuf;

        }

        /// <summary>
        /// 读位置流对象内容分包
        /// </summary>
        /// <param name="_objContent"></param>
        private void SORead_Remote(string _id, byte _soClass, uint _soNo, ref byte[] _objContent)
        {
            // Same chunking as SORead, with each chunk fetched through SOReadOnePacket_Remote.
            uint startIndex = 0;
            //包的最大长度
            uint length = 0;

            uint packetsLenth = (uint)_objContent.Length;
            while (packetsLenth > PacketMaxLength)
            {
                length = PacketMaxLength;
                packetsLenth -= PacketMaxLength;
                SOReadOnePacket_Remote(_id, _soClass, _soNo, startIndex, length, ref _objContent, (int)startIndex);

                startIndex += PacketMaxLength;

            }
            SOReadOnePacket_Remote(_id, _soClass, _soNo, startIndex, packetsLenth, ref _objContent, (int)startIndex);
        }
        /// <summary>
        /// 读位置流对象内容具体实现函数
        /// </summary>
        /// <param name="_offset"></param>
        /// <param name="_objContent"></param>
        /// <param name="_startIndex"></param>
        /// <param name="_length">_objContent-_startIndex必须大于等于_length</param>
        private void SOReadOnePacket_Remote(string _id, byte _soClass, uint _soNo, uint _offset, uint _length, ref byte[] _objContent, int _startIndex)
        {


            // Thirty bytes: the 20-byte SOReadOnePacket request plus the id block, with a length
            // field of 28.
            int PacketLen = 3+1+4+4+10+8;//包长度
            byte[] txBuf = new byte[PacketLen];
            //用于接收响应
            byte[] Response = new byte[2];
            byte[] tmpBuf = new byte[1];


            #region 读XD系列流对象

            //XNetHeader部分
            txBuf[2] = 0x23;

            try
            {
                string[] id = { _id.Substring(0, 3), _id.Substring(3, 3), _id.Substring(6, 3), _id.Substring(9, 4), _id.Substring(13, 4) };
                txBuf[3] = (byte)(Convert.ToInt32(id[0]) >> 8);
                txBuf[4] = (byte)Convert.ToInt32(id[0]);
                txBuf[5] = (byte)Convert.ToInt32(id[1]);
                txBuf[6] = (byte)Convert.ToInt32(id[2]);
                txBuf[7] = (byte)((Convert.ToInt32(id[3], 16)) >> 8);
                txBuf[8] = (byte)Convert.ToInt32(id[3], 16);
                txBuf[9] = (byte)((Convert.ToInt32(id[4])) >> 8);
                txBuf[10] = (byte)Convert.ToInt32(id[4]);
                txBuf[11] = 0x00;
                txBuf[12] = 0x00;
            }
            catch (Exception e)
            {
                throw (new Exception("id error :" + e.Message));
            }

            txBuf[13] = (byte)(DeviceInfo.net >> 8);
            txBuf[14] = (byte)DeviceInfo.net;
            txBuf[15] = (byte)(DeviceInfo.station >> 8);
            txBuf[16] = (byte)DeviceInfo.station;


            
            //XNetData
            txBuf[17] = 0x13;//读流对象

            txBuf[18] = _soClass;

            txBuf[19] = (byte)(_soNo >> 16);
            txBuf[20] = (byte)(_soNo >> 8);
            txBuf[21] = (byte)_soNo;

            txBuf[22] = (byte)(_offset >> 24);
            txBuf[23] = (byte)(_offset >> 16);
            txBuf[24] = (byte)(_offset >> 8);
            txBuf[25] = (byte)(_offset);


            txBuf[26] = (byte)(_length >> 24);
            txBuf[27] = (byte)(_length >> 16);
            txBuf[28] = (byte)(_length >> 8);
            txBuf[29] = (byte)(_length);
            //包长度
            txBuf[0] = (byte)((PacketLen - 2) >> 8);
            txBuf[1] = (byte)(PacketLen - 2);

            sema.WaitOne();
            try
            {
                //发送数据包
                tcpClient.Client.Send(txBuf, PacketLen, SocketFlags.None);


                int recv_length = 0;
                int tmp_recv = 0;
                //先接收包长度
                while (recv_length < 2)
                {
                    tmp_recv = 0;
                    tmp_recv = tcpClient.Client.Receive(Response, recv_length, 2 - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("读失败,tcpClient recv到0个字节", "Read error,tcpClient recv 0 bytes.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }
                // The status byte is counted in the announced length, so one is subtracted before
                // reading the data.
                int len = ((Response[0] << 8) + Response[1]) - 1;//去除命令字节
                //再接收包分析标志
                tmp_recv = 0;
                // Reads the status byte alone; a nonzero value throws before any data is read.
                tmp_recv = tcpClient.Client.Receive(tmpBuf, 1, SocketFlags.None);
                if (tmp_recv == 0)
                {
                    throw (new Exception(Language.GetString("读失败,tcpClient recv到0个字节", "Read error,tcpClient recv 0 bytes.")));
                }
                else
                {
                    switch (tmpBuf[0])
                    {
                        case 0://成功
                            break;
                        default:
                            throw (new Exception(Language.GetString("读失败:", "Read error:") + tmpBuf[0]));
                    }
                }

                //读取内容
                recv_length = 0;
                while (recv_length < len)
                {
                    tmp_recv = 0;
                    tmp_recv = tcpClient.Client.Receive(_objContent, _startIndex + recv_length, len - recv_length, SocketFlags.None);
                    if (tmp_recv == 0)
                    {
                        throw (new Exception(Language.GetString("读失败,tcpClient recv到0个字节", "Read error,tcpClient recv 0 bytes.")));
                    }
                    else
                    {
                        recv_length += tmp_recv;
                    }
                }
            }
            catch (Exception e)
            {
                sema.Release();
                throw (new Exception(e.Message));
            }
            #endregion

            sema.Release();

        }

        #endregion


        #region 维持链接
        /// <summary>
        /// 开启线程维持连接
        /// </summary>
        private void StartAliveThread()
        {
            // A new Thread is a foreground thread by default, so the process keeps running until
            // this loop ends after CloseConnectServer sets ReleaseThread.
            Thread aliveThread = new Thread(KeepAliveThread);
            aliveThread.Start();
        }
        /// <summary>
        /// 线程函数
        /// </summary>
        private void KeepAliveThread()
        {


            try
            {

                // Counts one-second ticks up to AliveTimeOut_s. A ping goes out every 120 seconds
                // whether or not other requests ran in between.
                byte ThreadCount = 0;
                while (!ReleaseThread)
                {
                    //每隔1秒计数器加1
                    Thread.Sleep(1000);
                    ThreadCount++;
                    //判断2分钟内是否处理过通讯包
                    if (ThreadCount >= AliveTimeOut_s)
                    {
                        ThreadCount = 0;
                        // Waits for any exchange in progress to finish, so the ping and its reply
                        // do not mix with another request on the socket.
                        sema.WaitOne();
                        try
                        {
                            //向服务器发送一个简单数据包
                            byte[] tmpBuf = new byte[3];
                            byte[] responseBuf = new byte[3];


                            // Ping frame: length 1 followed by the single byte 0xFF.
                            tmpBuf[0] = 0x00;
                            tmpBuf[1] = 0x01;
                            tmpBuf[2] = 0xff;

                            int length=0;
                            // A send result of 0 is treated as the server having gone away, and
                            // the thread ends.
                            length = tcpClient.Client.Send(tmpBuf, 3, SocketFlags.None);
                            //服务器关闭，退出线程
                            if (length == 0)
                            {
                                return;
                            }

                            //接收响应
                            length = 0;
                            // One Receive of up to three bytes. A return of 0 also ends the
                            // thread.
                            length = tcpClient.Client.Receive(responseBuf, 3, SocketFlags.None);
                            if (length == 0)
                            {
                                return;
                            }
                        }
                        catch
                        {
                            // On a socket error the lock is released and the thread ends, so no
                            // more pings are sent.
                            sema.Release();
                            return;
                        }

                        sema.Release();
                    }

                }
            }
            catch
            {
                // Any other exception also just ends the thread.
                ;
            }
        }

        #endregion




        #region tool

        /// <summary>
        /// 合成ushort
        /// </summary>
        /// <param name="high"></param>
        /// <param name="low"></param>
        /// <returns></returns>
        private UInt16 Byte2Word(byte high, byte low)
        {
            // Combines two bytes big-endian: high 0x12 and low 0x34 give 0x1234. The masks keep
            // the result within 16 bits.
            int temp = low & 0xFF;
            temp |= (high << 8) & 0xff00;

            return (ushort)(65535 & temp);
        }


        public Dictionary<String, NetworkInterface> GetAdapterInfoMap()
        {
            // Returns every Ethernet or 802.11 interface keyed by its Name, whatever its
            // operational state.
            NetworkInterface[] NI = NetworkInterface.GetAllNetworkInterfaces();
            Dictionary<string, NetworkInterface> AdapterInfoMap = new Dictionary<string, NetworkInterface>();
            AdapterInfoMap.Clear();
            // Walks the array from the end. If two interfaces share a name, the one with the lower
            // index is assigned last and kept.
            for (int i = NI.Length - 1; i >= 0; i--)
            {
                if (NI[i].NetworkInterfaceType == NetworkInterfaceType.Ethernet
                    || NI[i].NetworkInterfaceType == NetworkInterfaceType.Wireless80211)//Network is a 802.11 wireless network interface.   
                {

                    AdapterInfoMap[NI[i].Name] = NI[i];

                }
            }
            return AdapterInfoMap;
        }



        /// <summary>
        /// Lists Ethernet or 802.11 interfaces that are Up and have an IPv4 address and a MAC of at
        /// least six bytes. Each is keyed by interface name and holds name, address text and MAC
        /// bytes.
        /// </summary>
        public Dictionary<string, NetAdapterInfo> GetAdapterMap()
        {
            Dictionary<string, NetAdapterInfo> AdapterMap = new Dictionary<string, NetAdapterInfo>();

            NetworkInterface[] NI = NetworkInterface.GetAllNetworkInterfaces();
            Dictionary<string, NetworkInterface> AdapterInfoMap = new Dictionary<string, NetworkInterface>();
            AdapterInfoMap.Clear();

            for (int i = NI.Length - 1; i >= 0; i--)
            {
                if (NI[i].NetworkInterfaceType == NetworkInterfaceType.Ethernet
                    || NI[i].NetworkInterfaceType == NetworkInterfaceType.Wireless80211)//Network is a 802.11 wireless network interface.   
                {
                    if (NI[i].OperationalStatus == OperationalStatus.Up)
                    {
                        // With this check the first interface seen for a name wins, which, walking
                        // from the end, is the one with the highest index.
                        if (!AdapterMap.ContainsKey(NI[i].Name))
                        {

                            string IP = "";
                            PhysicalAddress pAddres = NI[i].GetPhysicalAddress();
                            byte[] MAC_address = pAddres.GetAddressBytes();

                            IPInterfaceProperties iPProperties = NI[i].GetIPProperties();
                            UnicastIPAddressInformationCollection uniCast = iPProperties.UnicastAddresses;
                            // If an interface has several IPv4 addresses, the last one listed is
                            // kept.
                            foreach (UnicastIPAddressInformation uni in uniCast)
                            {
                                if (uni.Address.AddressFamily == AddressFamily.InterNetwork)
                                {
                                    IP = uni.Address.ToString();
                                }
                            }

                            // Interfaces with no IPv4 address are left out.
                            if(IP=="")continue;

                            // An interface whose MAC is shorter than six bytes is left out as
                            // well.
                            if (MAC_address.Length < 6)
                                continue;


                            AdapterMap[NI[i].Name] = new NetAdapterInfo(NI[i].Name, IP, MAC_address);
                           
                        }

                        AdapterInfoMap[NI[i].Name] = NI[i];

                    }
                }
            }
            return AdapterMap;
        }


        #endregion



        /// <summary>
        /// Works out how many COM ports a device has and whether their numbering starts at 0 or 1.
        /// Type 0x14 uses fixed rules, and types 3 and 4 use two ini files.
        /// </summary>
        public class XNetDevInfo
        {
            /// <summary>
            /// The parsed ini data, built once in the constructor.
            /// </summary>
            private PLCInfo Pi;

            [DllImport("shell32.dll")]
            static extern bool SHGetSpecialFolderPath(
                IntPtr hwndOwner,
                [Out] StringBuilder lpszPath,
                int nFolder,
                bool fCreate);
            /// <summary>
            /// Shell folder id for the all-users Documents folder.
            /// </summary>
            const int CSIDL_COMMON_DOCUMENTS = 0x002e;
            /// <summary>
            /// 260 characters, the Windows MAX_PATH length, as the buffer SHGetSpecialFolderPath
            /// fills.
            /// </summary>
            StringBuilder pathBuilder = new StringBuilder(260);

            
           
            public XNetDevInfo()
            {

                // Both ini files are expected in a fixed subfolder of that Documents folder.
                // PLCInfo reads them at once, so a missing file makes this constructor throw.
                SHGetSpecialFolderPath(IntPtr.Zero, pathBuilder, CSIDL_COMMON_DOCUMENTS, false);
              
                //XNetIni
                Pi = new PLCInfo(pathBuilder.ToString()+@"\XINJE\XNET\Serial.ini", pathBuilder.ToString()+@"\XINJE\XNET\support.ini");
            }

            /// <summary>
            /// Sets the out values to the port count and the first port number. Types 3 and 4 ask
            /// the ini tables. Type 0x14 gives 1 port from 0 for serial 1, 1 port from 1 for serial
            /// 2, and 10 ports from 1 otherwise. Any other type, or any exception during the
            /// lookup, gives 10 ports from 1.
            /// </summary>
            public void GetComPortInfo(byte _type, byte _serial, byte _model, out int _startCom, out int _comNum)
            {
                try
                {
                    // Assigned first to satisfy the out rules; every branch below sets both again.
                    _comNum = 0;
                    _startCom = 1;

                    switch (_type)
                    {
                        case 0x03:
                        case 0x04:
                            // The bool result is not checked, because on failure it already sets
                            // 10 ports from 1.
                            Pi.GetComPortInfo(_type, _serial, _model, out _startCom, out _comNum);
                            break;

                        case 0x14://转发器
                            switch (_serial)
                            {
                                case 0x01: _comNum = 1; _startCom = 0; break;
                                case 0x02: _comNum = 1; _startCom = 1; break;
                                default: _comNum = 10; _startCom = 1; break;
                            }
                            break;
                        default:
                            _comNum = 10;
                            _startCom = 1;
                            break;
                    }
                }
                catch
                {
                    // Also covers lookups that throw, such as a section missing its Name, ModelNo
                    // or SerialPortNum key.
                    _comNum = 10;
                    _startCom = 1;
                }
            }

            /// <summary>
            /// Parsed form of the two ini files: the serial file as named sections of key lines,
            /// and one line of the support file split into pieces.
            /// </summary>
            public class PLCInfo
            {
                /// <summary>
                /// Reads both files whole. Either one missing throws from File.ReadAllLines.
                /// </summary>
                public PLCInfo(string _serialPath, string _supportPath)
                {
                    //读取serial
                    string[] _fileStrs = File.ReadAllLines(_serialPath);
                    //读取支持
                    string[] _supportStrs = File.ReadAllLines(_supportPath);

                    Section _currentSection = null;
                    for (int i = 0; i < _fileStrs.Length; i++)
                    {
                        // Drops everything from the first ';', so "Name=ABC ;note" keeps "Name=ABC
                        // ". Lines that end up empty are skipped.
                        _fileStrs[i] = _fileStrs[i].Split(';')[0];
                        if (_fileStrs[i].Length == 0) continue;
                        // A line starting with '[' opens a section, keyed by the whole line
                        // including the brackets, for example "[Serial3]". A repeated header
                        // throws from Dictionary.Add.
                        if (_fileStrs[i][0] == '[')
                        {
                            Section _newSection = new Section();
                            _currentSection = _newSection;
                            _newSection.Name = _fileStrs[i];
                            _newSection.Keys = new List<Key>();
                            _newSection.KeyMaps = new Dictionary<string, Key>();

                            Serial.Add(_newSection);
                            Serial_Map.Add(_newSection.Name, _newSection);
                        }
                        else
                        {
                            // Any other line is a key of the latest section, so the file must
                            // start with a header.
                            Key _newKey = new Key();
                            //Space is InvalidLine.
                            if (_fileStrs[i][0] == ' ' || _fileStrs[i][0] == '\r' && _fileStrs[i][0] == '\n')
                            {
                                // A line that starts with a space is kept under the name
                                // InvalidLine, with its text unchanged.
                                _newKey.Name = "InvalidLine";
                                _newKey.Content = _fileStrs[i];
                            }
                            else
                            {
                                // The name is the text before the first '=', and Content is the
                                // whole line, both with spaces removed. "Name = ABC" gives name
                                // "Name" and content "Name=ABC".
                                _newKey.Name = _fileStrs[i].Split('=')[0].Replace(" ", "");
                                _newKey.Content = _fileStrs[i].Replace(" ", "");
                            }

                            _currentSection.Keys.Add(_newKey);
                            // Names must be unique within a section, since Dictionary.Add throws
                            // on a repeat.
                            _currentSection.KeyMaps.Add(_newKey.Name, _newKey);

                        }
                    }

                    foreach (string str in _supportStrs)
                    {
                        // Each support line loses its tabs and spaces and is cut before every '(':
                        // "COMStart0:(x)(y)" becomes "COMStart0:", "(x)" and "(y)". Support keeps
                        // the pieces of the line that matches below.
                        Support = str.Replace("\t", "").Replace(" ", "").Replace("(", "*(").Split('*');

                        // The first line whose first piece is exactly "COMStart0:" is kept and
                        // parsing stops. If no line matches, the constructor throws.
                        if (Support[0] == "COMStart0:")
                        {
                            if (Support[1].Contains("INC_S:"))
                            {
                                int len = Support[1].Length;
                                // Takes the names between "(INC_S:" and the final character, so a
                                // piece "(INC_S:A,B)" gives A and B.
                                string _include = Support[1].Substring(7, len - 8);
                                string[] inc = _include.Split(',');
                                for (int j = inc.Length, index = 0; index < j; index++)
                                {
                                    // For each name, the first support line containing it is
                                    // appended to Support[1]. The search runs from the top and
                                    // stops at the first line containing "SUPPORT", so a name
                                    // found nowhere before that line adds nothing.
                                    foreach (string str2 in _supportStrs)
                                    {
                                        if (str2.Contains("SUPPORT")) break;
                                        if (str2.Contains(inc[index]))
                                        {
                                            Support[1] += str2;
                                            break;
                                        }
                                    }

                                }
                            }
                            return;
                        }
                    }
                    throw (new Exception("Support文件格式不正确"));


                }

                /// <summary>
                /// Pieces of the COMStart0 line. GetComPortInfo reads pieces 1 and 3.
                /// </summary>
                private string[] Support;
                /// <summary>
                /// Sections in file order, next to the same sections keyed by header text in
                /// Serial_Map.
                /// </summary>
                private List<Section> Serial = new List<Section>();
                private Dictionary<string, Section> Serial_Map = new Dictionary<string, Section>();

                /// <summary>
                /// Returns false with 10 ports from 1 when the serial section or a matching model
                /// section is missing. Otherwise it reads the port count from the model section and
                /// decides the start from the support pieces.
                /// </summary>
                public bool GetComPortInfo(byte _type, byte _serial, byte _model, out int _startCom, out int ComNum)
                {
                    string _hardDevName;//连接硬件设备名称
                    string _softDevName;//连接软件设备名称

                    //find serial
                    string _serStr = "[Serial" + _serial.ToString() + "]";
                    // The serial section is found by number: serial 3 looks for "[Serial3]".
                    if (!Serial_Map.ContainsKey(_serStr))
                    {
                        _startCom = 1;
                        ComNum = 10;
                        return false;
                    }
                    //find device
                    Section _ser = Serial_Map[_serStr];
                    // The hardware name is the text after the first '=' of the Name key's content,
                    // so "Name=ABC" gives "ABC". A section without a Name key throws
                    // KeyNotFoundException.
                    _hardDevName = _ser.KeyMaps["Name"].Content.Split('=')[1];

                    string _serModStr = "";//设备名称字符串


                    //find model
                    //foreach, find all _hardDevName * *-*-*-*
                    foreach (KeyValuePair<string, Section> _kvPair in Serial_Map)
                    {
                        // Candidate model sections are those whose header contains "[" + hardware
                        // name + "_". The first one whose ModelNo equals the model number in
                        // decimal is used, so model 12 matches "ModelNo=12".
                        if (_kvPair.Key.Contains("[" + _hardDevName + "_"))
                        {
                            Section _devInfo = _kvPair.Value;
                            string _modelStr = _devInfo.KeyMaps["ModelNo"].Content.Split('=')[1];
                            if (_modelStr.Trim() == _model.ToString())
                            {
                                _serModStr = _kvPair.Key;
                                break;
                            }
                        }
                    }

                    // If no model matched, _serModStr is still empty, and this returns false.
                    if (!Serial_Map.ContainsKey(_serModStr))
                    {
                        _startCom = 1;
                        ComNum = 10;
                        return false;
                    }
                    // The port count is SerialPortNum parsed as an integer. A non-number throws
                    // FormatException, which the outer GetComPortInfo turns into 10 ports from 1.
                    ComNum = int.Parse(Serial_Map[_serModStr].KeyMaps["SerialPortNum"].Content.Split('=')[1]);
                    _softDevName = Serial_Map[_serModStr].KeyMaps["Name"].Content.Split('=')[1];

                    // If the hardware name appears in piece 1, which includes the appended lines,
                    // numbering starts at 0 unless the model's own Name appears as a word in piece
                    // 3, in which case it starts at 1. Any other hardware starts at 1.
                    if (Support[1].Contains(_hardDevName))
                    {
                        //Support0
                        string _supportStr = Support[3];
                        // Piece 3 is split on , = ; : ( and ) with empty entries removed, then
                        // compared word by word with exact, case-sensitive equality.
                        string[] _supportWord = _supportStr.Split(new char[] { ',', '=', ';', ':', '(' ,')'}, StringSplitOptions.RemoveEmptyEntries);

                        _startCom = 0;
                        for (int i = 0; i < _supportWord.Length; i++)
                        {
                            if (_supportWord[i].Equals(_softDevName))
                            {
                                _startCom = 1;
                                break;
                            }
                        }
                    }
                    else
                    {
                        _startCom = 1;
                    }

                    return true;
                }
            }
            /// <summary>
            /// A named section whose keys are held twice, in file order in Keys and by name in
            /// KeyMaps. The parser adds the same Key object to both.
            /// </summary>
            public class Section
            {
                /// <summary>
                /// Deep copy. Keys and KeyMaps are cloned separately, so in the copy the list and
                /// the map hold different Key objects even where the original shares one.
                /// </summary>
                public Section Clone()
                {
                    Section copy = new Section();
                    copy.Keys = new List<Key>();
                    copy.KeyMaps = new Dictionary<string, Key>();

                    copy.Name = this.Name;

                    foreach (Key k in Keys)
                    {
                        copy.Keys.Add(k.Clone());
                    }

                    foreach (string k in KeyMaps.Keys)
                    {
                        copy.KeyMaps.Add(k, KeyMaps[k].Clone());
                    }

                    return copy;
                }
                public string Name;
                public List<Key> Keys;
                public Dictionary<string, Key> KeyMaps;
            }
            /// <summary>
            /// One ini line: its name and its text with spaces removed.
            /// </summary>
            public class Key
            {
                /// <summary>
                /// Copies both string references. Strings are immutable, so the copy does not
                /// change when the original does.
                /// </summary>
                public Key Clone()
                {
                    Key copy = new Key();

                    copy.Name = this.Name;
                    copy.Content = this.Content;

                    return copy;
                }
                public string Name;
                public string Content;
            }
        }
    }
}
