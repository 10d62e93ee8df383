// Stand-in for Microsoft.VisualBasic.Conversion (Mono here has no Microsoft.VisualBasic.dll):
// the number-to-text conversions the simulator calls. Built as its own assembly so that it does
// not clash with the framework's Microsoft.VisualBasic.
using System.Text;

namespace Microsoft.VisualBasic
{
    /// <summary>
    /// Only the ulong overloads exist here; Microsoft.VisualBasic also overloads other integer
    /// types and object.
    /// </summary>
    public sealed class Conversion
    {
        private Conversion()
        {
        }

        /// <summary>Upper-case hexadecimal digits of Number, without a prefix.</summary>
        public static string Hex(ulong Number)
        {
            return Number.ToString("X");
        }

        /// <summary>Octal digits of Number, without a prefix.</summary>
        public static string Oct(ulong Number)
        {
            var digits = new StringBuilder();
            do
            {
                digits.Insert(0, (char)('0' + (int)(Number & 7)));
                Number >>= 3;
            }
            while (Number != 0);
            return digits.ToString();
        }
    }
}
