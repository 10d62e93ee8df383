/*
 * Wraps a 16-bit CRC together with a flag saying in which byte order its two bytes are held. The
 * byte properties pick the upper or lower 8 bits of the stored value according to that flag.
 * SwapByteOrder pairs the Swap of the stored value with the opposite flag. Crc-to-Crc equality and
 * ordering first bring the other operand into this instance's order. Comparisons with a plain
 * UInt16, formatting, parsing and the conversion to UInt16 use the stored bits as they are.
 */
using System;


namespace TordaNia
{
    public struct Crc : IComparable, IFormattable, IComparable<Crc>, IEquatable<Crc>, IComparable<UInt16>, IEquatable<UInt16>
    {
        /// <summary>
        /// When little-endian, the high byte is the upper 8 bits of the stored value; when
        /// big-endian, it is the lower 8 bits. For a stored 0x1234 this returns 0x12 when
        /// little-endian and 0x34 when big-endian.
        /// </summary>
        public Byte ValueHighByte
        {
            get { return (Byte) (IsBigEndian ? _value : (_value >> 8)); }
            // The setter masks off only the half that holds the high byte, so the other byte is
            // kept; e.g. little-endian 0x1234 set to 0xAB becomes 0xAB34.
            set
            {
                if (IsBigEndian)
                {
                    _value = (UInt16) ((_value & 0xFF00) | value);
                } 
                else
                {
                    _value = (UInt16) ((_value & 0xFF) | (value << 8));
                }
            }
        }

        /// <summary>
        /// Mirror of ValueHighByte: stored 0x1234 reads 0x34 when little-endian and 0x12 when
        /// big-endian, and the setter likewise replaces only that half.
        /// </summary>
        public Byte ValueLowByte
        {
            get { return (Byte) (IsBigEndian ? (_value >> 8) : _value); }
            set 
            {
                if (IsBigEndian)
                {
                    _value = (UInt16) ((_value & 0xFF) | (value << 8)); 
                }
                else
                {
                    _value = (UInt16) ((_value & 0xFF00) | value);
                }
            }
        }

        /// <summary>
        /// Read-only after construction; SwapByteOrder returns a new instance instead of flipping
        /// the flag.
        /// </summary>
        public Boolean IsBigEndian { get; }
        private UInt16 _value;

        /// <summary>
        /// The flag defaults to little-endian, which is also what every conversion into Crc and
        /// every Parse overload produces.
        /// </summary>
        public Crc(UInt16 initialValue, Boolean isBigEndian = false)
        {
            _value = initialValue;
            IsBigEndian = isBigEndian;
        }

        public Crc SwapByteOrder()
        {
            return new Crc(_value.Swap(), !IsBigEndian);
        }

        #region IComparable Members

        /// <summary>
        /// A boxed Crc goes through the order-aware overload; anything else goes to
        /// UInt16.CompareTo(object), which returns 1 for null and throws ArgumentException for a
        /// non-UInt16 object.
        /// </summary>
        public int CompareTo(object value)
        {
            return value is Crc ? CompareTo((Crc)value) : _value.CompareTo(value);
        }

        #endregion

        #region IComparable<Crc> Members

        public int CompareTo(Crc value)
        {
            // When the orders differ, the other operand is converted into this instance's order
            // first, so the two stored values are compared in the same order.
            return _value.CompareTo(value.IsBigEndian != IsBigEndian ? value.SwapByteOrder().ToUInt16() : value.ToUInt16());
        }

        #endregion

        #region IComparable<UInt16> Members

        public int CompareTo(UInt16 value)
        {
            return _value.CompareTo(value);
        }

        #endregion

        #region IEquatable<Crc> Members

        public Boolean Equals(Crc obj)
        {
            return _value == (IsBigEndian != obj.IsBigEndian ? obj.SwapByteOrder().ToUInt16() : obj.ToUInt16());
        }

        #endregion

        #region IEquatable<UInt16> Members

        /// <summary>
        /// Compares the stored bits directly, with no regard to IsBigEndian.
        /// </summary>
        public Boolean Equals(UInt16 obj)
        {
            return _value == obj;
        }

        #endregion

        #region IFormattable Members

        public String ToString(String format, IFormatProvider provider)
        {
            return _value.ToString(format, provider);
        }

        #endregion

        public static implicit operator Crc(UInt16 value)
        {
            return new Crc(value);
        }

        public static explicit operator Crc(Byte value)
        {
            return new Crc(Convert.ToUInt16(value));
        }

        /// <summary>
        /// Convert.ToUInt16 throws OverflowException outside 0..65535, so (Crc)(-1) or (Crc)70000L
        /// throws rather than wrapping; the Int32 and UInt32 casts behave the same.
        /// </summary>
        public static explicit operator Crc(Int64 value)
        {
            return new Crc(Convert.ToUInt16(value));
        }

        public static explicit operator Crc(Int32 value)
        {
            return new Crc(Convert.ToUInt16(value));
        }

        public static explicit operator Crc(UInt32 value)
        {
            return new Crc(Convert.ToUInt16(value));
        }

        /// <summary>
        /// Returns the stored bits without swapping, so two Crc values that Equals treats as equal
        /// can convert to different numbers when their orders differ.
        /// </summary>
        public static implicit operator UInt16(Crc value)
        {
            return value.ToUInt16();
        }

        public override bool Equals(object obj)
        {
            return (obj is Crc) && Equals((Crc) obj);
        }

        public override int GetHashCode()
        {
            // Big-endian values are swapped before hashing, so values that Equals matches across
            // differing orders also produce the same hash.
            return (IsBigEndian ? _value.Swap() : _value).GetHashCode();
        }

        public override string ToString()
        {
            // Formats the raw stored value regardless of byte order, as the other ToString
            // overloads also do.
            return _value.ToString();
        }

        public string ToString(IFormatProvider provider)
        {
            return _value.ToString(provider);
        }

        public string ToString(string format)
        {
            return _value.ToString(format);
        }

        public static Crc Parse(string s)
        {
            return new Crc(UInt16.Parse(s));
        }

        public static Crc Parse(string s, System.Globalization.NumberStyles style)
        {
            return new Crc(UInt16.Parse(s, style));
        }

        public static Crc Parse(string s, System.IFormatProvider provider)
        {
            return new Crc(UInt16.Parse(s, provider));
        }

        public static Crc Parse(string s, System.Globalization.NumberStyles style, System.IFormatProvider provider)
        {
            return new Crc(UInt16.Parse(s, style , provider));
        }

        /// <summary>
        /// Outputs a UInt16 rather than a Crc; on failure result is 0 and false is returned.
        /// </summary>
        public static bool TryParse(string s, out UInt16 result)
        {
            if (UInt16.TryParse(s, out result))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool TryParse(string s, System.Globalization.NumberStyles style, IFormatProvider provider, out UInt16 result)
        {
            if (UInt16.TryParse(s, style, provider, out result))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public UInt16 ToUInt16()
        {
            return _value;
        }
    }
}
