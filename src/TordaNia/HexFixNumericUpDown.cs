/*
 * Each hook parses the hex text itself before the stock handling runs, as an unsigned 64-bit
 * number clamped to Minimum and Maximum. The base code then finds UserEdit cleared and leaves the
 * value alone.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

namespace TordaNia
{
    /// <summary>
    /// A NumericUpDown whose hexadecimal entry takes 32- and 40-bit values: the stock control
    /// parses hex text as a 32-bit signed integer.
    /// </summary>
    public class HexFixNumericUpDown : NumericUpDown
    {
        public override void UpButton()
        {
            if (Hexadecimal && UserEdit)
                ParseHexEditText();
            base.UpButton();
        }

        public override void DownButton()
        {
            if (Hexadecimal && UserEdit)
                ParseHexEditText();
            base.DownButton();
        }

        protected override void UpdateEditText()
        {
            if (Hexadecimal && UserEdit)
                ParseHexEditText();
            base.UpdateEditText();
        }

        protected override void ValidateEditText()
        {
            if (!Hexadecimal)
            {
                base.ValidateEditText();
                return;
            }
            ParseHexEditText();
            // Rewrites the text from Value, which also restores it when the text did not parse.
            UpdateEditText();
        }

        private void ParseHexEditText()
        {
            // UserEdit is cleared first so that setting Value, which refreshes the text, does not
            // parse again. For example, "FFFFFFFFFF" gives 1099511627775, which is then clamped.
            UserEdit = false;
            ulong value;
            if (ulong.TryParse(Text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
                Value = Math.Min(Maximum, Math.Max(Minimum, value));
        }
    }
}
