/*
 * Drives the simulator's PCCP link end to end against a TestStation. Each test builds a fresh
 * device set with a door controller as device 7, connects on the UI thread, and lets the station
 * accept the link. Tests then exchange station events, commands and replies. They check device
 * announcements, paged configuration, status read from XML files, heartbeat and link resets,
 * forwarding of device commands, reconnection and saved connection settings. The UI collection
 * keeps these tests from running in parallel with other UI tests, which share the static Ui.Form
 * and PccpConnection.Instance.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BraraZo.Dispensing.DeviceManagement.DeviceCommunication;
using PyxiSimLib;
using TordaNia;
using Xunit;

namespace PyxiSim.Tests
{
    /// <summary>
    /// The cabinet controller's connection to the station (PCCP), against a station in the test.
    /// </summary>
    [Collection("UI")]
    public class PccpConnectionTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so each test gets its own
        /// station and device set.
        /// </summary>
        private readonly TestStation station = new TestStation();
        private readonly DeviceSet set;
        private readonly DeviceControl door;

        public PccpConnectionTests()
        {
            // Accept follows Connect, so the link the controller opens is taken before any test
            // reads from the station; the opening events are left unread for the tests.
            station.Configure();
            set = WorkspaceTests.NewSet();
            door = WorkspaceTests.NewDevice("Pyxis Station Door Controller", 7);
            Ui.Run(() => set.settings.Connection.Connect());
            station.Accept();
        }

        public void Dispose()
        {
            Ui.Run(() => Ui.Form.CloseDeviceSet());
            station.Dispose();
        }

        private ulong CabinetControllerID
        {
            // Cast to ulong so it compares directly with the 40-bit IDs read from headers and
            // arguments.
            get { return (ulong)PccpConnection.Instance.CabinetControllerSerialNumber; }
        }

        private void Connected()
        {
            // Consumes the two opening events, 0x100 then 0x102, so later reads see only the
            // traffic a test causes; the second event must come from the cabinet controller.
            station.Event(0x100);
            Assert.Equal(CabinetControllerID, (ulong)station.Event(0x102).Header.DeviceID);
        }

        [Fact]
        public void ConnectingAnnouncesTheCabinetControllerThenStartOfDay()
        {
            var info = station.Event(0x100);
            // 0x100 carries the controller's serial number as a 40-bit value starting at argument
            // byte 2.
            Assert.Equal(CabinetControllerID, (ulong)UInt40.FromByteArray(info.Arguments, 2));
            Assert.Equal(CabinetControllerID, (ulong)station.Event(0x102).Header.DeviceID);
            Assert.Equal(ConnectionState.Connected, PccpConnection.Instance.State);
        }

        [Fact]
        public void GetConfigurationListsTheCabinetControllerAndItsDevicesInPages()
        {
            Connected();
            Ui.Run(() =>
            {
                // Adds 24 devices of type 14 with IDs 100 to 123; with the controller and device 7
                // that makes 26 entries to list.
                for (uint id = 100; id < 124; id++)
                    set.AddDevice(DeviceFactory.CreateDevice((DeviceTypes)14, id));
            });
            // Each added device is announced with one 0x110 event, read off here so the GC replies
            // are the next messages.
            for (int i = 0; i < 24; i++)
                station.Event(0x110);

            // Argument byte 0 matches the GC argument (1 here, 0 for the next page). Entries start
            // at byte 2 and lie 22 bytes apart: the controller's serial is at 3, device 7's serial
            // at 2 + 22 + 1 = 25 and its 16-bit type at 2 + 22 + 6 = 30.
            var first = station.Reply(station.Command(0, "GC", 1)).Arguments;
            Assert.Equal(1, first[0]);
            Assert.Equal(22, first[1]);
            Assert.Equal(CabinetControllerID, (ulong)UInt40.FromByteArray(first, 3));
            Assert.Equal(7ul, (ulong)UInt40.FromByteArray(first, 2 + 22 + 1));
            Assert.Equal(14, BitConverter.ToUInt16(first, 2 + 22 + 6));

            var second = station.Reply(station.Command(0, "GC", 0)).Arguments;
            Assert.Equal(0, second[0]);
            // The second page's count is the 26 entries less the 21 the expression counts as
            // already sent, giving 5.
            Assert.Equal(1 + 25 - 21, second[1]);
        }

        [Fact]
        public void CabinetControllerStatusComesFromItsStatusFilesOrDefaults()
        {
            Connected();
            // With no status files, ST 1 returns default bytes and ST 2 and ST 3 answer
            // NoStatusAvailable.
            var reply = station.Reply(station.Command(0, "ST", 1));
            Assert.Equal(0, reply.MessageCode);
            Assert.Equal(new byte[] { 1, 0, 0, 0, 0 }, reply.Arguments);
            Assert.Equal((ushort)DeviceReplyCode.NoStatusAvailable, station.Reply(station.Command(0, "ST", 2)).MessageCode);
            Assert.Equal((ushort)DeviceReplyCode.NoStatusAvailable, station.Reply(station.Command(0, "ST", 3)).MessageCode);

            var ccFile = Path.Combine(PyxiSimForm.UserFilePath, "CabinetControllerStatus.xml");
            var pssFile = Path.Combine(PyxiSimForm.UserFilePath, "PowerSubsystemStatus.xml");
            // The files go in PyxiSimForm.UserFilePath; the finally block deletes them so later
            // tests see the defaults again.
            File.WriteAllText(ccFile, "<CabinetControllerStatusReplyArgs><Version>2</Version><StatusFlags>258</StatusFlags><ResetCount>3</ResetCount></CabinetControllerStatusReplyArgs>");
            File.WriteAllText(pssFile, "<_PowerSubsystemStatus><Status>1</Status><OnBattery>true</OnBattery><BatteryChargePercent>80</BatteryChargePercent><SupplyMillivolts>12000</SupplyMillivolts></_PowerSubsystemStatus>");
            try
            {
                // Traced: version 2, StatusFlags 258 = 0x0102 written low byte first as 2, 1, then
                // ResetCount 3 as the 16-bit pair 3, 0.
                Assert.Equal(new byte[] { 2, 2, 1, 3, 0 }, station.Reply(station.Command(0, "ST", 1)).Arguments);
                reply = station.Reply(station.Command(0, "ST", 3));
                Assert.Equal(0, reply.MessageCode);
                // Status 1, OnBattery true as 1, charge 80, then 12000 mV = 0x2EE0 written low
                // byte first as 0xE0, 0x2E.
                Assert.Equal(new byte[] { 1, 1, 80, 0xE0, 0x2E }, reply.Arguments);
            }
            finally
            {
                File.Delete(ccFile);
                File.Delete(pssFile);
            }
        }

        [Fact]
        public void ControlOptionsSetTheHeartbeatAndAttachResetsTheLink()
        {
            Connected();
            // After this CO the controller sends a heartbeat unprompted, which the station must
            // see within 3 seconds.
            Assert.Equal(0, station.Reply(station.Command(0, "CO", 3, 1, 1, 3)).MessageCode);
            CdmpDataUnit heartbeat;
            Assert.True(station.Received.TryTake(out heartbeat, 3000));
            Assert.Equal(CdmpMessageType.Heartbeat, heartbeat.Header.MessageType);
            Assert.Equal(0, station.Reply(station.Command(0, "QL")).MessageCode);
            Assert.Equal(new byte[] { 0 }, station.Reply(station.Command(0, "GS", 0)).Arguments);

            // This CO answers 0 and then the controller drops the link, so the station must accept
            // again and the opening events repeat.
            Assert.Equal(0, station.Reply(station.Command(0, "CO", 1, 0)).MessageCode);
            Assert.True(station.PeerClosed(5000));
            station.Accept();
            Connected();
        }

        [Fact]
        public void DeviceCommandsAreForwardedAndTheDevicesEventsSentBack()
        {
            Connected();
            // The command addressed to device 7 is answered by that device: type 14 then 0xAAAA
            // twice, each 16-bit value low byte first.
            var version = station.Reply(station.Command(7, "VN"));
            Assert.Equal(7ul, (ulong)version.Header.DeviceID);
            Assert.Equal(new byte[] { 14, 0, 0xAA, 0xAA, 0xAA, 0xAA }, version.Arguments);
            Assert.Equal(new byte[] { 1 }, station.Reply(station.Command(7, "OD", 1)).Arguments);

            // Clicking the door button makes the device raise event 0x1E, which arrives with
            // device 7 in the header and argument 1.
            Ui.Run(() => WorkspaceTests.Find<Button>(door, b => b.Text == "Open").PerformClick());
            var closed = station.Event(0x1E);
            Assert.Equal(7ul, (ulong)closed.Header.DeviceID);
            Assert.Equal(new byte[] { 1 }, closed.Arguments);

            // Once the device is NotCommunicating, an ST sent to it gets no reply within 500 ms.
            Ui.Run(() => (Ui.Field<DeviceFailureConditions>(door, "failureConditions")).FailureType = DeviceFailureType.NotCommunicating);
            station.Command(7, "ST");
            CdmpDataUnit none;
            Assert.False(station.Received.TryTake(out none, 500));
        }

        [Fact]
        public void DevicesAddedOrDeletedWhileConnectedAreAnnounced()
        {
            Connected();
            // A device added while connected is announced by the controller with 0x110, with the
            // new ID starting at argument byte 1.
            WorkspaceTests.NewDevice("Pyxis Station Door Controller", 8);
            var added = station.Event(0x110);
            Assert.Equal(CabinetControllerID, (ulong)added.Header.DeviceID);
            Assert.Equal(8ul, (ulong)UInt40.FromByteArray(added.Arguments, 1));

            Ui.Run(() =>
            {
                // The handler is registered before DeleteDevice because the confirmation box is
                // modal; answering Yes lets the delete go ahead and raise 0x111.
                Ui.WhenShown("MessageBox", f => f.DialogResult = DialogResult.Yes);
                set.DeleteDevice();
            });
            Assert.Equal(8ul, (ulong)UInt40.FromByteArray(station.Event(0x111).Arguments, 1));
        }

        [Fact]
        public void LosingTheStationDisconnectsAndItReconnectsWhenTheStationReturns()
        {
            Connected();
            var port = station.Port;
            // Disposing the station drops the link; the half-second wait gives the controller time
            // to notice before its state is checked.
            station.Dispose();
            System.Threading.Thread.Sleep(500);
            Assert.NotEqual(ConnectionState.Connected, PccpConnection.Instance.State);

            // A new station on the same port takes the reconnect, and the two opening events
            // arrive again before the state reads Connected.
            using (var returned = new TestStation(port))
            {
                returned.Accept();
                returned.Event(0x100);
                returned.Event(0x102);
                Assert.Equal(ConnectionState.Connected, PccpConnection.Instance.State);
            }
        }

        [Fact]
        public void ABrokenFrameEndsTheLink()
        {
            Connected();
            // The controller must answer this broken frame by closing the link within 5 seconds.
            station.SendRaw(new byte[] { (byte)'P', (byte)'C', 3, 0, 1, 2, 3, 0, 0 });
            Assert.True(station.PeerClosed(5000));
        }

        [Fact]
        public void TheConnectionSettingsAreSavedInTheDeviceSetWhichConnectsWhenOpened()
        {
            Connected();
            var file = Path.Combine(Path.GetTempPath(), "pccp-test" + DeviceSet.Extension);
            Ui.Run(() =>
            {
                var settings = (PccpConnectionSettings)PccpConnection.Instance.SettingsControl;
                // The port box takes digits only.
                var letter = new KeyPressEventArgs('a');
                // OnKeyPress is protected, so it is called through reflection; Handled set to true
                // means the port box rejected the letter.
                typeof(Control).GetMethod("OnKeyPress", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(WorkspaceTests.Find<TextBox>(settings, t => t.Name == "textBoxPort"), new object[] { letter });
                Assert.True(letter.Handled);
                settings.SerialNumber = (UInt40)0x1234567890ul;
                settings.CabinetEmulationType = CabinetEmulationType.PyxisMini;
                // Reconnecting here means the station must accept a new link before the next
                // events are read.
                set.settings.Connection.Disconnect();
                set.settings.Connection.Connect();
            });
            station.Accept();
            Connected();
            Ui.Run(() =>
            {
                Ui.Form.SaveDeviceSet(file);
                Ui.Form.CloseDeviceSet();
                // Opening the saved set restores host, port, serial number and emulation type, and
                // connects again, hence the Accept below.
                Ui.Form.OpenDeviceSet(file);
                var reopened = (PccpConnectionSettings)PccpConnection.Instance.SettingsControl;
                Assert.Equal("127.0.0.1", reopened.Host);
                Assert.Equal(station.Port, reopened.Port);
                Assert.Equal(0x1234567890ul, (ulong)reopened.SerialNumber);
                Assert.Equal(CabinetEmulationType.PyxisMini, reopened.CabinetEmulationType);
            });
            station.Accept();
            // The connection made on open announces the saved serial 0x1234567890 in its 0x100
            // event.
            Assert.Equal(0x1234567890ul, (ulong)UInt40.FromByteArray(station.Event(0x100).Arguments, 2));
        }
    }
}
