// Stand-in for the maker's device library (BraraZo.Dispensing.DeviceManagement), which is not
// published: the cabinet controller's own messages, in the wire format described in Pccp.cs.
using System;
using System.Net.NetworkInformation;
using BraraZo.Dispensing.DeviceManagement.DeviceCommunication;

namespace BraraZo.Dispensing.DeviceManagement.DeviceMessages.CabinetController
{
    public enum InterfaceBoardType : byte
    {
        RX7 = 1,
        RX3 = 2,
        Mini100 = 3
    }

    public enum DeviceMode : byte
    {
        Normal = 0,
        Exception = 1
    }

    [Flags]
    public enum LimpModeReasonFlags : byte
    {
        None = 0,
        CabinetControllerTest = 0x01
    }

    /// <summary>Option codes of the CO command, in argument byte 0.</summary>
    public enum CabinetControllerStatusOptionCodes : byte
    {
        Query = 0,
        Attach = 1,
        LegacyFlashModeEnable = 2,
        Heartbeat = 3,
        Operational = 4,
        Reset = 5,
        X5ModeDisable = 6,
        X5ModeEnable = 7,
        X5hModeEnable = 8
    }

    public class CabinetControllerControlOptionCommandArgs : DeviceMessageArgs
    {
    }

    /// <summary>The cabinet controller information event: type (2), ID (5), MAC (6), board, mode, limp reason.</summary>
    public class CabinetControllerInformationDeviceStructure : DeviceMessageArgs
    {
        public CabinetControllerInformationDeviceStructure()
        {
            MACAddress = PhysicalAddress.None;
        }

        public ushort DeviceType { get; set; }
        public UInt40 DeviceID { get; set; }
        public PhysicalAddress MACAddress { get; set; }
        public InterfaceBoardType InterfaceBoardType { get; set; }
        public DeviceMode DeviceMode { get; set; }
        public LimpModeReasonFlags LimpModeReason { get; set; }

        public override byte[] GetBytes()
        {
            return Build(w =>
            {
                w.Write(DeviceType);
                w.Write(DeviceID.GetBytes());
                var mac = new byte[6];
                Array.Copy(MACAddress.GetAddressBytes(), mac, Math.Min(6, MACAddress.GetAddressBytes().Length));
                w.Write(mac);
                w.Write((byte)InterfaceBoardType);
                w.Write((byte)DeviceMode);
                w.Write((byte)LimpModeReason);
            });
        }
    }

    /// <summary>Cabinet controller status (ST 01). XML-serializable so that a status file can override it.</summary>
    [Serializable]
    public class CabinetControllerStatusReplyArgs : DeviceMessageArgs
    {
        public static readonly byte CurrentVersion = 1;

        public byte Version;
        public ushort StatusFlags;
        public ushort ResetCount;

        public CabinetControllerStatusReplyArgs() { }

        public CabinetControllerStatusReplyArgs(byte version)
        {
            Version = version;
        }

        public override byte[] GetBytes()
        {
            return Build(w =>
            {
                w.Write(Version);
                w.Write(StatusFlags);
                w.Write(ResetCount);
            });
        }
    }

    /// <summary>Power subsystem status (ST 03), read from an XML status file.</summary>
    [Serializable]
    public struct _PowerSubsystemStatus
    {
        public byte Status;
        public bool OnBattery;
        public byte BatteryChargePercent;
        public ushort SupplyMillivolts;
    }

    public class PowerSubsytemStatusReplyArgs : DeviceMessageArgs
    {
        public PowerSubsytemStatusReplyArgs(_PowerSubsystemStatus status)
        {
            Status = status;
        }

        public _PowerSubsystemStatus Status { get; private set; }

        public override byte[] GetBytes()
        {
            return Build(w =>
            {
                w.Write(Status.Status);
                w.Write(Status.OnBattery);
                w.Write(Status.BatteryChargePercent);
                w.Write(Status.SupplyMillivolts);
            });
        }
    }

    /// <summary>Switch counters of the main interface board: a port count, then the counters of each port.
    /// The simulated board has no switch ports, so the count is zero.</summary>
    public class MainInterfaceBoardSwitchStatisticsDeviceStructure : DeviceMessageArgs
    {
        public override byte[] GetBytes()
        {
            return new byte[] { 0 };
        }
    }
}
