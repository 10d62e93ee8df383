/*
 * Exercises the application-database sync through the user interface, checking the devices,
 * designations and status it produces. Each test registers its dialog handlers with Ui.WhenShown
 * before the call that shows the form, so the handlers are in place when the dialog appears.
 * Execute writes SQL straight to an ODBC data source to seed or change rows. Tests that change
 * rows put them back in a finally block, so later tests see the original data even when an
 * assertion fails. Device state is read inside Ui.Run, and results captured in handlers are
 * asserted after the dialog has closed.
 */
using System;
using System.Data.Odbc;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TordaNia;
using Xunit;

namespace PyxiSim.Tests
{
    /// <summary>
    /// The application database syncs, against the stand-in databases of stubs/Database
    /// (set up by build.sh; the DSNs come from the file ODBCINI names).
    /// </summary>
    [Collection("UI")]
    public class DatabaseSyncTests
    {
        /// <summary>Chooses the sync in the File > New Device Set dialog.</summary>
        private static void ChooseSync(Form factory, string sync)
        {
            // The combo box is found by what it holds, not by its name: the first combo box with
            // an item whose text equals sync.
            var syncs = WorkspaceTests.Find<ComboBox>(factory, c => c.Items.Cast<object>().Any(i => i.ToString() == sync));
            // The item object is taken from Items rather than assigning the string, since the
            // items need not be strings; Find above has already shown that a match exists.
            syncs.SelectedItem = syncs.Items.Cast<object>().First(i => i.ToString() == sync);
        }

        /// <summary>File > New Device Set with the sync chosen and "create devices from application database" ticked.</summary>
        private static DeviceSet NewSetFromDatabase(string sync)
        {
            // The whole dialog flow runs in one Ui.Run. The result is whatever set Ui.Form holds
            // once NewDeviceSet returns.
            return Ui.Run(() =>
            {
                Ui.WhenShown("DeviceSetFactory", f =>
                {
                    ChooseSync(f, sync);
                    // The check box is found by its exact label, so changing that text breaks this
                    // lookup.
                    WorkspaceTests.Find<CheckBox>(f, c => c.Text == "Create devices from application database").Checked = true;
                    WorkspaceTests.Click(f, "Create");
                });
                Ui.Form.NewDeviceSet();
                return Ui.Form.DeviceSet;
            });
        }

        [Fact]
        public void ChoosingNoSyncAfterOneWithOptionsTurnsTheSettingsButtonOff()
        {
            // Both flags start opposite to what is expected, so if the handler never runs, both
            // assertions fail instead of passing by default.
            bool withOptions = false, withNone = true;
            Ui.Run(() =>
            {
                Ui.WhenShown("DeviceSetFactory", f =>
                {
                    var settings = WorkspaceTests.Find<Button>(f, b => b.Name == "buttonDBSSettings");
                    ChooseSync(f, "Supply");
                    // The button state is read inside the handler while the dialog is open, and is
                    // asserted only after Ui.Run returns.
                    withOptions = settings.Enabled;
                    ChooseSync(f, "<None>");
                    withNone = settings.Enabled;
                    // Cancel closes the dialog without creating a set, so this test leaves no set
                    // behind.
                    WorkspaceTests.Click(f, "Cancel");
                });
                Ui.Form.NewDeviceSet();
            });
            Assert.True(withOptions);
            Assert.False(withNone);
        }

        /// <summary>
        /// The test has no assertions: it passes only if OK accepts the blank refresh interval
        /// without throwing.
        /// </summary>
        [Fact]
        public void TheSyncOptionsTakeAnEmptyRefreshInterval()
        {
            Ui.Run(() =>
            {
                Ui.WhenShown("DeviceSetFactory", f =>
                {
                    ChooseSync(f, "Supply");
                    // The options handler is registered inside the dialog handler, before the
                    // settings button is clicked to open that form.
                    Ui.WhenShown("SupplySyncOptionsForm", o =>
                    {
                        WorkspaceTests.Find<TextBox>(o, t => t.Name == "textBoxRefreshInterval").Text = "";
                        WorkspaceTests.Click(o, "OK");
                    });
                    WorkspaceTests.Find<Button>(f, b => b.Name == "buttonDBSSettings").PerformClick();
                    WorkspaceTests.Click(f, "Cancel");
                });
                Ui.Form.NewDeviceSet();
            });
        }

        private static void Execute(string dsn, string sql)
        {
            // Each call opens its own connection and uses no transaction, so every statement
            // stands alone; the using block closes the connection even if the statement throws.
            using (var connection = new OdbcConnection("DSN=" + dsn))
            {
                connection.Open();
                new OdbcCommand(sql, connection).ExecuteNonQuery();
            }
        }

