/*
 * Connects device code to a ScateboardConnection. Incoming command packets are raised as
 * CommandMessageReceived events, and replies are sent back tied to the packet being handled.
 * ScateboardPacket defines the wire form: a 16-byte header followed by at most 48 message bytes.
 * DeviceID and TimeoutMsec pass through Utils.Swap, while PacketID is written as read.
 * DeviceCommandDispatchEntry pairs a command string with a handler method name.
 */
using System;

namespace TordaNia
{
	public class ScateboardDeviceConnector : IDeviceConnector
	{
		private readonly ScateboardConnection	Connection;
		/// <summary>
		/// This is non-null only while SendCommandToDevice is raising its event, and
		/// SendCommandReply depends on it to address the response.
		/// </summary>
		private ScateboardPacket				CurrentCommandPacket;

		public ConnectorProperties ConnectorProperties { get; set; }

		public ScateboardDeviceConnector(ScateboardConnection connection)
		{
			Connection = connection;
			ConnectorProperties = new ConnectorProperties(0, 0);
		}

		public event EventHandler<DeviceCommandMessageReceivedEventArgs> CommandMessageReceived;

		/// <summary>
		/// dispatches a command packet to the receiving CommandMessageReceived event, which
		/// should have a handler that calls SendCommandReply before it returns: the packet is the
		/// current command packet only while the event runs.
		/// 
		/// returns true if the command could be dispatched (because no other command is being handled),
		/// otherwise false.
		/// </summary>
		public bool SendCommandToDevice(ScateboardPacket packet)
		{
			// A call made from inside a handler, while another command is current, is refused
			// here.
			if (CurrentCommandPacket != null) return false;
			CurrentCommandPacket = packet;
			// A local copy keeps a handler that unsubscribes between the null check and the call
			// from nulling the delegate.
			var commandMessageReceived = CommandMessageReceived;
			if (commandMessageReceived != null) 
			{ 
				commandMessageReceived(this, new DeviceCommandMessageReceivedEventArgs(packet.Message));
			}
            CurrentCommandPacket = null;
			return true;
		}

		public void SendCommandReply(ErrorCode errorCode, params object[] replyParams)
		{
			// A reply attempted outside a command dispatch throws instead of sending an
			// unaddressed response.
			if (CurrentCommandPacket == null) { throw new InvalidOperationException("There is no current command packet"); }
			Connection.SendCommandResponse(CurrentCommandPacket, errorCode, replyParams);
		}

		public void SendException(uint deviceID, ExceptionType exceptionType, params object[] exceptionParams)
		{
			Connection.SendException(deviceID, exceptionType, exceptionParams);
		}

		public void SendLowSpeedException(uint deviceID, string exceptionCode, object[] exceptionParams)
		{
			Connection.SendLowSpeedException(deviceID, exceptionCode, exceptionParams);
		}
	}

	public struct DeviceCommandDispatchEntry
	{
		public string command;
		public string handlerMethod;

		public DeviceCommandDispatchEntry(string command, string method)
		{
			this.command = command;
			this.handlerMethod = method;
		}
	}

	public class ScateboardPacket
	{
		/// <summary>Maximum Packet Size</summary>
		public const int MaxSize = 0x40;
		/// <summary>Size of Scateboard Protocol Header</summary>
		public const int HeaderSize = 0x10;
		/// <summary>Maximum Size of Message contents</summary>
		public const int MaxMessageSize = MaxSize - HeaderSize;

		public byte ByteCount;
		public byte PacketType;
		public UInt32 PacketID;
		public UInt32 DeviceID;
		public UInt16 TimeoutMsec;
		public byte ErrorCode;
		public byte TypeMajor;
		public byte[] Message;

		public ScateboardPacket()
		{
			ByteCount = HeaderSize;
		}

		public ScateboardPacket(byte[] packetBytes)
		{
			// Reads the header in this order: count, type, a 4-byte PacketID, a swapped 4-byte
			// DeviceID, a swapped 2-byte timeout, the error code and TypeMajor. Two reserved bytes
			// follow, making 16 bytes in all.
			System.IO.BinaryReader br = new System.IO.BinaryReader(new System.IO.MemoryStream(packetBytes));
			ByteCount = br.ReadByte();
			PacketType = br.ReadByte();
			PacketID = br.ReadUInt32();
			DeviceID = Utils.Swap(br.ReadUInt32());
			TimeoutMsec = Utils.Swap(br.ReadUInt16());
			ErrorCode = br.ReadByte();
			TypeMajor = br.ReadByte();
			br.ReadBytes(2);
			// The message length is derived from the header, so a ByteCount of 24 yields 8 message
			// bytes.
			Message = br.ReadBytes(ByteCount - HeaderSize);
		}

		public void SetMessage(object[] values)
		{
			System.IO.MemoryStream ms = new System.IO.MemoryStream();
			System.IO.BinaryWriter bw = new System.IO.BinaryWriter(ms);
			foreach (var val in values)
			{
				// Reflection picks the BinaryWriter.Write overload that matches each value's
				// runtime type. A uint writes 4 bytes and a byte writes 1.
				bw.GetType().InvokeMember("Write",
					System.Reflection.BindingFlags.Instance
					| System.Reflection.BindingFlags.Public
					| System.Reflection.BindingFlags.InvokeMethod
					, null, bw, new object[] { val });
			}
			// Trimming the capacity to the length makes GetBuffer return exactly the written
			// bytes. For example, two uints give an 8-byte Message and a ByteCount of 24.
			ms.Capacity = (int)ms.Length;
			Message = ms.GetBuffer();
			ByteCount = (byte)(HeaderSize + Message.Length);
		}

		public byte[] GetBytes()
		{
			// ByteCount is recomputed here so the header always matches the current Message.
			ByteCount = (byte)(HeaderSize + (Message != null ? Message.Length : 0));
			System.IO.MemoryStream ms = new System.IO.MemoryStream(ByteCount);
			System.IO.BinaryWriter bw = new System.IO.BinaryWriter(ms);
			bw.Write(ByteCount);
			bw.Write(PacketType);
			bw.Write(PacketID);
			bw.Write(Utils.Swap(DeviceID));
			bw.Write(Utils.Swap(TimeoutMsec));
			bw.Write(ErrorCode);
			bw.Write(TypeMajor);
			// These two reserved bytes are written as 1 and 0, and the parsing constructor skips
			// them.
			bw.Write((byte)1);
			bw.Write((byte)0);
			if (Message != null)
			{
				bw.Write(Message);
			}
			// The stream was created with capacity ByteCount and exactly that many bytes are
			// written, so the buffer holds just the packet.
			return ms.GetBuffer();
		}
	}
}
