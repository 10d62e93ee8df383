using System.Drawing;

namespace TordaNia.Properties
{
    /// <summary>
    /// Images and icons of the devices' controls, read from the assembly's embedded resources.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap Left
        {
            // Each read builds a new Bitmap from the resource named under PyxiSimForm's namespace,
            // and the caller must dispose it.
            get { return new Bitmap(typeof(PyxiSimForm), "Left.bmp"); }
        }

        internal static Bitmap Right
        {
            get { return new Bitmap(typeof(PyxiSimForm), "Right.bmp"); }
        }

        internal static Bitmap Antenna
        {
            get { return new Bitmap(typeof(PyxiSimForm), "Antenna.bmp"); }
        }

        internal static Bitmap locked
        {
            // The icon is disposed once converted. ToBitmap returns a separate bitmap, so the
            // result outlives it.
            get { using (var icon = new Icon(typeof(PyxiSimForm), "locked.ico")) return icon.ToBitmap(); }
        }

        internal static Bitmap unlocked
        {
            get { using (var icon = new Icon(typeof(PyxiSimForm), "unlocked.ico")) return icon.ToBitmap(); }
        }

        internal static Icon GarmentSet
        {
            get { return new Icon(typeof(PyxiSimForm), "GarmentSet.ico"); }
        }
    }
}
