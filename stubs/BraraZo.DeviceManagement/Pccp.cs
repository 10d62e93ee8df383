// Stand-in for the maker's device library (BraraZo.Dispensing.DeviceManagement), which is not
// published. The real PCCP/CDMP wire format is unknown; this file defines the one that both the
// simulator and the stand-in station (stubs/Station) speak:
//
//   PCCP frame:  'P' 'C' | payload length (ushort LE) | payload | CRC-16/CCITT-FALSE of payload (ushort LE)
//   payload:     one or more CDMP data units, back to back
//   CDMP unit:   message type (byte) | bus type (byte) | device ID (5 bytes LE) | data length (ushort LE)
//                | message number (byte) | message code (ushort LE) | arguments (data length - 3 bytes)
//
// A command's message code holds the two ASCII letters of the command ("GC" = 'G','C'); a reply's
// code is the reply code (0 = Ok, otherwise the device's error code); an event's code is the event code.
// Heartbeat units carry no data: once enabled, the cabinet controller sends one every interval and the
// peer answers each; when nothing arrives for interval x multiplier seconds the link is closed.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using BraraZo.Dispensing.DeviceManagement.Utilities;

namespace BraraZo.Dispensing.DeviceManagement.DeviceCommunication
{
    public enum CdmpMessageType : byte
    {
        Command = 1,
        Reply = 2,
        Event = 3,
        Heartbeat = 4
    }

    public enum CdmpBusType : byte
    {
        Cc = 0,
        MedCart = 1,
        LowSpeed = 2,
        PyxiBus = 3,
        PyxiComputer = 4,
        CubieDrawer = 5,
        Device = 6,
        DrawerBus = 7,
        CubieBus = 8,
        MobileDock = 9,
        MobileDockPocketID = 10,
        MobileDockCubiePOD = 11
    }

    public enum DeviceReplyCode : ushort
    {
        Ok = 0,
        NoError = 0,
        Success = 0,
        InvalidCommand = 8,
        InvalidCommandBaudEnable = 0x20,
        NoStatusAvailable = 0x21
    }

    public enum DeviceEventCode : ushort
    {
        CommandCompleted = 0x40,
        CabinetControllerInformation = 0x100
    }

    public static class PccpHeader
    {
        public const int HeaderLength = 4;
        public const int CrcLength = 2;
        public const int MaxPayloadLength = 512;
        public const byte Magic0 = (byte)'P';
        public const byte Magic1 = (byte)'C';
    }

    public class CdmpHeader
    {
        public const int HeaderLength = 9;

        public CdmpMessageType MessageType { get; set; }
        public CdmpBusType BusType { get; set; }
        public UInt40 DeviceID { get; set; }
    }

    public class CdmpDataUnit
    {
        public const int MessageNumberAndCodeLength = 3;

        public CdmpDataUnit()
        {
            Header = new CdmpHeader();
            Arguments = new byte[0];
        }

        public CdmpHeader Header { get; set; }
        public byte MessageNumber { get; set; }
        public ushort MessageCode { get; set; }
        public byte[] Arguments { get; set; }

        public int Length
        {
            get { return CdmpHeader.HeaderLength + (Header.MessageType == CdmpMessageType.Heartbeat ? 0 : MessageNumberAndCodeLength + Arguments.Length); }
        }

        public void WriteTo(BinaryWriter writer)
        {
            writer.Write((byte)Header.MessageType);
            writer.Write((byte)Header.BusType);
            writer.Write(Header.DeviceID.GetBytes());
            if (Header.MessageType == CdmpMessageType.Heartbeat)
            {
                writer.Write((ushort)0);
                return;
            }
            writer.Write((ushort)(MessageNumberAndCodeLength + Arguments.Length));
            writer.Write(MessageNumber);
            writer.Write(MessageCode);
            writer.Write(Arguments);
        }

