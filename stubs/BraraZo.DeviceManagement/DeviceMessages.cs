// Stand-in for the maker's device library (BraraZo.Dispensing.DeviceManagement), which is not
// published: device commands, replies and events, and the structures they carry, encoded in the
// wire format described in Pccp.cs. Every multi-byte field is little-endian.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BraraZo.Dispensing.DeviceManagement.DeviceCommunication;

namespace BraraZo.Dispensing.DeviceManagement.DeviceCommunication
{
    /// <summary>The cabinet controller's end of a PCCP link.</summary>
    public class PccpServerHandler : PccpHandlerBase
    {
        public PccpServerHandler(PccpChannel channel) : base(channel) { }

        public void SendDeviceReply(DeviceMessages.DeviceReplyMessage reply)
        {
            Send(reply.ToCdmpDataUnit());
        }

        public void SendDeviceEvent(DeviceMessages.DeviceEventMessage deviceEvent)
        {
            Send(deviceEvent.ToCdmpDataUnit());
        }
    }
}

namespace BraraZo.Dispensing.DeviceManagement.DeviceMessages
{
    /// <summary>Arguments of a device message: raw bytes, or a structure that writes its own.</summary>
    public class DeviceMessageArgs
    {
        private byte[] data = new byte[0];

        public DeviceMessageArgs() { }

        public DeviceMessageArgs(byte[] data)
        {
            this.data = data ?? new byte[0];
        }

        internal void SetBytes(byte[] bytes)
        {
            data = bytes ?? new byte[0];
        }

        public virtual byte[] GetBytes()
        {
            return data;
        }

