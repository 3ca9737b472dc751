namespace ValvoRix
{
    /// <summary>
    /// CRC-16/MODBUS (reflected polynomial 0xA001, initial value 0xFFFF), used for the safety
    /// frames, the group checksums and the parameter file trailer.
    /// </summary>
    public static class CRC
    {
        public static ushort ComputeChecksum(byte[] bytes)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in bytes)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                {
                    crc = (ushort)(((crc & 1) != 0) ? ((crc >> 1) ^ 0xA001) : (crc >> 1));
                }
            }
            return crc;
        }
    }
}
