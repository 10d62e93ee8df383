/*
 * Tests the mini drawer, carousel and base unit devices by attaching a TestConnector, sending
 * protocol commands through Command and checking what it records. Replies holds one entry per
 * command with an error code and a payload. Exceptions holds the unsolicited events, each with a
 * type and arguments. Each device is created in a fresh device set, and its private controls and
 * menus are reached through Find and reflection. Carousel motion arrives over time, so those tests
 * pump messages with PumpUntil before checking events.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PyxiSimLib;
using TordaNia;
using Xunit;

namespace PyxiSim.Tests
{
    /// <summary>
    /// The mini drawer, the carousel and the JITrBUD base unit.
    /// </summary>
    [Collection("UI")]
    public class DrawerDeviceTests
    {
        /// <summary>
        /// NewSet replaces the current set, so each test starts empty. The cast throws if
        /// description creates a device of another type, and the connector is assigned on the UI
        /// thread.
        /// </summary>
        private static T NewDevice<T>(string description, uint id, TestConnector connector) where T : DeviceControl
        {
            WorkspaceTests.NewSet();
            var device = (T)WorkspaceTests.NewDevice(description, id);
            Ui.Run(() => device.Connector = connector);
            return device;
        }

        private static MiniTrayButton Tray(Control device, int number)
        {
            return WorkspaceTests.Find<MiniTrayButton>(device, t => t.TrayNumber == number);
        }

        private static NumericUpDown PocketBox(MiniTrayButton tray)
        {
            // A tray holds two numeric boxes; the pocket box is the one that is not a
            // PocketNumericUpDown.
            return WorkspaceTests.Find<NumericUpDown>(tray, n => !(n is PocketNumericUpDown));
        }

        private static MenuItem MenuItem(DeviceControl device, string text)
        {
            // Reads the private context menu of the DeviceControl base class through reflection.
            var menu = (ContextMenu)typeof(DeviceControl).GetField("contextMenu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(device);
            // Looks one level into submenus. Single throws if no item, or more than one item, has
            // the given text.
            return menu.MenuItems.Cast<MenuItem>().SelectMany(m => new[] { m }.Concat(m.MenuItems.Cast<MenuItem>())).Single(m => m.Text == text);
        }

        private static void PumpUntil(Func<bool> done)
        {
            // Polls at most 100 times, pumping 50 each time. It returns quietly when the condition
            // never comes true, so the caller's assertions report the failure.
            for (int i = 0; i < 100 && !done(); i++)
                Ui.Pump(50);
        }

        private static ExceptionType[] Events(TestConnector connector)
        {
            // Keeps only the event type of each recorded exception, in the order they were raised.
            return connector.Exceptions.Select(e => e.Item1).ToArray();
        }

        [Fact]
        public void MiniDrawerOpensATrayToItsPocketAndReportsTrayEvents()
        {
            var c = new TestConnector();
            var md = NewDevice<MiniDrawerDevice>("Mini Drawer", 11, c);
            Ui.Run(() =>
            {
                // The predicate accepts any combo box, so this relies on the first one found being
                // the tray layout selector.
                WorkspaceTests.Find<ComboBox>(md, b => true).SelectedItem = "10 Trays";
                Assert.Equal(MiniDrawerDevice.config10, md.Configuration);
                // Setting RightClickTrayIndex directly stands in for right-clicking a tray before
                // the menu command.
                WorkspaceTests.Find<MiniDrawerControl>(md, x => true).RightClickTrayIndex = 4;
                MenuItem(md, "Set Pocket Count").PerformClick();
                var count = WorkspaceTests.Find<PocketNumericUpDown>(md, n => n.Visible);
                count.DownButton();
                // One step down from the pocket count box's starting value must give 6.
                Assert.Equal(6, count.Value);

                // GP with 5 and 3 opens tray 5; the first event carries the tray number 5 as its
                // first argument.
                c.Command("GP", 5, 3);
                Assert.Equal(ErrorCode.Success, c.Replies[0].Item1);
                Assert.Equal(ExceptionType.MiniDrawerTrayOpened, c.Exceptions[0].Item1);
                Assert.Equal((byte)5, c.Exceptions[0].Item2[0]);
                c.Command("ST");
                Assert.Equal(new byte[] { 0xC0, 0, 5, 1, 1, 3 }, (byte[])c.Replies[1].Item2[0]);

                // Changing the pocket box of tray 5 to 3 raises an event with the arguments 5 and
                // 3.
                PocketBox(Tray(md, 5)).Value = 3;
                Assert.Equal(new object[] { (byte)5, (byte)3 }, c.Exceptions[1].Item2);
                PocketBox(Tray(md, 5)).Value = 0;
                // OnMouseDown is protected, so reflection invokes it to press tray 2 with the left
                // button.
                typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(Tray(md, 2), new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) });
                // Checks the complete event sequence so far, in the order raised.
                Assert.Equal(new[] { ExceptionType.MiniDrawerTrayOpened, ExceptionType.MiniDrawerAtTarget,
                    ExceptionType.MiniDrawerDone, ExceptionType.MiniDrawerTrayPressed }, Events(c));

                // The DI reply is a 24-byte status block; bytes 4 and 5 must be 1 and 3.
                c.Command("DI", 1);
                var status = (byte[])c.Replies[2].Item2[0];
                Assert.Equal(24, status.Length);
                Assert.Equal(new byte[] { 1, 3 }, status.Skip(4).Take(2).ToArray());
            });
        }

        [Fact]
        public void MiniDrawerRefusesBusyOrMissingPocketsAndReportsGPErrors()
        {
            var c = new TestConnector();
            var md = NewDevice<MiniDrawerDevice>("Mini Drawer", 12, c);
            Ui.Run(() =>
            {
                // The failure conditions are read from the device's private field and set to Open
                // before any command is sent.
                var failures = Ui.Field<DeviceFailureConditions>(md, "failureConditions");
                failures.FailureType = DeviceFailureType.Open;
                c.Command("GP", 1, 1);
                c.Command("GP", 1, 5);
                c.Command("GP", 1, 2);
                c.Command("GP", 2, 1);
                // Replies accumulate, so this array lines up one to one with the four GP calls
                // above.
                Assert.Equal(new[] { ErrorCode.Timeout, ErrorCode.IllegalValue, ErrorCode.Success, ErrorCode.DrawerOpen },
                    c.Replies.Select(r => r.Item1).ToArray());

                MenuItem(md, "Timeout Error").PerformClick();
                Assert.Equal(ExceptionType.MiniDrawerTimeoutError, c.Exceptions.Last().Item1);
                c.Command("ST");
                // The first status byte must have both of these flags set at once.
                Assert.Equal((byte)(ActiveStatus0.GPCommandExecuting | ActiveStatus0.TimeoutError), ((byte[])c.Replies.Last().Item2[0])[0]);

                md.CloseAll();
                Assert.Equal(ExceptionType.MiniDrawerDone, c.Exceptions.Last().Item1);
                // No diagnostics event may have been raised at any point in this test.
                Assert.DoesNotContain(ExceptionType.MiniDrawerDiagnostics, Events(c));
            });
        }

        [Fact]
        public void CarouselRotatesToAPocketReportingNotchesHomeAndDone()
        {
            var c = new TestConnector();
            var carousel = NewDevice<CarouselDevice>("Carousel", 21, c);
            Ui.Run(() =>
            {
                WorkspaceTests.Find<ComboBox>(carousel, b => true).SelectedItem = "12";
                // Choosing "12" in the selector sets the carousel's pocket count.
                Assert.Equal(12, carousel.Pockets);
                // CO with a nonzero value lets events through; the next test sends CO with 0 and
                // sees none.
                c.Command("CO", 0x41);
                // Rotating to pocket 1 raises four notch events and then done, arriving over time,
                // hence the pump until five events are recorded.
                c.Command("GP", 0, 1);
                PumpUntil(() => c.Exceptions.Count == 5);
                Assert.Equal(Enumerable.Repeat(ExceptionType.CarouselNotch, 4).Concat(new[] { ExceptionType.CarouselDone }).ToArray(), Events(c));
                c.Command("ST", 4);
                Assert.Equal(new byte[] { 0xD8, 0, 1, 8 }, (byte[])c.Replies.Last().Item2[0]);

                // Only the events are cleared; Replies keeps growing, which is why Last is used
                // from here on.
                c.Exceptions.Clear();
                // Pop with pocket 0 passes three notches and home before done.
                c.Command("GP", (byte)OpenType.Pop, 0);
                PumpUntil(() => c.Exceptions.Count == 5);
                Assert.Equal(new[] { ExceptionType.CarouselNotch, ExceptionType.CarouselNotch, ExceptionType.CarouselNotch,
                    ExceptionType.CarouselHome, ExceptionType.CarouselDone }, Events(c));
                Assert.Equal(new byte[] { 0xFD, 0, 0, 0 }, (byte[])c.Exceptions.Last().Item2[0]);
                c.Command("GP", 0, 2);
                // A GP while the carousel is open is refused, and ST with 9 is rejected as an
                // illegal value.
                Assert.Equal(ErrorCode.DrawerOpen, c.Replies.Last().Item1);
                c.Command("ST", 9);
                Assert.Equal(ErrorCode.IllegalValue, c.Replies.Last().Item1);

                WorkspaceTests.Find<Button>(carousel, b => b.Text == "Open").PerformClick();
                Assert.Equal(ExceptionType.DeviceClosed, c.Exceptions.Last().Item1);
            });
        }

        [Fact]
        public void CarouselUnlocksOpensAndStaysQuietWithExceptionsOff()
        {
            var c = new TestConnector();
            var carousel = NewDevice<CarouselDevice>("Carousel", 22, c);
            Ui.Run(() =>
            {
                c.Command("CO", 0);
                c.Command("GP", (byte)OpenType.Unlock, 1);
                // Sends ST with 2 on every poll until byte 1 of the reply reads 0, adding one
                // reply per poll.
                PumpUntil(() => { c.Command("ST", 2); return ((byte[])c.Replies.Last().Item2[0])[1] == 0; });
                // After CO with 0, the unlock and rotation raise no events.
                Assert.Empty(c.Exceptions);
                c.Command("DL");
                c.Command("ST", 1);
                Assert.Equal((byte)0x18, ((byte[])c.Replies.Last().Item2[0])[0]);

                c.Command("DU");
                // DU unlocks the device, and OpenUnlockedDevices then opens it, raising
                // DeviceOpened.
                Ui.Form.DeviceSet.OpenUnlockedDevices();
                Assert.Equal(ExceptionType.DeviceOpened, c.Exceptions.Single().Item1);
                Assert.NotNull(WorkspaceTests.Find<Button>(carousel, b => b.Text == "Open"));
                carousel.CloseAll();
                // Locking again before OpenUnlockedDevices means no second DeviceOpened; the only
                // new event is DeviceClosed from CloseAll.
                c.Command("DU");
                c.Command("DL");
                Ui.Form.DeviceSet.OpenUnlockedDevices();
                Assert.Equal(new[] { ExceptionType.DeviceOpened, ExceptionType.DeviceClosed }, Events(c));
            });
        }

        [Fact]
        public void JITrBUDBaseUnitListsItsTransmittersAndPassesPresses()
        {
            var c = new TestConnector();
            var jit = NewDevice<JITrBUDBaseUnitDevice>("JITrBUD Base Unit", 31, c);
            Ui.Run(() =>
            {
                var id = WorkspaceTests.Find<NumericUpDown>(jit, n => true);
                var add = WorkspaceTests.Find<Button>(jit, b => b.Text == "Add Transmitter");
                id.Value = 0x1234;
                // Adding the same ID twice leaves one entry. GC therefore reports a count of 2,
                // holding 0x1234 and 77, not three entries.
                add.PerformClick();
                add.PerformClick();
                jit.AddTransmitter(77);
                c.Command("GC");
                Assert.Equal(new object[] { (byte)2, 0x1234u, 77u }, c.Replies.Single().Item2);

                var cues = (ToolTip)typeof(JITrBUDBaseUnitDevice).GetField("toolTipCues", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(jit);
                // Tooltips are keyed by transmitter ID; setting the cues to null clears every
                // tooltip to an empty string.
                jit.JITrBudCues = new System.Collections.Generic.Dictionary<uint, string> { { 77, "Bin: 4" } };
                Assert.Equal("Bin: 4", cues.GetToolTip(WorkspaceTests.Find<Button>(jit, b => b.Text == "77")));
                jit.JITrBudCues = null;
                Assert.Equal("", cues.GetToolTip(WorkspaceTests.Find<Button>(jit, b => b.Text == "77")));

                // Pressing a transmitter's button reports its ID as a uint.
                WorkspaceTests.Find<Button>(jit, b => b.Text == "77").PerformClick();
                Assert.Equal(ExceptionType.JITrBUDButtonPress, c.Exceptions.Single().Item1);
                Assert.Equal(77u, c.Exceptions.Single().Item2[0]);
                Assert.True(jit.HasTransmitter(0x1234));
                Assert.False(jit.HasTransmitter(78));
            });
        }

        [Fact]
        public void DevicesAreFoundByTheirTypeCodesAndSurviveSaveAndOpen()
        {
            WorkspaceTests.NewSet();
            // The file goes in the temp folder under the device set's own extension.
            var file = Path.Combine(Path.GetTempPath(), "drawer-devices" + DeviceSet.Extension);
            Ui.Run(() =>
            {
                // The factory builds devices from type codes, while the base unit is built
                // directly and must report the matching type code.
                var md = (MiniDrawerDevice)DeviceFactory.CreateDevice(DeviceTypes.DEVICE_TYPE_MINI_DRAWER, 41);
                var carousel = (CarouselDevice)DeviceFactory.CreateDevice(DeviceTypes.DEVICE_TYPE_CAROUSEL, 42);
                var jit = new JITrBUDBaseUnitDevice(43);
                Assert.Equal((ushort)DeviceTypes.DEVICE_TYPE_JITTERBUG, jit.DeviceType);
                foreach (var layout in new[] { MiniDrawerDevice.config6, MiniDrawerDevice.config14, MiniDrawerDevice.config18 })
                {
                    md.Configuration = layout;
                    Assert.Equal(layout, md.Configuration);
                }
                // The preset is cloned before byte 3 is changed, so the shared static preset stays
                // untouched and the saved layout matches no preset. The round trip must keep the
                // raw bytes, not just a preset choice.
                var config = (byte[])MiniDrawerDevice.config14.Clone();
                config[3] = 0x16;
                md.Configuration = config;
                carousel.Pockets = 8;
                jit.AddTransmitter(5);
                foreach (DeviceControl device in new DeviceControl[] { md, carousel, jit })
                    Ui.Form.DeviceSet.AddDevice(device);
                Ui.Form.SaveDeviceSet(file);
                Ui.Form.CloseDeviceSet();

                Ui.Form.OpenDeviceSet(file);
                var set = Ui.Form.DeviceSet;
                Assert.Equal(config, ((MiniDrawerDevice)set.GetDevice(41)).Configuration);
                Assert.Equal(8, ((CarouselDevice)set.GetDevice(42)).Pockets);
                Assert.True(((JITrBUDBaseUnitDevice)set.GetDevice(43)).HasTransmitter(5));
                // The tree's first root holds one group per device description, with device IDs as
                // child nodes.
                var groups = WorkspaceTests.DeviceTree().Nodes[0].Nodes.Cast<TreeNode>();
                // The groups come out in this order, not in the order the devices were added.
                Assert.Equal(new[] { "Carousel:42", "JITrBUD Base Unit:43", "Mini Drawer:41" },
                    groups.Select(g => g.Text + ":" + string.Join(",", g.Nodes.Cast<TreeNode>().Select(n => n.Text))));
            });
        }
    }
}
