using System;
using System.Collections.Generic;

namespace TordaNia
{
    /// <summary>
    /// Header of a file in a cubie's file system, as the host reads it with the file information command.
    /// </summary>
    public class PocketFileInformation : IFileHeader
    {
        public byte FileNumber { get; set; }

        public ushort Length { get; set; }

        public ushort Crc { get; set; }

        public byte[] GetBytes()
        {
            byte[] bytes = new byte[5];
            bytes[0] = FileNumber;
            BitConverter.GetBytes(Length).CopyTo(bytes, 1);
            BitConverter.GetBytes(Crc).CopyTo(bytes, 3);
            return bytes;
        }
    }

    /// <summary>
    /// The file system inside a cubie's memory. The memory is split into 32-byte pages; the first
    /// pages hold the allocation table, one AllocationTableEntryFlags byte per page. A file is the
    /// pages that carry its number, in order: its first page starts with the header (file number,
    /// length, CRC of the data), the data follows.
    /// </summary>
    public static class PocketFileSystemManager
    {
        private const int PageSize = 32;
        private const int PageCount = Cubie.MaxMemory / PageSize;
        private const int TablePages = PageCount / PageSize;
        private const int HeaderSize = 5;
        private const byte PageTypeMask = (byte)AllocationTableEntryFlags.FileFirstPage;

        /// <summary>
        /// Erases the cubie and writes an empty allocation table; returns the largest file it can hold.
        /// </summary>
        public static ushort Format(Cubie cubie)
        {
            Array.Clear(cubie.Memory, 0, cubie.Memory.Length);
            for (int page = TablePages; page < PageCount; page++)
                cubie.Memory[page] = (byte)AllocationTableEntryFlags.FreePage;
            return (ushort)((PageCount - TablePages) * PageSize - HeaderSize);
        }

        public static ErrorCode GetFileInformation(Cubie cubie, byte fileNumber, out PocketFileInformation fileInfo)
        {
            fileInfo = new PocketFileInformation { FileNumber = fileNumber };
            List<int> pages;
            ErrorCode ec = FindFile(cubie, fileNumber, out pages);
            if (ec == ErrorCode.Success)
                fileInfo = ReadHeader(cubie, pages);
            return ec;
        }

        public static ErrorCode DeleteFile(Cubie cubie, byte fileNumber)
        {
            List<int> pages;
            ErrorCode ec = FindFile(cubie, fileNumber, out pages);
            if (ec == ErrorCode.Success)
                foreach (int page in pages)
                    cubie.Memory[page] = (byte)AllocationTableEntryFlags.FreePage;
            return ec;
        }

        public static ErrorCode ReadFile(Cubie cubie, byte fileNumber, out byte[] data)
        {
            data = null;
            List<int> pages;
            ErrorCode ec = FindFile(cubie, fileNumber, out pages);
            if (ec != ErrorCode.Success)
                return ec;

            PocketFileInformation header = ReadHeader(cubie, pages);
            byte[] fileData = new byte[header.Length];
            Transfer(cubie, pages, HeaderSize, fileData, false);
            if (CrcCalculator.Calculate(fileData, 0, fileData.Length).ToUInt16() != header.Crc)
                return ErrorCode.PocketFileSystemBadFileCRC;

            data = fileData;
            return ErrorCode.Success;
        }

