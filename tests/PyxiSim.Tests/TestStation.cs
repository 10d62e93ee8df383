/*
 * Plays the station side of a PCCP link. The class listens on a loopback port, points the
 * simulator's cabinet controller at that port, accepts the controller's connection and queues
 * every CDMP unit it receives. Configure comes before the simulator connects, and Accept comes
 * before Command, which sends through the handler that Accept creates. Next, Reply and Event take
 * units from the queue and skip heartbeats; PeerClosed reports whether the handler saw the link
 * close.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using BraraZo.Dispensing.DeviceManagement.DeviceCommunication;
using TordaNia;
using Xunit;

namespace PyxiSim.Tests
{
    /// <summary>
    /// The station's end of a PCCP link, in the test: it accepts the simulator's cabinet controller,
    /// collects what it sends and sends it commands.
    /// </summary>
    public class TestStation : IDisposable
    {
        /// <summary>
        /// This adds no behavior to the base handler; it only gives the test an instance to create.
        /// </summary>
        private class Handler : PccpHandlerBase
        {
            public Handler(PccpChannel channel) : base(channel) { }
        }

        private readonly TcpListener listener;
        private Handler handler;
        private TcpClient client;
        /// <summary>
        /// Command pre-increments this, so the first command gets number 1.
        /// </summary>
        private byte messageNumber;
        /// <summary>
        /// The handler's Closed event sets this; Accept resets it so that a close on an earlier
        /// link is not reported for the new one.
        /// </summary>
        private readonly System.Threading.ManualResetEvent closed = new System.Threading.ManualResetEvent(false);
        public readonly BlockingCollection<CdmpDataUnit> Received = new BlockingCollection<CdmpDataUnit>();

        public TestStation(int port = 0)
        {
            // Port 0 lets the system pick a free port, which is read back into Port after Start.
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public int Port { get; private set; }

        /// <summary>Points the simulator's cabinet controller connection at this station.</summary>
        public void Configure()
        {
            Ui.Run(() =>
            {
                var settings = (PccpConnectionSettings)PccpConnection.Instance.SettingsControl;
                settings.Host = "127.0.0.1";
                settings.Port = Port;
            });
        }

        /// <summary>Waits for the cabinet controller to connect.</summary>
        public void Accept()
        {
            // Polling Pending instead of blocking in AcceptTcpClient makes a controller that never
            // connects fail the assertion after ten seconds rather than hang the test.
            var until = DateTime.Now.AddSeconds(10);
            while (!listener.Pending())
            {
                Assert.True(DateTime.Now < until, "the cabinet controller did not connect");
                System.Threading.Thread.Sleep(20);
            }
            client = listener.AcceptTcpClient();
            handler = new Handler(new PccpChannel(client.GetStream(), DateTime.Now));
            // Both events are subscribed before Start, so no unit and no close can arrive before
            // their handlers exist.
            handler.CdmpMessagesReceived += (s, e) => { foreach (var unit in e.Messages) Received.Add(unit); };
            closed.Reset();
            handler.Closed += (s, e) => closed.Set();
            handler.Start();
        }

        public byte Command(ulong deviceID, string mnemonic, params byte[] arguments)
        {
            // MessageCode packs the two ASCII letters with BitConverter, which follows the
            // machine's byte order: on a little-endian machine OD gives 0x444F.
            var unit = new CdmpDataUnit
            {
                MessageNumber = ++messageNumber,
                MessageCode = BitConverter.ToUInt16(Encoding.ASCII.GetBytes(mnemonic), 0),
                Arguments = arguments
            };
            unit.Header.MessageType = CdmpMessageType.Command;
            // Device ID 0 addresses the cabinet controller itself; any other ID is sent on the
            // PyxiBus.
            unit.Header.BusType = deviceID == 0 ? CdmpBusType.Cc : CdmpBusType.PyxiBus;
            unit.Header.DeviceID = new UInt40(deviceID);
            handler.Send(unit);
            return unit.MessageNumber;
        }

        /// <summary>The next unit received that is not a heartbeat.</summary>
        public CdmpDataUnit Next(int milliseconds = 5000)
        {
            CdmpDataUnit unit;
            do
            {
                // Each take waits up to the given time, so when heartbeats keep arriving the total
                // wait can be longer.
                Assert.True(Received.TryTake(out unit, milliseconds), "nothing received");
            } while (unit.Header.MessageType == CdmpMessageType.Heartbeat);
            return unit;
        }

        public CdmpDataUnit Reply(byte number)
        {
            var unit = Next();
            Assert.Equal(CdmpMessageType.Reply, unit.Header.MessageType);
            // The reply is matched to its command by message number.
            Assert.Equal(number, unit.MessageNumber);
            return unit;
        }

        public CdmpDataUnit Event(ushort code)
        {
            var unit = Next();
            Assert.Equal(CdmpMessageType.Event, unit.Header.MessageType);
            Assert.Equal(code, unit.MessageCode);
            return unit;
        }

        /// <summary>Writes raw bytes to the simulator.</summary>
        public void SendRaw(byte[] bytes)
        {
            client.GetStream().Write(bytes, 0, bytes.Length);
        }

        /// <summary>Whether the simulator closed the link within the time given.</summary>
        public bool PeerClosed(int milliseconds)
        {
            return closed.WaitOne(milliseconds);
        }

        public void Disconnect()
        {
            // Either may be null if Accept never ran.
            if (handler != null)
                handler.Close();
            if (client != null)
                client.Close();
        }

        public void Dispose()
        {
            Disconnect();
            listener.Stop();
        }
    }
}
