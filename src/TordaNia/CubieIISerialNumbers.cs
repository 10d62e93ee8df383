using BraraZo.Dispensing.DeviceManagement.DeviceCommunication;

namespace TordaNia
{
    /// <summary>
    /// The serial numbers of a Cubie II drawer's boards, as Edit Serial Numbers shows and changes them.
    /// </summary>
    public class CubieIISerialNumbers
    {
        public uint ModuleController { get; set; }

        public UInt40 DrawerController { get; set; }

        public UInt40[] RowBoards { get; set; }
    }
}
