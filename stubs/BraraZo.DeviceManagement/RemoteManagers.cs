// Stand-in for the maker's device library (BraraZo.Dispensing.DeviceManagement), which is not
// published: the replies of the Enhanced SMART Remote Manager's temperature commands (RA, AS).
using System;

namespace BraraZo.Dispensing.DeviceManagement.DeviceMessages.RemoteManagers
{
    /// <summary>First status byte of a SMART Remote Manager.</summary>
    [Flags]
    public enum SRMStatus0Flags : byte
    {
        LEDOn = 0x01,
        LEDCycle = 0x02,
        LEDLocal = 0x04,
        BeeperOn = 0x08,
        BeeperCycle = 0x10,
        BeeperLocal = 0x20,
        DoorOpen = 0x40,
        Unlocked = 0x80
    }

    /// <summary>Second status byte of a SMART Remote Manager.</summary>
    [Flags]
    public enum SRMStatus1Flags : byte
    {
        SolenoidEnergized = 0x01,
        LockOnOpen = 0x02,
        LatchAmbiguous = 0x08
    }

    /// <summary>RA reply: status bytes, averaging period (minutes), current and average temperature in tenths of a degree.</summary>
    public class ESRMReadTemperatureAverageReplyArgs : DeviceMessageArgs
    {
        private readonly SRMStatus0Flags status0;
        private readonly SRMStatus1Flags status1;
        private readonly byte averagePeriod;
        private readonly decimal currentTemperature;
        private readonly decimal averageTemperature;

        public ESRMReadTemperatureAverageReplyArgs(SRMStatus0Flags status0, SRMStatus1Flags status1, byte averagePeriod,
            decimal currentTemperature, decimal averageTemperature)
        {
            this.status0 = status0;
            this.status1 = status1;
            this.averagePeriod = averagePeriod;
            this.currentTemperature = currentTemperature;
            this.averageTemperature = averageTemperature;
        }

        public override byte[] GetBytes()
        {
            return Build(w =>
            {
                w.Write((byte)status0);
                w.Write((byte)status1);
                w.Write(averagePeriod);
                w.Write((short)Math.Round(currentTemperature * 10));
                w.Write((short)Math.Round(averageTemperature * 10));
            });
        }
    }

    /// <summary>AS reply: status bytes, then the alarm counters and extremes since the summary was last read.</summary>
    public class ESRMReadAlarmSummaryReplyArgs : DeviceMessageArgs
    {
        private readonly SRMStatus0Flags status0;
        private readonly SRMStatus1Flags status1;
        private readonly ushort[] counters;
        private readonly sbyte maximumTemperature;
        private readonly sbyte minimumTemperature;

        public ESRMReadAlarmSummaryReplyArgs(SRMStatus0Flags status0, SRMStatus1Flags status1,
            ushort highAlarmCount, ushort lowAlarmCount, ushort highAlarmMinutes, ushort lowAlarmMinutes,
            sbyte maximumTemperature, sbyte minimumTemperature,
            ushort minutesSinceMaximum, ushort minutesSinceMinimum, ushort summaryPeriodMinutes)
        {
            this.status0 = status0;
            this.status1 = status1;
            counters = new[] { highAlarmCount, lowAlarmCount, highAlarmMinutes, lowAlarmMinutes, minutesSinceMaximum, minutesSinceMinimum, summaryPeriodMinutes };
            this.maximumTemperature = maximumTemperature;
            this.minimumTemperature = minimumTemperature;
        }

        public override byte[] GetBytes()
        {
            return Build(w =>
            {
                w.Write((byte)status0);
                w.Write((byte)status1);
                for (int i = 0; i < 4; i++) w.Write(counters[i]);
                w.Write(maximumTemperature);
                w.Write(minimumTemperature);
                for (int i = 4; i < counters.Length; i++) w.Write(counters[i]);
            });
        }
    }
}
