// Stand-in for the maker's device library (BraraZo.Dispensing.DeviceManagement): the frame check
// used by the PCCP framing in Pccp.cs.
namespace BraraZo.Dispensing.DeviceManagement.Utilities
{
    /// <summary>CRC-16/CCITT-FALSE (polynomial 0x1021, initial value 0xFFFF).</summary>
    public static class Crc16
    {
        public static ushort Compute(byte[] data, int offset, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= (ushort)(data[i] << 8);
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }
            return crc;
        }
    }
}
