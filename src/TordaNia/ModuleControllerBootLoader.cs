/*
 * Simulates a device bootloader that answers a command sequence and replies to each command
 * through the device connector. StartBootLoaderMode enters boot mode and clears the accumulated
 * image. WritePageChunkCommand collects 32-byte data chunks into the current page.
 * FlashPageCommand checks that page's CRC and appends it to the image list. FinalizeCommand CRCs
 * the whole image against the value the host sends, then reports the controller as ready after
 * reset. _inBootLoadMode, _pageTotal, _currentPage and _pageList carry state between these calls,
 * so they only succeed in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace TordaNia
{
    class ModuleControllerBootLoader
    {
        private IDeviceConnector _deviceConnector;
        private UInt32 _deviceID;

        private const UInt32 BootLoaderModeResponseByteCount = 3;
        private const Byte BootLoaderMajorVersion = 1;
        private const Byte BootLoaderMinorVersion = 0;
        
        // Page Chunk Command Constants
        private const Byte WritePageChunkCommandLength = 36;
        private const Byte StartNewPageOffset = 2;
        private const Byte StartDataOffset = 4;

        // Flash Page Command Constants
        private const UInt16 BytesPerPage = 1024;
        private const Int32 FlashPageCommandLength = 6;
        private const Byte PageIndexOffset = 2;
        private const Byte PageCRCOffset = 4;
        private Byte _inBootLoadMode = 0;
        private Int32 _pageTotal = 0;
        private const byte BasePageIndex = 0x6; // Hex 6
        private const byte MaxPageIndex = 0x7e; // Hex 7E

        // Finalize Command Constants
        private const Int32 FinalizeCommandLength = 8;
        private const Byte FirstRowIndexOffset = 2;
        private const Byte RowCountOffset = 4;
        private const Byte ApplicationCRCOffset = 6;
        private UInt32 _maxApplicationBytes;
        private List<Byte> _pageList;

        // AppImageInfoBlock Constants
        private const UInt32 SizeOfAppImageInfoBlockType = 4;
        private const UInt32 BaseConfigPageIndex = 0x7F;
        private List<Byte> _currentPage;

        public ModuleControllerBootLoader(UInt32 deviceID, IDeviceConnector deviceConnector) 
        {
            this._deviceID = deviceID;
            this._deviceConnector = deviceConnector;

            // With a base page of 6, a config page of 127 and 1024-byte pages, this gives 6144 and
            // 130048. The application limit is therefore 130048 - 6144 - 4 = 123900 bytes.
            UInt32 basePageStart = BasePageIndex * BytesPerPage;
            UInt32 lastPageStart = BaseConfigPageIndex * BytesPerPage;
            _maxApplicationBytes = lastPageStart - basePageStart - SizeOfAppImageInfoBlockType;
        }

        public void StartBootLoaderMode()
        {
            _pageTotal = 0;
            byte[] responseData = new Byte[BootLoaderModeResponseByteCount];
            // Starting boot mode discards any pages accumulated earlier, so a new image is always
            // built from scratch.
            _pageList = new List<Byte>();
            // The first call after construction or Reboot replies 0,0,0; a repeat call while
            // already in boot mode replies with version 1.0. Either way the reply code is Success.
            if (_inBootLoadMode == 0)
                responseData[0] = responseData[1] = responseData[2] = 0;
            else
            {
                responseData[0] = BootLoaderMajorVersion;       // Major Version
                responseData[1] = BootLoaderMinorVersion;       // Minor Version
                responseData[2] = 0;                            // Reserved = 0
            }
            _inBootLoadMode = 1;
            _deviceConnector.SendCommandReply(ErrorCode.Success, responseData);
        }

        public void Reboot()
        {
            // Only the mode flag and the page byte count are reset here; the page lists are
            // rebuilt by the next StartBootLoaderMode or new-page chunk.
            _inBootLoadMode = 0;
            _pageTotal = 0;
        }


        /// <summary>
        /// Expects 36 bytes, where byte 2 is the start-new-page flag and bytes 4 to 35 are 32 data
        /// bytes. The first chunk of a page must set the flag. Later chunks are accepted while the
        /// page stays within 1024 bytes: 32 chunks fill it exactly (32 × 32 = 1024), and a 33rd is
        /// rejected. A null command changes nothing and is still answered with Success.
        /// </summary>
        public void WritePageChunkCommand(Byte[] commandBytes)
        {
            ErrorCode error = ErrorCode.Success;
            if (commandBytes != null)
            {
                if (_inBootLoadMode != 1)
                    error = ErrorCode.InvalidCommand;
                else if (commandBytes.Length != WritePageChunkCommandLength)
                    error = ErrorCode.IllegalNumberArgs;
                else if (_pageTotal == 0)
                {
                    if (commandBytes[StartNewPageOffset] == 1)
                    {
                        // 255 is only the starting capacity; the list grows as chunks are added.
                        _currentPage = new List<Byte>(255);
                        savePageBytes(commandBytes);
                    }
                    else                                    // did not start new page
                        error = ErrorCode.InvalidCommand;
                }
                else if ((_pageTotal + (commandBytes.Length - StartDataOffset)) <= BytesPerPage)
                    savePageBytes(commandBytes);
                else                                        // _pageTotal exceeds BytesPerPage
                    error = ErrorCode.InvalidCommand;
            }
            _deviceConnector.SendCommandReply(error, null);
        }

        private void savePageBytes(Byte[] commandBytes)
        {
            // The length check in the caller makes this always 32.
            _pageTotal += (commandBytes.Length - StartDataOffset);
            for (int i = StartDataOffset; i < commandBytes.Length; i++)
            {
                _currentPage.Add(commandBytes[i]);
            }
        }

        public void FlashPageCommand(Byte[] commandBytes)
        {
            // set default condition to illegal value
            ErrorCode error = ErrorCode.IllegalValue;
            if ((_inBootLoadMode == 1) &&
                (commandBytes != null) &&
                (commandBytes.Length == FlashPageCommandLength))
            {
                // Both fields are read in machine byte order. The index is only range-checked,
                // from 6 to 126, and pages go onto the image list in arrival order.
                Int16 pageIndex = BitConverter.ToInt16(commandBytes, PageIndexOffset);
                UInt16 pageCRC = BitConverter.ToUInt16(commandBytes, PageCRCOffset);
                if (pageIndex >= BasePageIndex && pageIndex <= MaxPageIndex)
                {
                    CRC crcObject = new CRC();
                    // The CRC result is complemented and then compared on its low 16 bits only. On
                    // a mismatch or an out-of-range index, the reply is IllegalValue and the
                    // current page is kept. A wrong mode or wrong length gives InvalidCommand
                    // instead.
                    Int32 calculatedCRC = ~crcObject.calculatePbCRC(_currentPage.ToArray());
                    if (pageCRC == (UInt16)calculatedCRC)
                    {
                        error = ErrorCode.Success;
                        _pageList.AddRange(_currentPage.ToArray());
                        // Resetting the total to 0 forces the next chunk to carry the
                        // start-new-page flag.
                        _currentPage = null;
                        _pageTotal = 0;
                    }
                }
            }
            else
                error = ErrorCode.InvalidCommand;

            _deviceConnector.SendCommandReply(error, null);
        }

        /// <summary>
        /// Only the application CRC at offset 6 is read from the 8-byte command. The CRC is
        /// computed over the accumulated image bounded by the 123900-byte application limit.
        /// </summary>
        public void FinalizeCommand(Byte[] commandBytes)
        {
            ErrorCode error = ErrorCode.IllegalValue;
            if ((_inBootLoadMode == 1) && (commandBytes != null) && (commandBytes.Length == FinalizeCommandLength))
            {
                UInt16 appCRC = BitConverter.ToUInt16(commandBytes, ApplicationCRCOffset); 

                CRC crcObject = new CRC();
                crcObject.addBuffer(_pageList.ToArray(), 0, _maxApplicationBytes);
                UInt16 calculatedCRC = crcObject.CrcLittleEndian;
                if (appCRC == calculatedCRC)
                    error = ErrorCode.Success;
            }
            _deviceConnector.SendCommandReply(error, null);
            // This notification goes out after the reply whether the check succeeded or failed,
            // and even for a malformed command.
            _deviceConnector.SendException(_deviceID, ExceptionType.CubieIIModuleControllerReadyAfterReset, null);
            
        }

    }
}
