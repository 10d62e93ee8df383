/*
 * Drives the simulator's USB Scateboard connection end to end, with the test acting as the driver
 * on the client side of a named pipe. xUnit builds a new instance for each test, so each test gets
 * a fresh pipe name and a new device set switched to this connection. Connect applies the pipe
 * name and starts the connection on the UI thread, then opens the client end. A background reader
 * turns incoming bytes into packets on a blocking queue. Send writes a packet, Next takes the next
 * queued packet and checks its type, and Command pairs the two by packet ID and device ID.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using TordaNia;
using Xunit;

namespace PyxiSim.Tests
{
    /// <summary>
    /// The USB Scateboard connection, against a driver in the test that opens its named pipe.
    /// </summary>
    [Collection("UI")]
    public class ScateboardConnectionTests : IDisposable
    {
        /// <summary>
        /// A random suffix of eight hex digits gives each test its own pipe name.
        /// </summary>
        private readonly string pipeName = "PyxiSimTest" + Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>
        /// Created during construction, so the Scateboard connection is chosen before any test body
        /// runs; Dispose closes the set again.
        /// </summary>
        private readonly DeviceSet set = NewScateboardSet();
        /// <summary>
        /// The reader thread started in OpenPipe fills this queue and Next drains it, so packets
        /// that arrive between calls are kept in order.
        /// </summary>
        private readonly BlockingCollection<ScateboardPacket> received = new BlockingCollection<ScateboardPacket>();
        /// <summary>
        /// The current client end; OpenPipe replaces it on a reconnect and Dispose releases it if
        /// set.
        /// </summary>
        private NamedPipeClientStream driver;
        /// <summary>
        /// Send pre-increments this, so the first packet a test sends carries ID 1.
        /// </summary>
        private uint packetID;

        /// <summary>File > New Device Set, then the USB Scateboard connection.</summary>
        internal static DeviceSet NewScateboardSet()
        {
            var set = WorkspaceTests.NewSet();
            // Clicking this radio button on the device-set tabs is what switches the set's
            // connection, so it must run on the UI thread.
            Ui.Run(() => WorkspaceTests.Find<RadioButton>(Ui.Form.tabControlDeviceSet, r => r.Text == "USB Scateboard").PerformClick());
            return set;
        }

        public void Dispose()
        {
            Ui.Run(() => Ui.Form.CloseDeviceSet());
            if (driver != null)
                driver.Dispose();
        }

        private void Connect()
        {
            // The server side is configured and started on the UI thread first; OpenPipe then
            // connects from the test thread and waits up to five seconds.
            Ui.Run(() => SetPipeName().Connect());
            OpenPipe();
        }

        private IConnection SetPipeName()
        {
            ((ScateboardConnectionSettings)set.settings.Connection.SettingsControl).PipeName = pipeName;
            return set.settings.Connection;
        }

        private void OpenPipe()
        {
            var client = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut);
            client.Connect(5000);
            driver = client;
            // The reader is a background thread, so it cannot keep the test process alive, and it
            // ends when the pipe ends or throws.
            new Thread(() =>
            {
                try
                {
                    int count;
                    // Each packet starts with its total length in one byte, counting that byte.
                    // ReadByte returns -1 at end of stream, which ends the loop, and a zero length
                    // also stops it.
                    while ((count = client.ReadByte()) > 0)
                    {
                        // The length byte goes back at index 0 so that ScateboardPacket sees the
                        // whole packet. Read may return fewer bytes than asked, hence the loop:
                        // for a length of 5, the loop reads until positions 1 to 4 are filled.
                        var bytes = new byte[count];
                        bytes[0] = (byte)count;
                        for (int offset = 1; offset < count; )
                            offset += client.Read(bytes, offset, count - offset);
                        received.Add(new ScateboardPacket(bytes));
                    }
                }
                catch (Exception) { } // the test closed the pipe
            }) { IsBackground = true }.Start();
        }

        private ScateboardPacket Next(PacketType type)
        {
            ScateboardPacket packet;
            // If nothing arrives within five seconds, this fails the test instead of letting it
            // hang.
            Assert.True(received.TryTake(out packet, 5000));
            Assert.Equal(type, (PacketType)packet.PacketType);
            return packet;
        }

        private ScateboardPacket Send(PacketType type, uint deviceID = 0, string command = "", params byte[] arguments)
        {
            // Packet IDs rise by one with each packet sent, which lets Command match a reply to
            // its request.
            var packet = new ScateboardPacket { PacketType = (byte)type, PacketID = ++packetID, DeviceID = deviceID };
            // The message is the ASCII command letters followed by the argument bytes; with the
            // defaults it is empty, as for the enumeration requests.
            packet.Message = Encoding.ASCII.GetBytes(command).Concat(arguments).ToArray();
            driver.Write(packet.GetBytes(), 0, packet.ByteCount);
            return packet;
        }

        private ScateboardPacket Command(uint deviceID, string command, params byte[] arguments)
        {
            var sent = Send(PacketType.COMMAND_TO_PB, deviceID, command, arguments);
            // An asynchronous packet queued ahead of the reply would fail this type check, so
            // Command is used only where no such packet is pending.
            var reply = Next(PacketType.RESPONSE_TO_PB_COMMAND);
            Assert.Equal(sent.PacketID, reply.PacketID);
            Assert.Equal(deviceID, reply.DeviceID);
            return reply;
        }

        [Fact]
        public void ChoosingItWithAutoConnectDialsNothing()
        {
            // There is no Connect call here: choosing the connection alone must leave both the
            // PCCP and the Scateboard connections disconnected.
            Assert.Equal(ConnectionState.Disconnected, PccpConnection.Instance.State);
            Assert.Equal(ConnectionState.Disconnected, ScateboardConnection.Instance.State);
        }

        [Fact]
        public void EnumerationListsTheDevicesLowSpeedOnesWithTheMaskThenEndsWithErrorOne()
        {
            // The battery monitor is added first, yet the door controller with ID 2 is the one
            // returned first.
            WorkspaceTests.NewDevice("Low Speed Battery Monitor", 3);
            WorkspaceTests.NewDevice("Pyxis Station Door Controller", 2);
            Connect();
            Send(PacketType.GET_FIRST_DEV);
            var first = Next(PacketType.RESPONSE_TO_GET_FIRST_DEV);
            Assert.Equal(new uint[] { 2, 14, 0 }, new uint[] { first.DeviceID, first.TypeMajor, first.ErrorCode });
            Send(PacketType.GET_NEXT_DEV);
            var next = Next(PacketType.RESPONSE_TO_GET_NEXT_DEV);
            // The low-speed monitor's ID 3 comes back as 0x80000003, with the top bit set, and its
            // major type is 134.
            Assert.Equal(new uint[] { 0x80000003, 134, 0 }, new uint[] { next.DeviceID, next.TypeMajor, next.ErrorCode });
            Send(PacketType.GET_NEXT_DEV);
            // A third request, past the last device, answers with error code 1 instead of a
            // device.
            Assert.Equal(1, Next(PacketType.RESPONSE_TO_GET_NEXT_DEV).ErrorCode);
        }

        [Fact]
        public void BatteryMonitorAnswersReadsWithTheChargeSetOnItsPanelAndUnknownDevicesTimeOut()
        {
            var battery = WorkspaceTests.NewDevice("Low Speed Battery Monitor", 3);
            Ui.Run(() =>
            {
                // The panel has a single track bar, so the first match is the one set; 42 is the
                // value the reply must echo.
                WorkspaceTests.Find<TrackBar>(battery, t => true).Value = 42;
                WorkspaceTests.Find<RadioButton>(battery, r => r.Text == "Discharging").Checked = true;
            });
            Connect();
            // The reply keeps the command letters, then a zero byte, then the value 42 set on the
            // panel.
            var percent = Command(0x80000003, "BR", 13, 1);
            Assert.Equal(0, percent.ErrorCode);
            Assert.Equal(new byte[] { (byte)'B', (byte)'R', 0, 42 }, percent.Message);
            // Other argument bytes give another reply: BR with 22 and 2 answers 0x40 and 0 after
            // the zero byte.
            Assert.Equal(new byte[] { (byte)'B', (byte)'R', 0, 0x40, 0 }, Command(0x80000003, "BR", 22, 2).Message);
            // No device has ID 99, so the request is answered with the Timeout error code.
            Assert.Equal((byte)ErrorCode.Timeout, Command(99, "VN").ErrorCode);
        }

        [Fact]
        public void ExceptionsCarryTheirCodeAndLowSpeedExceptionsTheirLettersAndTheMask()
        {
            var door = WorkspaceTests.NewDevice("Pyxis Station Door Controller", 2);
            var drawer = WorkspaceTests.NewDevice("Low Speed Drawer", 5);
            Connect();
            // OD with argument 1 goes to the door controller before the panel's Open button is
            // clicked; the click then yields a DoorClosed asynchronous packet.
            Command(2, "OD", 0x01);
            Ui.Run(() => WorkspaceTests.Find<Button>(door, b => b.Text == "Open").PerformClick());
            var doorClosed = Next(PacketType.ASYNC_MSG_FROM_PB);
            Assert.Equal(2u, doorClosed.DeviceID);
            // High-speed exceptions put the exception type byte first; here it is followed by 0
            // and 1.
            Assert.Equal(new byte[] { (byte)ExceptionType.DoorClosed, 0, 1 }, doorClosed.Message);

            // Flexbar button 3 on the low-speed drawer is reported as the letters BP and the
            // button number, under the masked ID 0x80000005.
            Ui.Run(() => WorkspaceTests.Find<FlexbarButton>(drawer, b => b.ID == 3).PerformClick());
            var buttonPressed = Next(PacketType.ASYNC_MSG_FROM_PB);
            Assert.Equal(0x80000005, buttonPressed.DeviceID);
            Assert.Equal(new byte[] { (byte)'B', (byte)'P', 3 }, buttonPressed.Message);
        }

        [Fact]
        public void AddingAndDeletingADeviceAnnounceIt()
        {
            // The connection is made before the device exists, so its creation arrives as a live
            // NEW_DEV_FOUND packet.
            Connect();
            WorkspaceTests.NewDevice("Low Speed Battery Monitor", 8);
            var added = Next(PacketType.NEW_DEV_FOUND);
            Assert.Equal(new uint[] { 0x80000008, 134 }, new uint[] { added.DeviceID, added.TypeMajor });
            Ui.Run(() =>
            {
                // This is registered before DeleteDevice because the confirmation box is modal;
                // the timer answers Yes from inside the box's message loop.
                Ui.WhenShown("MessageBox", f => f.DialogResult = DialogResult.Yes);
                set.DeleteDevice();
            });
            // The removal uses the same masked ID as the addition.
            Assert.Equal(0x80000008, Next(PacketType.DEV_REMOVED).DeviceID);
        }

        [Fact]
        public void WhenTheDriverGoesAwayItWaitsForTheNextOne()
        {
            WorkspaceTests.NewDevice("Low Speed Battery Monitor", 3);
            Connect();
            // Closing the client end stands in for the driver exiting; the connection must then
            // accept a new client on the same pipe name.
            driver.Dispose();
            // The pipe closes before the old server stops listening.
            Thread.Sleep(1000);
            // This opens a fresh client and reader thread, since the old reader ended with the old
            // pipe.
            OpenPipe();
            Send(PacketType.GET_FIRST_DEV);
            // The device added before the first connection is still enumerated on the second one.
            Assert.Equal(0x80000003, Next(PacketType.RESPONSE_TO_GET_FIRST_DEV).DeviceID);
        }

        [Fact]
        public void TheSetSavesAndReopensWithThePipeNameAndTheFlexbarsAndCues()
        {
            var drawer = (PushToTakeLockDevice)WorkspaceTests.NewDevice("Low Speed Drawer", 5);
            var battery = WorkspaceTests.NewDevice("Low Speed Battery Monitor", 3);
            var file = Path.Combine(Path.GetTempPath(), "scateboard-test" + DeviceSet.Extension);
            Ui.Run(() =>
            {
                // This only stores the pipe name; no connection is opened in this test.
                SetPipeName();
                WorkspaceTests.Find<RadioButton>(battery, r => r.Text == "Discharging").PerformClick();
                WorkspaceTests.Find<RadioButton>(drawer, r => r.Text == "Cath-rack").PerformClick();
                // Cue keys 2 and 25 are expected back at cues[0][1] and cues[3][0] after
                // reopening.
                drawer.EnableCues(new Hashtable { { 2, "Gauze" }, { 25, "Tape" } });
                Ui.Form.SaveDeviceSet(file);
                Ui.Form.CloseDeviceSet();
                // Reopening builds new device controls, so the checks below read from the reopened
                // set and not from the objects created above.
                Ui.Form.OpenDeviceSet(file);

                var connection = Ui.Form.DeviceSet.settings.Connection;
                Assert.IsType<ScateboardConnection>(connection);
                Assert.Equal(pipeName, ((ScateboardConnectionSettings)connection.SettingsControl).PipeName);
                var reopened = (PushToTakeLockDevice)Ui.Form.DeviceSet.GetDevice(0x80000005);
                Assert.Equal(FlexbarSet.FlexbarConfigFlags.Cath, reopened.FlexbarConfig);
                Assert.True(WorkspaceTests.Find<RadioButton>(reopened, r => r.Text == "Cath-rack").Checked);
                var cues = WorkspaceTests.Find<FlexbarSet>(reopened, f => true).Cues;
                // Slot 0 of the first cue row stays null; only key 2 filled slot 1.
                Assert.Equal(new[] { null, "Gauze" }, cues[0].Take(2));
                Assert.Equal("Tape", cues[3][0]);
                Assert.True(WorkspaceTests.Find<RadioButton>(Ui.Form.DeviceSet.GetDevice(0x80000003), r => r.Text == "Discharging").Checked);
            });
        }
    }
}
