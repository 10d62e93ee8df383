// Stand-in for the maker's device library (BraraZo.Dispensing.DeviceManagement), which is not
// published: device type codes and form factors, written from how the simulator uses them.
using System;

namespace BraraZo.Dispensing.DeviceManagement.DeviceModel
{
    /// <summary>System bus device types as the station's database names them.</summary>
    public enum SystemBusDeviceType
    {
        Undefined = 0,
        CabinetController,
        PowerModule,
        MoabCabinet,
        MoabDoor,
        BudDeviceBase,
        BudButtonPair,
        BudButton,
        RemoteManager,
        SmartRemoteManager,
        MatrixDrawer,
        MiniDrawer,
        MiniTray,
        MiniPocket,
        CubieDrawer,
        CubiePocket,
        Cubie2Module,
        Cubie2Drawer,
        Cubie2Row,
        Cubie2Pocket,
        SupplyCabinet,
        SupplyLatchedDoor,
        SupplyUnlatchedDoor,
        SupplyDrawer,
        SupplyFlexBar,
        TrburgButtonPair,
        TrburgButton,
        AccessoryMatrixDrawer
    }

    public enum DeviceEnclosureType
    {
        Undefined = 0
    }

    /// <summary>Size of a device in storage units, and its offset within its parent.</summary>
    [Serializable]
    public struct DeviceFormFactor : IEquatable<DeviceFormFactor>
    {
        public DeviceFormFactor(DeviceEnclosureType enclosureType, byte width, byte height, byte depth, byte offset)
            : this()
        {
            EnclosureType = enclosureType;
            Width = width;
            Height = height;
            Depth = depth;
            Offset = offset;
        }

        public DeviceEnclosureType EnclosureType { get; private set; }
        public byte Width { get; private set; }
        public byte Height { get; private set; }
        public byte Depth { get; private set; }
        public byte Offset { get; private set; }

        public bool Equals(DeviceFormFactor other)
        {
            return EnclosureType == other.EnclosureType && Width == other.Width && Height == other.Height
                && Depth == other.Depth && Offset == other.Offset;
        }

        public override bool Equals(object obj)
        {
            return obj is DeviceFormFactor && Equals((DeviceFormFactor)obj);
        }

        public override int GetHashCode()
        {
            return ((int)EnclosureType << 24) ^ (Width << 16) ^ (Height << 8) ^ Depth ^ (Offset << 4);
        }
    }
}

namespace BraraZo.Dispensing.DeviceManagement.DeviceCommunication
{
    /// <summary>
    /// Device type codes on the bus. Codes shared with a simulated device are that device's type code;
    /// the Cubie II levels are the firmware IDs they report in their configuration.
    /// </summary>
    public enum BusDeviceType : ushort
    {
        UndefinedCluster = 0xF0,
        RightCluster = 0xF1,
        Drawer = 0x01,
        TopOpenDrawer = 0x02,
        CubieDrawer = 0x03,
        CubieIDrawer = CubieDrawer,
        RemoteManager = 0x0F,
        MiniDrawer = 0x11,
        SmartRemoteManager = 0x16,
        UndefinedLatch = 0x19,
        TopOfStackTrburgLid = 0x20,
        DiscreteServiceBusDrawer = 0x31,
        ServiceBusDrawer = 0x32,
        ServiceBusTopOpenDrawer = 0x33,
        CubieII_Modal_Module = 0x38,
        Moab = 0x3E,
        DiscreteMatrixDrawer = 0xA1,
        DiscreteTopOpenDrawer = 0xA2,
        DiscreteRemoteManager = 0xAF,
        DiscreteMiniDrawer = 0xB1,
        DiscreteSmartRemoteManager = 0xB6,
        DiscreteMoab = 0xBE,
        DiscreteManifoldRemoteManager = 0xCF,
        CubieIIPocket = 263,
        CubieIIRow2 = 269,
        CubieIIRow = 270,
        CubieIICarousel = 271,
        CubieIIDrawer = 277,
        TriburgII_Modal_Pocket = CubieIIPocket,
        TriburgII_Modal_Row = CubieIIRow,
        TriburgII_Modal_Drawer = CubieIIDrawer
    }
}

namespace BraraZo.Dispensing.DeviceManagement.DeviceMessages.TallAux
{
    /// <summary>Doors of a tall auxiliary cabinet, and which neighbouring doors open together.</summary>
    [Flags]
    public enum DoorFlags : byte
    {
        Door1 = 0x01,
        Door2 = 0x02,
        Door3 = 0x04,
        Door4 = 0x08,
        Door1ConnectsDoor2 = 0x10,
        Door2ConnectsDoor3 = 0x20,
        Door3ConnectsDoor4 = 0x40
    }
}
