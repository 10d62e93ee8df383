// Stand-in for the station software, which cannot be had here. It plays the station's end of the
// PCCP link that the simulator's cabinet controller dials: it listens on 127.0.0.1, prints every
// frame it receives, decoded, and sends the device commands typed on its input, one a line:
//
//     <deviceId> <two-letter command> [hex bytes]      e.g.  0 GC 01    or    1 OD 05
//
// Device 0 is the cabinet controller. Commands are numbered by the station.
// With --pipe [name] it plays the USB Scateboard driver instead (ScateboardPipe.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BraraZo.Dispensing.DeviceManagement.DeviceCommunication;

namespace Station
{
    internal class StationHandler : PccpHandlerBase
    {
        public StationHandler(PccpChannel channel) : base(channel) { }
    }

    internal static class Program
    {
        internal static readonly Dictionary<ushort, string> EventNames = new Dictionary<ushort, string>
        {
            { 0x00, "DeviceOpened" }, { 0x01, "DeviceClosed" }, { 0x02, "PastNotifyPosition" },
            { 0x03, "CubieLidOpened" }, { 0x04, "CubieLidClosed" }, { 0x05, "CubieInserted" },
            { 0x06, "CubieRemoved" }, { 0x09, "DeviceUnlocked" }, { 0x0A, "DeviceLocked" },
            { 0x0F, "CarouselHome" }, { 0x10, "CarouselNotch" }, { 0x11, "CarouselDone" }, { 0x13, "MiniDrawerDone" },
            { 0x14, "MiniDrawerAtTarget" }, { 0x15, "MiniDrawerTimeoutError" }, { 0x16, "MiniDrawerSpeedError" },
            { 0x17, "MiniDrawerSolenoidError" }, { 0x18, "MiniDrawerTrayOpened" }, { 0x19, "MiniDrawerTrayPressed" },
            { 0x1A, "MiniDrawerDiagnostics" }, { 0x23, "JITrBUDButtonPress" },
            { 0x2D, "ReturnBinException" }, { 0x2E, "CabinetDoorOpened" }, { 0x2F, "CabinetDoorClosed" },
            { 0x3C, "TagScanStartStop" }, { 0x3E, "TagAdded" }, { 0x3F, "TagRemoved" },
            { 0x1D, "DoorOpened" }, { 0x1E, "DoorClosed" }, { 0x21, "TemperatureReport" },
            { 0x29, "IncomingData" }, { 0x40, "CommandCompleted" }, { 0x100, "CabinetControllerInformation" },
            { 0x2A, "CubieIIModuleControllerReadyAfterReset" }, { 0x41, "LatchClosedAfterLidOpened" },
            { 0x42, "LidLockingPinRetracted" }, { 0x4F, "ReadFileDataUpload" },
            { 0x102, "StartOfDay" }, { 0x110, "DeviceAdded" }, { 0x111, "DeviceDisconnected" }
        };

        private static StationHandler handler;
        private static byte messageNumber;

