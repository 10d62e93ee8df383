using System;
using System.Windows.Forms;

namespace TordaNia
{
    /// <summary>
    /// The four flexbars of a low-speed push-to-take door or drawer.
    /// </summary>
    public class FlexbarSet : UserControl
    {
        /// <summary>
        /// Which flexbars are fitted: bits 0x01-0x08 are flexbars 1-4, the same bits as the VN status.
        /// </summary>
        [Flags]
        public enum FlexbarConfigFlags : byte
        {
            None = 0x00,
            Drawer = 0x01,
            Door = 0x03,
            Door3Bars = 0x07,
            Flextrack = 0x0F,
            Cath = 0x09,
            Flexbar4 = 0x08
        }
    }
}
