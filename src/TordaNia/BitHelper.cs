using System;

namespace TordaNia
{
	public static class BitHelper
	{
		/// <summary>
		/// Return the low word from a DWORD.
		/// </summary>
		public static UInt16 LoWord(UInt32 value)
		{
			// The cast keeps only the low 16 bits, so 0x12345678 yields 0x5678.
			return (UInt16)value;
		}

		/// <summary>
		/// Return the high word from a DWORD
		/// </summary>
		public static UInt16 HiWord(UInt32 value)
		{
			// Masks then shifts right by 16, so 0x12345678 yields 0x1234.
			return (UInt16)((value & 0xFFFF0000) >> 16);
		}

		/// <summary>
		/// Return the low byte from a WORD.
		/// </summary>
		public static Byte LoByte(UInt16 value)
		{
			return (Byte)value;
		}

		/// <summary>
		/// Return the high byte from a WORD
		/// </summary>
		public static Byte HiByte(UInt16 value)
		{
			return (Byte)((value & 0xFF00) >> 8);
		}
	}
}