        [Fact]
        public void AControlPointMiniDrawerOfAnotherTrayCountKeepsItsDefaultTrays()
        {
            // Adds five containers at address 110, subdrawers 1 to 5, each with 4 pockets, giving
            // a tray layout other than the default for that device.
            Execute("Vistant", "INSERT INTO PhysicalContainers (ContainerID, DeviceAddress, DeviceType, NumPockets, Drawer, Subdrawer) VALUES " +
                "(90, 110, 10, 4, 10, 1), (91, 110, 10, 4, 10, 2), (92, 110, 10, 4, 10, 3), (93, 110, 10, 4, 10, 4), (94, 110, 10, 4, 10, 5)");
            try
            {
                // The set is built from the database only after the rows exist.
                var set = NewSetFromDatabase("Control Point");
                Ui.Run(() => Assert.IsType<MiniDrawerDevice>(set.GetDevice(110)));
            }
            finally
            {
                // Removes every row at address 110, whether or not the assertion passed.
                Execute("Vistant", "DELETE FROM PhysicalContainers WHERE DeviceAddress = 110");
            }
        }

        [Fact]
        public void ControlPointCreatesTheConfiguredDevicesAndRefreshesTheirDesignationsAfterOneIsDeleted()
        {
            var set = NewSetFromDatabase("Control Point");
            Ui.Run(() =>
            {
                // Refresh is called explicitly so the checks below see the data as synced.
                set.DatabaseSync.Refresh();
                // Ui.Field reads the grid from the device's private field by name.
                var grid = Ui.Field<MoabGridControl>(set.GetDevice(101), "moabGridControl");
                // Pockets 1 and 5 carry the synced statuses, while pocket 2, with no data, reads
                // 0.
                Assert.Equal(0x81, grid.GetCubieStatus(1));
                Assert.Equal(0x82, grid.GetCubieStatus(5));
                Assert.Equal(0, grid.GetCubieStatus(2));
                Assert.IsType<MiniDrawerDevice>(set.GetDevice(102));
                Assert.Equal(8, ((CarouselDevice)set.GetDevice(103)).Pockets);
                Assert.Equal(FlexbarSet.FlexbarConfigFlags.Door, ((PushToTakeLockDevice)set.GetDevice(104, false)).FlexbarConfig);
                Assert.Equal(FlexbarSet.FlexbarConfigFlags.Door3Bars, ((PushToTakeLockDevice)set.GetDevice(105, false)).FlexbarConfig);
                var jit = (JITrBUDBaseUnitDevice)set.GetDevice(106);
                Assert.True(jit.HasTransmitter(2001) && jit.HasTransmitter(2002));
                // The device types of 107, 108 and 109 are compared as one ordered array.
                Assert.Equal(new ushort[] { 15, 22, 52 }, new uint[] { 107, 108, 109 }.Select(id => set.GetDevice(id).DeviceType).ToArray());
                // The designation follows the Drawer column. With Drawer 9 the text is "Device 9 -
                // 2", and the update below to 19 turns it into "Device 19 - 2".
                Assert.Equal("Device 9 - 2", set.GetDevice(109).Designation);
                Assert.Equal("Device 1", set.GetDevice(101).Designation);

                // Device > Delete Device on 101: the refresh goes on with the devices the set still holds.
                WorkspaceTests.DeviceTree().SelectedNode = (TreeNode)set.GetDevice(101).Tag;
                // Answers Yes to the message box that DeleteDevice shows, so the deletion goes
                // ahead.
                Ui.WhenShown("MessageBox", f => f.DialogResult = DialogResult.Yes);
                set.DeleteDevice();
                Execute("Vistant", "UPDATE PhysicalContainers SET Drawer = 19 WHERE DeviceAddress = 109");
                try
                {
                    set.DatabaseSync.Refresh();
                    Assert.Equal("Device 19 - 2", set.GetDevice(109).Designation);
                }
                finally
                {
                    // Drawer goes back to 9 so that the value asserted at the top of this test
                    // holds for the next run.
                    Execute("Vistant", "UPDATE PhysicalContainers SET Drawer = 9 WHERE DeviceAddress = 109");
                }
            });
        }

