// Part of the drive simulator, which stands in for the servo drive with its safety module (a device).
// The device's own CRC-16/MODBUS (reflected polynomial 0xA001, initial value 0xFFFF), the checksum of the
// safety frames and parameter images, stored high byte first.
namespace DriveSimulator
{
    public static class Crc16
    {
        public static ushort Compute(byte[] data, int offset, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }

        /// <summary>True when the two bytes after data[0..count) hold the CRC of those bytes.</summary>
        public static bool Check(byte[] data, int count)
        {
            ushort crc = Compute(data, 0, count);
            return data[count] == (byte)(crc >> 8) && data[count + 1] == (byte)crc;
        }

        /// <summary>Writes the CRC of data[offset..offset+count) after them.</summary>
        public static void Append(byte[] data, int offset, int count)
        {
            ushort crc = Compute(data, offset, count);
            data[offset + count] = (byte)(crc >> 8);
            data[offset + count + 1] = (byte)crc;
        }
    }
}
