// Stand-in for the maker's device library (BraraZo.Dispensing.DeviceManagement), which is not
// published: the replies and events of the Cubie II modules (module, drawers, rows of pockets) and
// the address constants of their configuration. Every multi-byte field is little-endian.
using System;
using BraraZo.Dispensing.DeviceManagement.DeviceCommunication;

namespace BraraZo.Dispensing.DeviceManagement.DeviceMessages
{
    /// <summary>Values of a Cubie II module's own entry and its drawer's entry in a configuration.</summary>
    public static class DeviceAddressInformation
    {
        public const byte DeviceIndexSingle = 1;
        public const byte DeviceIndexDrawer = 1;
    }

    /// <summary>Pockets of a row of a full height Cubie II drawer, as its row entries report them.</summary>
    public static class CubieDrawerAddressInformation
    {
        public const byte NumberOfPocketsSingle = 5;
    }
}

namespace BraraZo.Dispensing.DeviceManagement.DeviceMessages.CubieII
{
    public enum MuscleWireErrorCode : byte
    {
        NoError = 0,
        Success = 0
    }

    /// <summary>Which muscle wire a timing request (MT) asks about.</summary>
    public enum MuscleWireType : byte
    {
        PocketReleaseHook = 0
    }

    /// <summary>CR reply: rows, columns, drawers, width and height of a Cubie II drawer.</summary>
    public class ConfigurationReadDrawerParametersReplyArgs : DeviceMessageArgs
    {
        private readonly byte[] parameters;

        public ConfigurationReadDrawerParametersReplyArgs(byte numberOfCubieRows, byte numberOfCubieColumns, byte numberOfCubieDrawers,
            byte widthOfCubieDrawer, byte heightOfCubieDrawer)
        {
            parameters = new[] { numberOfCubieRows, numberOfCubieColumns, numberOfCubieDrawers, widthOfCubieDrawer, heightOfCubieDrawer };
        }

        public override byte[] GetBytes()
        {
            return (byte[])parameters.Clone();
        }
    }

    /// <summary>Timing of the muscle wire that opens a pocket's lid: an error byte, then five times in ms.</summary>
    public class LIDOpeningMuscleWireTimingInformationReplyArgs : DeviceMessageArgs
    {
        private readonly byte errorDetected;
        private readonly ushort[] times;

        public LIDOpeningMuscleWireTimingInformationReplyArgs(byte errorDetected = 0, ushort retractHookTime = 0, ushort releaseTime = 0,
            ushort fullyOpenTime = 0, ushort latchPrepTime = 0, ushort maxCurrent = 0)
        {
            this.errorDetected = errorDetected;
            times = new[] { retractHookTime, releaseTime, fullyOpenTime, latchPrepTime, maxCurrent };
        }

        public override byte[] GetBytes()
        {
            return Build(w =>
            {
                w.Write(errorDetected);
                foreach (var time in times) w.Write(time);
            });
        }
    }

    /// <summary>Timing of the muscle wire that releases a pocket's hook.</summary>
    public class ReleaseMuscleWireTimingInformationReplyArgs : DeviceMessageArgs
    {
        public MuscleWireErrorCode ErrorCode { get; set; }
        public ushort ReleaseTime { get; set; }
        public ushort TimeoutTime { get; set; }
        public ushort CoolDown { get; set; }
        public byte PocketHookPosition { get; set; }

        public override byte[] GetBytes()
        {
            return Build(w =>
            {
                w.Write((byte)ErrorCode);
                w.Write(ReleaseTime);
                w.Write(TimeoutTime);
                w.Write(CoolDown);
                w.Write(PocketHookPosition);
            });
        }
    }

    /// <summary>Event after a lid opened and its latch closed again: the pocket, then six times in ms.</summary>
    public class PocketLatchClosedAfterLidOpenedMessageArgs : DeviceMessageArgs
    {
        private readonly byte[] address;
        private readonly ushort[] times;

        public PocketLatchClosedAfterLidOpenedMessageArgs(byte drawer, byte row, byte pocket, ushort reserved1, ushort retractTime,
            ushort releaseTime, ushort fullyOpenTime, ushort coolDownTime, ushort timeoutTime)
        {
            address = new[] { drawer, row, pocket };
            times = new[] { reserved1, retractTime, releaseTime, fullyOpenTime, coolDownTime, timeoutTime };
        }

        public override byte[] GetBytes()
        {
            return Build(w =>
            {
                w.Write(address);
                foreach (var time in times) w.Write(time);
            });
        }
    }

    /// <summary>One segment of a pocket's memory read (BR): the pocket, message number, offset, count, data.</summary>
    public class ReadMemoryEventMessageArgs : DeviceMessageArgs
    {
        private readonly byte[] address;
        private readonly byte messageNumber;
        private readonly ushort offset;
        private readonly byte[] data;

        public ReadMemoryEventMessageArgs(byte drawer, byte row, byte pocket, byte messageNumber, ushort offset, byte[] data)
        {
            address = new[] { drawer, row, pocket };
            this.messageNumber = messageNumber;
            this.offset = offset;
            this.data = data;
        }

        public override byte[] GetBytes()
        {
            return Build(w =>
            {
                w.Write(address);
                w.Write(messageNumber);
                w.Write(offset);
                w.Write((byte)data.Length);
                w.Write(data);
            });
        }
    }

    /// <summary>One segment of a file read (FR): the pocket, reply code, file, last flag, offset, count, data.</summary>
    public class ReadFileUploadEventMessageArgs : DeviceMessageArgs
    {
        private readonly byte[] address;
        private readonly DeviceReplyCode replyCode;
        private readonly byte fileId;
        private readonly bool last;
        private readonly ushort offset;
        private readonly byte[] data;

        public ReadFileUploadEventMessageArgs(byte drawer, byte row, byte pocket, DeviceReplyCode replyCode, byte fileId, bool last,
            ushort offset, byte[] data)
        {
            address = new[] { drawer, row, pocket };
            this.replyCode = replyCode;
            this.fileId = fileId;
            this.last = last;
            this.offset = offset;
            this.data = data;
        }

        public override byte[] GetBytes()
        {
            return Build(w =>
            {
                w.Write(address);
                w.Write((ushort)replyCode);
                w.Write(fileId);
                w.Write(last);
                w.Write(offset);
                w.Write((byte)data.Length);
                w.Write(data);
            });
        }
    }
}
