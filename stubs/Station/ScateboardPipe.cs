// Pipe mode of the stand-in station: it plays the station-side USB Scateboard driver, which opens the
// simulator's named pipe and exchanges Scateboard packets with it. A packet is a 16-byte header
// (byte count, packet type, packet ID little-endian, device ID big-endian, timeout big-endian, error
// code, major device type, 1, 0) and up to 48 message bytes. It lists the devices, sends the commands
// typed on its input, one a line, and prints replies, asynchronous messages and device changes:
//
//     <deviceId> <two-letter command> [hex bytes]      e.g.  0x80000002 LE 80
//     list                                             lists the devices again
//
// Device IDs are those the list shows (low-speed devices carry the mask 0x80000000).
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;

namespace Station
{
    internal static class ScateboardPipe
    {
        private const byte GetFirstDevice = 0x03, FirstDevice = 0x04, GetNextDevice = 0x05, NextDevice = 0x06,
            CommandToDevice = 0x07, CommandResponse = 0x08, AsyncMessage = 0x09, NewDevice = 0x0C, DeviceRemoved = 0x0D;
        private const uint LowSpeedIDMask = 0x80000000;
        private const int HeaderSize = 16;

        private static NamedPipeClientStream pipe;
        private static readonly object writeLock = new object();
        private static uint packetID;

        public static int Run(string pipeName)
        {
            new Thread(() => Connect(pipeName)) { IsBackground = true }.Start();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                    continue;
                try
                {
                    if (line.Trim() == "list")
                        Send(GetFirstDevice, 0, new byte[0]);
                    else
                        SendCommand(line);
                }
                catch (Exception e)
                {
                    Console.WriteLine("station: {0}", e.Message);
                }
            }
            return 0;
        }

        private static void Connect(string pipeName)
        {
            while (true)
            {
                Console.WriteLine("station: waiting for the simulator on pipe {0}", pipeName);
                var client = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut);
                while (!client.IsConnected)
                {
                    try { client.Connect(1000); }
                    catch (Exception) { Thread.Sleep(500); }
                }
                Console.WriteLine("station: connected to the simulator");
                pipe = client;
                Send(GetFirstDevice, 0, new byte[0]);
                try
                {
                    byte[] packet;
                    while ((packet = Receive(client)) != null)
                        Print(packet);
                }
                catch (IOException)
                {
                }
                pipe = null;
                client.Dispose();
                Console.WriteLine("station: simulator disconnected");
                // The simulator closes its end of the pipe before it stops listening on it.
                Thread.Sleep(1000);
            }
        }

        private static byte[] Receive(Stream stream)
        {
            int count = stream.ReadByte();
            if (count < HeaderSize)
                return null;
            var packet = new byte[count];
            packet[0] = (byte)count;
            for (int offset = 1, n; offset < count; offset += n)
            {
                if ((n = stream.Read(packet, offset, count - offset)) <= 0)
                    return null;
            }
            return packet;
        }

        private static void SendCommand(string line)
        {
            var words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length < 2 || words[1].Length != 2)
                throw new FormatException("usage: <deviceId> <two-letter command> [hex bytes]   or   list");
            uint deviceID = words[0].StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? Convert.ToUInt32(words[0].Substring(2), 16)
                : uint.Parse(words[0]);
            var hex = string.Concat(words.Skip(2));
            if (hex.Length % 2 != 0)
                throw new FormatException("hex bytes come in pairs of digits");
            var message = Encoding.ASCII.GetBytes(words[1].ToUpperInvariant())
                .Concat(Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16))).ToArray();
            uint id = Send(CommandToDevice, deviceID, message);
            Console.WriteLine("command device={0} packet={1} {2} {3}", Device(deviceID), id, words[1].ToUpperInvariant(), Hex(message.Skip(2)));
        }

        private static uint Send(byte type, uint deviceID, byte[] message)
        {
            var p = pipe;
            if (p == null)
                throw new InvalidOperationException("the simulator is not connected");
            var packet = new byte[HeaderSize + message.Length];
            packet[0] = (byte)packet.Length;
            packet[1] = type;
            uint id;
            lock (writeLock)
            {
                id = ++packetID;
                BitConverter.GetBytes(id).CopyTo(packet, 2);
                BitConverter.GetBytes(deviceID).Reverse().ToArray().CopyTo(packet, 6);
                packet[14] = 1;
                message.CopyTo(packet, HeaderSize);
                p.Write(packet, 0, packet.Length);
                p.Flush();
            }
            return id;
        }

        private static void Print(byte[] packet)
        {
            byte type = packet[1];
            uint id = BitConverter.ToUInt32(packet, 2);
            uint deviceID = BitConverter.ToUInt32(packet.Skip(6).Take(4).Reverse().ToArray(), 0);
            byte error = packet[12], deviceType = packet[13];
            var message = packet.Skip(HeaderSize).ToArray();
            switch (type)
            {
                case FirstDevice:
                case NextDevice:
                    if (error != 0)
                    {
                        Console.WriteLine("devices: end of list");
                        break;
                    }
                    Console.WriteLine("device  device={0} type={1}", Device(deviceID), deviceType);
                    Send(GetNextDevice, 0, new byte[0]);
                    break;
                case CommandResponse:
                    Console.WriteLine("reply   device={0} packet={1} code={2} bytes={3}", Device(deviceID), id, error, Hex(message));
                    break;
                case AsyncMessage:
                    if ((deviceID & LowSpeedIDMask) != 0 && message.Length >= 2)
                    {
                        Console.WriteLine("async   device={0} {1} bytes={2}", Device(deviceID), Encoding.ASCII.GetString(message, 0, 2), Hex(message.Skip(2)));
                        break;
                    }
                    ushort code = message.Length >= 2 ? BitConverter.ToUInt16(message, 0) : (ushort)0;
                    string name;
                    if (!Program.EventNames.TryGetValue(code, out name))
                        name = "";
                    Console.WriteLine("async   device={0} exception=0x{1:X} {2} bytes={3}", Device(deviceID), code, name, Hex(message.Skip(2)));
                    break;
                case NewDevice:
                    Console.WriteLine("added   device={0} type={1}", Device(deviceID), deviceType);
                    break;
                case DeviceRemoved:
                    Console.WriteLine("removed device={0} type={1}", Device(deviceID), deviceType);
                    break;
                default:
                    Console.WriteLine("packet  type=0x{0:X2} device={1} packet={2} code={3} bytes={4}", type, Device(deviceID), id, error, Hex(message));
                    break;
            }
        }

        private static string Device(uint deviceID)
        {
            return (deviceID & LowSpeedIDMask) != 0 ? "0x" + deviceID.ToString("X8") : deviceID.ToString();
        }

        private static string Hex(System.Collections.Generic.IEnumerable<byte> bytes)
        {
            return string.Join(" ", bytes.Select(b => b.ToString("X2")));
        }
    }
}
