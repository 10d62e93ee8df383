/*
 * Covers the door controller's own commands and the command handling common to devices, through a
 * TestConnector on a device with ID 14 in a new set. Tests send commands, click the private
 * per-door buttons and set failure conditions, then check the recorded replies and exceptions. The
 * last test feeds raw legacy flash codes straight to the device's command handler.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using TordaNia;
using Xunit;

namespace PyxiSim.Tests
{
    /// <summary>
    /// The Pyxis Station Door Controller, and the command handling every device inherits.
    /// </summary>
    [Collection("UI")]
    public class PyxisStationDeviceTests
    {
        private static Tuple<DeviceControl, TestConnector> NewDoorController()
        {
            WorkspaceTests.NewSet();
            var device = WorkspaceTests.NewDevice("Pyxis Station Door Controller", 14);
            var connector = new TestConnector();
            Ui.Run(() => device.Connector = connector);
            return Tuple.Create(device, connector);
        }

        private static Button DoorButton(DeviceControl device, int door)
        {
            // The door buttons are private fields named buttonDoor1OpenClosed,
            // buttonDoor2OpenClosed and so on, read by reflection.
            return (Button)typeof(PyxisStationDevice).GetField("buttonDoor" + door + "OpenClosed",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(device);
        }

        [Fact]
        public void OpenDoorOpensTheMaskedDoorsAndClickingOneClosesIt()
        {
            var d = NewDoorController();
            var device = d.Item1;
            var connector = d.Item2;
            Ui.Run(() =>
            {
                // OD takes a door mask: 0x06 sets the bits for doors 2 and 3, and the reply
                // repeats that mask.
                connector.Command("OD", 0x06);
                Assert.Equal(ErrorCode.Success, connector.Replies[0].Item1);
                Assert.Equal((byte)0x06, connector.Replies[0].Item2[0]);

                DoorButton(device, 2).PerformClick();
                Assert.Equal(ExceptionType.DoorClosed, connector.Exceptions.Single().Item1);
                Assert.Equal((byte)2, connector.Exceptions.Single().Item2[0]);

                // ST then shows only door 3 open: 0x06 with door 2's bit 0x02 cleared is 0x04.
                connector.Command("ST");
                Assert.Equal(new object[] { (byte)0x04, (byte)0 }, connector.Replies.Last().Item2);
            });
        }

        [Fact]
        public void FailuresMakeOpenTimeOutAndReopenAClosedDoor()
        {
            var d = NewDoorController();
            var device = d.Item1;
            var connector = d.Item2;
            Ui.Run(() =>
            {
                var failures = Ui.Field<DeviceFailureConditions>(device, "failureConditions");
                // An Open failure makes OD time out with no doors opened and is used up, so the
                // failure type reads None afterwards.
                failures.FailureType = DeviceFailureType.Open;
                connector.Command("OD", 0x01);
                Assert.Equal(ErrorCode.Timeout, connector.Replies[0].Item1);
                Assert.Equal((byte)0, connector.Replies[0].Item2[0]);
                Assert.Equal(DeviceFailureType.None, failures.FailureType);

                // This OD succeeds. With a Close failure set, closing door 1 reports DoorClosed
                // and then, after the 200 ms pump, DoorOpened for door 1 again.
                connector.Command("OD", 0x01);
                failures.FailureType = DeviceFailureType.Close;
                DoorButton(device, 1).PerformClick();
                Ui.Pump(200);
                Assert.Equal(new[] { ExceptionType.DoorClosed, ExceptionType.DoorOpened }, connector.Exceptions.Select(e => e.Item1).ToArray());
                Assert.Equal((byte)1, connector.Exceptions[1].Item2[0]);
                Assert.Equal("Open", DoorButton(device, 1).Text);

                failures.FailureType = DeviceFailureType.NotCommunicating;
                // Setting NotCommunicating alone makes IsCommunicating false.
                Assert.False(device.IsCommunicating);
            });
        }

        [Fact]
        public void DevicesAnswerVersionMemoryAndUnknownCommands()
        {
            var d = NewDoorController();
            var connector = d.Item2;
            Ui.Run(() =>
            {
                connector.Command("VN");
                Assert.Equal(new object[] { (ushort)14, (ushort)0xAAAA, (ushort)0xAAAA }, connector.Replies.Last().Item2);

                var data = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
                // BW takes three address bytes, here 0, 0x00, 0x40, followed by the data; BR at
                // the same address returns those 32 bytes.
                connector.Command("BW", new byte[] { 0, 0x00, 0x40 }.Concat(data).ToArray());
                Assert.Equal(ErrorCode.Success, connector.Replies.Last().Item1);
                connector.Command("BR", 0, 0x00, 0x40);
                Assert.Equal(data, (byte[])connector.Replies.Last().Item2[0]);

                // Unknown codes are answered with InvalidCommand.
                connector.Command("ZQ");
                Assert.Equal(ErrorCode.InvalidCommand, connector.Replies.Last().Item1);
                connector.Command("QS");
                Assert.Equal(ErrorCode.InvalidCommand, connector.Replies.Last().Item1);
            });
        }

        [Fact]
        public void LegacyFlashModeTakesBootloaderCodesUntilTheReboot()
        {
            var d = NewDoorController();
            var device = d.Item1;
            var connector = d.Item2;
            Ui.Run(() =>
            {
                // After FL, VN gets no reply, so only the FL reply is recorded.
                connector.Command("FL");
                Assert.Equal(ErrorCode.Success, connector.Replies.Single().Item1);
                connector.Command("VN");
                Assert.Single(connector.Replies);

                // Legacy flash codes are raw bytes, so they go straight to
                // InvokeDeviceCommandHandler; the write and the reboot each add a Success reply.
                device.InvokeDeviceCommandHandler(new byte[] { (byte)LegacyFlashCommandCodes.DCHPic16WriteWord, 0x00, 0x10, 0x34, 0x12 });
                device.InvokeDeviceCommandHandler(new byte[] { (byte)LegacyFlashCommandCodes.DCHReboot });
                Assert.Equal(new[] { ErrorCode.Success, ErrorCode.Success, ErrorCode.Success }, connector.Replies.Select(r => r.Item1).ToArray());

                // After the reboot, VN is answered again.
                connector.Command("VN");
                Assert.Equal(new object[] { (ushort)14, (ushort)0xAAAA, (ushort)0xAAAA }, connector.Replies.Last().Item2);
            });
        }
    }
}
