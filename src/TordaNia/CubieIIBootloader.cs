/*
 * Simulates a board's bootloader as a set of 512-byte flash blocks held in memory. The start
 * command clears the blocks and enters boot mode, erase creates a block filled with 0xFF, write
 * copies data into an erased block, finalize compares a CRC over all erased blocks with the
 * host's, and reset leaves boot mode. Every command but start first passes CheckCommand, and each
 * handler sends exactly one reply, whether it succeeds or fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TordaNia
{
    /// <summary>
    /// Firmware download to a Cubie II board through its module. ZM enters boot mode, ZE erases a
    /// flash block (bytes 2-3: block number), ZW writes into an erased block (bytes 2-3: block number,
    /// 4-5: offset in the block, then the data), ZF checks the CRC of the image, the erased blocks in
    /// block order (bytes 2-3), and ZZ resets the board, which then reports it is ready. Each command
    /// gets one reply, as with the ModuleControllerBootLoader.
    /// </summary>
    class CubieIIBootloader
    {
        private const byte BootLoaderMajorVersion = 1;
        private const byte BootLoaderMinorVersion = 0;
        private const int BlockSize = 512;
        private const int BlockCount = 256;
        private const int BlockNumberOffset = 2;
        private const int BlockOffsetOffset = 4;
        private const int DataOffset = 6;
        private const int ImageCRCOffset = 2;

        private readonly IDeviceConnector _deviceConnector;
        private readonly DeviceControl _device;
        /// <summary>
        /// Only erased blocks are keys here. Because the dictionary is sorted by block number,
        /// Values yields them in ascending block order for the finalize CRC, whatever order the
        /// host erased them in.
        /// </summary>
        private readonly SortedDictionary<ushort, byte[]> _blocks = new SortedDictionary<ushort, byte[]>();
        private bool _inBootLoadMode;

        public CubieIIBootloader(IDeviceConnector deviceConnector, DeviceControl device)
        {
            _deviceConnector = deviceConnector;
            _device = device;
        }

        public void StartCubieIIBootloader(byte[] commandMessage)
        {
            _blocks.Clear();
            _inBootLoadMode = true;
            // The reply carries the version, 1 then 0, followed by a zero byte. This command
            // checks neither the mode nor the message length.
            _deviceConnector.SendCommandReply(ErrorCode.Success, new byte[] { BootLoaderMajorVersion, BootLoaderMinorVersion, 0 });
        }

        public void CubieIIEraseBlock(byte[] commandMessage)
        {
            ErrorCode error = CheckCommand(commandMessage, BlockNumberOffset + 2);
            if (error == ErrorCode.Success)
            {
                // The block number is read in the machine's byte order, little-endian on x86, so
                // bytes 05 00 give block 5. Erasing a block again resets it to 0xFF.
                ushort block = BitConverter.ToUInt16(commandMessage, BlockNumberOffset);
                if (block < BlockCount)
                    _blocks[block] = Enumerable.Repeat((byte)0xFF, BlockSize).ToArray();
                else
                    error = ErrorCode.IllegalValue;
            }
            _deviceConnector.SendCommandReply(error);
        }

        public void CubieIIWriteBlock(byte[] commandMessage)
        {
            // DataOffset + 1 demands at least one data byte.
            ErrorCode error = CheckCommand(commandMessage, DataOffset + 1);
            if (error == ErrorCode.Success)
            {
                byte[] block;
                ushort offset = BitConverter.ToUInt16(commandMessage, BlockOffsetOffset);
                int count = commandMessage.Length - DataOffset;
                // The block must have been erased since the last start, and the data must end
                // inside it. Offset 500 with 12 bytes ends at 512 and is copied; with 13 bytes it
                // gives IllegalValue.
                if (_blocks.TryGetValue(BitConverter.ToUInt16(commandMessage, BlockNumberOffset), out block) && offset + count <= BlockSize)
                    Array.Copy(commandMessage, DataOffset, block, offset, count);
                else
                    error = ErrorCode.IllegalValue;
            }
            _deviceConnector.SendCommandReply(error);
        }

        public void CubieIIFinalize(byte[] commandMessage)
        {
            ErrorCode error = CheckCommand(commandMessage, ImageCRCOffset + 2);
            if (error == ErrorCode.Success)
            {
                // Blocks never erased are left out, so a skipped block shortens the image instead
                // of adding 0xFF bytes.
                byte[] image = _blocks.Values.SelectMany(b => b).ToArray();
                if (CrcCalculator.Calculate(image, 0, image.Length).ToUInt16() != BitConverter.ToUInt16(commandMessage, ImageCRCOffset))
                    error = ErrorCode.IllegalValue;
            }
            _deviceConnector.SendCommandReply(error);
        }

        public void CubieIIReset(byte[] commandMessage)
        {
            ErrorCode error = CheckCommand(commandMessage, 2);
            // Boot mode ends even when the reset message is too short, but the ready exception
            // follows the reply only on success.
            _inBootLoadMode = false;
            _deviceConnector.SendCommandReply(error);
            if (error == ErrorCode.Success)
                _deviceConnector.SendException(_device.DeviceID, ExceptionType.CubieIIModuleControllerReadyAfterReset);
        }

        private ErrorCode CheckCommand(byte[] commandMessage, int length)
        {
            if (!_inBootLoadMode)
                return ErrorCode.DeviceNotInBootloaderMode;
            // The mode is checked before the length, so outside boot mode a short message still
            // gets DeviceNotInBootloaderMode.
            return commandMessage.Length < length ? ErrorCode.IllegalNumberArgs : ErrorCode.Success;
        }
    }
}
