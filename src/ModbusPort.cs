using System;
using System.Net.Sockets;

namespace XNetAPI
{
    public class ModbusPort
    {
        /// <summary>
        /// Describes one open link to a controller. type is 1 for a TCP link (Comm_num holds the
        /// number the gateway assigned), 2 for RTU and 3 for ASCII (ComProt holds the serial port).
        /// Every read, write and close method chooses its frame layout from type.
        /// </summary>
        public struct ConnectTarget
        {
            public int type;
            public int Comm_num;
            public byte ComProt;
        }
        /// <summary>
        /// Serial line settings sent to the gateway by the RTU and ASCII connect calls. Only the
        /// low 3 bytes of baud go on the wire, so values of 16777216 or more are truncated.
        /// </summary>
        public struct CommParameters
        {
            public byte ComProt;
            public uint baud;
            public byte CheckBits;
            public byte DataBits;
            public byte StopBits;
        }

        private TcpClient ModbusTcpClient = new TcpClient();
        private string XNet_API_VersionInfo = "v1.0.0.3";

        private static readonly byte version = 1;
        /// <summary>
        /// Shared by every instance because it is static, while each instance has its own
        /// TcpClient. Two ports used at once, or one port used from two threads, interleave the
        /// numbering, and a reply could be checked against a number another request took.
        /// </summary>
        private static ushort transaction = 0;

        public int ConnectServer()
        {
            try
            {
                // The gateway is always reached on the loopback address at port 2322; no overload
                // takes another host or port. Any failure, including an already connected client,
                // returns -1 instead of an exception.
                ModbusTcpClient.Connect("127.0.0.1", 2322);
                // The numbering restarts on every successful connect, so the first request on a
                // new link always carries transaction 0.
                transaction = 0;
                return 0;
            }
            catch
            {
                return -1;
            }
        }
        public int CloseConnectServer()
        {
            try
            {
                // After Close this TcpClient cannot be connected again, so ConnectServer on the
                // same instance will fail and return -1; a new ModbusPort is needed to reconnect.
                ModbusTcpClient.Close();
                return 0;
            }
            catch
            {
                return -1;
            }
        }


        /* 打开或关闭基于TCP的外部连接 */
        public int XNS_MB_TCP_Connect(string ip, UInt16 port, ref ConnectTarget ConnectTargetVal, byte station, uint authentication_code)
        {
            // type and Comm_num are set before anything is sent, so they are already changed if
            // the call fails, and Comm_num stays 0 when no number comes back.
            ConnectTargetVal.type = 1;
            ConnectTargetVal.Comm_num = 0;
                
            ushort function = 256;
            byte[] send_buf = new byte[200];
            byte[] recv_buf = new byte[200];
            ushort temp_transaction = transaction;

            Pack_MessageHead(ref send_buf, ref function);
            send_buf[5] = 11;
            send_buf[6] = 0;
            // The address must be dotted IPv4 with four parts, each 0-255. Fewer parts throw
            // IndexOutOfRangeException and a non-numeric or out-of-range part throws from
            // byte.Parse; the call does not return a code for either.
            string[] tempip = ip.Split('.');
            send_buf[7] = byte.Parse(tempip[0]);
            send_buf[8] = byte.Parse(tempip[1]);
            send_buf[9] = byte.Parse(tempip[2]);
            send_buf[10] = byte.Parse(tempip[3]);
            // Body layout, 11 bytes: IP (4), port little-endian (2), station (1), authentication
            // code little-endian (4). Example: port 502 = 0x01F6 is sent as F6 01.
            send_buf[11] = (byte)(port & 0xff);
            send_buf[12] = (byte)((port >> 8) & 0xff);
            send_buf[13] = station;
            send_buf[14] = (byte)(authentication_code & 0xFF);
            send_buf[15] = (byte)((authentication_code >> 8) & 0xFF);
            send_buf[16] = (byte)((authentication_code >> 16) & 0xFF);
            send_buf[17] = (byte)((authentication_code >> 24) & 0xFF);

            if(ModbusTcpClient.Client.Send(send_buf, 18, SocketFlags.None)<=0)
            { return 10001; }     

            int data_len = 0;
            int ret = MessageAnalysis_HaveData(ref recv_buf, function, temp_transaction, ref data_len);
            if (ret != 0)
            { return ret; }

            // Success is signalled by a 2-byte payload holding the link number, low byte first;
            // for example 03 00 gives Comm_num 3. Any other payload length returns the status from
            // bytes 5-6, which may be 0 when the payload is not 2 bytes long.
            if (data_len == 2)
            {
                ConnectTargetVal.Comm_num = (recv_buf[9] + (recv_buf[10] << 8));
                return 0;
            }
            else
            {
                return recv_buf[5] + (recv_buf[6] << 8);
            }
        }
        /// <summary>
        /// Body layout, 12 bytes: port (1), baud (3, little-endian), check, data and stop bits (1
        /// each), station (1), authentication code (4). Example: baud 115200 = 0x01C200 is sent as
        /// 00 C2 01. The ASCII connect call uses the same layout with its own function code.
        /// </summary>
        public int XNS_MB_RTU_Connect(CommParameters CommParameters_rtu, ref ConnectTarget ConnectTargetVal, byte station, uint authentication_code)
        {
            // Only type and ComProt are set. Comm_num keeps whatever the caller passed in, since
            // serial links are identified by port rather than by a number from the gateway.
            ConnectTargetVal.type = 2;
            ConnectTargetVal.ComProt = CommParameters_rtu.ComProt;

            ushort function = 259;
            byte[] send_buf = new byte[200];
            byte[] recv_buf = new byte[200];
            ushort temp_transaction = transaction;

            Pack_MessageHead(ref send_buf, ref function);
            send_buf[5] = 12;
            send_buf[6] = 0;
            send_buf[7] = CommParameters_rtu.ComProt;
            send_buf[8] = (byte)(CommParameters_rtu.baud & 0xFF);
            send_buf[9] = (byte)((CommParameters_rtu.baud >> 8) & 0xFF);
            send_buf[10] = (byte)((CommParameters_rtu.baud >> 16) & 0xFF);
            send_buf[11] = CommParameters_rtu.CheckBits;
            send_buf[12] = CommParameters_rtu.DataBits;
            send_buf[13] = CommParameters_rtu.StopBits;
            send_buf[14] = station;
            send_buf[15] = (byte)(authentication_code & 0xFF);
            send_buf[16] = (byte)((authentication_code >> 8) & 0xFF);
            send_buf[17] = (byte)((authentication_code >> 16) & 0xFF);
            send_buf[18] = (byte)((authentication_code >> 24) & 0xFF);

            if (ModbusTcpClient.Client.Send(send_buf, 19, SocketFlags.None) <= 0)
            { return 10001; }

            int ret = MessageAnalysis_NoData(ref recv_buf, function, temp_transaction);
                           
            return ret;
        }
        public int XNS_MB_ASCII_Connect(CommParameters CommParameters_rtu, ref ConnectTarget ConnectTargetVal, byte station, uint authentication_code)
        {
            ConnectTargetVal.type = 3;
            ConnectTargetVal.ComProt = CommParameters_rtu.ComProt;
            ushort function = 294;
            byte[] send_buf = new byte[200];
            byte[] recv_buf = new byte[200];
            ushort temp_transaction = transaction;

            Pack_MessageHead(ref send_buf, ref function);
            send_buf[5] = 12;
            send_buf[6] = 0;
            send_buf[7] = CommParameters_rtu.ComProt;
            send_buf[8] = (byte)(CommParameters_rtu.baud & 0xFF);
            send_buf[9] = (byte)((CommParameters_rtu.baud >> 8) & 0xFF);
            send_buf[10] = (byte)((CommParameters_rtu.baud >> 16) & 0xFF);
            send_buf[11] = CommParameters_rtu.CheckBits;
            send_buf[12] = CommParameters_rtu.DataBits;
            send_buf[13] = CommParameters_rtu.StopBits;
            send_buf[14] = station;
            send_buf[15] = (byte)(authentication_code & 0xFF);
            send_buf[16] = (byte)((authentication_code >> 8) & 0xFF);
            send_buf[17] = (byte)((authentication_code >> 16) & 0xFF);
            send_buf[18] = (byte)((authentication_code >> 24) & 0xFF);
            

            if (ModbusTcpClient.Client.Send(send_buf, 19, SocketFlags.None) <= 0)
            { return 10001; }

            int ret = MessageAnalysis_NoData(ref recv_buf, function, temp_transaction);

            return ret;
        }
        /// <summary>
        /// TCP links are closed by their 2-byte link number, serial links by their 1-byte port. For
        /// any other type, function stays 0 and len stays 0, so an empty send is tried, which gives
        /// 10001 when Send returns 0.
        /// </summary>
        public int XNS_MB_CloseConnect(ConnectTarget ConnectTargetVal)
        {            
            ushort function = 0;
            byte[] send_buf = new byte[200];
            byte[] recv_buf = new byte[200];
            ushort temp_transaction = transaction;
            int len = 0;

            if (ConnectTargetVal.type == 1)
            {
                function = 257;
                Pack_MessageHead(ref send_buf, ref function);

                send_buf[5] = 2;
                send_buf[6] = 0;
                send_buf[7] = (byte)(ConnectTargetVal.Comm_num & 0xFF);
                send_buf[8] = (byte)((ConnectTargetVal.Comm_num >> 8) & 0xFF);
                len = 9;
            }
            else if (ConnectTargetVal.type == 2 || ConnectTargetVal.type == 3)
            {
                if (ConnectTargetVal.type == 2) { function = 260; }
                else { function = 295; }

                Pack_MessageHead(ref send_buf, ref function);

                send_buf[5] = 1;
                send_buf[6] = 0;
                send_buf[7] = ConnectTargetVal.ComProt;
                len = 8;
            }

            if (ModbusTcpClient.Client.Send(send_buf, len, SocketFlags.None) <= 0)
            { return 10001; }

            int ret = MessageAnalysis_NoData(ref recv_buf, function, temp_transaction);

            return ret;
        }
        /// <summary>
        /// Each of the four timeouts is sent as 3 little-endian bytes, so only values in
        /// 0..16777215 survive; higher bytes and the sign are dropped. TCP links put the 2-byte
        /// link number first (body 14 bytes); serial links put the 1-byte port first (body 13
        /// bytes).
        /// </summary>
        public int XNS_MB_SetTimeout(ConnectTarget ConnectTargetVal, int ByteTimeout_s, int ByteTimeout_ms, int AnswerTime_s, int AnswerTime_ms)
        {
            ushort function = 0;
            byte[] send_buf = new byte[200];
            byte[] recv_buf = new byte[200];
            Array.Clear(recv_buf, 0, recv_buf.Length);
            ushort temp_transaction = transaction;
            int len = 0;

            if (ConnectTargetVal.type == 1)
            {
                function = 258;
                Pack_MessageHead(ref send_buf, ref function);

                send_buf[5] = 14;
                send_buf[6] = 0;
                send_buf[7] = (byte)(ConnectTargetVal.Comm_num & 0xFF);
                send_buf[8] = (byte)((ConnectTargetVal.Comm_num >> 8) & 0xFF);
                send_buf[9] = (byte)(ByteTimeout_s & 0xFF);
                send_buf[10] = (byte)((ByteTimeout_s >> 8) & 0xFF);
                send_buf[11] = (byte)((ByteTimeout_s >> 16) & 0xFF);

                send_buf[12] = (byte)(ByteTimeout_ms & 0xFF);
                send_buf[13] = (byte)((ByteTimeout_ms >> 8) & 0xFF);
                send_buf[14] = (byte)((ByteTimeout_ms >> 16) & 0xFF);

                send_buf[15] = (byte)(AnswerTime_s & 0xFF);
                send_buf[16] = (byte)((AnswerTime_s >> 8) & 0xFF);
                send_buf[17] = (byte)((AnswerTime_s >> 16) & 0xFF);

                send_buf[18] = (byte)(AnswerTime_ms & 0xFF);
                send_buf[19] = (byte)((AnswerTime_ms >> 8) & 0xFF);
                send_buf[20] = (byte)((AnswerTime_ms >> 16) & 0xFF);

                len = 21;
            }
            else if(ConnectTargetVal.type == 2 || ConnectTargetVal.type == 3)
            {
                if (ConnectTargetVal.type == 2) { function = 261; }
                else { function = 296; }

                Pack_MessageHead(ref send_buf, ref function);
                send_buf[5] = 13;
                send_buf[6] = 0;
                send_buf[7] = ConnectTargetVal.ComProt;

                send_buf[8] = (byte)(ByteTimeout_s & 0xFF);
                send_buf[9] = (byte)((ByteTimeout_s >> 8) & 0xFF);
                send_buf[10] = (byte)((ByteTimeout_s >> 16) & 0xFF);

                send_buf[11] = (byte)(ByteTimeout_ms & 0xFF);
                send_buf[12] = (byte)((ByteTimeout_ms >> 8) & 0xFF);
                send_buf[13] = (byte)((ByteTimeout_ms >> 16) & 0xFF);

                send_buf[14] = (byte)(AnswerTime_s & 0xFF);
                send_buf[15] = (byte)((AnswerTime_s >> 8) & 0xFF);
                send_buf[16] = (byte)((AnswerTime_s >> 16) & 0xFF);

                send_buf[17] = (byte)(AnswerTime_ms & 0xFF);
                send_buf[18] = (byte)((AnswerTime_ms >> 8) & 0xFF);
                send_buf[19] = (byte)((AnswerTime_ms >> 16) & 0xFF);
                len = 20;
            }          

            if (ModbusTcpClient.Client.Send(send_buf, len, SocketFlags.None) <= 0)
            { return 10001; }

            int ret = MessageAnalysis_NoData(ref recv_buf, function, temp_transaction);

            return ret;
        }


