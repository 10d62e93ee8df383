using System;
using System.Collections.Generic;

namespace TordaNia
{
    /// <summary>
    /// Simulates the PIC16 bootloader of a legacy device: FL puts the devices into legacy boot
    /// mode, program words are written into the bootloader's program memory, and a reboot
    /// returns to normal command handling.
    /// </summary>
    public class Pic16Bootloader
    {
        private readonly IDeviceConnector connector;
        private readonly Dictionary<ushort, ushort> programMemory = new Dictionary<ushort, ushort>();

        public Pic16Bootloader(IDeviceConnector connector)
        {
            this.connector = connector;
        }

        /// <summary>
        /// FL: enter legacy boot mode.
        /// </summary>
        public void LegacyFlashCommand(byte[] commandMessage)
        {
            DeviceControl.LegacyBootMode = true;
            connector.SendCommandReply(ErrorCode.Success);
        }

        /// <summary>
        /// Write word: [code, address high, address low, word low, word high].
        /// </summary>
        public void Pic16WriteWord(byte[] commandMessage)
        {
            if (commandMessage.Length < 5)
            {
                connector.SendCommandReply(ErrorCode.IllegalNumberArgs);
                return;
            }
            var address = (ushort)((commandMessage[1] << 8) | commandMessage[2]);
            programMemory[address] = BitConverter.ToUInt16(commandMessage, 3);
            connector.SendCommandReply(ErrorCode.Success);
        }

        /// <summary>
        /// Reboot: leave legacy boot mode (the device has already acknowledged the command).
        /// </summary>
        public void DCHReboot(byte[] commandMessage)
        {
            DeviceControl.LegacyBootMode = false;
        }
    }
}
