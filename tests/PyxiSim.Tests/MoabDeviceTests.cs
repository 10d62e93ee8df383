/*
 * Exercises the Half Height Cubie Matrix. NewMatrix builds a fresh set holding one matrix, a
 * TestConnector and the matrix's grid control. The helpers then reach private handlers, context
 * menus and toolbar buttons through reflection to act as the user would. Tests pop and close the
 * drawer, and place cubies by menu, dialog, clipboard and drag. They send block and status
 * commands and check the replies, the raised events and serial number bookkeeping. Dialogs are
 * answered by handlers registered with Ui.WhenShown before the step that opens them.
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
    /// The Half Height Cubie Matrix: its latched drawer, its cubie grid and the cubie files.
    /// </summary>
    [Collection("UI")]
    public class MoabDeviceTests
    {
        /// <summary>
        /// Selects non-public instance members; every handler, field and menu lookup below uses
        /// this binding.
        /// </summary>
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// Each test calls this first, so it starts from a new device set. The grid is the first
        /// MoabGridControl found under the device, since the predicate accepts any.
        /// </summary>
        private static Tuple<MoabDevice, TestConnector, MoabGridControl> NewMatrix(uint id)
        {
            WorkspaceTests.NewSet();
            var device = (MoabDevice)WorkspaceTests.NewDevice("Half Height Cubie Matrix", id);
            var connector = new TestConnector();
            Ui.Run(() => device.Connector = connector);
            return Tuple.Create(device, connector, WorkspaceTests.Find<MoabGridControl>(device, g => true));
        }

        // A left click on a cell selects it, as the user does before Edit > Paste or a menu.
        private static void Select(MoabGridControl grid, int position1)
        {
            // Only the mouse-up handler is invoked; no mouse-down comes before it.
            Mouse(grid, "OnMouseUp", position1);
        }

        private static void Mouse(MoabGridControl grid, string handler, int position1)
        {
            // Turns a 1-based cell number into a point 10 pixels inside that cell, with six cells
            // 46 pixels wide to a row and five rows 68 pixels high counted up from the bottom. For
            // position 5, p is 4, giving x = 4 * 46 + 10 = 194 and y = (4 - 0) * 68 + 10 = 282.
            // Position 7 starts the next row up, at x = 10 and y = 3 * 68 + 10 = 214.
            int p = position1 - 1;
            typeof(MoabGridControl).GetMethod(handler, Private).Invoke(grid, new object[] {
                new MouseEventArgs(MouseButtons.Left, 1, p % 6 * 46 + 10, (4 - p / 6) * 68 + 10, 0) });
        }

        private static void Menu(object owner, Type type, string text)
        {
            // Gathers the items of every ContextMenu field declared by the given type, which may
            // be a base class of the owner, and clicks the first item whose text matches. Only
            // top-level items are searched, and First throws if no item has that text.
            type.GetFields(Private).Where(f => f.FieldType == typeof(ContextMenu)).SelectMany(f => ((ContextMenu)f.GetValue(owner)).MenuItems.Cast<MenuItem>())
                .First(m => m.Text == text).PerformClick();
        }

        private static void Toolbar(string button)
        {
            // Calls the toolbar's private click handler with a null sender and the named private
            // ToolBarButton, as a real button press would deliver it.
            var toolbar = Ui.Form.desktopToolbar;
            typeof(DesktopToolbar).GetMethod("toolBarDesktop_ButtonClick", Private).Invoke(toolbar, new object[] { null,
                new ToolBarButtonClickEventArgs((ToolBarButton)typeof(DesktopToolbar).GetField(button, Private).GetValue(toolbar)) });
        }

        private static ExceptionType[] Events(TestConnector connector)
        {
            // Returns only the event types, in the order raised, so that whole sequences can be
            // compared.
            return connector.Exceptions.Select(e => e.Item1).ToArray();
        }

        [Fact]
        public void PopDeviceOpensTheDrawerAndClosingItSendsDeviceClosed()
        {
            var m = NewMatrix(301);
            var connector = m.Item2;
            Ui.Run(() =>
            {
                // PD first answers CommandInProgress and then completes through a CommandCompleted
                // event whose single ushort is 0. When the pop fails, as below, that field carries
                // ErrorCode.Timeout instead.
                connector.Command("PD");
                Assert.Equal(ErrorCode.CommandInProgress, connector.Replies[0].Item1);
                Assert.Equal(new object[] { (ushort)0 }, connector.Exceptions.Single(e => e.Item1 == ExceptionType.CommandCompleted).Item2);
                Assert.True(m.Item3.IsOpen);
                // A second pop while the drawer is open is refused with DrawerOpen, and the first
                // status field reads 1.
                connector.Command("PD");
                Assert.Equal(ErrorCode.DrawerOpen, connector.Replies.Last().Item1);
                connector.Command("ST");
                Assert.Equal((byte)1, connector.Replies.Last().Item2[0]);

                // The drawer's button is found by its text Open even while the drawer is open, and
                // clicking it closes the drawer and raises DeviceClosed.
                WorkspaceTests.Find<Button>(m.Item1, b => b.Text == "Open").PerformClick();
                Assert.Equal(ExceptionType.DeviceClosed, connector.Exceptions.Last().Item1);
                Assert.False(m.Item3.IsOpen);

                // A failed pop completes with the error; a failed close pops the drawer again.
                var failures = Ui.Field<DeviceFailureConditions>(m.Item1, "failureConditions");
                failures.FailureType = DeviceFailureType.Open;
                connector.Command("PD");
                Assert.Equal(new object[] { (ushort)ErrorCode.Timeout }, connector.Exceptions.Last().Item2);
                // The failed pop leaves the drawer closed.
                Assert.False(m.Item3.IsOpen);
                // This pop runs with the Open failure still set. The DeviceClosed reported by the
                // close below shows that the drawer was open again before the Close failure was
                // set.
                connector.Command("PD");
                failures.FailureType = DeviceFailureType.Close;
                connector.Exceptions.Clear();
                WorkspaceTests.Find<Button>(m.Item1, b => b.Text == "Open").PerformClick();
                // Pump lets the failed close run to its end, where the drawer pops again, giving
                // DeviceClosed followed by DeviceOpened.
                Ui.Pump(200);
                Assert.Equal(new[] { ExceptionType.DeviceClosed, ExceptionType.DeviceOpened }, Events(connector));
                Assert.True(m.Item3.IsOpen);
            });
        }

        [Fact]
        public void APopulatedGridAnswersStatusInfoLidAndMemoryCommands()
        {
            var m = NewMatrix(302);
            var connector = m.Item2;
            Ui.Run(() =>
            {
                // Populate Drawer is on a ContextMenu declared by DeviceControl, so that type is
                // searched. It inserts 30 cubies, one event each, and QS then reports 0x81 for
                // every cell.
                Menu(m.Item1, typeof(DeviceControl), "Populate Drawer");
                Assert.Equal(30, connector.Exceptions.Count(e => e.Item1 == ExceptionType.CubieInserted));
                connector.Command("QS");
                Assert.All((byte[])connector.Replies.Last().Item2[0], s => Assert.Equal(0x81, s));
                connector.Command("QI", 7);
                var info = (byte[])connector.Replies.Last().Item2[0];
                // The QI reply holds the cubie's serial number from byte 6, read as a 64-bit value
                // and narrowed to uint for the serial number manager.
                Assert.True(SerialNumberManager.SerialNumberIsAllocated((uint)BitConverter.ToUInt64(info, 6)));

                // A lid pop needs an open drawer: before PD it answers DeviceClosed and after PD
                // it answers Success, with a third field of 0x91 where QS gave 0x81.
                connector.Command("PL", 0, 0, 7);
                Assert.Equal(ErrorCode.DeviceClosed, connector.Replies.Last().Item1);
                connector.Command("PD");
                connector.Command("PL", 0, 0, 7);
                Assert.Equal(ErrorCode.Success, connector.Replies.Last().Item1);
                Assert.Equal((byte)0x91, connector.Replies.Last().Item2[2]);
                // Cubie 0 answers the same pop with CubieCommError.
                connector.Command("PL", 0, 0, 0);
                Assert.Equal(ErrorCode.CubieCommError, connector.Replies.Last().Item1);
                // A longer pop names the cubie in byte five; the reply gives that cubie's status.
                connector.Command("PQ", 0, 0, 7, 5);
                Assert.Equal((byte)0, connector.Replies.Last().Item2[2]);
                // PU with 6 as the fifth byte also answers status 0.
                connector.Command("PU", 0, 0, 7, 6);
                Assert.Equal((byte)0, connector.Replies.Last().Item2[2]);
                // Closing the open cubies from the toolbar raises CubieLidClosed for cubie 7, with
                // its status back at 0x81.
                Toolbar("toolBarButtonCloseOpenCubies");
                Assert.Equal(new object[] { (byte)7, (byte)0x81 }, connector.Exceptions.Last(e => e.Item1 == ExceptionType.CubieLidClosed).Item2);

                // The 32 bytes 1 to 32, written to cubie 7 at address bytes 0x01 and 0x00, come
                // back unchanged. Cubie 0 at address zero reads as 32 zeros.
                var data = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
                connector.Command("BW", new byte[] { 7, 0x01, 0x00 }.Concat(data).ToArray());
                connector.Command("BR", 7, 0x01, 0x00);
                Assert.Equal(data, (byte[])connector.Replies.Last().Item2[0]);
                connector.Command("BR", 0, 0x00, 0x00);
                Assert.Equal(new byte[32], (byte[])connector.Replies.Last().Item2[0]);
            });
        }

        [Fact]
        public void ACellFailureFailsTheMatchingCommandOnce()
        {
            var m = NewMatrix(303);
            var connector = m.Item2;
            Ui.Run(() =>
            {
                // The cubie is added to cell 2, and the selection is put on that cell so the
                // Failures menu applies to it.
                m.Item1.AddCubie(new Cubie(PocketType.Legacy, 1, 1, Cubie.GetNextSerialNumber(PocketType.Legacy)), 2);
                Select(m.Item3, 2);
                // The handler is registered before the menu click, because the click opens the
                // dialog and the dialog then waits for input. The handler chooses the Write
                // failure and confirms.
                Ui.WhenShown("MoabCellFailureConditionsForm", f =>
                {
                    WorkspaceTests.Find<ComboBox>(f, c => true).SelectedItem = "Write";
                    WorkspaceTests.Click(f, "OK");
                });
                Menu(m.Item3, typeof(MoabGridControl), "Failures");
                // A write consists of the cubie number 2, two address bytes and 32 data bytes.
                var write = new byte[] { 2, 0, 0 }.Concat(new byte[32]).ToArray();
                connector.Command("BW", write);
                // Only the first matching write fails and the repeat succeeds. A read of cell 3,
                // where no cubie was added, answers CubieCommError.
                Assert.Equal(ErrorCode.CubieWriteError, connector.Replies.Last().Item1);
                connector.Command("BW", write);
                Assert.Equal(ErrorCode.Success, connector.Replies.Last().Item1);
                connector.Command("BR", 3, 0, 0);
                Assert.Equal(ErrorCode.CubieCommError, connector.Replies.Last().Item1);
            });
        }

        [Fact]
        public void GridMenusCreateReleaseLatchViewAndDeleteCubies()
        {
            var m = NewMatrix(304);
            var connector = m.Item2;
            var grid = m.Item3;
            Ui.Run(() =>
            {
                // Cell 4 is selected before Create Cubie opens the factory, which offers widths 1,
                // 2 and 3. With width 2 chosen, the insert event names cubie 5 with status 0x82.
                Select(grid, 4);
                Ui.WhenShown("CubieFactory", f =>
                {
                    var widths = WorkspaceTests.Find<ComboBox>(f, c => c.Name == "comboBoxWidth");
                    Assert.Equal(new object[] { (byte)1, (byte)2, (byte)3 }, widths.Items.Cast<object>().ToArray());
                    widths.SelectedItem = (byte)2;
                    WorkspaceTests.Click(f, "OK");
                });
                Menu(grid, typeof(MoabGridControl), "Create Cubie");
                Assert.Equal(new object[] { (byte)5, (byte)0x82 }, connector.Exceptions.Last().Item2);

                // Releasing and then latching raise a removal and a second insertion, so the whole
                // event list is the three events.
                Menu(grid, typeof(MoabGridControl), "Force Release");
                Menu(grid, typeof(MoabGridControl), "Latch Cubie");
                Assert.Equal(new[] { ExceptionType.CubieInserted, ExceptionType.CubieRemoved, ExceptionType.CubieInserted }, Events(connector));
                // A latched cubie does not start a drag, not even from its right cell (the timer ends a drag that started).
                Mouse(grid, "OnMouseDown", 5);
                var dragging = new Timer { Interval = 500 };
                dragging.Tick += (s, e) => { dragging.Stop(); throw new InvalidOperationException("A latched cubie is being dragged."); };
                dragging.Start();
                Mouse(grid, "OnMouseMove", 6);
                dragging.Dispose();
                // moveCubie stays null, so no drag began.
                Assert.Null(Ui.Field<Cubie>(grid, "moveCubie"));

                // Properties opens a CubieProperties window that is found in OpenForms while the
                // test goes on. Its Format button asks for confirmation, which the handler
                // registered just before answers with Yes.
                Menu(grid, typeof(MoabGridControl), "Properties");
                var viewer = Application.OpenForms.OfType<CubieProperties>().Single();
                Ui.WhenShown("MessageBox", f => f.DialogResult = DialogResult.Yes);
                WorkspaceTests.Click(viewer, "Format");
                viewer.Close();

                // After the format, the cubie's first block begins with the ASCII text QBMem.
                connector.Command("BR", 5, 0, 0);
                Assert.Equal("QBMem", System.Text.Encoding.ASCII.GetString((byte[])connector.Replies.Last().Item2[0], 0, 5));

                // The serial number is read before deletion so the test can check afterwards that
                // deleting, confirmed with Yes, releases it. QS then gives 30 zero bytes.
                connector.Command("QI", 5);
                var serial = BitConverter.ToUInt64((byte[])connector.Replies.Last().Item2[0], 6);
                Ui.WhenShown("MessageBox", f => f.DialogResult = DialogResult.Yes);
                Menu(grid, typeof(MoabGridControl), "Delete Cubie");
                Assert.Equal(ExceptionType.CubieRemoved, connector.Exceptions.Last().Item1);
                Assert.False(SerialNumberManager.SerialNumberIsAllocated((uint)serial));
                connector.Command("QS");
                Assert.Equal(new byte[30], (byte[])connector.Replies.Last().Item2[0]);
            });
        }

        [Fact]
        public void PasteScanAndDropTakeACubieFileFromTheClipboardOrAnotherDevice()
        {
            var m = NewMatrix(305);
            var grid = m.Item3;
            Ui.Run(() =>
            {
                // A width-3 cubie gets a formatted memory label with CRC turned on, and the label
                // must still deserialize after the erased bytes are written.
                var cubie = new Cubie(PocketType.Legacy, 3, 1, Cubie.GetNextSerialNumber(PocketType.Legacy));
                var formatter = new MemoryFormatter(new CubieMemoryFormatDescriptor { medID = "MED42" }) { EnableCRC = true };
                formatter.Serialize(cubie.Memory, false);
                // Erased memory after the label: a reader that misses the field lengths runs into it.
                for (int i = 0x100; i < Cubie.MaxMemory; i++)
                    cubie.Memory[i] = 0xFF;
                var read = new CubieMemoryFormatDescriptor();
                Assert.True(new MemoryFormatter(read) { EnableCRC = true }.Deserialize(cubie.Memory));
                Assert.Equal("MED42", read.medID);
                // ToFile returns the path of the written cubie file, which is used for the
                // clipboard and for both drops. Passing true to SetDataObject keeps the file drop
                // list on the clipboard after the call.
                var file = cubie.ToFile();
                Clipboard.SetDataObject(new DataObject(DataFormats.FileDrop, new[] { file }), true);

                // Cell 5 refuses the paste and cell 1 accepts a scan. The paste itself goes
                // through the form's private Paste menu item, and the cubie arrives as number 2
                // with status 0x83.
                Select(grid, 5);
                Assert.False(m.Item1.CanPaste());
                Select(grid, 1);
                Assert.True(m.Item1.CanScan());
                ((ToolStripMenuItem)typeof(PyxiSimForm).GetField("menuItemPaste", Private).GetValue(Ui.Form)).PerformClick();
                Assert.Equal(new object[] { (byte)2, (byte)0x83 }, m.Item2.Exceptions.Last().Item2);
                // The drawer is popped before the block read, and the pasted cubie's first 32
                // bytes match the original memory.
                m.Item2.Command("PD");
                m.Item2.Command("BR", 2, 0, 0);
                Assert.Equal(cubie.Memory.Take(32), (byte[])m.Item2.Replies.Last().Item2[0]);

                // Dropped on another device's grid, the file's cubie moves in and the file is gone.
                var other = WorkspaceTests.Find<MoabGridControl>(WorkspaceTests.NewDevice("Half Height Cubie Matrix", 306), g => true);
                // The drop point is the cell the Mouse helper uses for position 1, and OnDragOver
                // runs before OnDragDrop as in a real drag. Afterwards the file is gone and the
                // cubie is number 2 on the new grid, just as the paste placed it on the first.
                var at = other.PointToScreen(new System.Drawing.Point(10, 4 * 68 + 10));
                foreach (var handler in new[] { "OnDragOver", "OnDragDrop" })
                    typeof(MoabGridControl).GetMethod(handler, Private).Invoke(other, new object[] {
                        new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { file }), 1, at.X, at.Y, DragDropEffects.All, DragDropEffects.Move) });
                Assert.False(File.Exists(file));
                Assert.Equal(0x83, other.GetCubieStatus(2));

                // A copy has memory of its own; a cancelled drop gives back only the serial number the drag took.
                var copy = cubie.Clone();
                // Flipping the first byte of the copy leaves the original's first byte at Q.
                copy.Memory[0] ^= 0xFF;
                Assert.Equal((byte)'Q', cubie.Memory[0]);
                file = copy.ToFile();
                // Only OnDragOver runs for the copy's file before the drag is cancelled. The test
                // then deletes the file itself, and the copy's serial number is still allocated.
                typeof(MoabGridControl).GetMethod("OnDragOver", Private).Invoke(other, new object[] {
                    new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { file }), 2, at.X, at.Y, DragDropEffects.All, DragDropEffects.Move) });
                typeof(MoabGridControl).GetMethod("CancelDrag_Clicked", Private).Invoke(other, new object[] { null, null });
                File.Delete(file);
                Assert.True(SerialNumberManager.SerialNumberIsAllocated(copy.SerialNumber));
            });
        }

        [Fact]
        public void OutOfOrderCloseHoldsTheLidEventUntilTheDrawerClosesAndOpenToNotifyReportsIt()
        {
            var m = NewMatrix(307);
            var connector = m.Item2;
            Ui.Run(() =>
            {
                // The Emulate check box is turned on before the pop. DT with 0x30 and the
                // open-to-notify toolbar button then raise PastNotifyPosition.
                m.Item1.AddCubie(new Cubie(PocketType.Legacy, 1, 1, Cubie.GetNextSerialNumber(PocketType.Legacy)), 1);
                WorkspaceTests.Find<CheckBox>(m.Item1, c => c.Text.StartsWith("Emulate")).Checked = true;
                connector.Command("PD");
                connector.Command("DT", 0x30);
                Toolbar("toolBarButtonOpenToNotify");
                Assert.Equal(ExceptionType.PastNotifyPosition, connector.Exceptions.Last().Item1);

                // With cubie 1's lid popped, closing the open cubies raises nothing while the
                // drawer is open. The lid event is held and comes only after DeviceClosed, when
                // the drawer is closed.
                connector.Command("PL", 0, 0, 1);
                connector.Exceptions.Clear();
                Toolbar("toolBarButtonCloseOpenCubies");
                Assert.Empty(connector.Exceptions);
                WorkspaceTests.Find<Button>(m.Item1, b => b.Text == "Open").PerformClick();
                Assert.Equal(new[] { ExceptionType.DeviceClosed, ExceptionType.CubieLidClosed }, Events(connector));
            });
        }

        [Fact]
        public void SavedSetReopensWithItsCubies()
        {
            var m = NewMatrix(308);
            var file = Path.Combine(Path.GetTempPath(), "matrix-test" + DeviceSet.Extension);
            Ui.Run(() =>
            {
                // A width-2 cubie in cell 8 gets 0xAB at address 0x40 before the set is saved to a
                // temp file and reopened.
                m.Item1.AddCubie(new Cubie(PocketType.Legacy, 2, 1, Cubie.GetNextSerialNumber(PocketType.Legacy)), 8);
                m.Item3.WriteCubie(8, 0x40, new byte[] { 0xAB });
                Ui.Form.SaveDeviceSet(file);
                Ui.Form.CloseDeviceSet();
                Ui.Form.OpenDeviceSet(file);
                // The device is found again by id 308. Cell 9 reports status 0x82, and the byte at
                // 0x40 of cell 8 reads back as 0xAB.
                var grid = WorkspaceTests.Find<MoabGridControl>(Ui.Form.DeviceSet.GetDevice(308), g => true);
                Assert.Equal(0x82, grid.GetCubieStatus(9));
                var data = new byte[1];
                grid.ReadCubie(8, 0x40, data);
                Assert.Equal(0xAB, data[0]);
            });
        }

        [Fact]
        public void PocketFileSystemKeepsFilesInTheCubieMemory()
        {
            var grid = NewMatrix(309).Item3;
            Ui.Run(() =>
            {
                // A DaVinci cubie starts unformatted, so reading file 3 fails with
                // PocketFileSystemNotFormatted, and formatting then reports 1979 as the maximum.
                var cubie = new Cubie(PocketType.DaVinci, 1, 1, Cubie.GetNextSerialNumber(PocketType.DaVinci));
                grid.AddCubie(cubie, 1);
                byte[] read;
                PocketFileInformation info;
                Assert.Equal(ErrorCode.PocketFileSystemNotFormatted, grid.ReadFile(1, 3, out read));
                ushort max;
                grid.Format(1, out max);
                Assert.Equal(1979, max);

                // The 70-byte file is written in two calls, bytes 40 to 69 first and bytes 0 to 39
                // second, each naming the total length 70. The file then reads back whole.
                var data = Enumerable.Range(0, 70).Select(i => (byte)i).ToArray();
                Assert.Equal(ErrorCode.Success, grid.WriteFile(1, 3, 40, 70, data.Skip(40).ToArray()));
                Assert.Equal(ErrorCode.Success, grid.WriteFile(1, 3, 0, 70, data.Take(40).ToArray()));
                Assert.Equal(ErrorCode.Success, grid.ReadFile(1, 3, out read));
                Assert.Equal(data, read);
                // The file information starts with the file number 3 and the length 70 as two
                // bytes, low byte first. Its Crc equals the CRC of the 70 data bytes.
                grid.GetFileInformation(1, 3, out info);
                Assert.Equal(new byte[] { 3, 70, 0 }, info.GetBytes().Take(3));
                Assert.Equal(CrcCalculator.Calculate(data, 0, 70).ToUInt16(), info.Crc);
                var crc = CrcCalculator.Calculate(data, 0, 70);
                // A CRC compares equal to its own byte-swapped form.
                Assert.Equal(0, ((IComparable)crc).CompareTo(crc.SwapByteOrder()));

                // While file 3 exists, a file 4 of 1979 - 64 = 1915 bytes does not fit; once file
                // 3 is deleted, the same write succeeds.
                Assert.Equal(ErrorCode.PocketFileSystemInsufficientMemory, grid.WriteFile(1, 4, 0, 1979 - 64, new byte[1]));
                // Flipping memory byte 2 * 32 + 10 = 74 makes the read of file 3 fail its CRC
                // check.
                cubie.Memory[2 * 32 + 10] ^= 0xFF;
                Assert.Equal(ErrorCode.PocketFileSystemBadFileCRC, grid.ReadFile(1, 3, out read));
                Assert.Equal(ErrorCode.Success, grid.DeleteFile(1, 3));
                Assert.Equal(ErrorCode.PocketFileSystemFileNotFound, grid.GetFileInformation(1, 3, out info));
                Assert.Equal(ErrorCode.Success, grid.WriteFile(1, 4, 0, 1979 - 64, new byte[1]));

                // With a sixth row the grid has a cell 36, which reports status 0.
                grid.Rows = 6;
                Assert.Equal(0, grid.GetCubieStatus(36));
            });
        }
    }
}