        /* 报文构造与解析 */
        private void Pack_MessageHead(ref byte[] sendBuf, ref ushort function)
        {
            // Every request starts with a 5-byte header: byte 0 is the protocol version, bytes 1-2
            // the transaction number (low byte first), bytes 3-4 the function code (low byte
            // first). Callers then write a 2-byte little-endian body length at bytes 5-6 and the
            // body from byte 7. The buffer is cleared first so stale bytes from a reused buffer
            // cannot leak into fields the caller leaves unset.
            Array.Clear(sendBuf, 0, sendBuf.Length);
            sendBuf[0] = version;
            sendBuf[1] = (byte)(transaction & 0xff);
            sendBuf[2] = (byte)((transaction >> 8) & 0xff);

            // The transaction number is written into the frame before it is advanced, so callers
            // must read it into temp_transaction before calling this method; that saved value is
            // what the reply is matched against. After 0xFFFF it wraps to 0, so 65536 requests
            // later a number is reused.
            if (transaction == 0xffff)
            { transaction = 0; }
            else
            { transaction++; }
            sendBuf[3] = (byte)(function & 0xff);
            sendBuf[4] = (byte)((function >> 8) & 0xff);
        }
        /// <summary>
        /// Reads one reply for a request that expects no payload. It first reads the 9-byte reply
        /// header: version, transaction (2), function (2), status (2) and payload length (2), all
        /// little-endian. Then it reads exactly that many payload bytes. Receive can return fewer
        /// bytes than asked, so both reads loop until the count is reached. A return of 0 means the
        /// gateway closed the connection and gives 10002.
        /// </summary>
        private int MessageAnalysis_NoData(ref byte[] recvBuf, ushort function, ushort transaction_temp)
        {
            Array.Clear(recvBuf, 0, recvBuf.Length);
            /* 接收返回帧的MBAP，如果错误会在这里返回超时信息 */
            int i = 0;
            int data = 0;
            while (i < 9)
            {
                int len = 0;
                len = ModbusTcpClient.Client.Receive(recvBuf, i, 9 - i, SocketFlags.None);
                if (len == 0)
                { return 10002; } //通信超时                    
                i = i + len;
            }

            /* 接收返回帧的数据 */
            i = 0;
            // Example: bytes 7-8 of 0x04 0x00 give a payload of 4 bytes, which are read into
            // recvBuf starting at index 9. recvBuf is 200 bytes for some callers, so a length
            // above 191 would overrun it and throw.
            data = recvBuf[7] + (recvBuf[8] << 8);
            while (i < data)
            {
                int len = 0;
                len = ModbusTcpClient.Client.Receive(recvBuf, 9 + i, data - i, SocketFlags.None);
                if (len == 0)
                { return 10002; }
                i += len;
            }

            /* 帧头解析 */
            if ((recvBuf[0] != version)
               || (recvBuf[1] + (recvBuf[2] << 8) != transaction_temp)
               || (recvBuf[3] + (recvBuf[4] << 8) != function)
               || (data != 0))
            {
                return 10010;//消息错误
            }

            //返回值查询
            if ((recvBuf[5] + (recvBuf[6] << 8)) != 0)
            {
                return recvBuf[5] + (recvBuf[6] << 8);
            }
            return 0;
        }
        /// <summary>
        /// Like MessageAnalysis_NoData, but it allows a payload and reports its length in data_len.
        /// The status is not returned here. Callers treat data_len 0 as failure and then read the
        /// status from recvBuf[5..6] themselves.
        /// </summary>
        private int MessageAnalysis_HaveData(ref byte[] recvBuf, ushort function, ushort transaction_temp, ref int data_len)
        {
            Array.Clear(recvBuf, 0, recvBuf.Length);
            /* 接收返回帧的MBAP，如果错误会在这里返回超时信息 */
            int i = 0;
            int data = 0;
            while (i < 9)
            {
                int len = 0;
                len = ModbusTcpClient.Client.Receive(recvBuf, i, 9 - i, SocketFlags.None);
                if (len == 0)
                { return 10002; }
                i = i + len;
            }

            /* 接收返回帧的数据 */
            i = 0;
            data = recvBuf[7] + (recvBuf[8] << 8);
            while (i < data)
            {
                int len = 0;
                len = ModbusTcpClient.Client.Receive(recvBuf, 9 + i, data - i, SocketFlags.None);
                if (len == 0)
                { return 10002; }
                i += len;
            }

            /* 帧头解析 */
            if ((recvBuf[0] != version)
               || (recvBuf[1] + (recvBuf[2] << 8) != transaction_temp)
               || (recvBuf[3] + (recvBuf[4] << 8) != function)
               || ((recvBuf[5] + (recvBuf[6] << 8)) != 0) && (data != 0))
            {
                return 10010;//消息错误
            }

            data_len = data;
            return 0;
        }


