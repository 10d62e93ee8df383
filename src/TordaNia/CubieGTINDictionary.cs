using System;
using System.Collections.Generic;

namespace TordaNia
{
    /// <summary>
    /// GTIN-14 of each cubie size the Mobile Dock takes (width 1, 2, 3 high 1; width 1, 2, 3, 5 high 2),
    /// for the GS1 DataMatrix of a cubie. The numbers are the simulator's own: indicator 1, then
    /// zeros, the width and the height, then the GS1 check digit.
    /// </summary>
    public class CubieGTINDictionary
    {
        private readonly Dictionary<int, string> _gtins = new Dictionary<int, string>();

        public CubieGTINDictionary()
        {
            foreach (byte width in new byte[] { 1, 2, 3 })
                Add(width, 1);
            foreach (byte width in new byte[] { 1, 2, 3, 5 })
                Add(width, 2);
        }

        private void Add(byte width, byte height)
        {
            // Eleven digits, then the width and the height, give 13 digits before the check digit.
            string digits = string.Format("10000000000{0}{1}", width, height);
            int sum = 0;
            for (int i = 0; i < digits.Length; i++)
                sum += (digits[digits.Length - 1 - i] - '0') * (i % 2 == 0 ? 3 : 1);
            // The key width * 256 + height is unique for any pair of bytes.
            _gtins[width * 256 + height] = digits + (10 - sum % 10) % 10;
        }

        /// <summary>
        /// The GTIN of a cubie of this size; throws ArgumentException for a size the dock does not take.
        /// </summary>
        public string GetGTINFromDimensions(byte width, byte height)
        {
            string gtin;
            if (!_gtins.TryGetValue(width * 256 + height, out gtin))
                throw new ArgumentException(string.Format("No GTIN for a cubie {0} wide and {1} high.", width, height));
            return gtin;
        }
    }
}