        [Fact]
        public void SupplyCreatesTheConfiguredDevicesWithTheirFlexbarsCuesAndTags()
        {
            var set = NewSetFromDatabase("Supply");
            Ui.Run(() =>
            {
                set.DatabaseSync.Refresh();
                // Device types for the listed IDs, compared in order.
                Assert.Equal(new ushort[] { 128, 129, 130, 131, 134, 0x21, 15 },
                    new uint[] { 11, 12, 13, 14, 15, 31, 41 }.Select(id => set.GetDevice(id, false).DeviceType).ToArray());
                var door = (PushToTakeLockDevice)set.GetDevice(11, false);
                Assert.Equal((FlexbarSet.FlexbarConfigFlags)3, door.FlexbarConfig);
                Assert.Equal("Front Door", door.Designation);
                Assert.Equal("Door 2 - Supply Drawer", set.GetDevice(12, false).Designation);
                // A cue is several lines joined by newlines; this is the first cue of the first
                // flexbar on the door.
                Assert.Equal("Bin: A1\nQuantity: 20\nItem: Gauze 4x4", Ui.Field<FlexbarSet>(door, "flexbarSet1").Cues[0][0]);

                // Single fails if the sync created anything other than exactly one base unit.
                var jit = set.Devices.Values.OfType<JITrBUDBaseUnitDevice>().Single();
                Assert.True(jit.HasTransmitter(21) && jit.HasTransmitter(22));
                // TagExists is called on the type, not on a device, so it checks tags known across
                // all cabinets.
                Assert.True(RFIDCabinetDevice.TagExists(1048577) && RFIDCabinetDevice.TagExists(1048578));
                // The cabinet's private tag set holds two IDs, matching the two tags checked
                // above.
                Assert.Equal(2, Ui.Field<Wintellect.PowerCollections.OrderedSet<ulong>>(set.GetDevice(31), "currentTagIDs").Count);

                // The door's designation comes from this column. After the refresh it must read
                // the new text, and finally restores the old one.
                Execute("pstar", "UPDATE btn_board SET btnBoardLocDescrip = 'Main Door' WHERE microId = 11");
                try
                {
                    set.DatabaseSync.Refresh();
                    Assert.Equal("Main Door", door.Designation);
                }
                finally
                {
                    Execute("pstar", "UPDATE btn_board SET btnBoardLocDescrip = 'Front Door' WHERE microId = 11");
                }
            });
        }

        [Fact]
        public void AWrongDataSourceShowsTheDatabaseClosed()
        {
            var set = NewSetFromDatabase("Control Point");
            Ui.Run(() =>
            {
                // Registers a handler that sets the connection string and presses OK, then clicks
                // the settings button on the set's settings form to show the options.
                Action<string> setDataSource = dsn =>
                {
                    Ui.WhenShown("CPDatabaseSyncOptionsForm", f =>
                    {
                        ((CPDatabaseSyncOptionsForm)f).ConnectionString = dsn;
                        ((CPDatabaseSyncOptionsForm)f).OKButton.PerformClick();
                    });
                    Ui.Field<Button>(set.settings, "buttonDBSSettings").PerformClick();
                };
                // This status label is where the sync reports whether its database is open or
                // closed.
                var status = Ui.Field<ToolStripStatusLabel>(Ui.Form, "statusLabelApplicationSync");
                // A data source that does not resolve leaves the database closed; switching back
                // to a working one afterwards shows that the state recovers.
                setDataSource("DSN=Nowhere");
                Assert.Contains("Closed", status.Text);
                setDataSource("DSN=Vistant");
                Assert.Contains("Open", status.Text);
            });
        }

        [Fact]
        public void MedStationESWithoutItsServerShowsTheDatabaseClosed()
        {
            Ui.Run(() =>
            {
                // The options are set up directly on the sync instance before any dialog, pointing
                // at a server the connection cannot reach, with a short connect timeout so the
                // failure comes quickly.
                var options = (DavinciSyncOptionsForm)Options.GetDatabaseSyncInstance("MedStation ES").OptionsForm;
                options.ConnectionString = "Data Source=127.0.0.1,1;Initial Catalog=DSClientOLTP;User ID=pyxisim;Password=x;Connect Timeout=2";
                options.Show();
                options.OKButton.PerformClick();
                options.Close();
            });
            Ui.Run(() =>
            {
                // The options show when the sync is chosen in the dialog, and again when the set takes it.
                Action<Form> accept = o => ((DavinciSyncOptionsForm)o).OKButton.PerformClick();
                Ui.WhenShown("DeviceSetFactory", f =>
                {
                    // accept is registered a second time from inside the first handler, so the
                    // second showing of the options form is accepted as well.
                    Ui.WhenShown("DavinciSyncOptionsForm", o => { accept(o); Ui.WhenShown("DavinciSyncOptionsForm", accept); });
                    var syncs = WorkspaceTests.Find<ComboBox>(f, c => c.Items.Cast<object>().Any(i => i.ToString() == "MedStation ES"));
                    syncs.SelectedItem = syncs.Items.Cast<object>().First(i => i.ToString() == "MedStation ES");
                    WorkspaceTests.Click(f, "Create");
                });
                Ui.Form.NewDeviceSet();
                Assert.Contains("Closed", Ui.Field<ToolStripStatusLabel>(Ui.Form, "statusLabelApplicationSync").Text);
                // With the database closed, the sync creates no devices at all.
                Assert.Empty(Ui.Form.DeviceSet.Devices);
            });
        }
    }
}