        /* Modbus Function */
        public int XNS_MB_ReadCoil(ConnectTarget ConnectTargetVal, ushort addr, ushort num, ref byte[] dataBuf)
        {
            ushort function = 262;
            // The buffers are sized for the largest frames the gateway is expected to handle;
            // requests or replies past 2100 bytes would throw on copy.
            byte[] send_buf = new byte[2100];//最极端情况，发送4+1800，接收4+250
            byte[] recv_buf = new byte[2100];
            Array.Clear(recv_buf, 0, recv_buf.Length);
            ushort temp_transaction = transaction;

            Pack_MessageHead(ref send_buf, ref function);

            int len = 0;
            // Common body prefix for data functions: byte 7 repeats the link type (1, 2 or 3),
            // followed by the 2-byte link number for TCP or the 1-byte port for serial. That is
            // why every TCP body is one byte longer than its serial counterpart and all later
            // offsets shift by one.
            if (ConnectTargetVal.type == 1)
            {
                send_buf[5] = 7;
                send_buf[6] = 0;
                send_buf[7] = 1;
                send_buf[8] = (byte)(ConnectTargetVal.Comm_num & 0xFF);
                send_buf[9] = (byte)((ConnectTargetVal.Comm_num >> 8) & 0xFF);
                send_buf[10] = (byte)(addr & 0xFF);
                send_buf[11] = (byte)((addr >> 8) & 0xFF);
                send_buf[12] = (byte)(num & 0xFF);
                send_buf[13] = (byte)((num >> 8) & 0xFF);
                len = 14;
            }
            else if (ConnectTargetVal.type == 2 || ConnectTargetVal.type == 3)
            {
                send_buf[5] = 6;
                send_buf[6] = 0;

                if (ConnectTargetVal.type == 2) { send_buf[7] = 2; }
                else { send_buf[7] = 3; }

                send_buf[8] = ConnectTargetVal.ComProt;
                send_buf[9] = (byte)(addr & 0xFF);
                send_buf[10] = (byte)((addr >> 8) & 0xFF);
                send_buf[11] = (byte)(num & 0xFF);
                send_buf[12] = (byte)((num >> 8) & 0xFF);
                len = 13;
            }

            if (ModbusTcpClient.Client.Send(send_buf, len, SocketFlags.None) <= 0)
            { return 10001; }

            len = 0;
            int ret = MessageAnalysis_HaveData(ref recv_buf, function, temp_transaction, ref len);
            if (ret != 0)
            { return ret; }

            // An empty payload means the request failed, and the gateway's status is returned. A
            // status of 0 with no payload also lands here and reads as success with nothing
            // copied.
            if (len == 0)
            { return (recv_buf[5] + (recv_buf[6] << 8)); }

            // The payload's first 2 bytes (recv_buf 9-10) are skipped and the rest is copied.
            // Example: a payload of 6 bytes copies recv_buf[11..14], 4 bytes, into dataBuf.
            // dataBuf must hold at least len-2 bytes, or Array.Copy throws. A 1-byte payload gives
            // a count of -1 and throws.
            Array.Copy(recv_buf, 11, dataBuf, 0, len-2);

            return 0;
        }
        public int XNS_MB_ReadDisperseCoil(ConnectTarget ConnectTargetVal, ushort addr, ushort num, ref byte[] dataBuf)
        {
            ushort function = 263;
            byte[] send_buf = new byte[2100];//最极端情况，发送4+1800，接收4+250
            byte[] recv_buf = new byte[2100];
            Array.Clear(recv_buf, 0, recv_buf.Length);
            ushort temp_transaction = transaction;

            Pack_MessageHead(ref send_buf, ref function);

            int len = 0;           
            if (ConnectTargetVal.type == 1)
            {
                send_buf[5] = 7;
                send_buf[6] = 0;
                send_buf[7] = 1;
                send_buf[8] = (byte)(ConnectTargetVal.Comm_num & 0xFF);
                send_buf[9] = (byte)((ConnectTargetVal.Comm_num >> 8) & 0xFF);
                send_buf[10] = (byte)(addr & 0xFF);
                send_buf[11] = (byte)((addr >> 8) & 0xFF);
                send_buf[12] = (byte)(num & 0xFF);
                send_buf[13] = (byte)((num >> 8) & 0xFF);
                len = 14;
            }
            else if (ConnectTargetVal.type == 2 || ConnectTargetVal.type == 3)
            {
                send_buf[5] = 6;
                send_buf[6] = 0;
                if (ConnectTargetVal.type == 2) { send_buf[7] = 2; }
                else { send_buf[7] = 3; }
                send_buf[8] = ConnectTargetVal.ComProt;
                send_buf[9] = (byte)(addr & 0xFF);
                send_buf[10] = (byte)((addr >> 8) & 0xFF);
                send_buf[11] = (byte)(num & 0xFF);
                send_buf[12] = (byte)((num >> 8) & 0xFF);
                len = 13;
            }

            if (ModbusTcpClient.Client.Send(send_buf, len, SocketFlags.None) <= 0)
            { return 10001; }

            len = 0;
            int ret = MessageAnalysis_HaveData(ref recv_buf, function, temp_transaction, ref len);
            if (ret != 0)
            { return ret; }

            if (len == 0)
            { return (recv_buf[5] + (recv_buf[6] << 8)); }

            Array.Copy(recv_buf, 11, dataBuf, 0, len - 2);

            return 0;
        }
        public int XNS_MB_ReadHoldingRegister(ConnectTarget ConnectTargetVal, ushort addr, ushort num, ref byte[] dataBuf)
        {
            ushort function = 264;
            byte[] send_buf = new byte[2100];//最极端情况，发送4+1800，接收4+250
            byte[] recv_buf = new byte[2100];
            Array.Clear(recv_buf, 0, recv_buf.Length);
            ushort temp_transaction = transaction;

            Pack_MessageHead(ref send_buf, ref function);

            int len = 0;
            if (ConnectTargetVal.type == 1)
            {
                send_buf[5] = 7;
                send_buf[6] = 0;
                send_buf[7] = 1;
                send_buf[8] = (byte)(ConnectTargetVal.Comm_num & 0xFF);
                send_buf[9] = (byte)((ConnectTargetVal.Comm_num >> 8) & 0xFF);
                send_buf[10] = (byte)(addr & 0xFF);
                send_buf[11] = (byte)((addr >> 8) & 0xFF);
                send_buf[12] = (byte)(num & 0xFF);
                send_buf[13] = (byte)((num >> 8) & 0xFF);
                len = 14;
            }
            else if (ConnectTargetVal.type == 2 || ConnectTargetVal.type == 3)
            {
                send_buf[5] = 6;
                send_buf[6] = 0;

                if (ConnectTargetVal.type == 2) { send_buf[7] = 2; }
                else { send_buf[7] = 3; }

                send_buf[8] = ConnectTargetVal.ComProt;
                send_buf[9] = (byte)(addr & 0xFF);
                send_buf[10] = (byte)((addr >> 8) & 0xFF);
                send_buf[11] = (byte)(num & 0xFF);
                send_buf[12] = (byte)((num >> 8) & 0xFF);
                len = 13;
            }

            if (ModbusTcpClient.Client.Send(send_buf, len, SocketFlags.None) <= 0)
            { return 10001; }

            len = 0;
            int ret = MessageAnalysis_HaveData(ref recv_buf, function, temp_transaction, ref len);
            if (ret != 0)
            { return ret; }

            if (len == 0)
            { return (recv_buf[5] + (recv_buf[6] << 8)); }

            Array.Copy(recv_buf, 11, dataBuf, 0, len - 2);

            return 0;
        }
        public int XNS_MB_ReadInputRegister(ConnectTarget ConnectTargetVal, ushort addr, ushort num, ref byte[] dataBuf)
        {
            ushort function = 265;
            byte[] send_buf = new byte[2100];//最极端情况，发送4+1800，接收4+250
            byte[] recv_buf = new byte[2100];
            Array.Clear(recv_buf, 0, recv_buf.Length);
            ushort temp_transaction = transaction;

            Pack_MessageHead(ref send_buf, ref function);

            int len = 0;           
            if (ConnectTargetVal.type == 1)
            {
                send_buf[5] = 7;
                send_buf[6] = 0;
                send_buf[7] = 1;
                send_buf[8] = (byte)(ConnectTargetVal.Comm_num & 0xFF);
                send_buf[9] = (byte)((ConnectTargetVal.Comm_num >> 8) & 0xFF);
                send_buf[10] = (byte)(addr & 0xFF);
                send_buf[11] = (byte)((addr >> 8) & 0xFF);
                send_buf[12] = (byte)(num & 0xFF);
                send_buf[13] = (byte)((num >> 8) & 0xFF);
                len = 14;
            }
            else if (ConnectTargetVal.type == 2 || ConnectTargetVal.type == 3)
            {
                send_buf[5] = 6;
                send_buf[6] = 0;
                if (ConnectTargetVal.type == 2) { send_buf[7] = 2; }
                else { send_buf[7] = 3; }
                send_buf[8] = ConnectTargetVal.ComProt;
                send_buf[9] = (byte)(addr & 0xFF);
                send_buf[10] = (byte)((addr >> 8) & 0xFF);
                send_buf[11] = (byte)(num & 0xFF);
                send_buf[12] = (byte)((num >> 8) & 0xFF);
                len = 13;
            }

            if (ModbusTcpClient.Client.Send(send_buf, len, SocketFlags.None) <= 0)
            { return 10001; }

            len = 0;
            int ret = MessageAnalysis_HaveData(ref recv_buf, function, temp_transaction, ref len);
            if (ret != 0)
            { return ret; }

            if (len == 0)
            { return (recv_buf[5] + (recv_buf[6] << 8)); }

            Array.Copy(recv_buf, 11, dataBuf, 0, len - 2);

            return 0;
        }

