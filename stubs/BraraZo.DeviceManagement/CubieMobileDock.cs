// Stand-in for the maker's device library (BraraZo.Dispensing.DeviceManagement), which is not
// published: the events of the Cubie Mobile Dock (a row of pockets addressed by row and pocket) and
// its LED colours. Every multi-byte field is little-endian.
using BraraZo.Dispensing.DeviceManagement.DeviceCommunication;

namespace BraraZo.Dispensing.DeviceManagement.DeviceMessages.CubieMobileDock
{
    /// <summary>Colour of a pocket LED (SL command): one bit each for red, green and blue.</summary>
    public enum MobileDockLEDColor : byte
    {
        Off = 0,
        Red = 1,
        Green = 2,
        Yellow = 3,
        Blue = 4,
        Magenta = 5,
        Cyan = 6,
        White = 7
    }

    /// <summary>One segment of a file read (FR): row, pocket, reply code, file, last flag, offset, count, data.</summary>
    public class MobileDockReadFileUploadEventMessageArgs : DeviceMessageArgs
    {
        private readonly byte rowId;
        private readonly byte pocketId;
        private readonly DeviceReplyCode messageNumber;
        private readonly byte fileId;
        private readonly bool fin;
        private readonly ushort offset;
        private readonly byte[] value;

        public MobileDockReadFileUploadEventMessageArgs(byte rowId, byte pocketId, DeviceReplyCode messageNumber, byte fileId, bool fin,
            ushort offset, byte[] value)
        {
            this.rowId = rowId;
            this.pocketId = pocketId;
            this.messageNumber = messageNumber;
            this.fileId = fileId;
            this.fin = fin;
            this.offset = offset;
            this.value = value;
        }

        public override byte[] GetBytes()
        {
            return Build(w =>
            {
                w.Write(rowId);
                w.Write(pocketId);
                w.Write((ushort)messageNumber);
                w.Write(fileId);
                w.Write(fin);
                w.Write(offset);
                w.Write((byte)value.Length);
                w.Write(value);
            });
        }
    }

    /// <summary>One segment of a memory read (BR): row, pocket, message number, offset, count, data.</summary>
    public class MobileDockReadMemoryEventMessageArgs : DeviceMessageArgs
    {
        private readonly byte rowId;
        private readonly byte pocketId;
        private readonly byte messageNumber;
        private readonly ushort offset;
        private readonly byte[] value;

        public MobileDockReadMemoryEventMessageArgs(byte rowId, byte pocketId, byte messageNumber, ushort offset, byte[] value)
        {
            this.rowId = rowId;
            this.pocketId = pocketId;
            this.messageNumber = messageNumber;
            this.offset = offset;
            this.value = value;
        }

        public override byte[] GetBytes()
        {
            return Build(w =>
            {
                w.Write(rowId);
                w.Write(pocketId);
                w.Write(messageNumber);
                w.Write(offset);
                w.Write((byte)value.Length);
                w.Write(value);
            });
        }
    }

    /// <summary>Event after a pocket's lid opened and its locking pin closed again: row, pocket, then six times in ms.</summary>
    public class MobileDockPocketLatchClosedAfterLidOpenedMessageArgs : DeviceMessageArgs
    {
        private readonly byte rowId;
        private readonly byte pocketId;
        private readonly ushort[] times;

        public MobileDockPocketLatchClosedAfterLidOpenedMessageArgs(byte rowId, byte pocketId, ushort reserved1, ushort retractTime,
            ushort releaseTime, ushort fullyOpenTime, ushort coolDownTime, ushort timeoutTime)
        {
            this.rowId = rowId;
            this.pocketId = pocketId;
            times = new[] { reserved1, retractTime, releaseTime, fullyOpenTime, coolDownTime, timeoutTime };
        }

        public override byte[] GetBytes()
        {
            return Build(w =>
            {
                w.Write(rowId);
                w.Write(pocketId);
                foreach (var time in times) w.Write(time);
            });
        }
    }
}
