using System;
using System.Windows.Forms;

namespace TordaNia
{
    /// <summary>
    /// A NumericUpDown that shows and takes its value in hexadecimal when Hexadecimal is set and
    /// in octal otherwise, for whole values wider than the stock hexadecimal display handles
    /// (RFID tag IDs up to 2^60-1).
    /// </summary>
    public class HexOctNumericUpDown : NumericUpDown
    {
        protected override void ValidateEditText()
        {
            UserEdit = false;
            decimal value = Value;
            try
            {
                value = Convert.ToUInt64(Text, Hexadecimal ? 16 : 8);
            }
            catch (FormatException)
            {
            }
            catch (OverflowException)
            {
            }
            catch (ArgumentException)
            {
            }
            Value = Math.Max(Minimum, Math.Min(Maximum, value));
            UpdateEditText();
        }

        protected override void UpdateEditText()
        {
            ulong value = Decimal.ToUInt64(Value);
            ChangingText = true;
            Text = Hexadecimal ? value.ToString("X") : Convert.ToString((long)value, 8);
            ChangingText = false;
        }
    }
}
