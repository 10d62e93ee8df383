/*
 * Gives each device type a ushort code, and lets several names share one code, so some codes can
 * be reached by more than one name; for example, CarouselDevice's [Device] code 0x10 is
 * DEVICE_TYPE_CAROUSEL here.
 */
namespace PyxiSimLib
{
    /// <summary>
    /// Device type codes. Where a simulated device class exists, the value is the code of its
    /// [Device] attribute. The DEVICE_TYPE_ names are those of the legacy station API.
    /// </summary>
    public enum DeviceTypes : ushort
    {
        Undefined = 0,
        /// <summary>
        /// This is an alias of Undefined, so both names have the value 0, and turning 0 back into a
        /// name may give either of them.
        /// </summary>
        DTNoDevice = Undefined,

        Drawer = 1,
        TopOpenDrawer = 2,
        Moab = 62,
        CubieDrawer = 3,
        RemoteManager = 15,
        SmartRemoteManager = 22,
        MiniDrawer = 0x11,
        DiscreteServiceBusDrawer = 0x31,
        ServiceBusDrawer = 0x32,
        ServiceBusTopOpenDrawer = 0x33,
        CubieII_Module = 0x38,
        /// <summary>
        /// This has the same value, 65, as CubieIIHalfHeight15Drawer below, so the two names are
        /// one value and a switch can have only one case label for them.
        /// </summary>
        CubieII_HalfHeightModule = 65,
        FullHeightCubieIIModule_M4WCamX_RIG = 0x46,
        MiniIntelliPakModule = 0x44,
        CubieIIHalfHeight15Drawer = 65,
        CubieIIQuarterHeight8Drawer = 68,
        DTDrawer = 129,

        DEVICE_TYPE_MATRIX_HALF_HEIGHT = Drawer,
        DEVICE_TYPE_MATRIX_FULL_HEIGHT = TopOpenDrawer,
        DEVICE_TYPE_BIN = 4,
        DEVICE_TYPE_CUBIE_FULL_HEIGHT = CubieDrawer,
        DEVICE_TYPE_AMATRIX_HALF_HEIGHT = 52,
        DEVICE_TYPE_AMATRIX_FULL_HEIGHT = 48,
        DEVICE_TYPE_ABIN = 50,
        DEVICE_TYPE_REMOTE_MANAGER = RemoteManager,
        DEVICE_TYPE_SMART_REMOTE_MANAGER = SmartRemoteManager,
        DEVICE_TYPE_CALS_LOCK = 0x18,
        DEVICE_TYPE_CAROUSEL = 0x10,
        DEVICE_TYPE_MINI_DRAWER = MiniDrawer,
        DEVICE_TYPE_JITTERBUG = 0x20,
        DEVICE_TYPE_RM_FLEXBAR = 128,
        DEVICE_TYPE_MEDSTATION_MANAGER = DTDrawer,
        DEVICE_TYPE_RM_FLEXTRAK = 130,
        DEVICE_TYPE_RM_FLEXBAR_3_BAR = 131,
        /// <summary>
        /// 0xFF is 255, the largest code that fits one byte; every other code in this enum is at
        /// most 131.
        /// </summary>
        DEVICE_TYPE_UNKNOWN = 0xFF
    }
}