        /// <summary>
        /// Writes data at fileOffset into the file of fileSize bytes; a missing file, or one of
        /// another size, is (re)created first.
        /// </summary>
        public static ErrorCode WriteFile(Cubie cubie, byte fileNumber, ushort fileOffset, ushort fileSize, byte[] data)
        {
            if (fileNumber > (byte)AllocationTableEntryFlags.FileNumberMask || fileOffset + data.Length > fileSize)
                return ErrorCode.IllegalValue;

            List<int> pages;
            ErrorCode ec = FindFile(cubie, fileNumber, out pages);
            if (ec == ErrorCode.PocketFileSystemNotFormatted || ec == ErrorCode.PocketFileSystemCorrupt)
                return ec;

            if (ec == ErrorCode.PocketFileSystemFileNotFound || ReadHeader(cubie, pages).Length != fileSize)
            {
                int needed = (HeaderSize + fileSize + PageSize - 1) / PageSize;
                List<int> free = new List<int>(pages);
                for (int page = TablePages; page < PageCount; page++)
                    if ((cubie.Memory[page] & PageTypeMask) == (byte)AllocationTableEntryFlags.FreePage)
                        free.Add(page);
                if (free.Count < needed)
                    return ErrorCode.PocketFileSystemInsufficientMemory;

                foreach (int page in pages)
                    cubie.Memory[page] = (byte)AllocationTableEntryFlags.FreePage;
                free.Sort();
                pages = free.GetRange(0, needed);
                foreach (int page in pages)
                {
                    cubie.Memory[page] = (byte)((byte)AllocationTableEntryFlags.FilePage | fileNumber);
                    Array.Clear(cubie.Memory, page * PageSize, PageSize);
                }
                cubie.Memory[pages[0]] = (byte)((byte)AllocationTableEntryFlags.FileFirstPage | fileNumber);
            }

            Transfer(cubie, pages, HeaderSize + fileOffset, data, true);
            byte[] fileData = new byte[fileSize];
            Transfer(cubie, pages, HeaderSize, fileData, false);
            byte[] header = new PocketFileInformation { FileNumber = fileNumber, Length = fileSize, Crc = CrcCalculator.Calculate(fileData, 0, fileSize).ToUInt16() }.GetBytes();
            Transfer(cubie, pages, 0, header, true);
            return ErrorCode.Success;
        }

        // Finds the pages of a file, first page first.
        private static ErrorCode FindFile(Cubie cubie, byte fileNumber, out List<int> pages)
        {
            pages = new List<int>();
            byte[] memory = cubie.Memory;
            for (int page = 0; page < PageCount; page++)
            {
                byte type = (byte)(memory[page] & PageTypeMask);
                if ((page < TablePages) != (type == (byte)AllocationTableEntryFlags.None))
                    return ErrorCode.PocketFileSystemNotFormatted;
                if ((type & (byte)AllocationTableEntryFlags.FilePage) != 0 && (memory[page] & (byte)AllocationTableEntryFlags.FileNumberMask) == fileNumber)
                {
                    if (type == (byte)AllocationTableEntryFlags.FileFirstPage)
                        pages.Insert(0, page);
                    else
                        pages.Add(page);
                }
            }

            if (pages.Count == 0)
                return ErrorCode.PocketFileSystemFileNotFound;
            if ((memory[pages[0]] & PageTypeMask) != (byte)AllocationTableEntryFlags.FileFirstPage || ReadHeader(cubie, pages).FileNumber != fileNumber)
                return ErrorCode.PocketFileSystemCorrupt;
            return ErrorCode.Success;
        }

        private static PocketFileInformation ReadHeader(Cubie cubie, List<int> pages)
        {
            int offset = pages[0] * PageSize;
            return new PocketFileInformation
            {
                FileNumber = cubie.Memory[offset],
                Length = BitConverter.ToUInt16(cubie.Memory, offset + 1),
                Crc = BitConverter.ToUInt16(cubie.Memory, offset + 3)
            };
        }

        // Copies bytes between buffer and the file's pages, starting at fileOffset (header included).
        private static void Transfer(Cubie cubie, List<int> pages, int fileOffset, byte[] buffer, bool toFile)
        {
            for (int i = 0; i < buffer.Length; i++)
            {
                int position = fileOffset + i;
                int address = pages[position / PageSize] * PageSize + position % PageSize;
                if (toFile)
                    cubie.Memory[address] = buffer[i];
                else
                    buffer[i] = cubie.Memory[address];
            }
        }
    }
}
