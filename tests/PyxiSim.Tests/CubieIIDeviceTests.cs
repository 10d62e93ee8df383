/*
 * Tests the Cubie II full-height and half-height modules and the Cubie Mobile Dock by driving them
 * through a TestConnector, whose Replies and Exceptions lists record what the simulator sends
 * back. Every test starts a new device set and creates its devices by description and ID. Most
 * tests then send two-letter commands with argument bytes and check the reply codes, reply bytes
 * and event types recorded. Context-menu items are clicked through reflection on a private field.
 * A dialog is answered by a handler registered with Ui.WhenShown before the click that opens it,
 * and work on controls runs inside Ui.Run. The last test saves, closes and reopens a set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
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
    /// The Cubie II modules (full height, half height with two drawers) and the Cubie Mobile Dock.
    /// </summary>
    [Collection("UI")]
    public class CubieIIDeviceTests
    {
        /// <summary>
        /// The cast to T throws InvalidCastException if the description yields another device
        /// class. The connector is assigned inside Ui.Run, after NewSet has replaced the previous
        /// test's set.
        /// </summary>
        private static T NewModule<T>(string description, uint id, TestConnector connector) where T : DeviceControl
        {
            NewSet();
            var device = (T)NewDevice(description, id);
            Ui.Run(() => device.Connector = connector);
            return device;
        }

        /// <summary>
        /// GetField with NonPublic and Instance does not find a private field declared on a base
        /// class, so type must be the class that declares contextMenu (DeviceControl for a module,
        /// CubieIIHalfHeightDrawerControl for a drawer). Single throws unless exactly one item has
        /// the text.
        /// </summary>
        private static void Menu(Control owner, Type type, string text)
        {
            ((ContextMenu)type.GetField("contextMenu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner))
                .MenuItems.Cast<MenuItem>().Single(m => m.Text == text).PerformClick();
        }

        /// <summary>
        /// The first argument of the latest reply, cast to byte[]; this throws if nothing has
        /// replied yet or that argument is not a byte array.
        /// </summary>
        private static byte[] Bytes(TestConnector c) => (byte[])c.Replies.Last().Item2[0];

        /// <summary>
        /// Only the latest reply's code, so each check must follow the command it tests.
        /// </summary>
        private static ErrorCode Reply(TestConnector c) => c.Replies.Last().Item1;

        /// <summary>
        /// Event types in the order they were recorded, including events from earlier commands
        /// unless the list was cleared.
        /// </summary>
        private static ExceptionType[] Events(TestConnector c) => c.Exceptions.Select(e => e.Item1).ToArray();

        /// <summary>
        /// Each call draws a fresh serial number for the DaVinci pocket type, so cubies in one test
        /// do not share a number.
        /// </summary>
        private static Cubie NewCubie(byte width, byte height) => new Cubie(PocketType.DaVinci, width, height, Cubie.GetNextSerialNumber(PocketType.DaVinci));

        // The firmware IDs of the entries of a GC reply (More, count, then 22-byte entries).
        private static ushort[] Firmware(TestConnector c)
        {
            // b[1] is the entry count, and entry i begins at 2 + 22 * i with its firmware ID in
            // the two bytes at offset 6. For the third entry, i = 2, these are bytes 52 and 53.
            var b = Bytes(c);
            return Enumerable.Range(0, b[1]).Select(i => BitConverter.ToUInt16(b, 2 + 22 * i + 6)).ToArray();
        }

        // The data of the upload events a task sends (header bytes cut off), once count have come.
        private static byte[] Uploaded(TestConnector c, ExceptionType type, int count, int header)
        {
            Tuple<ExceptionType, object[]>[] events;
            // Polls up to 200 times, 10 ms apart, which is about two seconds, and copies the list
            // each round before filtering. If fewer than count events have come by then, the
            // events found so far are used, so the test fails on the data and does not hang.
            for (int i = 0; (events = c.Exceptions.ToArray().Where(e => e != null && e.Item1 == type).ToArray()).Length < count && i < 200; i++)
                System.Threading.Thread.Sleep(10);
            // Joins each event's first argument, minus its first header bytes, in arrival order. A
            // 200-byte read that arrives as two events with 7 header bytes each yields the 200
            // data bytes.
            return events.SelectMany(e => ((byte[])e.Item2[0]).Skip(header)).ToArray();
        }

        // Types hex text into the dialog's boxes (name after "numericUpDown", text; ...) and saves.
        private static void EditSerialNumbers(Control owner, Type type, params string[] entries)
        {
            // The handler is registered before the menu click because the dialog opens from that
            // click. Entries alternate a box-name suffix and its hex text, so an odd count throws
            // at entries[i + 1].
            Ui.WhenShown("EditCubieIISerialNumbers", f =>
            {
                for (int i = 0; i < entries.Length; i += 2)
                    Find<NumericUpDown>(f, n => n.Name == "numericUpDown" + entries[i]).Text = entries[i + 1];
                Click(f, "Save");
            });
            Menu(owner, type, "Edit Serial Numbers");
        }

        [Fact]
        public void FullHeightModulePopulatesPopsAndReportsItsStructure()
        {
            var c = new TestConnector();
            var m = NewModule<CubieIIDevice>("Full Height Cubie II Module (M4)", 701, c);
            Ui.Run(() =>
            {
                // Populating this M4 module must raise exactly 15 CubieInserted events.
                Menu(m, typeof(DeviceControl), "Populate Drawer");
                Assert.Equal(15, Events(c).Count(e => e == ExceptionType.CubieInserted));
                // Replies[0] is PD's own reply because nothing has been sent on this connector
                // before.
                c.Command("PD", 1, 0);
                Assert.Equal(ErrorCode.CommandInProgress, c.Replies[0].Item1);
                Assert.Equal(new object[] { (ushort)0 }, c.Exceptions.Last().Item2);
                // The second status byte differs with the address, 1 for 1,0,0 and 0x1F for 1,2,0.
                c.Command("ST", 1, 0, 0);
                Assert.Equal(1, Bytes(c)[1]);
                c.Command("ST", 1, 2, 0);
                Assert.Equal(0x1F, Bytes(c)[1]);

                // The same GC is sent for deeper addresses. The replies have 2, 3, 5 and 1
                // entries, checked by their firmware IDs only.
                c.Command("GC", 0, 0, 0);
                Assert.Equal(new ushort[] { 0x46, 3 }, Firmware(c));
                c.Command("GC", 1, 0, 0);
                Assert.Equal(new ushort[] { 270, 270, 270 }, Firmware(c));
                c.Command("GC", 1, 2, 0);
                Assert.Equal(Enumerable.Repeat((ushort)263, 5), Firmware(c));
                c.Command("GC", 1, 2, 3);
                Assert.Equal(new ushort[] { 263 }, Firmware(c));
                // CR must return exactly these five bytes.
                c.Command("CR", 1, 0, 0, 1);
                Assert.Equal(new byte[] { 3, 5, 6, 57, 18 }, Bytes(c));

                // Clearing leaves only PL's events for the ordered check below.
                c.Exceptions.Clear();
                // PL must answer CommandInProgress and then raise CommandCompleted followed by
                // LatchClosedAfterLidOpened, in that order.
                c.Command("PL", 1, 2, 3, 1);
                Assert.Equal(ErrorCode.CommandInProgress, Reply(c));
                Assert.Equal(new[] { ExceptionType.CommandCompleted, ExceptionType.LatchClosedAfterLidOpened }, Events(c));
                c.Command("ST", 1, 2, 3);
                Assert.Equal(0x10, Bytes(c)[0]);
                // The reply length depends on the last argument: 8 bytes for 0 and 11 bytes for 1.
                c.Command("MT", 1, 2, 0);
                Assert.Equal(8, Bytes(c).Length);
                c.Command("MT", 1, 2, 1);
                Assert.Equal(11, Bytes(c).Length);
                // The last event's first two arguments must be the ushort 0 and the byte 4 that
                // was sent as PQ's last argument.
                c.Command("PQ", 1, 2, 4);
                Assert.Equal(new object[] { (ushort)0, (byte)4 }, c.Exceptions.Last().Item2.Take(2));
                // After PL and PQ, the second status byte for 1,2,0 must be 0x17, not the 0x1F
                // seen earlier.
                c.Command("ST", 1, 2, 0);
                Assert.Equal(0x17, Bytes(c)[1]);
            });
        }

        [Fact]
        public void PocketMemoryAndFilesReadBackAsEvents()
        {
            var c = new TestConnector();
            var m = NewModule<CubieIIDevice>("Full Height Cubie II Module", 702, c);
            Ui.Run(() =>
            {
                // A 1-wide, 2-high cubie goes to position 1, so the pocket-memory commands below
                // have a cubie to address.
                m.AddCubie(NewCubie(1, 2), 1);
                var data = Enumerable.Range(0, 200).Select(i => (byte)i).ToArray();
                // BW's six bytes before the data end with the length 200. The BR read-back must
                // come as two IncomingData events that give the same 200 bytes once 7 header bytes
                // are cut from each.
                c.Command("BW", new byte[] { 1, 1, 1, 0x10, 0, 200 }.Concat(data).ToArray());
                c.Command("BR", 1, 1, 1, 0x10, 0, 200, 0);
                Assert.Equal(data, Uploaded(c, ExceptionType.IncomingData, 2, 7));

                // FF must reply with a single ushort argument, 1979.
                c.Command("FF", 1, 1, 1);
                Assert.Equal(new object[] { (ushort)1979 }, c.Replies.Last().Item2);
                // File 5 is written in two chunks, the first 100 bytes of data and then the next
                // 50. FR must return all 150 bytes in order across two ReadFileDataUpload events
                // with 10 header bytes each.
                c.Command("FW", new byte[] { 1, 1, 1, 5, 150, 0, 0, 0, 100 }.Concat(data.Take(100)).ToArray());
                c.Command("FW", new byte[] { 1, 1, 1, 5, 150, 0, 100, 0, 50 }.Concat(data.Skip(100).Take(50)).ToArray());
                c.Command("FR", 1, 1, 1, 5);
                Assert.Equal(data.Take(150), Uploaded(c, ExceptionType.ReadFileDataUpload, 2, 10));
                // FI's reply must begin 5, 150, 0 while the file exists, and after FD the same FI
                // must give PocketFileSystemFileNotFound.
                c.Command("FI", 1, 1, 1, 5);
                Assert.Equal(new byte[] { 5, 150, 0 }, Bytes(c).Take(3));
                c.Command("FD", 1, 1, 1, 5);
                c.Command("FI", 1, 1, 1, 5);
                Assert.Equal(ErrorCode.PocketFileSystemFileNotFound, Reply(c));
                // The address 1,1,2 instead of 1,1,1 must give CubieCommError rather than
                // FileNotFound.
                c.Command("FI", 1, 1, 2, 5);
                Assert.Equal(ErrorCode.CubieCommError, Reply(c));
            });
        }

        [Fact]
        public void HalfHeightModuleRoutesCommandsToItsDrawers()
        {
            var c = new TestConnector();
            var hh = NewModule<CubieIIHalfHeightDevice>("Half Height Cubie II Module", 703, c);
            // The drawer control is found once and reused for the checks inside Ui.Run.
            var drawer2 = Find<CubieIIHalfHeightDrawerControl>(hh, d => d.DrawerNumber == 2);
            Ui.Run(() =>
            {
                // The cubie goes into drawer 2 at position 8.
                hh.AddCubie(2, NewCubie(1, 1), 8);
                // PD with first argument 2 must open drawer 2's grid.
                c.Command("PD", 2, 0);
                Assert.Equal(new object[] { (ushort)0 }, c.Exceptions.Last().Item2);
                Assert.True(drawer2.MoabGridControl.IsOpen);
                c.Command("ST", 2, 2, 0);
                Assert.Equal(0x02, Bytes(c)[1]);
                // The module-level GC must list three firmware IDs, 65, 277 and 277.
                c.Command("GC", 0, 0, 0);
                Assert.Equal(new ushort[] { 65, 277, 277 }, Firmware(c));
                // The CR that the full-height module answers must be refused here with
                // InvalidCommand.
                c.Command("CR", 1, 0, 0, 1);
                Assert.Equal(ErrorCode.InvalidCommand, Reply(c));
                // Memory not written before must read back as four zero bytes.
                c.Command("BR", 2, 2, 2, 0, 0, 4, 0);
                Assert.Equal(new byte[4], Uploaded(c, ExceptionType.IncomingData, 1, 7));
                c.Command("FF", 2, 2, 2);
                Assert.Equal(ErrorCode.Success, Reply(c));
                // Unlike the full-height test, the four bytes go in a single FW, and FR must
                // return them unchanged.
                c.Command("FW", 2, 2, 2, 5, 4, 0, 0, 0, 4, 0xCA, 0xFE, 0xBA, 0xBE);
                c.Command("FR", 2, 2, 2, 5);
                Assert.Equal(new byte[] { 0xCA, 0xFE, 0xBA, 0xBE }, Uploaded(c, ExceptionType.ReadFileDataUpload, 1, 10));

                // A drawer's serial numbers can give the module another ID.
                var drawer1 = Find<CubieIIHalfHeightDrawerControl>(hh, d => d.DrawerNumber == 1);
                // The edit is made through drawer 1's own menu. It must register the whole module
                // under 0x7E50, drop ID 703 from the set, and carry drawer 2's ParentDeviceID
                // along.
                EditSerialNumbers(drawer1, typeof(CubieIIHalfHeightDrawerControl), "MCSerialNumber", "7E50");
                Assert.Same(hh, Ui.Form.DeviceSet.GetDevice(0x7E50));
                Assert.False(Ui.Form.DeviceSet.HasDevice(703));
                Assert.Equal(0x7E50u, drawer2.ParentDeviceID);
            });
        }

        [Fact]
        public void EditSerialNumbersTakesHexIDsAndMovesTheModule()
        {
            var m = NewModule<CubieIIDevice>("Full Height Cubie II Module", 704, new TestConnector());
            Ui.Run(() =>
            {
                // The old row ID is kept so that the check below can show the edit released it.
                var oldRow = m.GetDrawerConfiguration(1).Devices[0].DeviceID;
                // The text is typed as hex. "1FFFFFFFFFF" has 41 bits, and the assertion expects
                // the drawer controller to end at 0xFFFFFFFFFF, the largest 40-bit value.
                EditSerialNumbers(m, typeof(DeviceControl), "MCSerialNumber", "7E51", "DCSerialNumber", "1FFFFFFFFFF", "RB1", "ABCDEF1234");
                Assert.Same(m, Ui.Form.DeviceSet.GetDevice(0x7E51));
                Assert.Equal(0xFFFFFFFFFFUL, (ulong)m.GetModuleConfiguration().Devices[1].DeviceID);
                Assert.Equal(0xABCDEF1234UL, (ulong)m.GetDrawerConfiguration(1).Devices[0].DeviceID);
                // The new row number must be allocated and the one it replaced released.
                Assert.True(SerialNumberManager.SerialNumberIsAllocated(0xABCDEF1234UL));
                Assert.False(SerialNumberManager.SerialNumberIsAllocated(oldRow));

                // The same new number on two boards is a duplicate too: answering No keeps the old numbers.
                Ui.WhenShown("MessageBox", f =>
                {
                    // Answering No to the duplicate warning must leave neither board with the new
                    // number.
                    f.DialogResult = DialogResult.No;
                    // This close handler is registered only when the message box appears, so it
                    // closes the editor that is shown after the box.
                    Ui.WhenShown("EditCubieIISerialNumbers", e => e.Close());
                });
                EditSerialNumbers(m, typeof(DeviceControl), "RB2", "ABCDEF0001", "RB3", "ABCDEF0001");
                Assert.False(SerialNumberManager.SerialNumberIsAllocated(0xABCDEF0001UL));
            });
        }

        [Fact]
        public void BootloadersReplyOncePerCommand()
        {
            var c = new TestConnector();
            NewModule<CubieIIDevice>("Full Height Cubie II Module", 705, c);
            Ui.Run(() =>
            {
                // BL must reply with three zero bytes.
                c.Command("BL");
                Assert.Equal(new byte[3], Bytes(c));
                var image = new List<byte>();
                var random = new Random(5);
                // Pages 6 to 0x7E are 121 pages of 1024 seeded random bytes, so the image is the
                // same on each run. Each page goes as 32 WC chunks of 32 bytes, only the first
                // with a leading 1, and then one FP with the page number and the one's complement
                // of the page CRC.
                for (int page = 6; page <= 0x7E; page++)
                {
                    var data = new byte[1024];
                    random.NextBytes(data);
                    image.AddRange(data);
                    for (int i = 0; i < 32; i++)
                        c.Command("WC", new byte[] { (byte)(i == 0 ? 1 : 0), 0 }.Concat(data.Skip(32 * i).Take(32)).ToArray());
                    c.Command("FP", new byte[] { (byte)page, 0 }.Concat(BitConverter.GetBytes((ushort)~new CRC().calculatePbCRC(data))).ToArray());
                }
                var crc = new CRC();
                // The CRC covers only 123900 of the 123904 image bytes (121 * 1024), so the last
                // four bytes are excluded.
                crc.addBuffer(image.ToArray(), 0, 123900);
                // 0x79 is 121, the number of pages written from page 6.
                c.Command("FB", new byte[] { 6, 0, 0x79, 0 }.Concat(BitConverter.GetBytes(crc.CrcLittleEndian)).ToArray());
                // One reply each: BL, then 32 WC plus one FP for each of the 121 pages, then FB,
                // which makes 3995.
                Assert.Equal(1 + 121 * 33 + 1, c.Replies.Count);
                Assert.All(c.Replies, r => Assert.Equal(ErrorCode.Success, r.Item1));

                c.Replies.Clear();
                c.Command("ZE", 0, 0);
                c.Command("ZM");
                c.Command("ZW", 0, 0, 0x10, 0, 1, 2, 3);
                c.Command("ZE", 0, 0);
                c.Command("ZE", 0, 1);
                c.Command("ZW", 0, 0, 0x10, 0, 1, 2, 3);
                // The expected block is 512 erased 0xFF bytes with 1, 2, 3 at 0x10, matching the
                // arguments 0x10, 0 and 1, 2, 3 of the ZW sent after erasing.
                var block = Enumerable.Repeat((byte)0xFF, 512).ToArray();
                new byte[] { 1, 2, 3 }.CopyTo(block, 0x10);
                ushort blockCrc = CrcCalculator.Calculate(block, 0, 512).ToUInt16();
                // The CRC plus one is sent first so that the mismatch is answered before the
                // correct value is accepted.
                c.Command("ZF", BitConverter.GetBytes((ushort)(blockCrc + 1)));
                c.Command("ZF", BitConverter.GetBytes(blockCrc));
                c.Command("ZZ");
                c.Command("ZE", 0, 0);
                // InvalidCommand before ZM, IllegalValue for an unerased or missing block and a wrong CRC, then not in boot mode.
                Assert.Equal(new ushort[] { 8, 0, 3, 0, 3, 0, 3, 0, 0, 0x24 }, c.Replies.Select(r => (ushort)r.Item1).ToArray());
                // Replies[1] is ZM's reply, which must carry the bytes 1, 0, 0.
                Assert.Equal(new byte[] { 1, 0, 0 }, c.Replies[1].Item2[0]);
            });
        }

        [Fact]
        public void MobileDockIsCreatedAndAnswersItsCommands()
        {
            var c = new TestConnector();
            var dock = NewModule<CubieMobileDockDevice>("Cubie Mobile Dock", 706, c);
            // The device type is checked before Ui.Run, and it matches the first firmware ID of
            // the dock's GC below.
            Assert.Equal(278, dock.DeviceType);
            Ui.Run(() =>
            {
                // Populating the dock must raise 6 CubieInserted events and show an image and this
                // exact label text.
                Menu(dock, typeof(DeviceControl), "Populate Dock");
                Assert.Equal(6, Events(c).Count(e => e == ExceptionType.CubieInserted));
                Assert.NotNull(Find<PictureBox>(dock, p => p.Image != null));
                Assert.NotNull(Find<Label>(dock, l => l.Text == "10000000000113"));

                c.Command("GC", 0, 0);
                Assert.Equal(new ushort[] { 278, 276 }, Firmware(c));
                // SL with these arguments must turn the ledPosition2 picture box red.
                c.Command("SL", 1, 2, 1, 0);
                Assert.Equal(Color.Red, Find<PictureBox>(dock, p => p.Name == "ledPosition2").BackColor);

                c.Exceptions.Clear();
                // On the dock, PL's second event is LidLockingPinRetracted, not the module's
                // LatchClosedAfterLidOpened.
                c.Command("PL", 1, 2, 1);
                Assert.Equal(new[] { ExceptionType.CommandCompleted, ExceptionType.LidLockingPinRetracted }, Events(c));

                // The dock's file commands carry one address byte fewer than the module's (1,3
                // against 1,1,1), and their uploads have 9 header bytes instead of 10.
                c.Command("FF", 1, 3);
                c.Command("FW", 1, 3, 7, 4, 0, 0, 0, 4, 0xCA, 0xFE, 0xBA, 0xBE);
                c.Command("FR", 1, 3, 7);
                Assert.Equal(new byte[] { 0xCA, 0xFE, 0xBA, 0xBE }, Uploaded(c, ExceptionType.ReadFileDataUpload, 1, 9));
                c.Command("FI", 1, 3, 7);
                Assert.Equal(new byte[] { 7, 4 }, Bytes(c).Take(2));
                c.Command("FD", 1, 3, 7);
                c.Command("FI", 1, 3, 7);
                Assert.Equal(ErrorCode.PocketFileSystemFileNotFound, Reply(c));

                // The same difference holds for pocket memory, which uses 6 upload header bytes
                // here against 7 on the module.
                c.Command("BW", 1, 4, 0x20, 0, 2, 0xAB, 0xCD);
                c.Command("BR", 1, 4, 0x20, 0, 2, 0);
                Assert.Equal(new byte[] { 0xAB, 0xCD }, Uploaded(c, ExceptionType.IncomingData, 1, 6));
                // ZM, which reaches boot mode on the module, must also answer Success on the dock.
                c.Command("ZM");
                Assert.Equal(ErrorCode.Success, Reply(c));
            });
        }

        [Fact]
        public void SavedSetReopensTheModulesAndTheDock()
        {
            NewSet();
            var full = (CubieIIDevice)NewDevice("Full Height Cubie II Module", 707);
            var half = (CubieIIHalfHeightDevice)NewDevice("Mini Half Height Cubie II Module", 708);
            var dock = (CubieMobileDockDevice)NewDevice("Cubie Mobile Dock", 709);
            // The file has a fixed name in the temp folder, so each run overwrites the previous
            // one.
            var file = Path.Combine(Path.GetTempPath(), "cubie-ii-test" + DeviceSet.Extension);
            // Reads the status of a grid position from the first MoabGridControl found in the
            // given control.
            Func<Control, int, byte> status = (device, position) => Find<MoabGridControl>(device, g => true).GetCubieStatus(position);
            Ui.Run(() =>
            {
                full.AddCubie(NewCubie(1, 2), 3);
                half.AddCubie(2, NewCubie(1, 1), 4);
                dock.AddCubie(NewCubie(2, 1), 5);
                // The IDs are taken before saving so that they can be compared with the reopened
                // set.
                var drawer = full.GetModuleConfiguration().Devices[1].DeviceID;
                var rows = half.GetDrawerConfiguration(2).Devices.Select(d => d.DeviceID).ToArray();
                Ui.Form.SaveDeviceSet(file);
                Ui.Form.CloseDeviceSet();
                Ui.Form.OpenDeviceSet(file);

                // The devices are fetched again by ID from the reopened set, and the casts check
                // that each ID comes back as the same device class.
                full = (CubieIIDevice)Ui.Form.DeviceSet.GetDevice(full.DeviceID);
                half = (CubieIIHalfHeightDevice)Ui.Form.DeviceSet.GetDevice(half.DeviceID);
                Assert.Equal(drawer, full.GetModuleConfiguration().Devices[1].DeviceID);
                Assert.Equal(rows, half.GetDrawerConfiguration(2).Devices.Select(d => d.DeviceID));
                // The 1x2 and 1x1 cubies must come back with status 0x81 and the dock's 2x1 cubie
                // with 0x82.
                Assert.Equal(0x81, status(full, 3));
                Assert.Equal(0x81, status(Find<CubieIIHalfHeightDrawerControl>(half, d => d.DrawerNumber == 2), 4));
                Assert.Equal(0x82, status(Ui.Form.DeviceSet.GetDevice(dock.DeviceID), 5));
            });
        }
    }
}