        private static int Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "--pipe")
                return ScateboardPipe.Run(args.Length > 1 ? args[1] : "PyxiSim");
            int port = args.Length > 0 ? int.Parse(args[0]) : 4321;
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("station: listening on 127.0.0.1:{0}", port);
            new Thread(() => Accept(listener)) { IsBackground = true }.Start();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                    continue;
                try
                {
                    SendCommand(line);
                }
                catch (Exception e)
                {
                    Console.WriteLine("station: {0}", e.Message);
                }
            }
            return 0;
        }

        private static void Accept(TcpListener listener)
        {
            while (true)
            {
                var client = listener.AcceptTcpClient();
                Console.WriteLine("station: cabinet controller connected from {0}", client.Client.RemoteEndPoint);
                var h = new StationHandler(new PccpChannel(client.GetStream(), DateTime.Now));
                h.CdmpMessagesReceived += (s, e) => { foreach (var unit in e.Messages) Print(unit); };
                h.Closed += (s, e) => Console.WriteLine("station: cabinet controller disconnected");
                handler = h;
                h.Start();
            }
        }

        private static void SendCommand(string line)
        {
            var words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length < 2 || words[1].Length != 2)
                throw new FormatException("usage: <deviceId> <two-letter command> [hex bytes]");
            if (handler == null)
                throw new InvalidOperationException("no cabinet controller is connected");
            ulong deviceID = words[0].StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? ulong.Parse(words[0].Substring(2), NumberStyles.HexNumber)
                : ulong.Parse(words[0]);
            var hex = string.Concat(words.Skip(2));
            if (hex.Length % 2 != 0)
                throw new FormatException("hex bytes come in pairs of digits");
            var unit = new CdmpDataUnit
            {
                MessageNumber = ++messageNumber,
                MessageCode = BitConverter.ToUInt16(Encoding.ASCII.GetBytes(words[1].ToUpperInvariant()), 0),
                Arguments = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray()
            };
            unit.Header.MessageType = CdmpMessageType.Command;
            unit.Header.BusType = deviceID == 0 ? CdmpBusType.Cc : CdmpBusType.PyxiBus;
            unit.Header.DeviceID = new UInt40(deviceID);
            handler.Send(unit);
            Console.WriteLine("command device={0} number={1} {2} {3}", deviceID, unit.MessageNumber, words[1].ToUpperInvariant(), Hex(unit.Arguments));
        }

        private static void Print(CdmpDataUnit unit)
        {
            var id = (ulong)unit.Header.DeviceID;
            var device = id > 0xFFFF ? id + " (0x" + id.ToString("X") + ")" : id.ToString();
            switch (unit.Header.MessageType)
            {
                case CdmpMessageType.Heartbeat:
                    var echo = new CdmpDataUnit();
                    echo.Header.MessageType = CdmpMessageType.Heartbeat;
                    handler.Send(echo);
                    break;
                case CdmpMessageType.Reply:
                    Console.WriteLine("reply   device={0} number={1} code={2} bytes={3}", device, unit.MessageNumber, unit.MessageCode, Hex(unit.Arguments));
                    if (unit.Arguments.Length >= 2 && (unit.Arguments.Length - 2) % 22 == 0 && unit.Arguments[1] == (unit.Arguments.Length - 2) / 22 && unit.Arguments[1] > 0)
                        PrintConfiguration(unit.Arguments);
                    break;
                case CdmpMessageType.Event:
                    string name;
                    if (unit.Header.BusType == CdmpBusType.LowSpeed)
                        name = Encoding.ASCII.GetString(BitConverter.GetBytes(unit.MessageCode));
                    else if (!EventNames.TryGetValue(unit.MessageCode, out name))
                        name = "0x" + unit.MessageCode.ToString("X");
                    Console.WriteLine("event   device={0} number={1} code=0x{2:X} {3} bytes={4}", device, unit.MessageNumber, unit.MessageCode, name, Hex(unit.Arguments));
                    break;
                default:
                    Console.WriteLine("{0} device={1} code=0x{2:X} bytes={3}", unit.Header.MessageType, device, unit.MessageCode, Hex(unit.Arguments));
                    break;
            }
        }

        /// <summary>A GC reply: More, count, then 22-byte device entries.</summary>
        private static void PrintConfiguration(byte[] bytes)
        {
            Console.WriteLine("        more={0}", bytes[0] != 0);
            for (int i = 0; i < bytes[1]; i++)
            {
                int offset = 2 + 22 * i;
                Console.WriteLine("        bus={0} device={1} type={2} port={3} position={4}",
                    (CdmpBusType)bytes[offset], (ulong)UInt40.FromByteArray(bytes, offset + 1), BitConverter.ToUInt16(bytes, offset + 6), bytes[offset + 8], bytes[offset + 9]);
            }
        }

        private static string Hex(byte[] bytes)
        {
            return string.Join(" ", bytes.Select(b => b.ToString("X2")));
        }
    }
}
