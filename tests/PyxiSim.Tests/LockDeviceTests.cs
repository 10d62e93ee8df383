/*
 * Drives lock and door devices through a TestConnector. Each test starts a new device set, adds a
 * device by model name and id, and attaches a connector. Then, inside Ui.Run, it sends two-letter
 * commands and clicks or sets the device's private controls, found by field name through Ui.Field.
 * Results come back through the connector's Replies, where each entry pairs an ErrorCode with the
 * reply fields, and its Exceptions, where each pairs an ExceptionType with the event's fields.
 * Most checks read the last entry, so every assertion depends on the order of the steps before it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TordaNia;
using Xunit;

namespace PyxiSim.Tests
{
    /// <summary>
    /// The lock and door devices: Smart Lock, Remote Managers, SMART Remote Manager, Enhanced Tall Aux.
    /// </summary>
    [Collection("UI")]
    public class LockDeviceTests
    {
        /// <summary>
        /// Creates a connector and attaches it to the device inside Ui.Run, like every other
        /// control access in these tests, so commands sent through it reach this device and its
        /// replies and events are recorded on it.
        /// </summary>
        private static TestConnector Connect(DeviceControl device)
        {
            var connector = new TestConnector();
            Ui.Run(() => device.Connector = connector);
            return connector;
        }

        [Fact]
        public void SmartLockUnlocksOpensClosesAndLocks()
        {
            WorkspaceTests.NewSet();
            var device = WorkspaceTests.NewDevice("Half Height Smart Accessible Matrix", 52);
            var connector = Connect(device);
            Ui.Run(() =>
            {
                // The lock is unlocked before the open button is pressed, and the test expects the
                // first reply field to be exactly the one byte 0x80.
                connector.Command("DU");
                Assert.Equal(new byte[] { 0x80 }, (byte[])connector.Replies.Last().Item2[0]);
                var button = Ui.Field<Button>(device, "buttonOpenClosed");
                button.PerformClick();
                Assert.Equal(ExceptionType.DeviceOpened, connector.Exceptions.Last().Item1);
                connector.Command("ST");
                // After opening, the status reply carries three bytes with 0x40 first; the Remote
                // Manager test below checks the same 0x40 bit after its door opens.
                Assert.Equal(new byte[] { 0x40, 0x01, 1 }, (byte[])connector.Replies.Last().Item2[0]);

                button.PerformClick();
                Assert.Equal(ExceptionType.DeviceClosed, connector.Exceptions.Last().Item1);
                // Locking is tried only after the close event, and once the lock succeeds the open
                // button is disabled.
                connector.Command("DL");
                Assert.Equal(ErrorCode.Success, connector.Replies.Last().Item1);
                Assert.False(button.Enabled);

                // With a Close failure set on the device, the next DL answers Timeout instead of
                // Success, so this failure type also governs the lock command.
                Ui.Field<DeviceFailureConditions>(device, "failureConditions").FailureType = DeviceFailureType.Close;
                connector.Command("DL");
                Assert.Equal(ErrorCode.Timeout, connector.Replies.Last().Item1);
            });
        }

        [Fact]
        public void RestingTheMouseOnTheSmartLockTrackbarAndTheTemperatureButtonShowsTheirTooltips()
        {
            WorkspaceTests.NewSet();
            var smartLock = WorkspaceTests.NewDevice("Double Height Smart Accessible Matrix", 53);
            var remoteManager = WorkspaceTests.NewDevice("Enhanced SMART Remote Manager", 59);
            var connector = Connect(smartLock);
            Ui.Run(() =>
            {
                connector.Command("DU");
                Ui.Field<Button>(smartLock, "buttonOpenClosed").PerformClick();
                var trackBar = Ui.Field<TrackBar>(smartLock, "trackBarOpen");
                // Setting the value to 4 updates the tooltip text at once, before any mouse event,
                // to 4 - 1".
                trackBar.Value = 4;
                Assert.Equal("4 - 1\"", Ui.Field<ToolTip>(smartLock, "toolTipOpen").GetToolTip(trackBar));
                // The temperature button belongs to the second device, which has no connector;
                // only its tooltip is exercised.
                var button = Ui.Field<Button>(remoteManager, "buttonTemperatureState");
                foreach (var control in new Control[] { trackBar, button })
                {
                    // OnMouseEnter is protected, so it is called through reflection to act as the
                    // pointer entering the control, and Ui.Pump lets the queued messages run.
                    // Nothing is asserted here, so the test fails only if showing a tooltip
                    // throws.
                    control.GetType().GetMethod("OnMouseEnter", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                        .Invoke(control, new object[] { EventArgs.Empty });
                    Ui.Pump(100);
                }
            });
        }

        [Fact]
        public void RemoteManagerKeyAndLatchCommands()
        {
            WorkspaceTests.NewSet();
            var device = WorkspaceTests.NewDevice("Remote Manager", 15);
            var connector = Connect(device);
            Ui.Run(() =>
            {
                // A fresh Remote Manager answers status with two bytes: the first holds the bits
                // 0x80, 0x04 and 0x20 together, which is 0xA4, and the second is 0x02.
                connector.Command("ST");
                Assert.Equal(new byte[] { 0x80 | 0x04 | 0x20, 0x02 }, (byte[])connector.Replies.Last().Item2[0]);

                // Turning the key raises DeviceUnlocked, and while the key stays in that state a
                // DL command answers Timeout instead of locking. Turning the key back raises
                // DeviceLocked.
                Ui.Field<Button>(device, "buttonKey").PerformClick();
                Assert.Equal(ExceptionType.DeviceUnlocked, connector.Exceptions.Last().Item1);
                connector.Command("DL");
                Assert.Equal(ErrorCode.Timeout, connector.Replies.Last().Item1);
                Ui.Field<Button>(device, "buttonKey").PerformClick();
                Assert.Equal(ExceptionType.DeviceLocked, connector.Exceptions.Last().Item1);

                // DU succeeds once the key has relocked, and only then is the door opened.
                connector.Command("DU");
                Assert.Equal(ErrorCode.Success, connector.Replies.Last().Item1);
                Ui.Field<Button>(device, "buttonOpenClosed").PerformClick();
                Assert.Equal(ExceptionType.DeviceOpened, connector.Exceptions.Last().Item1);
                connector.Command("ST");
                // Only the 0x40 bit of the first status byte is checked, leaving its other bits
                // unconstrained.
                Assert.Equal(0x40, ((byte[])connector.Replies.Last().Item2[0])[0] & 0x40);
            });
        }

        [Fact]
        public void LatchAmbiguousIsReportedUntilTheDoorIsOpened()
        {
            WorkspaceTests.NewSet();
            var device = WorkspaceTests.NewDevice("Enhanced Remote Manager", 16);
            var connector = Connect(device);
            Ui.Run(() =>
            {
                // Setting Checked raises the event at once, so the last exception is the
                // LatchAmbiguous report, and its second byte has bit 8 set.
                Ui.Field<Button>(device, "buttonKey").PerformClick();
                Ui.Field<RadioButton>(device, "radioButtonLatchAmbigous").Checked = true;
                var ambiguous = connector.Exceptions.Last();
                Assert.Equal(ExceptionType.LatchAmbiguous, ambiguous.Item1);
                Assert.Equal(8, ((byte[])ambiguous.Item2[0])[1] & 8);
                // Opening the door clears bit 8 from the second byte of the next status reply.
                Ui.Field<Button>(device, "buttonOpenClosed").PerformClick();
                connector.Command("ST");
                Assert.Equal(0, ((byte[])connector.Replies.Last().Item2[0])[1] & 8);
            });
        }

        [Fact]
        public void SmartRemoteManagerTemperatureCommandsAndReports()
        {
            WorkspaceTests.NewSet();
            var device = WorkspaceTests.NewDevice("Enhanced SMART Remote Manager", 58);
            var connector = Connect(device);
            Ui.Run(() =>
            {
                // The six configuration bytes written by CW come back unchanged from CR. The
                // second write, with 45 and 44 where the first had 35 and 45, is refused with
                // IllegalValue.
                connector.Command("CW", 0, 35, 45, 0, 0, 5);
                Assert.Equal(ErrorCode.Success, connector.Replies.Last().Item1);
                connector.Command("CR");
                Assert.Equal(new byte[] { 0, 35, 45, 0, 0, 5 }, (byte[])connector.Replies.Last().Item2[0]);
                connector.Command("CW", 0, 45, 44, 0, 0, 5);
                Assert.Equal(ErrorCode.IllegalValue, connector.Replies.Last().Item1);

                ((SmartRemoteManagerDevice)device).PutTemperatureInRange();
                // After PutTemperatureInRange, the status reply has exactly one field after the
                // first: the byte 40, which lies between the 35 and 45 written above.
                connector.Command("ST");
                Assert.Equal(new object[] { (byte)40 }, connector.Replies.Last().Item2.Skip(1).ToArray());
                // RA succeeds while SA with 61 is refused; the model without average in the next
                // test answers neither RA nor AS.
                connector.Command("RA");
                Assert.Equal(ErrorCode.Success, connector.Replies.Last().Item1);
                connector.Command("SA", 61);
                Assert.Equal(ErrorCode.IllegalValue, connector.Replies.Last().Item1);

                // Clearing first lets Single prove that setting the temperature to 50 raises
                // exactly one TemperatureReport: 0x01, then 50, then three zero bytes.
                connector.Exceptions.Clear();
                Ui.Field<NumericUpDown>(device, "numericUpDownCurrentTemperature").Value = 50;
                var report = connector.Exceptions.Single();
                Assert.Equal(ExceptionType.TemperatureReport, report.Item1);
                Assert.Equal(new object[] { (byte)0x01, (byte)50, (byte)0, (byte)0, (byte)0 }, report.Item2);

                // Throttled: a change is reported once five minutes are up, though the temperature held still until then.
                var state = typeof(SmartRemoteManagerDevice).GetProperty("CurrentState", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(device);
                // CurrentState is non-public and read by reflection, while OneSecondTick is public
                // on the state object; 300 calls stand for five minutes of one-second ticks.
                var tick = state.GetType().GetMethod("OneSecondTick");
                for (int i = 0; i < 300; i++)
                    tick.Invoke(state, null);
                // The temperature 51 is set before the list is cleared, so the report checked is
                // the one raised by the next tick. Its first byte is 0x03, where the immediate
                // report above had 0x01.
                Ui.Field<NumericUpDown>(device, "numericUpDownCurrentTemperature").Value = 51;
                connector.Exceptions.Clear();
                tick.Invoke(state, null);
                Assert.Equal((byte)0x03, connector.Exceptions.Single(e => e.Item1 == ExceptionType.TemperatureReport).Item2[0]);
            });
        }

        [Fact]
        public void SmartRemoteManagerWithoutAverageAnswersNothingToTheEnhancedCommands()
        {
            WorkspaceTests.NewSet();
            var device = WorkspaceTests.NewDevice("SMART Remote Manager", 22);
            var connector = Connect(device);
            Ui.Run(() =>
            {
                // Neither command gets any reply, not even an error, and since no command came
                // before them Replies stays empty. ST still answers, with a third field of 24
                // bytes.
                connector.Command("RA");
                connector.Command("AS");
                Assert.Empty(connector.Replies);
                connector.Command("ST");
                Assert.Equal(24, ((byte[])connector.Replies.Last().Item2[2]).Length);
            });
        }

        [Fact]
        public void EnhancedTallAuxOpensCoupledDoorsTogether()
        {
            WorkspaceTests.NewSet();
            var device = WorkspaceTests.NewDevice("Enhanced Tall Aux Door Controller", 62);
            var connector = Connect(device);
            Ui.Run(() =>
            {
                // CW sets 0x10, DC then answers the single byte 0x0F, and OD with 0x04 answers
                // that same byte.
                connector.Command("CW", 0x10);
                connector.Command("DC");
                Assert.Equal(new object[] { (byte)0x0F }, connector.Replies.Last().Item2);
                connector.Command("OD", 0x04);
                Assert.Equal((byte)0x04, connector.Replies.Last().Item2[0]);

                // ForceOpen acts on whatever button the private buttonForceOpen field holds, so
                // the test puts door 1's button there before calling it. Single also shows that
                // the commands before raised no event.
                var door1 = Ui.Field<Button>(device, "buttonDoor1OpenClosed");
                typeof(EnhancedTallAuxDevice).GetField("buttonForceOpen", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(device, door1);
                typeof(EnhancedTallAuxDevice).GetMethod("ForceOpen", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(device, null);
                Assert.Equal(ExceptionType.DoorOpened, connector.Exceptions.Single().Item1);
                // The status reply has three bytes: 0x07, then the 0x0F that DC answered, then the
                // 0x10 written by CW.
                connector.Command("ST");
                Assert.Equal(new object[] { (byte)0x07, (byte)0x0F, (byte)0x10 }, connector.Replies.Last().Item2);

                // Clicking door 1's button now raises an event with the bytes 1 and 0x04, the
                // second being the value given to OD above.
                door1.PerformClick();
                Assert.Equal(new object[] { (byte)1, (byte)0x04 }, connector.Exceptions.Last().Item2);
            });
        }

        [Fact]
        public void ToolbarOpensUnlockedDevicesAndTheSetKeepsTheirState()
        {
            WorkspaceTests.NewSet();
            // Only the first device receives DU; the second gets no connector and stays as
            // created.
            var unlocked = WorkspaceTests.NewDevice("Half Height Smart Accessible Matrix", 1);
            var locked = WorkspaceTests.NewDevice("Remote Manager", 2);
            var connector = Connect(unlocked);
            var file = Path.Combine(Path.GetTempPath(), "lock-test" + DeviceSet.Extension);
            Ui.Run(() =>
            {
                connector.Command("DU");
                // OpenUnlockedDevices opens the unlocked smart lock and leaves the locked Remote
                // Manager closed.
                Ui.Form.DeviceSet.OpenUnlockedDevices();
                Assert.True(((LockDevice)unlocked).IsOpen());
                Assert.False(((LockDevice)locked).IsOpen());

                // The set is saved to a temp file with DeviceSet's extension, closed and reopened.
                // Devices are found again by the ids given at creation, and device 1 comes back
                // both open and unlocked.
                Ui.Form.SaveDeviceSet(file);
                Ui.Form.CloseDeviceSet();
                Ui.Form.OpenDeviceSet(file);
                var reopened = (LockDevice)Ui.Form.DeviceSet.GetDevice(1);
                Assert.True(reopened.IsOpen());
                Assert.True(reopened.IsUnlocked());
                Assert.False(((LockDevice)Ui.Form.DeviceSet.GetDevice(2)).IsOpen());
            });
        }
    }
}
