namespace TordaNia
{
    /// <summary>
    /// Target bytes of a Cubie II command (drawer, row, pocket): 0 addresses the module as drawer,
    /// the whole row as pocket.
    /// </summary>
    public static class CubieTargetID
    {
        public const byte Module = 0;
        public const byte Row = 0;
    }

    /// <summary>
    /// Bits of a cubie status byte (MoabGridControl.GetCubieStatus), named as in CubieStatus.
    /// </summary>
    public static class CubieStatusMask
    {
        public const byte CommunicationStatus = (byte)CubieStatus.Communicating;
        public const byte LidStatus = (byte)CubieStatus.Open;
        public const byte SizeStatus = (byte)CubieStatus.SizeMask;
    }

    /// <summary>
    /// The non-volatile memory of a Cubie II pocket: the cubie's memory.
    /// </summary>
    public static class NVMContainer
    {
        public const ushort MemorySize = Cubie.MaxMemory;
    }

    /// <summary>
    /// MoabGridControl.Status of a drawer.
    /// </summary>
    public static class DrawerStatus
    {
        public const byte Closed = 0;
    }
}
