namespace TordaNia
{
    /// <summary>
    /// Command codes of the legacy (PIC) flash protocol, found in the first byte of a command
    /// while the devices are in legacy boot mode.
    /// </summary>
    public enum LegacyFlashCommandCodes : byte
    {
        Pic16QueryDevice = 0x01,
        DCHPic16ReadWord = 0x02,
        DCHPic16WriteWord = 0x03,
        Pic18QueryDevice = 0x04,
        Pic18WriteFirst32 = 0x05,
        DCHReboot = 0x06
    }
}
