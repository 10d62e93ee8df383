/*
 * Exercises the low-speed Push-To-Take door, drawer and flex-track devices through a
 * TestConnector. Each test sends two-letter commands and reads the recorded replies and low-speed
 * exceptions, while LED, button and beeper state is read back from the device's controls. Helpers
 * find flexbars, LEDs and buttons by control order. Flashes samples an LED over about a second to
 * tell steady from flashing, and Beeper renders the beeper to read its colour. All work runs on
 * the UI thread through Ui.Run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TordaNia;
using Xunit;

namespace PyxiSim.Tests
{
    /// <summary>
    /// The low-speed Push-To-Take doors and drawers with their flexbars and beeper.
    /// </summary>
    [Collection("UI")]
    public class PushToTakeLockDeviceTests
    {
        /// <summary>
        /// The expected first element of an LA reply.
        /// </summary>
        private static readonly byte[] LA = { (byte)'L', (byte)'A' };

        private static Tuple<PushToTakeLockDevice, TestConnector> NewDevice(string description, uint deviceID, bool newSet = true)
        {
            // Passing false puts the device in the current set, so two devices can share one set.
            if (newSet)
                ScateboardConnectionTests.NewScateboardSet();
            var device = (PushToTakeLockDevice)WorkspaceTests.NewDevice(description, deviceID);
            var connector = new TestConnector();
            Ui.Run(() => device.Connector = connector);
            return Tuple.Create(device, connector);
        }

        private static Flexbar[] Flexbars(Control device)
        {
            // Flexbars come back in the FlexbarSet's control order, which the indexes in the tests
            // rely on.
            return WorkspaceTests.Find<FlexbarSet>(device, f => true).Controls.OfType<Flexbar>().ToArray();
        }

        private static RadioButton LED(Control device, int flexbar, int led)
        {
            return Flexbars(device)[flexbar].Controls.OfType<RadioButton>().ElementAt(led);
        }

        /// <summary>Whether the LED was seen on and off while the window ran for a second.</summary>
        private static bool Flashes(RadioButton led)
        {
            var seen = new HashSet<bool>();
            // Sixteen samples 60 ms apart cover about 960 ms; a steady LED yields one value, so
            // only an LED seen both on and off counts as flashing.
            for (int i = 0; i < 16; i++)
            {
                Ui.Pump(60);
                seen.Add(led.Checked);
            }
            return seen.Count == 2;
        }

        private static Color Beeper(Control device)
        {
            var beeper = WorkspaceTests.Find<AudibleEnunciatorControl>(device, c => true);
            using (var bitmap = new Bitmap(beeper.Width, beeper.Height))
            {
                beeper.DrawToBitmap(bitmap, new Rectangle(Point.Empty, beeper.Size));
                // The pixel at (8, 8) of the rendered control is taken as the beeper's colour.
                return bitmap.GetPixel(8, 8);
            }
        }

        [Fact]
        public void DoorReportsVersionAndLatchAndSendsLAWhenOpenedClosedOrCoupled()
        {
            var d = NewDevice("Low Speed Regular Door", 7);
            var device = d.Item1;
            var connector = d.Item2;
            Ui.Run(() =>
            {
                connector.Command("VN");
                // VN's first reply element is the bytes V, N, 0xFF, 0x80, 0x13; the last byte is
                // checked again after the first click.
                Assert.Equal(new byte[] { (byte)'V', (byte)'N', 0xFF, 0x80, 0x13 }, connector.Replies.Last().Item2[0]);
                connector.Command("LA");
                Assert.Equal(new object[] { LA, new byte[] { 0, 0, 0, 0 } }, connector.Replies.Last().Item2);
                var button = WorkspaceTests.Find<Button>(device, b => b.Text == "Closed");
                // The Closed button starts disabled, and LE 0x80 enables it while lighting the
                // LED.
                Assert.False(button.Enabled);

                connector.Command("LE", 0x80);
                Assert.Equal((byte)0xFF, connector.Replies.Last().Item2[0]);
                Assert.True(button.Enabled);
                Assert.True(WorkspaceTests.Find<RadioButton>(device, r => r.Text == "LED").Checked);
                connector.Command("LA");
                // After LE, the LA reply's second element reads 0x03 instead of zeros.
                Assert.Equal(new byte[] { 0x03, 0, 0, 0 }, connector.Replies.Last().Item2[1]);

                // Each click or coupled signal sends LA as a low-speed exception: 0x07 after the
                // first click, 0x05 for the coupled signal, 0x01 after the second click, three in
                // all.
                button.PerformClick();
                Assert.Equal("LA", connector.LowSpeedExceptions.Last().Item1);
                Assert.Equal(new byte[] { 0x07, 0, 0, 0 }, connector.LowSpeedExceptions.Last().Item2[0]);
                connector.Command("VN");
                // After the click, VN's last byte reads 0x53, which is 0x13 with bit 0x40 added.
                Assert.Equal((byte)0x53, ((byte[])connector.Replies.Last().Item2[0])[4]);
                // The coupled-door menu item is a private field, reached by reflection.
                var coupled = (ToolStripMenuItem)typeof(PushToTakeLockDevice).GetField("toolStripMenuItemSendCoupledDoorSignal",
                    BindingFlags.NonPublic | BindingFlags.Instance).GetValue(device);
                coupled.PerformClick();
                Assert.Equal(new byte[] { 0x05, 0, 0, 0 }, connector.LowSpeedExceptions.Last().Item2[0]);

                button.PerformClick();
                Assert.Equal(new byte[] { 0x01, 0, 0, 0 }, connector.LowSpeedExceptions.Last().Item2[0]);
                Assert.Equal(3, connector.LowSpeedExceptions.Count);
            });
        }

        [Fact]
        public void LatchEnableLEDSetAndLEDControlLightTheFlexbarLEDsOnOrFlashing()
        {
            var d = NewDevice("Low Speed Flex-track", 9);
            var device = d.Item1;
            var connector = d.Item2;
            Ui.Run(() =>
            {
                // LEDs are indexed by the flexbar's radio buttons, so (0, 0) and (3, 14) are the
                // first LED of the first flexbar and the fifteenth LED of the fourth.
                connector.Command("LE", 0xC0);
                Assert.True(LED(device, 0, 0).Checked && LED(device, 3, 14).Checked);
                // LE 0x20 makes the LED flash, and 0x60 leaves it neither flashing nor lit.
                connector.Command("LE", 0x20);
                Assert.True(Flashes(LED(device, 1, 6)));
                connector.Command("LE", 0x60);
                Assert.False(Flashes(LED(device, 1, 6)) || LED(device, 1, 6).Checked);

                // LS gives a reply with no arguments; 0x32 lights LED 2 of flexbar 3 and leaves
                // its LED 0 off.
                connector.Command("LS", 0x32);
                Assert.Null(connector.Replies.Last().Item2);
                Assert.True(LED(device, 3, 2).Checked);
                Assert.False(LED(device, 3, 0).Checked);
                // The 16-byte LC turns that LED off, sets flexbar 0 LED 0 flashing and lights its
                // LED 2.
                connector.Command("LC", 0x05, 0, 0, 0, 0, 0, 0, 0, 0x01, 0, 0, 0, 0, 0, 0, 0);
                Assert.False(LED(device, 3, 2).Checked);
                Assert.True(Flashes(LED(device, 0, 0)));
                Assert.True(LED(device, 0, 2).Checked);
            });
        }

        [Fact]
        public void ButtonControlDisablesABinsButtonsUntilItEnablesThem()
        {
            var d = NewDevice("Low Speed Flex-track", 9);
            var device = d.Item1;
            var connector = d.Item2;
            Ui.Run(() =>
            {
                var buttons = Flexbars(device)[1].Controls.OfType<FlexbarButton>().ToArray();
                // BC 0x0A is acknowledged with 0xFF and leaves buttons 3 and 6 of flexbar 1
                // enabled and 4 and 5 disabled.
                connector.Command("BC", 0x0A);
                Assert.Equal((byte)0xFF, connector.Replies.Last().Item2[0]);
                Assert.Equal(new[] { true, false, false, true }, buttons.Skip(3).Take(4).Select(b => b.Enabled));

                // Under Mono a modal dialog disables and enables the main window.
                Ui.Form.Enabled = false;
                Ui.Form.Enabled = true;
                // The disabled button must stay disabled after the form is enabled again.
                Assert.False(buttons[4].Enabled);

                connector.Command("BC", 0x8A);
                Assert.True(buttons[4].Enabled && buttons[5].Enabled);
            });
        }

        [Fact]
        public void SystemEnunciatorsSwitchTheBeeperAndFlexbarButtonsSendBPAndBeepOrSoundTheAlarm()
        {
            var door = NewDevice("Low Speed No-Latch Door", 4);
            // The drawer joins the door's set instead of getting a new one.
            var drawer = NewDevice("Low Speed Drawer", 5, false);
            Ui.Run(() =>
            {
                // SE 0x02 turns the beeper orange; SE 0x20 then lights the LED and returns the
                // beeper to dim gray.
                door.Item2.Command("SE", 0x02);
                Assert.Equal(ErrorCode.Success, door.Item2.Replies.Last().Item1);
                Assert.Equal(Color.Orange.ToArgb(), Beeper(door.Item1).ToArgb());
                door.Item2.Command("SE", 0x20);
                Assert.True(WorkspaceTests.Find<RadioButton>(door.Item1, r => r.Text == "LED").Checked);
                Assert.Equal(Color.DimGray.ToArgb(), Beeper(door.Item1).ToArgb());

                // Pressing a flexbar button sends exactly one BP exception and sounds the beeper.
                // Door flexbar 1 button 1 sends 17 and turns it orange; drawer flexbar 0 button 3
                // sends 3 and turns it red. Both values fit 16 × flexbar + button.
                Flexbars(door.Item1)[1].Controls.OfType<FlexbarButton>().ElementAt(1).PerformClick();
                Assert.Equal("BP", door.Item2.LowSpeedExceptions.Single().Item1);
                Assert.Equal((byte)17, door.Item2.LowSpeedExceptions.Single().Item2[0]);
                Assert.Equal(Color.Orange.ToArgb(), Beeper(door.Item1).ToArgb());
                Flexbars(drawer.Item1)[0].Controls.OfType<FlexbarButton>().ElementAt(3).PerformClick();
                Assert.Equal((byte)3, drawer.Item2.LowSpeedExceptions.Single().Item2[0]);
                Assert.Equal(Color.Red.ToArgb(), Beeper(drawer.Item1).ToArgb());
            });
        }
    }
}
