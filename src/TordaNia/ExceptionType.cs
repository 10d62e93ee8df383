/*
 * Exception codes passed to IDeviceConnector.SendException to report device events. Every value is
 * set explicitly and the codes are not contiguous: 7, 8 and 0x0C to 0x0E, among others, have no
 * name, so a received code may match no member.
 */
namespace TordaNia
{
    /// <summary>
    /// List of possible exception types for the 3.0 protocol.
    /// </summary>
    public enum ExceptionType : ushort
    {
        DeviceOpened = 0,
        DeviceClosed = 1,
        PastNotifyPosition = 2,
        CubieLidOpened = 3,
        CubieLidClosed = 4,
        CubieInserted = 5,
        CubieRemoved = 6,
        DeviceUnlocked = 9,
        DeviceLocked = 0x0A,
        LatchAmbiguous = 0x0B,
        CarouselHome = 0x0F,
        CarouselNotch = 0x10,
        CarouselDone = 0x11,
        MiniDrawerDone = 0x13,
        MiniDrawerAtTarget = 0x14,
        MiniDrawerTimeoutError = 0x15,
        MiniDrawerSpeedError = 0x16,
        MiniDrawerSolenoidError = 0x17,
        MiniDrawerTrayOpened = 0x18,
        MiniDrawerTrayPressed = 0x19,
        MiniDrawerDiagnostics = 0x1A,
        DoorOpened = 0x1D,
        DoorClosed = 0x1E,
        TemperatureReport = 0x21,
        JITrBUDButtonPress = 0x23,
        IncomingData = 0x29,
        CubieIIModuleControllerReadyAfterReset = 0x2A,
        PocketDoorUnlocked = 0x2B,
        PocketDoorLocked = 0x2C,
        ReturnBinException = 0x2D,
        CabinetDoorOpened = 0x2E,
        CabinetDoorClosed = 0x2F,
        /// <summary>
        /// This entry is out of numeric order, since 0x4F sits among the 0x3x codes, so sorting by
        /// declaration does not sort by value.
        /// </summary>
        ReadFileDataUpload = 0x4F,
        TagAddedRemoved = 0x3A,
        DeviceAbnormalReset = 0x3B,
        TagScanStartStop = 0x3C,
        TagReaderReset = 0x3D,
        TagAdded = 0x3E,
        TagRemoved = 0x3F,
        CommandCompleted = 0x40,
        LatchClosedAfterLidOpened = 0x41,
        LidLockingPinRetracted = 0x42,
        /// <summary>
        /// Codes from 0x100 up do not fit in a byte, which is why the underlying type is ushort.
        /// </summary>
        CabinetControllerInformation = 0x100,
        CabinetControllerReadyForGetConfigurationCommand = 0x101,
        StartOfDay = 0x102

    }
}