        /// <summary>
        /// The coil value is sent as one raw byte; no conversion is done on the value the caller
        /// gives.
        /// </summary>
        public int XNS_MB_WriteSingleCoil(ConnectTarget ConnectTargetVal, ushort addr, byte num)
        {
            ushort function = 272;
            byte[] send_buf = new byte[2100];//最极端情况，发送4+1800，接收4+250
            byte[] recv_buf = new byte[2100];
            Array.Clear(recv_buf, 0, recv_buf.Length);
            ushort temp_transaction = transaction;

            Pack_MessageHead(ref send_buf, ref function);

            int len = 0;
            if (ConnectTargetVal.type == 1)
            {
                send_buf[5] = 6;
                send_buf[6] = 0;
                send_buf[7] = 1;
                send_buf[8] = (byte)(ConnectTargetVal.Comm_num & 0xFF);
                send_buf[9] = (byte)((ConnectTargetVal.Comm_num >> 8) & 0xFF);
                send_buf[10] = (byte)(addr & 0xFF);
                send_buf[11] = (byte)((addr >> 8) & 0xFF);
                send_buf[12] = num;
                len = 13;
            }
            else if (ConnectTargetVal.type == 2 || ConnectTargetVal.type == 3)
            {
                send_buf[5] = 5;
                send_buf[6] = 0;
                if (ConnectTargetVal.type == 2) { send_buf[7] = 2; }
                else { send_buf[7] = 3; }

                send_buf[8] = ConnectTargetVal.ComProt;
                send_buf[9] = (byte)(addr & 0xFF);
                send_buf[10] = (byte)((addr >> 8) & 0xFF);
                send_buf[11] = num;
                len = 12;
            }

            if (ModbusTcpClient.Client.Send(send_buf, len, SocketFlags.None) <= 0)
            { return 10001; }
            
            int ret = MessageAnalysis_NoData(ref recv_buf, function, temp_transaction);

            return ret;
        }
        public int XNS_MB_WriteMultiCoil(ConnectTarget ConnectTargetVal, ushort addr, ushort num, byte[] contents)
        {
            ushort function = 274;
            byte[] send_buf = new byte[2100];//最极端情况，发送4+1800，接收4+250
            byte[] recv_buf = new byte[2100];
            Array.Clear(recv_buf, 0, recv_buf.Length);
            ushort temp_transaction = transaction;

            Pack_MessageHead(ref send_buf, ref function);

            int len = 0;    
            if (ConnectTargetVal.type == 1)
            {
                // The body length covers the fixed fields plus num data bytes, so num here counts
                // bytes of contents, not coils. Example: TCP with num 3 gives a body of 7+3 = 10,
                // sent as 0A 00.
                send_buf[5] = (byte)(7 + num);
                send_buf[6] = (byte)(((7 + num) >> 8) & 0xFF);
                send_buf[7] = 1;
                send_buf[8] = (byte)(ConnectTargetVal.Comm_num & 0xFF);
                send_buf[9] = (byte)((ConnectTargetVal.Comm_num >> 8) & 0xFF);
                send_buf[10] = (byte)(addr & 0xFF);
                send_buf[11] = (byte)((addr >> 8) & 0xFF);
                send_buf[12] = (byte)(num & 0xFF);
                send_buf[13] = (byte)((num >> 8) & 0xFF);
                len = 14;
            }
            else if (ConnectTargetVal.type == 2 || ConnectTargetVal.type == 3)
            {
                send_buf[5] = (byte)(6 + num);
                send_buf[6] = (byte)(((6 + num) >> 8) & 0xFF);

                if (ConnectTargetVal.type == 2) { send_buf[7] = 2; }
                else { send_buf[7] = 3; }

                send_buf[8] = ConnectTargetVal.ComProt;
                send_buf[9] = (byte)(addr & 0xFF);
                send_buf[10] = (byte)((addr >> 8) & 0xFF);
                send_buf[11] = (byte)(num & 0xFF);
                send_buf[12] = (byte)((num >> 8) & 0xFF);
                len = 13;
            }

            // contents must hold at least num bytes or Array.Copy throws. The send length len+num
            // must stay within the 2100-byte buffer.
            Array.Copy(contents, 0, send_buf, len, num);

            if (ModbusTcpClient.Client.Send(send_buf, len + num, SocketFlags.None) <= 0)
            { return 10001; }

            int ret = MessageAnalysis_NoData(ref recv_buf, function, temp_transaction);
            return ret;
        }
        public int XNS_MB_WriteSingleRegister(ConnectTarget ConnectTargetVal, ushort addr, ushort val)
        {
            ushort function = 273;
            byte[] send_buf = new byte[2100];//最极端情况，发送4+1800，接收4+250
            byte[] recv_buf = new byte[2100];
            Array.Clear(recv_buf, 0, recv_buf.Length);
            ushort temp_transaction = transaction;

            Pack_MessageHead(ref send_buf, ref function);

            int len = 0;           
            if (ConnectTargetVal.type == 1)
            {
                send_buf[5] = 7;
                send_buf[6] = 0;
                send_buf[7] = 1;
                send_buf[8] = (byte)(ConnectTargetVal.Comm_num & 0xFF);
                send_buf[9] = (byte)((ConnectTargetVal.Comm_num >> 8) & 0xFF);
                send_buf[10] = (byte)(addr & 0xFF);
                send_buf[11] = (byte)((addr >> 8) & 0xFF);
                send_buf[12] = (byte)(val & 0xFF);
                send_buf[13] = (byte)((val >> 8) & 0xFF);
                len = 14;
            }
            else if (ConnectTargetVal.type == 2 || ConnectTargetVal.type == 3)
            {
                send_buf[5] = 6;
                send_buf[6] = 0;
                if (ConnectTargetVal.type == 2) { send_buf[7] = 2; }
                else { send_buf[7] = 3; }

                send_buf[8] = ConnectTargetVal.ComProt;
                send_buf[9] = (byte)(addr & 0xFF);
                send_buf[10] = (byte)((addr >> 8) & 0xFF);
                send_buf[11] = (byte)(val & 0xFF);
                send_buf[12] = (byte)((val >> 8) & 0xFF);
                len = 13;
            }
            if (ModbusTcpClient.Client.Send(send_buf, len, SocketFlags.None) <= 0)
            { return 10001; }

            int ret = MessageAnalysis_NoData(ref recv_buf, function, temp_transaction);

            return ret;
        }
        public int XNS_MB_WriteMultiRegister(ConnectTarget ConnectTargetVal, ushort addr, ushort num, byte[] contents)
        {
            ushort function = 275;
            byte[] send_buf = new byte[2100];//最极端情况，发送4+1800，接收4+250
            byte[] recv_buf = new byte[2100];
            Array.Clear(recv_buf, 0, recv_buf.Length);
            ushort temp_transaction = transaction;

            Pack_MessageHead(ref send_buf, ref function);

            int len = 0;
            if (ConnectTargetVal.type == 1)
            {
                // Registers are 2 bytes each, so the body grows by num*2. Example: TCP with num 4
                // gives 7+8 = 15, and 8 bytes of contents are appended.
                send_buf[5] = (byte)(7 + num * 2);
                send_buf[6] = (byte)(((7 + num * 2) >> 8) & 0xFF);
                send_buf[7] = 1;
                send_buf[8] = (byte)(ConnectTargetVal.Comm_num & 0xFF);
                send_buf[9] = (byte)((ConnectTargetVal.Comm_num >> 8) & 0xFF);
                send_buf[10] = (byte)(addr & 0xFF);
                send_buf[11] = (byte)((addr >> 8) & 0xFF);
                send_buf[12] = (byte)(num & 0xFF);
                send_buf[13] = (byte)((num >> 8) & 0xFF);
                len = 14;
            }
            else if (ConnectTargetVal.type == 2 || ConnectTargetVal.type == 3)
            {
                send_buf[5] = (byte)(6 + num * 2);
                send_buf[6] = (byte)(((6 + num * 2) >> 8) & 0xFF);
                if (ConnectTargetVal.type == 2) { send_buf[7] = 2; }
                else { send_buf[7] = 3; }

                send_buf[8] = ConnectTargetVal.ComProt;
                send_buf[9] = (byte)(addr & 0xFF);
                send_buf[10] = (byte)((addr >> 8) & 0xFF);
                send_buf[11] = (byte)(num & 0xFF);
                send_buf[12] = (byte)((num >> 8) & 0xFF);
                len = 13;
            }
            Array.Copy(contents, 0, send_buf, len, num * 2);
            if (ModbusTcpClient.Client.Send(send_buf, len + num * 2, SocketFlags.None) <= 0)
            { return 10001; }
            
            int ret = MessageAnalysis_NoData(ref recv_buf, function, temp_transaction);

            return ret;
        }

