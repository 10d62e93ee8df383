/*
 * Serves the simulated devices to a station-side driver over a named pipe, exchanging
 * ScateboardPackets whose first byte is the packet's total length. ConnectTransport hands the wait
 * to a thread-pool thread. WaitForDriver creates the server pipe, publishes it in the shared pipe
 * field, blocks until the driver connects and then calls OnConnect. BeginReceiving starts a
 * background thread running ReceiveLoop over that pipe. Incoming packets go through HandlePacket,
 * either to device enumeration or to a device's ScateboardDeviceConnector. Replies, device changes
 * and async messages go out through SendPacket under writeLock. The receive loop and WaitForDriver
 * both compare their own pipe against the pipe field to decide whether they still own the
 * connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;

namespace TordaNia
{
    /// <summary>
    /// The "USB Scateboard" connection: a named-pipe server that the station-side Scateboard driver
    /// opens. It exchanges ScateboardPackets: the driver enumerates the devices (GET_FIRST_DEV,
    /// GET_NEXT_DEV), sends commands (COMMAND_TO_PB, answered by RESPONSE_TO_PB_COMMAND) and receives
    /// exceptions (ASYNC_MSG_FROM_PB) and device changes (NEW_DEV_FOUND, DEV_REMOVED).
    /// </summary>
    [Serializable]
    public class ScateboardConnection : Connection, ISerializable
    {
        /// <summary>Error code of an enumeration reply when there is no (further) device.</summary>
        public const byte NoMoreDevices = 1;

        /// <summary>
        /// Instance creates this on first access, and OnDeserialization replaces it.
        /// </summary>
        private static ScateboardConnection instance;

        [NonSerialized]
        private NamedPipeServerStream pipe;
        [NonSerialized]
        private readonly object writeLock = new object();
        [NonSerialized]
        private List<DeviceControl> enumeratedDevices = new List<DeviceControl>();
        [NonSerialized]
        private int enumerationIndex;

        public static ScateboardConnection Instance { get { return instance ?? (instance = new ScateboardConnection()); } }

        private ScateboardConnection()
        {
            settingsControl = new ScateboardConnectionSettings();
            type = ConnectionType.NamedPipe;
        }

        /// <summary>
        /// Builds the default settings control through the private constructor and then restores
        /// the pipe name, which is the only value GetObjectData stores.
        /// </summary>
        public ScateboardConnection(SerializationInfo info, StreamingContext context)
            : this()
        {
            ((ScateboardConnectionSettings)settingsControl).PipeName = info.GetString("PipeName");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("PipeName", ((ScateboardConnectionSettings)settingsControl).PipeName);
        }

        public override List<DeviceBusType> SupportedBusTypes
        {
            get { return new List<DeviceBusType> { DeviceBusType.LowSpeedBus, DeviceBusType.PyxiBus }; }
        }

        public override ConnectionState State
        {
            get
            {
                // Reading the field once keeps the null check and IsConnected on the same pipe. A
                // non-null connectTimer without a connected pipe is reported as Connecting.
                var p = pipe;
                if (p != null && p.IsConnected)
                    return ConnectionState.Connected;
                return connectTimer == null ? ConnectionState.Disconnected : ConnectionState.Connecting;
            }
        }

        public override void OnDeserialization()
        {
            instance = this; // Singleton replacement
        }

        #region Devices

        public override void ConnectDevice(DeviceControl device)
        {
            // The connector is registered under the DeviceID before NEW_DEV_FOUND is sent, with
            // packet ID 0 because it answers no request.
            var connector = new ScateboardDeviceConnector(this);
            Connectors.Add(device.DeviceID, connector);
            device.Connector = connector;
            SendDevicePacket(PacketType.NEW_DEV_FOUND, device, 0);
        }

        public override void DisconnectDevice(DeviceControl device)
        {
            // The base removal runs first, then the driver is told with DEV_REMOVED.
            base.DisconnectDevice(device);
            SendDevicePacket(PacketType.DEV_REMOVED, device, 0);
        }

        private void SendDevicePacket(PacketType packetType, DeviceControl device, uint packetID)
        {
            // The ID goes through DeviceSet.AdjustLowSpeedID, and the device type is truncated to
            // a byte for TypeMajor.
            SendPacket(new ScateboardPacket
            {
                PacketType = (byte)packetType,
                PacketID = packetID,
                DeviceID = DeviceSet.AdjustLowSpeedID(device),
                TypeMajor = (byte)device.DeviceType
            });
        }

        #endregion

        #region Messages to the station

        public void SendCommandResponse(ScateboardPacket commandPacket, ErrorCode errorCode, object[] responseParams)
        {
            // The reply echoes the command's PacketID and DeviceID so the driver can match it to
            // its request. Parameters are optional.
            var response = new ScateboardPacket
            {
                PacketType = (byte)PacketType.RESPONSE_TO_PB_COMMAND,
                PacketID = commandPacket.PacketID,
                DeviceID = commandPacket.DeviceID,
                ErrorCode = (byte)errorCode
            };
            if (responseParams != null)
                response.SetMessage(responseParams);
            SendPacket(response);
        }

        /// <summary>
        /// An exception: its code (ushort), then its parameters.
        /// </summary>
        public void SendException(uint deviceID, ExceptionType exceptionType, object[] exceptionParams)
        {
            // The exception code goes first as a ushort, followed by any parameters.
            var values = new List<object> { (ushort)exceptionType };
            if (exceptionParams != null)
                values.AddRange(exceptionParams);
            SendAsyncMessage(deviceID, values);
        }

        /// <summary>
        /// A low-speed bus exception: its two-letter code, then its parameters.
        /// </summary>
        public void SendLowSpeedException(uint deviceID, string exceptionCode, object[] exceptionParams)
        {
            // The two-letter code is sent as ASCII bytes. The ID is ORed with LowSpeedIDMask so
            // that it carries the low-speed bus marker.
            var values = new List<object> { Encoding.ASCII.GetBytes(exceptionCode) };
            if (exceptionParams != null)
                values.AddRange(exceptionParams);
            SendAsyncMessage(deviceID | DeviceSet.LowSpeedIDMask, values);
        }

        private void SendAsyncMessage(uint deviceID, List<object> values)
        {
            var packet = new ScateboardPacket
            {
                PacketType = (byte)PacketType.ASYNC_MSG_FROM_PB,
                DeviceID = deviceID
            };
            packet.SetMessage(values.ToArray());
            SendPacket(packet);
        }

        private void SendPacket(ScateboardPacket packet)
        {
            var p = pipe;
            // While no driver is connected, the packet is dropped without an error.
            if (p == null || !p.IsConnected)
                return;
            var bytes = packet.GetBytes();
            try
            {
                lock (writeLock)
                {
                    // Only packet.ByteCount bytes of the buffer from GetBytes are written.
                    p.Write(bytes, 0, packet.ByteCount);
                    p.Flush();
                }
            }
            catch (IOException)
            {
                // The driver went away; the receive loop ends the connection.
            }
            catch (ObjectDisposedException)
            {
            }
        }

        #endregion

        #region Transport

        protected override void PreConnectTransport()
        {
        }

        protected override bool ConnectTransport()
        {
            var pipeName = ((ScateboardConnectionSettings)settingsControl).PipeName;
            // Returns at once. The connection completes later on the thread pool when the driver
            // opens the pipe.
            ThreadPool.QueueUserWorkItem(state => WaitForDriver(pipeName));
            return true;
        }

        private void WaitForDriver(string pipeName)
        {
            NamedPipeServerStream server = null;
            try
            {
                // Allows one server instance, in byte mode, which matches the length-prefixed
                // framing.
                server = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte);
                // The pipe is published before the connectTimer check, so DisconnectTransport can
                // find and dispose it while WaitForConnection blocks. A null connectTimer throws
                // here to reach the cleanup.
                pipe = server;
                if (connectTimer == null)
                    throw new ObjectDisposedException(pipeName);
                PyxiSimForm.UpdateConnectionStatus("Waiting for the Scateboard driver on pipe " + pipeName, StatusLevel.Warn);
                server.WaitForConnection();
            }
            catch (Exception e)
            {
                if (server != null)
                    server.Dispose();
                // A retry happens only if this pipe is still current and connecting was not
                // cancelled. A failure caused by a disconnect just returns.
                if (pipe == server && connectTimer != null)
                {
                    pipe = null;
                    PyxiSimForm.UpdateConnectionStatus("Pipe error: " + e.Message, StatusLevel.Error);
                    RestartConnectTimer();
                }
                return;
            }
            // Reached only after the driver has connected.
            OnConnect();
        }

        protected override void BeginReceiving()
        {
            var receiveThread = new Thread(ReceiveLoop) { IsBackground = true, Name = "Scateboard receive" };
            // The pipe is passed as state so the loop keeps the pipe it started with even if the
            // field changes.
            receiveThread.Start(pipe);
        }

        protected override void DisconnectTransport()
        {
            var p = pipe;
            // The field is cleared before disposing. State and SendPacket then see no connection,
            // and the ReceiveLoop check fails, so the loop does not call Disconnect again.
            pipe = null;
            if (p != null)
                p.Dispose();
        }

        private void ReceiveLoop(object state)
        {
            var p = (NamedPipeServerStream)state;
            try
            {
                var count = new byte[1];
                // The length byte counts itself. For example, a value of 20 gives a 20-byte buffer
                // whose byte 0 is 20, and 19 more bytes are read.
                while (p.Read(count, 0, 1) == 1)
                {
                    // A length outside HeaderSize to MaxSize ends the loop, which disconnects.
                    if (count[0] < ScateboardPacket.HeaderSize || count[0] > ScateboardPacket.MaxSize)
                        break;
                    var bytes = new byte[count[0]];
                    bytes[0] = count[0];
                    int offset = 1;
                    // Read can return fewer bytes than asked, so reading repeats. A result of 0
                    // means the driver closed in mid-packet.
                    while (offset < bytes.Length)
                    {
                        int n = p.Read(bytes, offset, bytes.Length - offset);
                        if (n <= 0)
                            throw new EndOfStreamException();
                        offset += n;
                    }
                    HandlePacket(new ScateboardPacket(bytes));
                }
            }
            catch (Exception)
            {
                // The driver went away.
            }
            // Disconnect runs only if this pipe is still current. If DisconnectTransport has
            // already replaced or cleared it, the loop leaves it alone.
            if (pipe == p)
                Disconnect();
        }

        private void HandlePacket(ScateboardPacket packet)
        {
            // Packet types not listed here are ignored.
            switch ((PacketType)packet.PacketType)
            {
                case PacketType.GET_FIRST_DEV:
                    // The snapshot is ordered by DeviceID, so enumeration follows ascending IDs.
                    enumeratedDevices = DeviceSet.Current.Devices.Values.OrderBy(d => d.DeviceID).ToList();
                    enumerationIndex = 0;
                    SendNextDevice(PacketType.RESPONSE_TO_GET_FIRST_DEV, packet.PacketID);
                    break;
                case PacketType.GET_NEXT_DEV:
                    SendNextDevice(PacketType.RESPONSE_TO_GET_NEXT_DEV, packet.PacketID);
                    break;
                case PacketType.COMMAND_TO_PB:
                    var device = DeviceSet.Current.GetDevice(packet.DeviceID);
                    // If the device is missing, not communicating or has no Scateboard connector,
                    // or the connector declines the command, the driver still gets a Timeout
                    // reply.
                    var connector = device != null && device.IsCommunicating ? device.Connector as ScateboardDeviceConnector : null;
                    if (connector == null || !connector.SendCommandToDevice(packet))
                        SendCommandResponse(packet, ErrorCode.Timeout, null);
                    break;
            }
        }

        private void SendNextDevice(PacketType responseType, uint packetID)
        {
            // With two devices, GET_FIRST_DEV returns the first, GET_NEXT_DEV returns the second,
            // and every later GET_NEXT_DEV returns NoMoreDevices, since the index stays at Count.
            if (enumerationIndex < enumeratedDevices.Count)
            {
                SendDevicePacket(responseType, enumeratedDevices[enumerationIndex++], packetID);
                return;
            }
            SendPacket(new ScateboardPacket { PacketType = (byte)responseType, PacketID = packetID, ErrorCode = NoMoreDevices });
        }

        #endregion
    }
}
