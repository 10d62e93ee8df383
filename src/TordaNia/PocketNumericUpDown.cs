using System.Windows.Forms;

namespace TordaNia {

    /// <summary>
    /// Chooses the pocket count of a mini tray: the up and down buttons step through the counts
    /// that divide the tray's physical pockets evenly.
    /// </summary>
    public class PocketNumericUpDown : NumericUpDown {

        /// <summary>
        /// UpButton steps to the smallest listed count above Value and DownButton to the largest
        /// below it, so a typed 5 goes up to 6 or down to 4; at either end of the list nothing
        /// changes.
        /// </summary>
        private static readonly int[] pocketCounts = { 1, 2, 3, 4, 6, 12 };

        public PocketNumericUpDown() {
            Minimum = pocketCounts[0];
            Maximum = MiniTrayButton.PHYSICAL_POCKETS;
        }

        public override void UpButton() {
            foreach (int count in pocketCounts) {
                if (count > Value) {
                    Value = count;
                    return;
                }
            }
        }

        public override void DownButton() {
            for (int i = pocketCounts.Length - 1; i >= 0; i--) {
                if (pocketCounts[i] < Value) {
                    Value = pocketCounts[i];
                    return;
                }
            }
        }
    }
}
