using System;
using System.Text;

namespace TordaNia
{
    /// <summary>
    /// Byte-order and formatting helpers shared by the devices and connections.
    /// </summary>
    public static class Utils
    {
        public static ushort Swap(this ushort value)
        {
            return (ushort)((value >> 8) | (value << 8));
        }

        public static uint Swap(uint value)
        {
            return (value >> 24) | ((value >> 8) & 0xFF00) | ((value << 8) & 0xFF0000) | (value << 24);
        }

        /// <summary>
        /// Formats bytes as lines of 16: the offset in hex, then the bytes in hex.
        /// </summary>
        public static string HexDump(byte[] data)
        {
            var sb = new StringBuilder();
            for (int offset = 0; offset < data.Length; offset += 16)
            {
                sb.AppendFormat("{0:X4}:", offset);
                for (int i = offset; i < Math.Min(offset + 16, data.Length); i++)
                {
                    sb.AppendFormat(" {0:X2}", data[i]);
                }
                sb.Append("\r\n");
            }
            return sb.ToString();
        }
    }
}