        /// <summary>Splits a frame payload into its data units.</summary>
        public static List<CdmpDataUnit> ParseAll(byte[] payload)
        {
            var units = new List<CdmpDataUnit>();
            int offset = 0;
            while (offset < payload.Length)
            {
                if (payload.Length - offset < CdmpHeader.HeaderLength)
                    throw new InvalidDataException("Truncated CDMP header.");
                var unit = new CdmpDataUnit();
                unit.Header.MessageType = (CdmpMessageType)payload[offset];
                unit.Header.BusType = (CdmpBusType)payload[offset + 1];
                unit.Header.DeviceID = UInt40.FromByteArray(payload, offset + 2);
                int dataLength = BitConverter.ToUInt16(payload, offset + 7);
                offset += CdmpHeader.HeaderLength;
                if (payload.Length - offset < dataLength)
                    throw new InvalidDataException("Truncated CDMP data.");
                if (dataLength > 0)
                {
                    if (dataLength < MessageNumberAndCodeLength)
                        throw new InvalidDataException("CDMP data too short.");
                    unit.MessageNumber = payload[offset];
                    unit.MessageCode = BitConverter.ToUInt16(payload, offset + 1);
                    unit.Arguments = new byte[dataLength - MessageNumberAndCodeLength];
                    Array.Copy(payload, offset + MessageNumberAndCodeLength, unit.Arguments, 0, unit.Arguments.Length);
                }
                offset += dataLength;
                units.Add(unit);
            }
            return units;
        }