        /* 额外接口实现 */
        public int XNS_MB_Modbus_GetVersionInfo(ref string Windows_VersionInfo, ref string Api_VersionInfo)
        {
            // The API version string is filled in before any request, so it is set even if the
            // gateway call fails.
            Api_VersionInfo = XNet_API_VersionInfo;

            ushort function = 1;
            byte[] send_buf = new byte[200];     
            byte[] recv_buf = new byte[200];
            ushort temp_transaction = transaction;

            Pack_MessageHead(ref send_buf, ref function);
            send_buf[5] = 0;
            send_buf[6] = 0;

            if (ModbusTcpClient.Client.Send(send_buf, 7, SocketFlags.None) <= 0)
            { return 10001; }

            int len = 0;
            int ret = MessageAnalysis_HaveData(ref recv_buf, function, temp_transaction, ref len);
            if (ret != 0)
            { return ret; }

            if (len == 0)
            { return (recv_buf[5] + (recv_buf[6] << 8)); }

            byte[] version_temp = new byte[4];
            Array.Copy(recv_buf, 9, version_temp, 0, len);

            Windows_VersionInfo = "v" + version_temp[0].ToString() + "." + version_temp[1].ToString() + "." + version_temp[2].ToString() + "." + version_temp[3].ToString();

            return 0;
        }
        public int XNS_MB_ReadFile(ConnectTarget ConnectTargetVal, ushort file_no, ushort record_no, ushort record_num, ref byte[] dataBuf)
        {
            ushort function = 277;
            byte[] send_buf = new byte[2100];//最极端情况，发送9+250*2，接收4+250
            byte[] recv_buf = new byte[2100];
            Array.Clear(recv_buf, 0, recv_buf.Length);
            ushort temp_transaction = transaction;

            Pack_MessageHead(ref send_buf, ref function);

            int len = 0;            
            if (ConnectTargetVal.type == 1)
            {
                send_buf[5] = 9;
                send_buf[6] = 0;
                send_buf[7] = 1;
                send_buf[8] = (byte)(ConnectTargetVal.Comm_num & 0xFF);
                send_buf[9] = (byte)((ConnectTargetVal.Comm_num >> 8) & 0xFF);
                send_buf[10] = (byte)(file_no & 0xFF);
                send_buf[11] = (byte)((file_no >> 8) & 0xFF);
                send_buf[12] = (byte)(record_no & 0xFF);
                send_buf[13] = (byte)((record_no >> 8) & 0xFF);
                send_buf[14] = (byte)(record_num & 0xFF);
                send_buf[15] = (byte)((record_num >> 8) & 0xFF);
                len = 16;
            }
            else if (ConnectTargetVal.type == 2 || ConnectTargetVal.type == 3)
            {
                send_buf[5] = 8;
                send_buf[6] = 0;
                if (ConnectTargetVal.type == 2) { send_buf[7] = 2; }
                else { send_buf[7] = 3; }

                send_buf[8] = ConnectTargetVal.ComProt;
                send_buf[9] = (byte)(file_no & 0xFF);
                send_buf[10] = (byte)((file_no >> 8) & 0xFF);
                send_buf[11] = (byte)(record_no & 0xFF);
                send_buf[12] = (byte)((record_no >> 8) & 0xFF);
                send_buf[13] = (byte)(record_num & 0xFF);
                send_buf[14] = (byte)((record_num >> 8) & 0xFF);
                len = 15;
            }

            if (ModbusTcpClient.Client.Send(send_buf, len, SocketFlags.None) <= 0)
            { return 10001; }

            len = 0;
            int ret = MessageAnalysis_HaveData(ref recv_buf, function, temp_transaction, ref len);
            if(ret!=0)
            { return ret; }

            if (len == 0)
            { return (recv_buf[5] + (recv_buf[6] << 8)); }

            Array.Copy(recv_buf, 11, dataBuf, 0, len - 2);

            return 0;
        }
        public int XNS_MB_WriteFile(ConnectTarget ConnectTargetVal, ushort file_no, ushort record_no, ushort record_num, byte[] contents)
        {
            ushort function = 278;
            byte[] send_buf = new byte[2100];
            byte[] recv_buf = new byte[2100];
            Array.Clear(recv_buf, 0, recv_buf.Length);
            ushort temp_transaction = transaction;

            Pack_MessageHead(ref send_buf, ref function);

            int len = 0;           
            if (ConnectTargetVal.type == 1)
            {
                // record_num counts 2-byte words, so the body grows by record_num*2 and contents
                // must hold that many bytes. Example: TCP, record_num 10 gives 9+20 = 29.
                send_buf[5] = (byte)(9 + record_num*2);
                send_buf[6] = (byte)(((9 + record_num*2) >> 8) & 0xFF);
                send_buf[7] = 1;
                send_buf[8] = (byte)(ConnectTargetVal.Comm_num & 0xFF);
                send_buf[9] = (byte)((ConnectTargetVal.Comm_num >> 8) & 0xFF);
                send_buf[10] = (byte)(file_no & 0xFF);
                send_buf[11] = (byte)((file_no >> 8) & 0xFF);
                send_buf[12] = (byte)(record_no & 0xFF);
                send_buf[13] = (byte)((record_no >> 8) & 0xFF);
                send_buf[14] = (byte)(record_num & 0xFF);
                send_buf[15] = (byte)((record_num >> 8) & 0xFF);
                len = 16;
            }
            else if (ConnectTargetVal.type == 2 || ConnectTargetVal.type == 3)
            {
                send_buf[5] = (byte)(8 + record_num * 2);
                send_buf[6] = (byte)(((8 + record_num * 2) >> 8) & 0xFF);
                if (ConnectTargetVal.type == 2) { send_buf[7] = 2; }
                else { send_buf[7] = 3; }

                send_buf[8] = ConnectTargetVal.ComProt;
                send_buf[9] = (byte)(file_no & 0xFF);
                send_buf[10] = (byte)((file_no >> 8) & 0xFF);
                send_buf[11] = (byte)(record_no & 0xFF);
                send_buf[12] = (byte)((record_no >> 8) & 0xFF);
                send_buf[13] = (byte)(record_num & 0xFF);
                send_buf[14] = (byte)((record_num >> 8) & 0xFF);
                len = 15;
            }

            Array.Copy(contents, 0, send_buf, len, record_num * 2);
            if (ModbusTcpClient.Client.Send(send_buf, len + record_num*2, SocketFlags.None) <= 0)
            { return 10001; }
            
            int ret = MessageAnalysis_NoData(ref recv_buf, function, temp_transaction);

            return ret;
        }
        /// <summary>
        /// addr is sent as 4 little-endian bytes, the full int including sign bits, followed by the
        /// AND mask and the OR mask, 2 bytes each.
        /// </summary>
        public int XNS_MB_ShieldWriteReg(ConnectTarget ConnectTargetVal, int addr, ushort and_mask, ushort or_mask)
        {
            ushort function = 279;
            byte[] send_buf = new byte[2100];
            byte[] recv_buf = new byte[2100];
            Array.Clear(recv_buf, 0, recv_buf.Length);
            ushort temp_transaction = transaction;

            Pack_MessageHead(ref send_buf, ref function);

            int len = 0;
            if (ConnectTargetVal.type == 1)
            {
                send_buf[5] = 11;
                send_buf[6] = 0;
                send_buf[7] = 1;
                send_buf[8] = (byte)(ConnectTargetVal.Comm_num & 0xFF);
                send_buf[9] = (byte)((ConnectTargetVal.Comm_num >> 8) & 0xFF);
                send_buf[10] = (byte)(addr & 0xFF);
                send_buf[11] = (byte)((addr >> 8) & 0xFF);
                send_buf[12] = (byte)((addr >> 16) & 0xFF);
                send_buf[13] = (byte)((addr >> 24) & 0xFF);

                send_buf[14] = (byte)(and_mask & 0xFF);
                send_buf[15] = (byte)((and_mask >> 8) & 0xFF);

                send_buf[16] = (byte)(or_mask & 0xFF);
                send_buf[17] = (byte)((or_mask >> 8) & 0xFF);
                len = 18;
            }
            else if (ConnectTargetVal.type == 2 || ConnectTargetVal.type == 3)
            {
                send_buf[5] = 10;
                send_buf[6] = 0;
                if (ConnectTargetVal.type == 2) { send_buf[7] = 2; }
                else { send_buf[7] = 3; }
                send_buf[8] = ConnectTargetVal.ComProt;
                send_buf[9] = (byte)(addr & 0xFF);
                send_buf[10] = (byte)((addr >> 8) & 0xFF);
                send_buf[11] = (byte)((addr >> 16) & 0xFF);
                send_buf[12] = (byte)((addr >> 24) & 0xFF);

                send_buf[13] = (byte)(and_mask & 0xFF);
                send_buf[14] = (byte)((and_mask >> 8) & 0xFF);

                send_buf[15] = (byte)(or_mask & 0xFF);
                send_buf[16] = (byte)((or_mask >> 8) & 0xFF);
                len = 17;
            }

            if (ModbusTcpClient.Client.Send(send_buf, len, SocketFlags.None) <= 0)
            { return 10001; }

            int ret = MessageAnalysis_NoData(ref recv_buf, function, temp_transaction);

            return ret;
        }
        public int XNS_MB_ReadAndWriteReg(ConnectTarget ConnectTargetVal, int ReadDddr, ushort ReadNum, int WriteDddr, ushort WriteNum, byte[] contents, ref byte[] dataBuf)
        {
            ushort function = 280;
            byte[] send_buf = new byte[2100];//设置一个头发100的空间
            byte[] recv_buf = new byte[2100];
            Array.Clear(recv_buf, 0, recv_buf.Length);
            ushort temp_transaction = transaction;

            Pack_MessageHead(ref send_buf, ref function);

            int len = 0;
            if (ConnectTargetVal.type == 1)
            {
                // Read and write addresses are 4 bytes each and the counts 2 bytes each; only the
                // write data follows in the request. Example: TCP with WriteNum 2 gives a body of
                // 15+4 = 19. The read result is handled like the other reads, skipping the first 2
                // payload bytes.
                send_buf[5] = (byte)(15 + WriteNum * 2);
                send_buf[6] = (byte)(((15 + WriteNum * 2) >> 8) & 0xFF);
                send_buf[7] = 1;
                send_buf[8] = (byte)(ConnectTargetVal.Comm_num & 0xFF);
                send_buf[9] = (byte)((ConnectTargetVal.Comm_num >> 8) & 0xFF);
                send_buf[10] = (byte)(ReadDddr & 0xFF);
                send_buf[11] = (byte)((ReadDddr >> 8) & 0xFF);
                send_buf[12] = (byte)((ReadDddr >> 16) & 0xFF);
                send_buf[13] = (byte)((ReadDddr >> 24) & 0xFF);

                send_buf[14] = (byte)(ReadNum & 0xFF);
                send_buf[15] = (byte)((ReadNum >> 8) & 0xFF);

                send_buf[16] = (byte)(WriteDddr & 0xFF);
                send_buf[17] = (byte)((WriteDddr >> 8) & 0xFF);
                send_buf[18] = (byte)((WriteDddr >> 16) & 0xFF);
                send_buf[19] = (byte)((WriteDddr >> 24) & 0xFF);

                send_buf[20] = (byte)(WriteNum & 0xFF);
                send_buf[21] = (byte)((WriteNum >> 8) & 0xFF);
                len = 22;
            }
            else if (ConnectTargetVal.type == 2 || ConnectTargetVal.type == 3)
            {
                send_buf[5] = (byte)(14 + WriteNum * 2);
                send_buf[6] = (byte)(((14 + WriteNum * 2) >> 8) & 0xFF);
                if (ConnectTargetVal.type == 2) { send_buf[7] = 2; }
                else { send_buf[7] = 3; }
                send_buf[8] = ConnectTargetVal.ComProt;
                send_buf[9] = (byte)(ReadDddr & 0xFF);
                send_buf[10] = (byte)((ReadDddr >> 8) & 0xFF);
                send_buf[11] = (byte)((ReadDddr >> 16) & 0xFF);
                send_buf[12] = (byte)((ReadDddr >> 24) & 0xFF);

                send_buf[13] = (byte)(ReadNum & 0xFF);
                send_buf[14] = (byte)((ReadNum >> 8) & 0xFF);

                send_buf[15] = (byte)(WriteDddr & 0xFF);
                send_buf[16] = (byte)((WriteDddr >> 8) & 0xFF);
                send_buf[17] = (byte)((WriteDddr >> 16) & 0xFF);
                send_buf[18] = (byte)((WriteDddr >> 24) & 0xFF);

                send_buf[19] = (byte)(WriteNum & 0xFF);
                send_buf[20] = (byte)((WriteNum >> 8) & 0xFF);
                len = 21;
            }
            Array.Copy(contents, 0, send_buf, len, WriteNum * 2);
            if (ModbusTcpClient.Client.Send(send_buf, len + WriteNum * 2, SocketFlags.None) <= 0)
            { return 10001; }

            len = 0;
            int ret = MessageAnalysis_HaveData(ref recv_buf, function, temp_transaction, ref len);
            if (ret != 0)
            { return ret; }

            if (len == 0)
            { return (recv_buf[5] + (recv_buf[6] << 8)); }

            Array.Copy(recv_buf, 11, dataBuf, 0, len - 2);

            return 0;
        }        
        /// <summary>
        /// The extended calls add a 4-byte address and a 2-byte MTX_type after the count. These
        /// fields are passed through as they are, with no checks here.
        /// </summary>
        public int XNS_MB_ExtendReadCoil(ConnectTarget ConnectTargetVal, int addr, ushort num, ushort MTX_type, ref byte[] dataBuf)
        {
            ushort function = 281;
            byte[] send_buf = new byte[2100];//最极端情况，发送4+1800，接收4+250
            byte[] recv_buf = new byte[2100];
            Array.Clear(recv_buf, 0, recv_buf.Length);
            ushort temp_transaction = transaction;

            Pack_MessageHead(ref send_buf, ref function);

            int len = 0;            
            if (ConnectTargetVal.type == 1)
            {
                send_buf[5] = 11;
                send_buf[6] = 0;
                send_buf[7] = 1;
                send_buf[8] = (byte)(ConnectTargetVal.Comm_num & 0xFF);
                send_buf[9] = (byte)((ConnectTargetVal.Comm_num >> 8) & 0xFF);

                send_buf[10] = (byte)(addr & 0xFF);
                send_buf[11] = (byte)((addr >> 8) & 0xFF);
                send_buf[12] = (byte)((addr >> 16) & 0xFF);
                send_buf[13] = (byte)((addr >> 24) & 0xFF);

                send_buf[14] = (byte)(num & 0xFF);
                send_buf[15] = (byte)((num >> 8) & 0xFF);

                send_buf[16] = (byte)(MTX_type & 0xFF);
                send_buf[17] = (byte)((MTX_type >> 8) & 0xFF);

                len = 18;
            }
            else if (ConnectTargetVal.type == 2 || ConnectTargetVal.type == 3)
            {
                send_buf[5] = 10;
                send_buf[6] = 0;

                if (ConnectTargetVal.type == 2) { send_buf[7] = 2; }
                else { send_buf[7] = 3; }

                send_buf[8] = ConnectTargetVal.ComProt;
                send_buf[9] = (byte)(addr & 0xFF);
                send_buf[10] = (byte)((addr >> 8) & 0xFF);
                send_buf[11] = (byte)((addr >> 16) & 0xFF);
                send_buf[12] = (byte)((addr >> 24) & 0xFF);

                send_buf[13] = (byte)(num & 0xFF);
                send_buf[14] = (byte)((num >> 8) & 0xFF);

                send_buf[15] = (byte)(MTX_type & 0xFF);
                send_buf[16] = (byte)((MTX_type >> 8) & 0xFF);
                len = 17;
            }

            if (ModbusTcpClient.Client.Send(send_buf, len, SocketFlags.None) <= 0)
            { return 10001; }

            len = 0;
            int ret = MessageAnalysis_HaveData(ref recv_buf, function, temp_transaction, ref len);
            if (ret != 0)
            { return ret; }

            if (len == 0)
            { return (recv_buf[5] + (recv_buf[6] << 8)); }

            Array.Copy(recv_buf, 11, dataBuf, 0, len - 2);

            return 0;
        }
        public int XNS_MB_ExtendWriteCoil(ConnectTarget ConnectTargetVal, int addr, ushort num, ushort MTX_type, byte[] contents)
        {
            ushort function = 288;
            byte[] send_buf = new byte[2100];//最极端情况，发送4+1800，接收4+250
            byte[] recv_buf = new byte[2100];
            Array.Clear(recv_buf, 0, recv_buf.Length);
            ushort temp_transaction = transaction;

            Pack_MessageHead(ref send_buf, ref function);

            int len = 0;
            if (ConnectTargetVal.type == 1)
            {
                // num counts bytes here, as in XNS_MB_WriteMultiCoil: the body is 11+num for TCP
                // and 10+num for serial.
                send_buf[5] = (byte)(11 + num);
                send_buf[6] = (byte)(((11 + num) >> 8) & 0xFF);
                send_buf[7] = 1;
                send_buf[8] = (byte)(ConnectTargetVal.Comm_num & 0xFF);
                send_buf[9] = (byte)((ConnectTargetVal.Comm_num >> 8) & 0xFF);

                send_buf[10] = (byte)(addr & 0xFF);
                send_buf[11] = (byte)((addr >> 8) & 0xFF);
                send_buf[12] = (byte)((addr >> 16) & 0xFF);
                send_buf[13] = (byte)((addr >> 24) & 0xFF);

                send_buf[14] = (byte)(num & 0xFF);
                send_buf[15] = (byte)((num >> 8) & 0xFF);

                send_buf[16] = (byte)(MTX_type & 0xFF);
                send_buf[17] = (byte)((MTX_type >> 8) & 0xFF);
                len = 18;
            }
            else if (ConnectTargetVal.type == 2 || ConnectTargetVal.type == 3)
            {
                send_buf[5] = (byte)(10 + num);
                send_buf[6] = (byte)(((10 + num) >> 8) & 0xFF);
                if (ConnectTargetVal.type == 2) { send_buf[7] = 2; }
                else { send_buf[7] = 3; }
                send_buf[8] = ConnectTargetVal.ComProt;
                send_buf[9] = (byte)(addr & 0xFF);
                send_buf[10] = (byte)((addr >> 8) & 0xFF);
                send_buf[11] = (byte)((addr >> 16) & 0xFF);
                send_buf[12] = (byte)((addr >> 24) & 0xFF);

                send_buf[13] = (byte)(num & 0xFF);
                send_buf[14] = (byte)((num >> 8) & 0xFF);

                send_buf[15] = (byte)(MTX_type & 0xFF);
                send_buf[16] = (byte)((MTX_type >> 8) & 0xFF);
                len = 17;
            }

            Array.Copy(contents, 0, send_buf, len, num);
            if (ModbusTcpClient.Client.Send(send_buf, len + num, SocketFlags.None) <= 0)
            { return 10001; }
            
            int ret = MessageAnalysis_NoData(ref recv_buf, function, temp_transaction);

            return ret;
        }
        public int XNS_MB_ExtendReadHoldingRegister(ConnectTarget ConnectTargetVal, int addr, ushort num, ushort MTX_type, ref byte[] dataBuf)
        {
            ushort function = 289;
            byte[] send_buf = new byte[2100];//最极端情况，发送4+1800，接收4+250
            byte[] recv_buf = new byte[2100];
            Array.Clear(recv_buf, 0, recv_buf.Length);
            ushort temp_transaction = transaction;

            Pack_MessageHead(ref send_buf, ref function);

            int len = 0;
            if (ConnectTargetVal.type == 1)
            {
                send_buf[5] = 11;
                send_buf[6] = 0;
                send_buf[7] = 1;
                send_buf[8] = (byte)(ConnectTargetVal.Comm_num & 0xFF);
                send_buf[9] = (byte)((ConnectTargetVal.Comm_num >> 8) & 0xFF);

                send_buf[10] = (byte)(addr & 0xFF);
                send_buf[11] = (byte)((addr >> 8) & 0xFF);
                send_buf[12] = (byte)((addr >> 16) & 0xFF);
                send_buf[13] = (byte)((addr >> 24) & 0xFF);

                send_buf[14] = (byte)(num & 0xFF);
                send_buf[15] = (byte)((num >> 8) & 0xFF);

                send_buf[16] = (byte)(MTX_type & 0xFF);
                send_buf[17] = (byte)((MTX_type >> 8) & 0xFF);
                len = 18;
            }
            else if (ConnectTargetVal.type == 2 || ConnectTargetVal.type == 3)
            {
                send_buf[5] = 10;
                send_buf[6] = 0;
                if (ConnectTargetVal.type == 2) { send_buf[7] = 2; }
                else { send_buf[7] = 3; }
                send_buf[8] = ConnectTargetVal.ComProt;
                send_buf[9] = (byte)(addr & 0xFF);
                send_buf[10] = (byte)((addr >> 8) & 0xFF);
                send_buf[11] = (byte)((addr >> 16) & 0xFF);
                send_buf[12] = (byte)((addr >> 24) & 0xFF);

                send_buf[13] = (byte)(num & 0xFF);
                send_buf[14] = (byte)((num >> 8) & 0xFF);

                send_buf[15] = (byte)(MTX_type & 0xFF);
                send_buf[16] = (byte)((MTX_type >> 8) & 0xFF);
                len = 17;
            }

            if (ModbusTcpClient.Client.Send(send_buf, len, SocketFlags.None) <= 0)
            { return 10001; }

            len = 0;
            int ret = MessageAnalysis_HaveData(ref recv_buf, function, temp_transaction, ref len);
            if (ret != 0)
            { return ret; }

            if (len == 0)
            { return (recv_buf[5] + (recv_buf[6] << 8)); }

            Array.Copy(recv_buf, 11, dataBuf, 0, len - 2);

            return 0;
        }
        public int XNS_MB_ExtendWriteMultiRegister(ConnectTarget ConnectTargetVal, int addr, ushort num, ushort MTX_type, byte[] contents)
        {
            ushort function = 290;
            byte[] send_buf = new byte[2100];//最极端情况，发送4+1800，接收4+250
            byte[] recv_buf = new byte[2100];
            Array.Clear(recv_buf, 0, recv_buf.Length);
            ushort temp_transaction = transaction;

            Pack_MessageHead(ref send_buf, ref function);

            int len = 0;
            if (ConnectTargetVal.type == 1)
            {
                // num counts 2-byte registers, so the body is 11+num*2 for TCP and 10+num*2 for
                // serial.
                send_buf[5] = (byte)(11 + num * 2);
                send_buf[6] = (byte)(((11 + num * 2) >> 8) & 0xFF);
                send_buf[7] = 1;
                send_buf[8] = (byte)(ConnectTargetVal.Comm_num & 0xFF);
                send_buf[9] = (byte)((ConnectTargetVal.Comm_num >> 8) & 0xFF);

                send_buf[10] = (byte)(addr & 0xFF);
                send_buf[11] = (byte)((addr >> 8) & 0xFF);
                send_buf[12] = (byte)((addr >> 16) & 0xFF);
                send_buf[13] = (byte)((addr >> 24) & 0xFF);

                send_buf[14] = (byte)(num & 0xFF);
                send_buf[15] = (byte)((num >> 8) & 0xFF);

                send_buf[16] = (byte)(MTX_type & 0xFF);
                send_buf[17] = (byte)((MTX_type >> 8) & 0xFF);
                len = 18;
            }
            else if (ConnectTargetVal.type == 2 || ConnectTargetVal.type == 3)
            {
                send_buf[5] = (byte)(10 + num * 2);
                send_buf[6] = (byte)(((10 + num * 2) >> 8) & 0xFF);

                if (ConnectTargetVal.type == 2) { send_buf[7] = 2; }
                else { send_buf[7] = 3; }

                send_buf[8] = ConnectTargetVal.ComProt;
                send_buf[9] = (byte)(addr & 0xFF);
                send_buf[10] = (byte)((addr >> 8) & 0xFF);
                send_buf[11] = (byte)((addr >> 16) & 0xFF);
                send_buf[12] = (byte)((addr >> 24) & 0xFF);

                send_buf[13] = (byte)(num & 0xFF);
                send_buf[14] = (byte)((num >> 8) & 0xFF);

                send_buf[15] = (byte)(MTX_type & 0xFF);
                send_buf[16] = (byte)((MTX_type >> 8) & 0xFF);
                len = 17;
            }
            Array.Copy(contents, 0, send_buf, len, num * 2);
            if (ModbusTcpClient.Client.Send(send_buf, len + num * 2, SocketFlags.None) <= 0)
            { return 10001; }
            
            int ret = MessageAnalysis_NoData(ref recv_buf, function, temp_transaction);

            return ret;
        }
        public int XNS_MB_GetXmodbusVersionInfo(ConnectTarget ConnectTargetVal, ref byte[] dataBuf)
        {
            ushort function = 291;
            byte[] send_buf = new byte[2100];
            byte[] recv_buf = new byte[2100];
            Array.Clear(recv_buf, 0, recv_buf.Length);
            ushort temp_transaction = transaction;

            Pack_MessageHead(ref send_buf, ref function);

            int len = 0;
            if (ConnectTargetVal.type == 1)
            {
                send_buf[5] = 3;
                send_buf[6] = 0;
                send_buf[7] = 1;
                send_buf[8] = (byte)(ConnectTargetVal.Comm_num & 0xFF);
                send_buf[9] = (byte)((ConnectTargetVal.Comm_num >> 8) & 0xFF);
                len = 10;
            }
            else if (ConnectTargetVal.type == 2 || ConnectTargetVal.type == 3)
            {
                send_buf[5] = 2;
                send_buf[6] = 0;
                if (ConnectTargetVal.type == 2) { send_buf[7] = 2; }
                else { send_buf[7] = 3; }
                send_buf[8] = ConnectTargetVal.ComProt;
                len = 9;
            }

            if (ModbusTcpClient.Client.Send(send_buf, len, SocketFlags.None) <= 0)
            { return 10001; }

            len = 0;
            int ret = MessageAnalysis_HaveData(ref recv_buf, function, temp_transaction, ref len);
            if (ret != 0)
            { return ret; }

            if (len == 0)
            { return (recv_buf[5] + (recv_buf[6] << 8)); }

            // Unlike the data reads, the whole payload from recv_buf[9] is copied with no leading
            // bytes skipped, so dataBuf must hold len bytes.
            Array.Copy(recv_buf, 9, dataBuf, 0, len);

            return 0;
        }
        public int XNS_MB_XJ_ReadConfig(ConnectTarget ConnectTargetVal, int addr, ushort num, ref byte[] dataBuf)
        {
            ushort function = 292;
            byte[] send_buf = new byte[2100];//最极端情况，发送4+1800，接收4+250
            byte[] recv_buf = new byte[2100];
            Array.Clear(recv_buf, 0, recv_buf.Length);
            ushort temp_transaction = transaction;

            Pack_MessageHead(ref send_buf, ref function);

            int len = 0;            
            if (ConnectTargetVal.type == 1)
            {
                send_buf[5] = 9;
                send_buf[6] = 0;
                send_buf[7] = 1;
                send_buf[8] = (byte)(ConnectTargetVal.Comm_num & 0xFF);
                send_buf[9] = (byte)((ConnectTargetVal.Comm_num >> 8) & 0xFF);
                send_buf[10] = (byte)(addr & 0xFF);
                send_buf[11] = (byte)((addr >> 8) & 0xFF);
                send_buf[12] = (byte)((addr >> 16) & 0xFF);
                send_buf[13] = (byte)((addr >> 24) & 0xFF);

                send_buf[14] = (byte)(num & 0xFF);
                send_buf[15] = (byte)((num >> 8) & 0xFF);
                len = 16;
            }
            else if (ConnectTargetVal.type == 2 || ConnectTargetVal.type == 3)
            {
                send_buf[5] = 8;
                send_buf[6] = 0;
                if (ConnectTargetVal.type == 2) { send_buf[7] = 2; }
                else { send_buf[7] = 3; }

                send_buf[8] = ConnectTargetVal.ComProt;

                send_buf[9] = (byte)(addr & 0xFF);
                send_buf[10] = (byte)((addr >> 8) & 0xFF);
                send_buf[11] = (byte)((addr >> 16) & 0xFF);
                send_buf[12] = (byte)((addr >> 24) & 0xFF);

                send_buf[13] = (byte)(num & 0xFF);
                send_buf[14] = (byte)((num >> 8) & 0xFF);
                len = 15;
            }

            if (ModbusTcpClient.Client.Send(send_buf, len, SocketFlags.None) <= 0)
            { return 10001; }

            len = 0;
            int ret = MessageAnalysis_HaveData(ref recv_buf, function, temp_transaction, ref len);
            if (ret != 0)
            { return ret; }

            if (len == 0)
            { return (recv_buf[5] + (recv_buf[6] << 8)); }

            Array.Copy(recv_buf ,11, dataBuf, 0, len - 2);

            return 0;
        }
        public int XNS_MB_XJ_WriteConfig(ConnectTarget ConnectTargetVal, int addr, ushort num, byte[] contents)
        {
            ushort function = 293;
            byte[] send_buf = new byte[2100];//最极端情况，发送4+1800，接收4+250
            byte[] recv_buf = new byte[2100];
            Array.Clear(recv_buf, 0, recv_buf.Length);
            ushort temp_transaction = transaction;

            Pack_MessageHead(ref send_buf, ref function);

            int len = 0;           
            if (ConnectTargetVal.type == 1)
            {
                // num counts bytes of contents, so the body is 9+num for TCP and 8+num for serial.
                send_buf[5] = (byte)(9 + num);
                send_buf[6] = (byte)(((9 + num)>>8)&0xFF);
                send_buf[7] = 1;
                send_buf[8] = (byte)(ConnectTargetVal.Comm_num & 0xFF);
                send_buf[9] = (byte)((ConnectTargetVal.Comm_num >> 8) & 0xFF);

                send_buf[10] = (byte)(addr & 0xFF);
                send_buf[11] = (byte)((addr >> 8) & 0xFF);
                send_buf[12] = (byte)((addr >> 16) & 0xFF);
                send_buf[13] = (byte)((addr >> 24) & 0xFF);

                send_buf[14] = (byte)(num & 0xFF);
                send_buf[15] = (byte)((num >> 8) & 0xFF);
                len = 16;
            }
            else if (ConnectTargetVal.type == 2 || ConnectTargetVal.type == 3)
            {
                send_buf[5] = (byte)(8 + num);
                send_buf[6] = (byte)(((8 + num) >> 8) & 0xFF);
                if (ConnectTargetVal.type == 2) { send_buf[7] = 2; }
                else { send_buf[7] = 3; }

                send_buf[8] = ConnectTargetVal.ComProt;
                send_buf[9] = (byte)(addr & 0xFF);
                send_buf[10] = (byte)((addr >> 8) & 0xFF);
                send_buf[11] = (byte)((addr >> 16) & 0xFF);
                send_buf[12] = (byte)((addr >> 24) & 0xFF);

                send_buf[13] = (byte)(num & 0xFF);
                send_buf[14] = (byte)((num >> 8) & 0xFF);
                len = 15;
            }

            Array.Copy(contents, 0, send_buf, len, num);
            if (ModbusTcpClient.Client.Send(send_buf, len + num, SocketFlags.None) <= 0)
            { return 10001; }
            
            int ret = MessageAnalysis_NoData(ref recv_buf, function, temp_transaction);

            return ret;
        }
        
        /* 错误追加处理信息格式 */
        public int XNS_MB_ShowError(UInt16 ErrorCode)
        {
            UInt16 function = 2;
            byte[] send_buf = new byte[200];
            byte[] recv_buf = new byte[200];
            UInt16 temp_transaction = transaction;

            Pack_MessageHead(ref send_buf, ref function);
            send_buf[5] = 2;
            send_buf[6] = 0;
            send_buf[7] = (byte)(ErrorCode & 0xFF);
            send_buf[8] = (byte)((ErrorCode >> 8) & 0xFF);

            if (ModbusTcpClient.Client.Send(send_buf, 9, SocketFlags.None) <= 0)
            { return 10001; }

            int ret = MessageAnalysis_NoData(ref recv_buf, function, temp_transaction);
            return ret;
        }
    }
}
