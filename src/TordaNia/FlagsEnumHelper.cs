/*
 * Extension methods that set or clear bits of a Flags enum value by widening both operands to
 * ulong, combining them with OR or AND-NOT, and converting back with Enum.ToObject.
 */
using System;

namespace TordaNia
{
    internal static class FlagsEnumHelper
    {
        public static TEnum SetFlag<TEnum>(this TEnum value, TEnum flags, bool set)
            where TEnum : struct
        {
            // The struct constraint still admits non-enum types, so the enum and Flags checks
            // happen at run time and throw ArgumentException.
            if (typeof(TEnum).IsEnum == false)
            {
                throw new ArgumentException(string.Format("Type '{0}' is not an enum", typeof(TEnum).FullName));
            }
            if (!Attribute.IsDefined(typeof(TEnum), typeof(FlagsAttribute)))
            {
                throw new ArgumentException(string.Format("Type '{0}' doesn't have the 'Flags' attribute",
                   typeof(TEnum).FullName));
            }
            // For example, value 0b0101 with flags 0b0001 and set false gives 0b0101 & ~0b0001 =
            // 0b0100.
            return (TEnum)Enum.ToObject(typeof(TEnum), set
           ? Convert.ToUInt64(value) | Convert.ToUInt64(flags)
           : Convert.ToUInt64(value) & ~Convert.ToUInt64(flags));
        }

        public static TEnum SetFlag<TEnum>(this Enum value, Enum flags, bool set)
            where TEnum : struct
        {
            // This overload takes untyped Enum arguments and requires both to be exactly TEnum,
            // but it skips the Flags attribute check.
            if (value.GetType() != typeof(TEnum) || flags.GetType() != typeof(TEnum))
            {
                throw new ArgumentException(string.Format("value and flags arguments must be of type {0}", typeof(TEnum)));
            }
            return (TEnum)Enum.ToObject(typeof(TEnum), set
           ? Convert.ToUInt64(value) | Convert.ToUInt64(flags)
           : Convert.ToUInt64(value) & ~Convert.ToUInt64(flags));
        }

        public static TEnum SetFlag<TEnum>(this TEnum value, TEnum flags)
            where TEnum : struct
        {
            return value.SetFlag(flags, true);
        }

        public static TEnum ClearFlag<TEnum>(this TEnum value, TEnum flags)
            where TEnum : struct
        {
            return value.SetFlag(flags, false);
        }
    }

}