        public static byte[] ToPayload(IEnumerable<CdmpDataUnit> units)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            foreach (var unit in units) unit.WriteTo(writer);
            return stream.ToArray();
        }
    }

    public class CdmpMessagesReceivedEventArgs : EventArgs
    {
        public CdmpMessagesReceivedEventArgs(IEnumerable<CdmpDataUnit> messages)
        {
            Messages = messages;
        }

        public IEnumerable<CdmpDataUnit> Messages { get; private set; }
    }

    /// <summary>PCCP framing over a stream.</summary>
    public class PccpChannel
    {
        private readonly Stream stream;
        private readonly object writeLock = new object();

        public PccpChannel(Stream stream, DateTime opened)
        {
            this.stream = stream;
            Opened = opened;
        }

        public DateTime Opened { get; private set; }

        public void WriteFrame(byte[] payload)
        {
            if (payload.Length > PccpHeader.MaxPayloadLength)
                throw new ArgumentException("Payload exceeds the maximum PCCP payload length.");
            var frame = new byte[PccpHeader.HeaderLength + payload.Length + PccpHeader.CrcLength];
            frame[0] = PccpHeader.Magic0;
            frame[1] = PccpHeader.Magic1;
            BitConverter.GetBytes((ushort)payload.Length).CopyTo(frame, 2);
            payload.CopyTo(frame, PccpHeader.HeaderLength);
            BitConverter.GetBytes(Crc16.Compute(payload, 0, payload.Length)).CopyTo(frame, PccpHeader.HeaderLength + payload.Length);
            lock (writeLock)
            {
                stream.Write(frame, 0, frame.Length);
                stream.Flush();
            }
        }

        /// <summary>
        /// Reads one frame's payload. Returns null when the peer closed the stream between frames;
        /// throws InvalidDataException for a broken or truncated frame.
        /// </summary>
        public byte[] ReadFrame()
        {
            var header = new byte[PccpHeader.HeaderLength];
            int got = ReadFully(header);
            if (got == 0) return null;
            if (got < header.Length) throw new InvalidDataException("Truncated PCCP header.");
            if (header[0] != PccpHeader.Magic0 || header[1] != PccpHeader.Magic1)
                throw new InvalidDataException("Bad PCCP frame start.");
            int length = BitConverter.ToUInt16(header, 2);
            if (length > PccpHeader.MaxPayloadLength) throw new InvalidDataException("PCCP payload too long.");
            var rest = new byte[length + PccpHeader.CrcLength];
            if (ReadFully(rest) < rest.Length) throw new InvalidDataException("Truncated PCCP frame.");
            if (BitConverter.ToUInt16(rest, length) != Crc16.Compute(rest, 0, length))
                throw new InvalidDataException("PCCP frame CRC mismatch.");
            var payload = new byte[length];
            Array.Copy(rest, payload, length);
            return payload;
        }

        private int ReadFully(byte[] buffer)
        {
            int total = 0;
            while (total < buffer.Length)
            {
                int n = stream.Read(buffer, total, buffer.Length - total);
                if (n <= 0) break;
                total += n;
            }
            return total;
        }

        public void Close()
        {
            stream.Close();
        }
    }

    /// <summary>Receive loop and heartbeat shared by both ends of a PCCP link.</summary>
    public abstract class PccpHandlerBase
    {
        public const ushort CabinetControllerDeviceType = 0x0100;

        protected readonly PccpChannel Channel;
        private Thread receiveThread;
        private Timer heartbeatTimer;
        private DateTime lastReceived;
        private TimeSpan heartbeatTimeout;
        private int closed;

        protected PccpHandlerBase(PccpChannel channel)
        {
            Channel = channel;
        }

        public event EventHandler Closed;
        public event EventHandler<CdmpMessagesReceivedEventArgs> CdmpMessagesReceived;

        public void Start()
        {
            lastReceived = DateTime.Now;
            receiveThread = new Thread(ReceiveLoop) { IsBackground = true, Name = "PCCP receive" };
            receiveThread.Start();
        }

        public void Send(params CdmpDataUnit[] units)
        {
            Channel.WriteFrame(CdmpDataUnit.ToPayload(units));
        }

        /// <summary>Sends a heartbeat every interval seconds while enabled; closes the link when nothing
        /// arrives for interval x timeoutMultiplier seconds.</summary>
        public void HeartbeatControl(bool enable, byte interval, byte timeoutMultiplier)
        {
            lock (this)
            {
                if (heartbeatTimer != null) heartbeatTimer.Dispose();
                heartbeatTimer = null;
                if (!enable || interval == 0) return;
                heartbeatTimeout = TimeSpan.FromSeconds(interval * Math.Max((byte)1, timeoutMultiplier));
                lastReceived = DateTime.Now;
                heartbeatTimer = new Timer(HeartbeatTick, null, interval * 1000, interval * 1000);
            }
        }

        private void HeartbeatTick(object state)
        {
            if (DateTime.Now - lastReceived > heartbeatTimeout)
            {
                CloseLink(true);
                return;
            }
            try
            {
                Send(new CdmpDataUnit { Header = { MessageType = CdmpMessageType.Heartbeat } });
            }
            catch (Exception)
            {
                CloseLink(true);
            }
        }

        private void ReceiveLoop()
        {
            try
            {
                byte[] payload;
                while ((payload = Channel.ReadFrame()) != null)
                {
                    lastReceived = DateTime.Now;
                    var units = CdmpDataUnit.ParseAll(payload);
                    var handler = CdmpMessagesReceived;
                    try
                    {
                        if (handler != null) handler(this, new CdmpMessagesReceivedEventArgs(units));
                    }
                    catch (Exception e)
                    {
                        // A message the receiver could not handle does not end the link.
                        Trace.WriteLine("PCCP: message not handled: " + e);
                    }
                }
            }
            catch (Exception)
            {
                // A broken frame or a lost connection ends the link.
            }
            CloseLink(true);
        }

        /// <summary>Closes the link from this end; Closed is raised only when the peer goes or the heartbeat times out.</summary>
        public void Close()
        {
            CloseLink(false);
        }

        private void CloseLink(bool raiseClosed)
        {
            if (Interlocked.Exchange(ref closed, 1) != 0) return;
            HeartbeatControl(false, 0, 0);
            try { Channel.Close(); } catch (Exception) { }
            var handler = Closed;
            if (raiseClosed && handler != null) handler(this, EventArgs.Empty);
        }
    }
}
