/*
 * Tests the Scrub IC dispenser by feeding two-letter commands through a TestConnector and clicking
 * its panel. The tests then read back the replies and exceptions the connector recorded. Each test
 * starts a new device set holding one Scrub IC, wires in the connector and runs its steps on the
 * UI thread. Pockets are clicked by invoking the grid's non-public mouse-up handler with
 * coordinates computed from a pocket index.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TordaNia;
using Xunit;
using static PyxiSim.Tests.WorkspaceTests;

namespace PyxiSim.Tests
{
    /// <summary>
    /// The Scrub IC dispenser: pockets, return bin, cabinet doors, save and open.
    /// </summary>
    [Collection("UI")]
    public class ScrubICTests
    {
        private static DeviceControl NewScrubIC(uint id, TestConnector connector)
        {
            // Each call starts a new set, so an ID used in an earlier test is free again.
            NewSet();
            var device = NewDevice("Scrub IC", id);
            // Setting the connector routes the device's replies and exceptions into the test's
            // lists.
            Ui.Run(() => device.Connector = connector);
            return device;
        }

        private static void ClickPocket(DeviceControl device, int position0)
        {
            var grid = Find<ScrubICGridControl>(device, g => true);
            // The column is position0 % 6 and the row is position0 / 6, on a 46 by 66 pixel pitch
            // offset by 20 and 30. Pocket 9 lands at (158, 96) and pocket 5 at (250, 30).
            typeof(ScrubICGridControl).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid,
                new object[] { new MouseEventArgs(MouseButtons.Left, 1, position0 % 6 * 46 + 20, position0 / 6 * 66 + 30, 0) });
        }

        private static object[] LastReply(TestConnector connector)
        {
            // Item2 holds the reply parameters; Last throws if nothing has been replied yet.
            return connector.Replies.Last().Item2;
        }

        [Fact]
        public void PocketUnlocksOpensClosesAndLocks()
        {
            var connector = new TestConnector();
            var device = NewScrubIC(30, connector);
            Ui.Run(() =>
            {
                connector.Command("CR");
                // CR answers with 1 and 72; 72 is also the first pocket number that OD rejects
                // below.
                Assert.Equal(new object[] { (byte)1, (byte)72 }, LastReply(connector));
                // Clicking a pocket before any OD raises no exception.
                ClickPocket(device, 5);
                Assert.Empty(connector.Exceptions);

                connector.Command("OD", 5);
                connector.Command("OD", 6);
                connector.Command("OD", 72);
                connector.Command("LD", 100);
                // Skip(1) drops the CR reply. OD 5 succeeds, OD 6 right after it returns Busy, and
                // OD 72 and LD 100 are rejected as illegal values.
                Assert.Equal(new[] { ErrorCode.Success, ErrorCode.Busy, ErrorCode.IllegalValue, ErrorCode.IllegalValue },
                    connector.Replies.Skip(1).Select(r => r.Item1).ToArray());
                ClickPocket(device, 5);
                // Clicking the unlocked pocket raises DoorOpened with pocket number 5 as its first
                // parameter.
                Assert.Equal(Tuple.Create(ExceptionType.DoorOpened, 5), Tuple.Create(connector.Exceptions.Last().Item1, (int)connector.Exceptions.Last().Item2[0]));
                connector.Command("PS", 5);
                Assert.Equal(new object[] { (byte)(PocketStatusFlags.Unlocked | PocketStatusFlags.Open) }, LastReply(connector));
                connector.Command("PA", (byte)AllPocketStatusType.DoorStatus);
                // The all-pockets door status is a single byte array, whose first byte is expected
                // to be 0x20 while pocket 5 is open.
                Assert.Equal(0x20, ((byte[])LastReply(connector)[0])[0]);
                ClickPocket(device, 5);
                // A second click closes the pocket and raises DoorClosed.
                Assert.Equal(ExceptionType.DoorClosed, connector.Exceptions.Last().Item1);

                connector.Command("OD", 70);
                connector.Command("LD", 0xFF);
                connector.Command("PS", 70);
                // Pocket 70 is unlocked by OD, and after LD 0xFF it reports no status flags.
                Assert.Equal(new object[] { (byte)PocketStatusFlags.None }, LastReply(connector));
            });
        }

        [Fact]
        public void ReturnBinUnlocksOpensTakesGarmentsAndLocks()
        {
            var connector = new TestConnector();
            var device = NewScrubIC(32, connector);
            Ui.Run(() =>
            {
                var bin = Find<ScrubICReturnBinControl>(device, b => true);
                // This reads one of the bin's private menu items by field name so that the test
                // can click it.
                Func<string, MenuItem> menu = name => (MenuItem)typeof(ScrubICReturnBinControl).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(bin);
                bin.PerformClick();
                Assert.Empty(connector.Exceptions);
                connector.Command("BU", 0);
                // BU 0 replies with one byte array: 0x81, 0, 0.
                Assert.Equal(new byte[] { 0x81, 0, 0 }, (byte[])LastReply(connector)[0]);
                bin.PerformClick();
                Assert.Equal(new object[] { (byte)ReturnBinExceptionCause.BinDoorOpened, (byte)0 }, connector.Exceptions.Last().Item2);
                menu("miInsertRemoveLeft").PerformClick();
                connector.Command("ST");
                // After a left-side insert, the status byte is expected to be these five flags
                // ORed together, which is 0xB3.
                Assert.Equal(0x80 | 0x20 | 0x10 | 0x02 | 0x01, ((byte[])LastReply(connector)[0])[0]);

                // Cleared so that only the exceptions from closing the bin are checked.
                connector.Exceptions.Clear();
                menu("miClose").PerformClick();
                // Closing raises three return-bin exceptions in this order, and the last one also
                // carries the garment side as its second byte.
                Assert.Equal(new[] { ReturnBinExceptionCause.BinDoorClosed, ReturnBinExceptionCause.BinLatchUnexpectedlyClosed, ReturnBinExceptionCause.ItemDepositedOrStuck },
                    connector.Exceptions.Select(e => (ReturnBinExceptionCause)(byte)e.Item2[0]).ToArray());
                Assert.Equal((byte)ReturnBinGarmentCause.ItemDepositedLeftSide, connector.Exceptions.Last().Item2[1]);

                // Cleared so that the two BL replies make up the whole list.
                connector.Replies.Clear();
                connector.Command("BL", 1);
                connector.Command("BL", 0);
                Assert.Equal(new[] { ErrorCode.IllegalValue, ErrorCode.Success }, connector.Replies.Select(r => r.Item1).ToArray());
            });
        }

        [Fact]
        public void KeyUnlockOpensBothCabinetsAndTheirButtonsCloseThem()
        {
            var connector = new TestConnector();
            var device = NewScrubIC(33, connector);
            Ui.Run(() =>
            {
                // OC with 0x01 comes before the key unlock; the unlock then raises exactly one
                // exception, with the single parameter 2.
                connector.Command("OC", 0x01);
                Find<Button>(device, b => b.Text == "Key Unlock").PerformClick();
                Assert.Equal(new object[] { (byte)2 }, connector.Exceptions.Single().Item2);

                Find<Button>(device, b => b.Text == "Left Cabinet: Open").PerformClick();
                Find<Button>(device, b => b.Text == "Right Cabinet: Open").PerformClick();
                // The key unlock's CabinetDoorOpened is still first in the list; each cabinet's
                // button then adds a CabinetDoorClosed.
                Assert.Equal(new[] { ExceptionType.CabinetDoorOpened, ExceptionType.CabinetDoorClosed, ExceptionType.CabinetDoorClosed },
                    connector.Exceptions.Select(e => e.Item1).ToArray());
            });
        }

        [Fact]
        public void SavedSetKeepsThePocketGarments()
        {
            var connector = new TestConnector();
            var device = NewScrubIC(34, connector);
            var file = Path.Combine(Path.GetTempPath(), "scrub-test" + DeviceSet.Extension);
            Ui.Run(() =>
            {
                connector.Command("OC", 0x01);
                // The only changes before saving are OC 0x01 and this click on pocket 9, so the
                // ItemPresent flag checked after reopening must come through the saved file.
                ClickPocket(device, 9);
                Ui.Form.SaveDeviceSet(file);
                Ui.Form.CloseDeviceSet();
                Ui.Form.OpenDeviceSet(file);
                var reopened = Ui.Form.DeviceSet.GetDevice(34);
                // The reopened device is a new control, so the connector has to be attached again.
                reopened.Connector = connector;
                connector.Command("OD", 9);
                ClickPocket(reopened, 9);
                connector.Command("PS", 9);
                // ItemPresent survives the save and reopen, alongside the Unlocked and Open flags
                // set in this session.
                Assert.Equal(new object[] { (byte)(PocketStatusFlags.ItemPresent | PocketStatusFlags.Unlocked | PocketStatusFlags.Open) }, LastReply(connector));
            });
        }
    }
}
