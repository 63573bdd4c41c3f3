namespace XNetAPI
{
    public static class CRC
    {
        /// <summary>
        /// Modbus CRC-16 of the first len bytes: reflected polynomial 0xA001, initial value 0xFFFF.
        /// For example "123456789" gives 0x4B37.
        /// </summary>
        public static int GetCRC16(byte[] buf, int len)
        {
            int crc = 0xFFFF;
            for (int i = 0; i < len; i++)
            {
                crc ^= buf[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
                }
            }
            return crc;
        }
    }
}
