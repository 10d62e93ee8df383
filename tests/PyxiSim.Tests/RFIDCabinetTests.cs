/*
 * Tests the RFID cabinet through its dialogs and a TestConnector. Tags are made in the tag factory
 * in hex and octal, moved from the global tag list into a cabinet, exported and imported, scanned
 * on a short timer, and kept across save and open. NewCabinet shortens the scan timings so Scan
 * can pump the UI until the stop event, and TagBytes gives the byte order tags are compared in.
 * The global tag list is static and shared across cabinets, and closing a set empties it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TordaNia;
using Wintellect.PowerCollections;
using Xunit;
using static PyxiSim.Tests.WorkspaceTests;

namespace PyxiSim.Tests
{
    /// <summary>
    /// The RFID cabinet: tag factory and tag lists, the timed scan, save and open with the global tags.
    /// </summary>
    [Collection("UI")]
    public class RFIDCabinetTests
    {
        private static RFIDCabinetDevice NewCabinet(uint id, TestConnector connector)
        {
            NewSet();
            var cabinet = (RFIDCabinetDevice)NewDevice("RFID Cabinet", id);
            Ui.Run(() =>
            {
                cabinet.Connector = connector;
                // Both the start delay and the per-item interval are set to 10 so a scan ends
                // quickly.
                cabinet.ScanTimings.scanStartDelay = cabinet.ScanTimings.scanItemInterval = 10;
            });
            return cabinet;
        }

        /// <summary>Runs the scan timer until the scan stops; returns the exceptions sent meanwhile.</summary>
        private static Tuple<ExceptionType, object[]>[] Scan(TestConnector connector)
        {
            connector.Exceptions.Clear();
            // Pumps at most 100 times for 20 ms, about 2 seconds, stopping once a TagScanStartStop
            // with a nonzero first argument has arrived. Clearing first keeps earlier exceptions
            // out of the result.
            for (int i = 0; i < 100 && !connector.Exceptions.Any(e => e.Item1 == ExceptionType.TagScanStartStop && (byte)e.Item2[0] != 0); i++)
                Ui.Pump(20);
            return connector.Exceptions.ToArray();
        }

        private static byte[] TagBytes(ulong id)
        {
            // Reverses BitConverter's bytes, so on a little-endian machine the most significant
            // byte comes first: 0x20 becomes seven zeros then 0x20.
            return Enumerable.Reverse(BitConverter.GetBytes(id)).ToArray();
        }

        private static void CreateTags(Form tagsForm, string startingID, int count)
        {
            // The handler is registered before the click because the factory dialog is modal and
            // blocks the click until it closes.
            Ui.WhenShown("RFIDTagFactoryForm", factory =>
            {
                Find<RadioButton>(factory, r => r.Text == "Create Range of Tags").Checked = count > 1;
                // The count box is found as the one whose Maximum is 2000.
                Find<NumericUpDown>(factory, n => n.Maximum == 2000).Value = count;
                Find<HexOctNumericUpDown>(factory, n => true).Controls.OfType<TextBox>().Single().Text = startingID;
                Click(factory, "Create");
            });
            Click(tagsForm, "Create RFID Tags");
        }

        [Fact]
        public void TagsMadeInHexAndOctalAreLoadedIntoTheCabinet()
        {
            var cabinet = NewCabinet(40, new TestConnector());
            Ui.Run(() =>
            {
                var startDelay = cabinet.ScanTimings.scanStartDelay;
                // Handlers are nested the same way: the cabinet's button shows the items form, and
                // the tags form opens from inside it.
                Ui.WhenShown("ManageRFIDCabinetItemsForm", items =>
                {
                    Ui.WhenShown("ManageRFIDTagsForm", tags =>
                    {
                        CreateTags(tags, "ABCDEF123456", 3);
                        CreateTags(tags, "FFFFFFFFFFFFFFFF", 1);
                        // From here the factory reads IDs in octal, so 7777 is 7×512 + 7×64 + 7×8
                        // + 7 = 4095 = 0xFFF. The finally block below puts the global option back
                        // to hexadecimal.
                        PyxiSimForm.Options.RFID.tagDisplayFormat = Options.TagDisplayFormat.Octal;
                        CreateTags(tags, "7777", 1);
                        CreateTags(tags, "89", 1);
                        Click(tags, "OK");
                    });
                    Click(items, "Manage RFID Tags");
                    var global = Find<ListView>(items, l => l.Name == "listViewGlobalTags");
                    // The list runs in ascending order, so items 0 and 2 are 0xFFF and
                    // 0xABCDEF123456, the two tags the cabinet ends with.
                    global.Items[0].Selected = global.Items[2].Selected = true;
                    Click(items, "Add <<");
                    Find<MaskedTextBox>(items, m => m.Name == "maskedTextBoxScanItemInterval").Text = "20";
                    // An empty scan delay leaves the start delay as it was, while the interval
                    // takes 20.
                    Find<MaskedTextBox>(items, m => m.Name == "maskedTextBoxScanDelay").Text = "";
                    Click(items, "OK");
                });
                try { Find<Button>(cabinet, b => b.Text == "Manage RFID Items").PerformClick(); }
                finally { PyxiSimForm.Options.RFID.tagDisplayFormat = Options.TagDisplayFormat.Hexadecimal; }
                // The range of 3 gives three consecutive IDs, and the all-F entry appears as
                // MaxRFIDValue.
                Assert.Equal(new ulong[] { 0xFFF, 100000, 0xABCDEF123456, 0xABCDEF123457, 0xABCDEF123458, RFIDCabinetDevice.MaxRFIDValue },
                    RFIDCabinetDevice.GlobalTagIDList.ToArray());
                Assert.Equal(new ulong[] { 0xFFF, 0xABCDEF123456 }, cabinet.TagList.ToArray());
                Assert.Equal(20, cabinet.ScanTimings.scanItemInterval);
                Assert.Equal(startDelay, cabinet.ScanTimings.scanStartDelay);
            });
        }

        [Fact]
        public void ExportedTagsImportIntoTheGlobalList()
        {
            var file = Path.Combine(Path.GetTempPath(), "rfid-tags.xml");
            NewSet();
            Ui.Run(() =>
            {
                RFIDCabinetDevice.AddToGlobalTagList(new OrderedSet<ulong> { 0x10, 0x20 });
                var form = new ManageRFIDTagsForm();
                // ExportTagList and ImportTagList are private, so they are called by reflection
                // with the file path.
                Func<string, MethodInfo> method = name => typeof(ManageRFIDTagsForm).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance);
                method("ExportTagList").Invoke(form, new object[] { file });
                RFIDCabinetDevice.RemoveFromGlobalTagList(new OrderedSet<ulong> { 0x10 });
                RFIDCabinetDevice.AddToGlobalTagList(0x30);
                // Import adds the exported 0x10 back without removing 0x30, which was added after
                // the export.
                method("ImportTagList").Invoke(form, new object[] { file });
                form.Dispose();
                Assert.Equal(new ulong[] { 0x10, 0x20, 0x30 }, RFIDCabinetDevice.GlobalTagIDList.ToArray());
            });
        }

        [Fact]
        public void ScanReportsTagChangesAndReturnTagWalksTheTags()
        {
            var connector = new TestConnector();
            var cabinet = NewCabinet(41, connector);
            Ui.Run(() =>
            {
                cabinet.AddTagIDs(new OrderedSet<ulong> { 0x10, 0x20 });
                // The cabinet holds 0x10 and 0x20. The scan reports start, then both tags as
                // TagAdded in ascending order, then stop with arguments 1, 1, 0.
                connector.Command("RC", 0x03);
                var events = Scan(connector);
                Assert.Equal(new[] { ExceptionType.TagScanStartStop, ExceptionType.TagAdded, ExceptionType.TagAdded, ExceptionType.TagScanStartStop },
                    events.Select(e => e.Item1).ToArray());
                Assert.Equal(TagBytes(0x20), events[2].Item2[0]);
                Assert.Equal(new object[] { (byte)1, (byte)1, (byte)0 }, events[3].Item2);

                cabinet.RemoveTagIDs(new OrderedSet<ulong> { 0x10 });
                cabinet.AddTagID(0x30);
                // After 0x10 is removed and 0x30 added, the next scan reports only the difference
                // between its start and stop: 0x10 removed, then 0x30 added.
                connector.Command("RC", 0x02);
                events = Scan(connector);
                Assert.Equal(2, events.Count(e => e.Item1 == ExceptionType.TagScanStartStop));
                events = events.Where(e => e.Item1 != ExceptionType.TagScanStartStop).ToArray();
                Assert.Equal(new[] { ExceptionType.TagRemoved, ExceptionType.TagAdded }, events.Select(e => e.Item1).ToArray());
                Assert.Equal(new[] { TagBytes(0x10), TagBytes(0x30) }, events.Select(e => (byte[])e.Item2[0]).ToArray());

                // RT 0x01 begins the walk at the first tag, 0x20. Each RT 0x00 then gives the next
                // tag, 0x30, and a third call with both tags used finds 0x40 in byte 3.
                connector.Command("RT", 0x01);
                Assert.Equal(new object[] { (byte)2, (byte)0, (byte)0, TagBytes(0x20) }, connector.Replies.Last().Item2.Skip(1).ToArray());
                connector.Command("RT", 0x00);
                Assert.Equal(TagBytes(0x30), connector.Replies.Last().Item2[4]);
                connector.Command("RT", 0x00);
                Assert.Equal((byte)0x40, connector.Replies.Last().Item2[3]);
            });
        }

        [Fact]
        public void ScanIsRefusedOrCancelledByTheDoorTheHostAndTheAntenna()
        {
            var connector = new TestConnector();
            var cabinet = NewCabinet(42, connector);
            Ui.Run(() =>
            {
                var open = Find<Button>(cabinet, b => b.Name == "buttonOpenClosed");
                // DU with the door open makes RC fail; after closing, SE 0x40 makes a second DU
                // leave the cabinet locked.
                connector.Command("DU");
                open.PerformClick();
                connector.Command("RC", 0x02);
                Assert.Equal(ErrorCode.Failure, connector.Replies.Last().Item1);
                open.PerformClick();
                connector.Command("SE", 0x40);
                connector.Command("DU");
                open.PerformClick();
                Assert.False(cabinet.IsUnlocked());
                open.PerformClick();

                connector.Command("RC", 0x02);
                // A second RC while a scan runs fails.
                connector.Command("RC", 0x02);
                Assert.Equal(ErrorCode.Failure, connector.Replies.Last().Item1);
                connector.Exceptions.Clear();
                // CO 0x00 0x01 cancels the running scan, reported by one start/stop exception with
                // arguments 2, 0, 0.
                connector.Command("CO", 0x00, 0x01);
                Assert.Equal(new object[] { (byte)2, (byte)0, (byte)0 }, connector.Exceptions.Single().Item2);
                connector.Command("RC", 0x02);
                // Unchecking the antenna cancels the new scan with arguments 4, 4, 0; ST then
                // returns these status bytes and RT 0x00 fails.
                Find<CheckBox>(cabinet, c => c.Text == "Antenna Connected").Checked = false;
                Assert.Equal(new object[] { (byte)4, (byte)4, (byte)0 }, connector.Exceptions.Last().Item2);
                connector.Command("ST");
                Assert.Equal(new byte[] { 0x02, 0x20 | 0x04, 0x08 | 0x04 }, (byte[])connector.Replies.Last().Item2[0]);
                connector.Command("RT", 0x00);
                Assert.Equal(ErrorCode.Failure, connector.Replies.Last().Item1);
            });
        }

        [Fact]
        public void SavedSetKeepsTheGlobalAndCabinetTags()
        {
            var connector = new TestConnector();
            NewCabinet(43, connector).AddTagID(2);
            var file = Path.Combine(Path.GetTempPath(), "rfid-test" + DeviceSet.Extension);
            Ui.Run(() =>
            {
                RFIDCabinetDevice.AddToGlobalTagList(new OrderedSet<ulong> { 1, 2, 3 });
                Ui.Form.SaveDeviceSet(file);
                Ui.Form.CloseDeviceSet();
                // Closing the set empties the static global tag list.
                Assert.Equal(0, RFIDCabinetDevice.GlobalTagIDList.Count);

                Ui.Form.OpenDeviceSet(file);
                var cabinet = (RFIDCabinetDevice)Ui.Form.DeviceSet.GetDevice(43);
                Assert.Equal(new ulong[] { 1, 2, 3 }, RFIDCabinetDevice.GlobalTagIDList.ToArray());
                // The reopened cabinet keeps the shortened start delay of 10, which keeps the scan
                // below quick.
                Assert.Equal(10, cabinet.ScanTimings.scanStartDelay);
                // The reopened cabinet is attached to the connector again before it is sent
                // commands.
                cabinet.Connector = connector;
                connector.Command("RC", 0x02);
                // Element 1 is the first event after the start, and it carries tag 2, which the
                // cabinet held before saving.
                Assert.Equal(TagBytes(2), Scan(connector)[1].Item2[0]);
            });
        }
    }
}
