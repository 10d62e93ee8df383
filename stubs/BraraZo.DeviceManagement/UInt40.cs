// Stand-in for the maker's device library (BraraZo.Dispensing.DeviceManagement), which is not
// published: a 40-bit unsigned device or cubie serial number, written from how the simulator uses it.
using System;

namespace BraraZo.Dispensing.DeviceManagement.DeviceCommunication
{
    [Serializable]
    public struct UInt40 : IEquatable<UInt40>, IComparable<UInt40>, IFormattable
    {
        public const int Size = 5;
        private const ulong Mask = 0xFFFFFFFFFFUL;
        public static readonly UInt40 MaxValue = new UInt40(Mask);

        private readonly ulong value;

        public UInt40(ulong value)
        {
            if (value > Mask) throw new OverflowException("Value does not fit in 40 bits.");
            this.value = value;
        }

        /// <summary>Reads five little-endian bytes starting at startIndex.</summary>
        public static UInt40 FromByteArray(byte[] bytes, int startIndex)
        {
            ulong v = 0;
            for (int i = Size - 1; i >= 0; i--) v = (v << 8) | bytes[startIndex + i];
            return new UInt40(v);
        }

        /// <summary>The five little-endian bytes of the value.</summary>
        public byte[] GetBytes()
        {
            var bytes = new byte[Size];
            for (int i = 0; i < Size; i++) bytes[i] = (byte)(value >> (8 * i));
            return bytes;
        }

        public static implicit operator UInt40(uint v) { return new UInt40(v); }
        public static implicit operator UInt40(ulong v) { return new UInt40(v); }
        public static implicit operator ulong(UInt40 v) { return v.value; }
        public static explicit operator uint(UInt40 v) { return checked((uint)v.value); }

        public static UInt40 operator ++(UInt40 v) { return new UInt40((v.value + 1) & Mask); }
        public static bool operator ==(UInt40 a, UInt40 b) { return a.value == b.value; }
        public static bool operator !=(UInt40 a, UInt40 b) { return a.value != b.value; }
        public static bool operator <(UInt40 a, UInt40 b) { return a.value < b.value; }
        public static bool operator >(UInt40 a, UInt40 b) { return a.value > b.value; }
        public static bool operator <=(UInt40 a, UInt40 b) { return a.value <= b.value; }
        public static bool operator >=(UInt40 a, UInt40 b) { return a.value >= b.value; }

        public bool Equals(UInt40 other) { return value == other.value; }
        public override bool Equals(object obj) { return obj is UInt40 && Equals((UInt40)obj); }
        public override int GetHashCode() { return value.GetHashCode(); }
        public int CompareTo(UInt40 other) { return value.CompareTo(other.value); }
        public override string ToString() { return value.ToString(); }
        public string ToString(string format) { return value.ToString(format); }
        public string ToString(string format, IFormatProvider provider) { return value.ToString(format, provider); }
    }
}
