namespace PulsarWork
{
    /// <summary>
    /// Протокол счетчиков Пульсар-М.
    /// </summary>
    public static class PulsarM2
    {
        /// <summary>
        /// CRC16 (Modbus: start 0xFFFF, reflected polynomial 0xA001) of data[start .. start+length),
        /// as the frame carries it: low byte first.
        /// </summary>
        public static byte[] Checksum(byte[] data, int length, int start)
        {
            ushort crc = 0xFFFF;
            for (int i = start; i < start + length; i++)
            {
                crc ^= data[i];
                for (int j = 0; j < 8; j++)
                    crc = (crc & 1) == 1 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return new byte[] { (byte)crc, (byte)(crc >> 8) };
        }
    }
}
