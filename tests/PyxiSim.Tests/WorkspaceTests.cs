/*
 * Tests the main window's device-set workspace and provides the helpers the other UI tests share.
 * Find searches a control tree. NewSet and NewDevice drive the File and Device menus, while a
 * timer from Ui.WhenShown fills in and accepts the modal dialog each one opens. The helpers run
 * their control work inside Ui.Run on the UI thread. The tests cover creating, deleting, saving,
 * reopening and closing sets, the device types each connection offers, options that persist, and
 * the desktop toolbar's close-all button.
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
    /// The main window's device-set workspace: File and Device menus, options, desktop toolbar.
    /// </summary>
    [Collection("UI")]
    public class WorkspaceTests
    {
        /// <summary>
        /// The search is depth-first: each child is tested before its own children, the first match
        /// in that order is returned, and the result is null when nothing matches.
        /// </summary>
        internal static T Find<T>(Control root, Func<T, bool> match) where T : Control
        {
            foreach (Control c in root.Controls)
            {
                var t = c as T;
                if (t != null && match(t))
                    return t;
                var found = Find(c, match);
                if (found != null)
                    return found;
            }
            return null;
        }

        internal static void Click(Form form, string buttonText)
        {
            Find<Button>(form, b => b.Text == buttonText).PerformClick();
        }

        /// <summary>File > New Device Set, accepting the dialog.</summary>
        internal static DeviceSet NewSet()
        {
            return Ui.Run(() =>
            {
                // This is registered before the menu action because the dialog is modal, and
                // NewDeviceSet does not return until the dialog closes.
                Ui.WhenShown("DeviceSetFactory", f => Click(f, "Create"));
                Ui.Form.NewDeviceSet();
                return Ui.Form.DeviceSet;
            });
        }

        /// <summary>Device > New Device, choosing the device type and ID.</summary>
        internal static DeviceControl NewDevice(string description, uint deviceID)
        {
            return Ui.Run(() =>
            {
                Ui.WhenShown("DeviceFactory", f =>
                {
                    // The type list is the combo box whose items include the description,
                    // comparing items by ToString.
                    var types = Find<ComboBox>(f, c => c.Items.Cast<object>().Any(i => i.ToString() == description));
                    types.SelectedItem = types.Items.Cast<object>().First(i => i.ToString() == description);
                    // The ID box is the numeric control whose maximum is uint.MaxValue.
                    Find<NumericUpDown>(f, n => n.Maximum == uint.MaxValue).Value = deviceID;
                    Click(f, "Create");
                });
                // The chosen ID may be replaced by the next free one, so the new device is found
                // by comparing the keys before and after. Single fails if the menu added no device
                // or more than one.
                var before = Ui.Form.DeviceSet.Devices.Keys.ToList();
                Ui.Form.menuItemNewDevice.PerformClick();
                return Ui.Form.DeviceSet.Devices.Values.Single(d => !before.Contains(d.DeviceID));
            });
        }

        internal static TreeView DeviceTree()
        {
            return Find<TreeView>(Ui.Form.tabControlDeviceSet, t => true);
        }

        [Fact]
        public void NewDeviceSetShowsItsSettingsAndDevicesTabs()
        {
            var set = NewSet();
            // The new set also becomes DeviceSet.Current.
            Assert.Same(set, DeviceSet.Current);
            Assert.Equal(new[] { "Settings", "Devices" },
                Ui.Run(() => Ui.Form.tabControlDeviceSet.TabPages.Cast<TabPage>().Select(p => p.Text).ToArray()));
        }

        [Fact]
        public void NewDeviceAppearsInTheTreeAndThePanelAndDeleteRemovesIt()
        {
            NewSet();
            var device = NewDevice("Pyxis Station Door Controller", 1234);
            Assert.IsType<PyxisStationDevice>(device);
            Assert.Equal(14, device.DeviceType);
            Ui.Run(() =>
            {
                Assert.Contains(device, Ui.Form.panelDevice.Controls.Cast<Control>());
                // The new device is selected in the tree, under a node labelled with its ID.
                Assert.Equal("1234", DeviceTree().SelectedNode.Text);

                Ui.WhenShown("MessageBox", f => f.DialogResult = DialogResult.Yes);
                Ui.Form.DeviceSet.DeleteDevice();
                Assert.False(Ui.Form.DeviceSet.HasDevice(1234));
                Assert.DoesNotContain(device, Ui.Form.panelDevice.Controls.Cast<Control>());
                Assert.Empty(DeviceTree().Nodes[0].Nodes);
                // Deleting the device also frees the serial number for its ID.
                Assert.False(SerialNumberManager.SerialNumberIsAllocated(1234u));
            });
        }

        [Fact]
        public void NewDeviceTakesTheNextFreeIDWhenTheChosenOneIsTaken()
        {
            NewSet();
            NewDevice("Pyxis Station Door Controller", 77);
            // ID 77 is taken by the first device, so the second device gets 78.
            Assert.Equal(78u, NewDevice("Pyxis Station Door Controller", 77).DeviceID);
        }

        [Fact]
        public void NewDeviceOffersTheConnectionsBusTypesAndTheChosenProduct()
        {
            // Selects a product in the combo box that lists All Devices, then returns the items of
            // the other combo box.
            Func<DeviceFactory, string, string[]> offered = (factory, product) =>
            {
                var domains = Find<ComboBox>(factory, c => c.Items.Cast<object>().Any(i => i.ToString() == "All Devices"));
                domains.SelectedItem = domains.Items.Cast<object>().First(i => i.ToString() == product);
                var types = Find<ComboBox>(factory, c => c != domains);
                return types.Items.Cast<object>().Select(i => i.ToString()).ToArray();
            };
            NewSet();
            Ui.Run(() =>
            {
                using (var pccp = new DeviceFactory(PccpConnection.Instance.SupportedBusTypes))
                {
                    Assert.Contains("Pyxis Station Door Controller", offered(pccp, "All Devices"));
                    // PCCP offers the door controller but not the low-speed battery monitor, and
                    // it does not list the door controller under SupplyStation.
                    Assert.DoesNotContain("Low Speed Battery Monitor", offered(pccp, "All Devices"));
                    Assert.DoesNotContain("Pyxis Station Door Controller", offered(pccp, "SupplyStation"));
                }
                using (var scateboard = new DeviceFactory(ScateboardConnection.Instance.SupportedBusTypes))
                    Assert.Contains("Low Speed Battery Monitor", offered(scateboard, "SupplyStation"));
            });
        }

        [Fact]
        public void SaveCloseAndOpenRestoresTheSetWithItsDevices()
        {
            var set = NewSet();
            NewDevice("Pyxis Station Door Controller", 500);
            var file = Path.Combine(Path.GetTempPath(), "workspace-test" + DeviceSet.Extension);
            Ui.Run(() =>
            {
                Ui.Form.SaveDeviceSet(file);
                Ui.Form.CloseDeviceSet();
                Assert.Null(Ui.Form.DeviceSet);
                // Closing the set empties the device panel as well as clearing DeviceSet.
                Assert.Empty(Ui.Form.panelDevice.Controls);

                Ui.Form.OpenDeviceSet(file);
                var reopened = Ui.Form.DeviceSet;
                Assert.NotSame(set, reopened);
                Assert.Equal(set.Name, reopened.Name);
                var device = reopened.GetDevice(500);
                Assert.IsType<PyxisStationDevice>(device);
                Assert.Equal("Pyxis Station Door Controller", device.Description);
                Assert.Contains(device, Ui.Form.panelDevice.Controls.Cast<Control>());
                // Opening the file allocates the saved device's serial number again.
                Assert.True(SerialNumberManager.SerialNumberIsAllocated(500u));
            });
        }

        [Fact]
        public void ClosingTheSetWithADeviceSelectedInTheTreeKeepsTheProgramRunning()
        {
            NewSet();
            NewDevice("Pyxis Station Door Controller", 3);
            Ui.Run(() =>
            {
                // The window is activated, the Devices tab shown and the tree focused with the
                // device node selected before the private Close menu item is clicked. The set must
                // then close and all its tabs go away.
                Ui.Form.Activate();
                Ui.Form.tabControlDeviceSet.SelectedIndex = 1;
                var tree = DeviceTree();
                tree.Focus();
                tree.SelectedNode = tree.Nodes[0].Nodes[0];
                Ui.Field<ToolStripMenuItem>(Ui.Form, "menuItemClose").PerformClick();
                Assert.Null(Ui.Form.DeviceSet);
                Assert.Empty(Ui.Form.tabControlDeviceSet.TabPages);
            });
        }

        [Fact]
        public void AnOptionChangedInTheOptionsDialogSurvivesARestart()
        {
            Ui.Run(() =>
            {
                var options = PyxiSimForm.Options;
                // The value before the dialog opens, compared after OK and again after reloading.
                var bringToForeground = options.General.bringToForegroundOnStatusChange;
                Ui.WhenShown("OptionsForm", f =>
                {
                    var box = Find<CheckBox>(f, c => c.Text.StartsWith("Bring Simulator to foreground"));
                    box.Checked = !box.Checked;
                    Click(f, "OK");
                });
                Ui.Field<ToolStripMenuItem>(Ui.Form, "menuItemOptions").PerformClick();
                Assert.NotEqual(bringToForeground, options.General.bringToForegroundOnStatusChange);
                options.Save();
                // A fresh Options instance loads what Save wrote, in place of a real restart.
                var restarted = new Options();
                restarted.Load();
                Assert.NotEqual(bringToForeground, restarted.General.bringToForegroundOnStatusChange);
            });
        }

        [Fact]
        public void DesktopToolbarClosesAllOpenDevices()
        {
            NewSet();
            var door = NewDevice("Pyxis Station Door Controller", 9);
            Ui.Run(() =>
            {
                var connector = new TestConnector();
                door.Connector = connector;
                // The door controller is sent OD 0x05 before all devices are closed.
                connector.Command("OD", 0x05);
                var toolbar = Ui.Form.desktopToolbar;
                // The close-all button and its click handler are both private, so both are reached
                // by reflection, and the handler is given no sender.
                var closeAll = typeof(DesktopToolbar).GetField("toolBarButtonCloseAll", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(toolbar);
                typeof(DesktopToolbar).GetMethod("toolBarDesktop_ButtonClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(toolbar, new object[] { null, new ToolBarButtonClickEventArgs((ToolBarButton)closeAll) });
                // Closing all devices yields two DoorClosed exceptions from this door controller.
                Assert.Equal(new[] { ExceptionType.DoorClosed, ExceptionType.DoorClosed }, connector.Exceptions.Select(e => e.Item1).ToArray());
                connector.Command("ST");
                // After that, the first parameter of the ST reply is 0.
                Assert.Equal((byte)0, connector.Replies.Last().Item2[0]);
            });
        }
    }
}