        /// <summary>Helper for structures: runs write over a little-endian writer and returns the bytes.</summary>
        protected static byte[] Build(Action<BinaryWriter> write)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            write(writer);
            return stream.ToArray();
        }
    }

    public class DeviceMessageArgs<T> : DeviceMessageArgs where T : DeviceMessageArgs
    {
        public DeviceMessageArgs(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }

        public override byte[] GetBytes()
        {
            return Value.GetBytes();
        }
    }

    public abstract class DeviceMessage
    {
        public CdmpBusType BusType { get; set; }
        public UInt40 DeviceID { get; set; }
        public byte MessageNumber { get; set; }
        public DeviceMessageArgs Arguments { get; set; }

        protected CdmpDataUnit ToCdmpDataUnit(CdmpMessageType type, ushort code)
        {
            var unit = new CdmpDataUnit
            {
                MessageNumber = MessageNumber,
                MessageCode = code,
                Arguments = Arguments != null ? Arguments.GetBytes() : new byte[0]
            };
            unit.Header.MessageType = type;
            unit.Header.BusType = BusType;
            unit.Header.DeviceID = DeviceID;
            return unit;
        }
    }

    public class DeviceCommandMessage : DeviceMessage
    {
        public ushort MessageCode { get; set; }

        public void FromCdmpMessage(CdmpDataUnit dataUnit)
        {
            BusType = dataUnit.Header.BusType;
            DeviceID = dataUnit.Header.DeviceID;
            MessageNumber = dataUnit.MessageNumber;
            MessageCode = dataUnit.MessageCode;
            Arguments = CreateArguments();
            Arguments.SetBytes(dataUnit.Arguments);
        }

        protected virtual DeviceMessageArgs CreateArguments()
        {
            return new DeviceMessageArgs();
        }

        public CdmpDataUnit ToCdmpDataUnit()
        {
            return ToCdmpDataUnit(CdmpMessageType.Command, MessageCode);
        }
    }

    public class DeviceCommandMessage<TArgs> : DeviceCommandMessage where TArgs : DeviceMessageArgs, new()
    {
        protected override DeviceMessageArgs CreateArguments()
        {
            return new TArgs();
        }
    }

    public class DeviceReplyMessage : DeviceMessage
    {
        public DeviceReplyMessage() { }

        public DeviceReplyMessage(DeviceMessageArgs arguments)
        {
            Arguments = arguments;
        }

        public DeviceReplyCode MessageCode { get; set; }

        public CdmpDataUnit ToCdmpDataUnit()
        {
            return ToCdmpDataUnit(CdmpMessageType.Reply, (ushort)MessageCode);
        }
    }

    public class DeviceEventMessage : DeviceMessage
    {
        public DeviceEventMessage() { }

        public DeviceEventMessage(DeviceEventCode code, DeviceMessageArgs arguments)
        {
            MessageCode = code;
            Arguments = arguments;
        }

        public DeviceEventCode MessageCode { get; set; }

        public CdmpDataUnit ToCdmpDataUnit()
        {
            return ToCdmpDataUnit(CdmpMessageType.Event, (ushort)MessageCode);
        }
    }

    /// <summary>A two-letter command mnemonic, carried as a ushort whose little-endian bytes are the letters.</summary>
    public struct CommandMnemonic
    {
        public const string GetConfiguration = "GC";
        public const string GetStatus = "ST";
        public const string ControlOption = "CO";
        public const string QueryLegacyFlashDevices = "QL";
        public const string GetStatistics = "GS";

        private readonly ushort code;

        public CommandMnemonic(ushort code)
        {
            this.code = code;
        }

        public CommandMnemonic(string mnemonic)
        {
            code = BitConverter.ToUInt16(Encoding.ASCII.GetBytes(mnemonic), 0);
        }

        public ushort Code { get { return code; } }

        public static explicit operator string(CommandMnemonic mnemonic)
        {
            return Encoding.ASCII.GetString(BitConverter.GetBytes(mnemonic.code));
        }
    }

    /// <summary>Device notifications sent by the cabinet controller as events.</summary>
    public enum DeviceNotificationType : ushort
    {
        DeviceAdded = 0x110,
        DeviceDisconnected = 0x111
    }

    public class VersionInformation
    {
        public VersionInformation(byte major, byte minor)
        {
            Major = major;
            Minor = minor;
        }

        public byte Major { get; private set; }
        public byte Minor { get; private set; }
    }

    public class HWFWVersionInformation : DeviceMessageArgs
    {
        public HWFWVersionInformation() : this(new VersionInformation(0, 0), new VersionInformation(0, 0)) { }

        public HWFWVersionInformation(VersionInformation hardware, VersionInformation firmware)
        {
            Hardware = hardware;
            Firmware = firmware;
        }

        public VersionInformation Hardware { get; private set; }
        public VersionInformation Firmware { get; private set; }

        public override byte[] GetBytes()
        {
            return new[] { Hardware.Major, Hardware.Minor, Firmware.Major, Firmware.Minor };
        }
    }

    /// <summary>Manufacturing record of a device; the simulator reports none (all zero).</summary>
    public class ManufacturerInformation : DeviceMessageArgs
    {
        public const int Length = 4;

        public override byte[] GetBytes()
        {
            return new byte[Length];
        }
    }

    /// <summary>One device of a configuration: 22 bytes.</summary>
    public class DeviceInformationDeviceStructure : DeviceMessageArgs
    {
        public DeviceInformationDeviceStructure(CdmpBusType busType, UInt40 deviceID, ushort firmwareID, byte busDepth, byte routingIndex)
            : this(busType, deviceID, firmwareID, busDepth, routingIndex, new HWFWVersionInformation())
        {
        }

        public DeviceInformationDeviceStructure(CdmpBusType busType, UInt40 deviceID, ushort firmwareID, byte busDepth, byte routingIndex,
            HWFWVersionInformation hwFWVersion)
            : this(busType, deviceID, firmwareID, busDepth, routingIndex, 0, 0, 0, 0, hwFWVersion)
        {
        }

        public DeviceInformationDeviceStructure(CdmpBusType busType, UInt40 deviceID, ushort firmwareID, byte busDepth, byte routingIndex,
            byte pocketCount, byte configuredPocketCount, byte configPhase, byte cubieMemoryOffset,
            HWFWVersionInformation hwFWVersion, ManufacturerInformation mfgInformation = null)
        {
            BusType = busType;
            DeviceID = deviceID;
            FirmwareID = firmwareID;
            BusDepth = busDepth;
            RoutingIndex = routingIndex;
            PocketCount = pocketCount;
            ConfiguredPocketCount = configuredPocketCount;
            ConfigPhase = configPhase;
            CubieMemoryOffset = cubieMemoryOffset;
            HWFWVersion = hwFWVersion ?? new HWFWVersionInformation();
            MfgInformation = mfgInformation ?? new ManufacturerInformation();
        }

        public CdmpBusType BusType { get; private set; }
        public UInt40 DeviceID { get; private set; }
        public ushort FirmwareID { get; private set; }
        public byte BusDepth { get; private set; }
        public byte RoutingIndex { get; private set; }
        public byte PocketCount { get; private set; }
        public byte ConfiguredPocketCount { get; private set; }
        public byte ConfigPhase { get; private set; }
        public byte CubieMemoryOffset { get; private set; }
        public HWFWVersionInformation HWFWVersion { get; private set; }
        public ManufacturerInformation MfgInformation { get; private set; }

        public override byte[] GetBytes()
        {
            return Build(w =>
            {
                w.Write((byte)BusType);
                w.Write(DeviceID.GetBytes());
                w.Write(FirmwareID);
                w.Write(BusDepth);
                w.Write(RoutingIndex);
                w.Write(PocketCount);
                w.Write(ConfiguredPocketCount);
                w.Write(ConfigPhase);
                w.Write(CubieMemoryOffset);
                w.Write(HWFWVersion.GetBytes());
                w.Write(MfgInformation.GetBytes());
            });
        }
    }

    /// <summary>A page of device information: More (byte), count (byte), then the entries.</summary>
    public class ConfigurationInformationDeviceStructure : DeviceMessageArgs
    {
        public ConfigurationInformationDeviceStructure(List<DeviceInformationDeviceStructure> devices)
        {
            Devices = devices;
        }

        public List<DeviceInformationDeviceStructure> Devices { get; private set; }
        public bool More { get; set; }

        public override byte[] GetBytes()
        {
            return Build(w =>
            {
                w.Write(More);
                w.Write((byte)Devices.Count);
                foreach (var device in Devices) w.Write(device.GetBytes());
            });
        }
    }
}

namespace BraraZo.Dispensing.DeviceManagement.DeviceMessages.Shared
{
    /// <summary>GC arguments: byte 0 is 1 for the first page.</summary>
    public class GetConfigurationCommandArguments : DeviceMessageArgs
    {
        public bool First
        {
            get { var bytes = GetBytes(); return bytes.Length > 0 && bytes[0] != 0; }
        }
    }

    public class GetConfigurationReplyArgs : DeviceMessageArgs
    {
        public GetConfigurationReplyArgs(ConfigurationInformationDeviceStructure configuration)
        {
            Configuration = configuration;
        }

        public ConfigurationInformationDeviceStructure Configuration { get; private set; }

        public override byte[] GetBytes()
        {
            return Configuration.GetBytes();
        }
    }
}
