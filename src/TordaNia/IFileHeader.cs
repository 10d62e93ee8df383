namespace TordaNia
{
    /// <summary>
    /// Used with the MessageBase.MessageAsFileHeader method to convert field
    /// values to a human readable format.
    /// </summary>
    internal interface IFileHeader
    {
        ushort Length { get; set; }

        ushort Crc { get; set; }

        /// <summary>
        /// A full byte, though AllocationTableEntryFlags keeps only six bits for a file number.
        /// </summary>
        byte FileNumber { get; set; }
    }
}
