/*
 * Emulates a cabinet controller over TCP: it resolves the configured host, connects on a
 * thread-pool thread, and wraps the stream in a PccpServerHandler whose events drive the rest of
 * the class. After a connection, BeginReceiving announces the controller and, unless in limp mode,
 * sends a start-of-day event. Incoming commands addressed to the controller are answered here
 * (configuration, status, control options, legacy flash queries, statistics); the rest are
 * forwarded to the simulated device they address. Device attach and detach, and replies from
 * simulated devices, go back to the host as events and replies through the same handler. The class
 * is a process-wide singleton whose settings, including the serial number that becomes the
 * controller's address, survive serialization.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using BraraZo.Dispensing.DeviceManagement.DeviceCommunication;
using BraraZo.Dispensing.DeviceManagement.DeviceMessages;
using BraraZo.Dispensing.DeviceManagement.DeviceMessages.CabinetController;
using BraraZo.Dispensing.DeviceManagement.DeviceMessages.Shared;

namespace TordaNia
{
	/// <summary>
	/// Serialized through ISerializable: only host, port, serial number and emulation type are
	/// written, and the deserialization constructor rebuilds everything else through the private
	/// constructor.
	/// </summary>
	[Serializable]
	public class PccpConnection : Connection, ISerializable
	{
		#region Constants

		/// <summary>
		/// Control-option commands must carry the option code in byte 0 and at least one more byte;
		/// shorter arguments get InvalidCommand.
		/// </summary>
		private const byte ControlOptionCodeMinimumLength = 2;
		/// <summary>
		/// Legacy flash mode arguments are exactly two bytes, and the enable flag at offset 1 must
		/// be 0 or 1.
		/// </summary>
		private const byte EnableLegacyFlashModeCommandControlByteOffset = 1;
		private const byte DisableLegacyFlashMode = 0;
		private const byte EnableLegacyFlashMode = 1;
		private const byte EnableLegacyFlashModeCommandLength = 2;
		private const int ResetTimerTimeout = 2000;

		#endregion

		#region Properties

	    /// <summary>
	    /// While set, only control-option commands are answered, and the information event reports
	    /// DeviceMode.Exception with LimpModeReason.
	    /// </summary>
	    private bool InLimpMode { get; set; }
	    private LimpModeReasonFlags LimpModeReason { get; set; }
		/// <summary>
		/// Number of further connections that still start in limp mode; zero leaves limp mode in
		/// place with no countdown.
		/// </summary>
		private int LimpModeTestCycles { get; set; }

		public override List<DeviceBusType> SupportedBusTypes
		{
			// Builds a new list on each read, so callers can change it without affecting this
			// connection.
			get { return new List<DeviceBusType>{DeviceBusType.MedCart, DeviceBusType.PyxiBus}; }
		}

		/// <summary>
		/// Address used as the DeviceID of controller events and replies; it stays 0 until the
		/// first information event has been sent and then takes the serial number.
		/// </summary>
		[NonSerialized]
		private UInt40 _cabinetControllerAddress = 0;

		public UInt40 CabinetControllerSerialNumber
		{
			get { return _cabinetControllerSerialNumber; }
			// Releases the old number and reserves the new one with SerialNumberManager, then
			// mirrors it into the settings, so settingsControl must already be a
			// PccpConnectionSettings before the first assignment.
			set
			{
                SerialNumberManager.FreeSerialNumber(_cabinetControllerSerialNumber);
				_cabinetControllerSerialNumber = value;
                SerialNumberManager.AllocateSerialNumber(_cabinetControllerSerialNumber);

				((PccpConnectionSettings)settingsControl).SerialNumber = value;
			}
		}

		/// <summary>
		/// Adds a non-negative random int to a fixed base and asks SerialNumberManager for the next
		/// free number from there up to UInt40.MaxValue; with allocate true the number is also
		/// reserved.
		/// </summary>
		public static UInt40 GetRandomSerialNumber(bool allocate = false)
		{
			uint randomOffset = (uint)(new Random()).Next();
			return SerialNumberManager.GetNextAvailableSerialNumber((UInt40)(0xff00000000 + randomOffset), UInt40.MaxValue, allocate);
		}
		#endregion

		#region State Accessors

		public override ConnectionState State
		{
			get
			{
				// A live handler means connected; otherwise a pending connect timer from the base
				// class means an attempt is still in progress.
				if (ServerHandler != null)
					return ConnectionState.Connected;

				return connectTimer == null ? ConnectionState.Disconnected : ConnectionState.Connecting;
			}
		}

		#endregion

        #region Status files
        /// <summary>
        /// The cabinet controller and power subsystem files are read again on each matching status
        /// request, so edits to them show up in the next reply without reconnecting.
        /// </summary>
        static readonly string CcStatusFilename = Path.Combine(PyxiSimForm.UserFilePath, "CabinetControllerStatus.xml");
        static readonly string PssStatusFilename = Path.Combine(PyxiSimForm.UserFilePath, "PowerSubsystemStatus.xml");
        static readonly string MibStatusFilename = Path.Combine(PyxiSimForm.UserFilePath, "MainInterfaceBoardStatus.xml");
		#endregion

		#region Singleton

		private static PccpConnection instance;

		/// <summary>
		/// Created lazily on first access; OnDeserialization replaces it with a deserialized
		/// connection.
		/// </summary>
		public static PccpConnection Instance { get { return instance ?? (instance = new PccpConnection()); } }

		private PccpConnection() // for Singleton, can't be called from outside class
        {
			// Must come before the serial number assignment, because that setter writes into these
			// settings.
			settingsControl = new PccpConnectionSettings();
			CabinetControllerSerialNumber = GetRandomSerialNumber(true);
			type = ConnectionType.Pccp;
		}

		/// <summary>
		/// Chains to the private constructor for defaults and a fresh random serial number, then
		/// overwrites them with the stored values.
		/// </summary>
		public PccpConnection(SerializationInfo info, StreamingContext context)
			: this() // The private one
		{
			var settings = (PccpConnectionSettings)settingsControl;
			settings.Host = (string)info.GetValue("Host", typeof(string));
			settings.Port = (int)info.GetValue("Port", typeof(int));
			// Streams without SerialNumber or CabinetEmulationType end up in the catch, which
			// derives the emulation type from LegacyBusTranslator: true gives CabinetAdapter,
			// false gives Main. If SerialNumber was the missing entry, the random number from the
			// private constructor is kept.
			try
			{
				CabinetControllerSerialNumber = (ulong)info.GetValue("SerialNumber", typeof(ulong));
				settings.CabinetEmulationType = (CabinetEmulationType)info.GetValue("CabinetEmulationType", typeof(CabinetEmulationType));
			}
			catch (SerializationException)
			{
				bool legacyBusTranslator = (bool)info.GetValue("LegacyBusTranslator", typeof(bool));
				settings.CabinetEmulationType = legacyBusTranslator ? CabinetEmulationType.CabinetAdapter : CabinetEmulationType.Main;
			}
		}

		/// <summary>
		/// Writes the same four entries the deserialization constructor reads first, so a round
		/// trip through this method never takes the LegacyBusTranslator path.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			var settings = (PccpConnectionSettings)settingsControl;
			info.AddValue("Host", settings.Host);
			info.AddValue("Port", settings.Port);
			info.AddValue("SerialNumber", (ulong)CabinetControllerSerialNumber);
			info.AddValue("CabinetEmulationType", settings.CabinetEmulationType);
		}

		#endregion

		#region Transport layer management

		/// <summary>
		/// Cursor into DeviceSet.Current.Devices, kept between GetConfiguration calls so that a
		/// device list too large for one reply is sent over several.
		/// </summary>
		private IDictionaryEnumerator deviceEnumerator;
		[NonSerialized]
		private IPEndPoint ipeServer;
		[NonSerialized]
		private PccpServerHandler ServerHandler;
		private UInt40 _cabinetControllerSerialNumber;
		private int dc;

		/// <summary>
		/// Sends the information event to the current address, which is 0 on the first call, and
		/// only then switches the address to the serial number, so later replies and events carry
		/// the serial number.
		/// </summary>
		private void SendCabinetControllerInfo()
		{
			var settings = (PccpConnectionSettings)settingsControl;
			var ccInfo = new CabinetControllerInformationDeviceStructure
			                  {
			                  	DeviceType = PccpHandlerBase.CabinetControllerDeviceType,
			                  	DeviceID = CabinetControllerSerialNumber,
			                  	MACAddress = new PhysicalAddress(new byte[]{0xaa, 0xbb, 0xcc, 0xdd, 0xee, 0xff})
			                  };
			// RX7 is the default board; CabinetAdapter emulation reports RX3 and PyxisMini reports
			// Mini100.
			InterfaceBoardType interfaceBoardType = InterfaceBoardType.RX7;
			if (settings.CabinetEmulationType == CabinetEmulationType.CabinetAdapter) interfaceBoardType = InterfaceBoardType.RX3;
			else if (settings.CabinetEmulationType == CabinetEmulationType.PyxisMini) interfaceBoardType = InterfaceBoardType.Mini100;
			ccInfo.InterfaceBoardType = interfaceBoardType;
			if (InLimpMode)
			{
				ccInfo.DeviceMode = DeviceMode.Exception;
				ccInfo.LimpModeReason = LimpModeReason;
			}
			SendException(_cabinetControllerAddress, 0,
				ExceptionType.CabinetControllerInformation, 
				new object[] { ccInfo.GetBytes() });
			_cabinetControllerAddress = CabinetControllerSerialNumber;
		}

		/// <summary>
		/// Subscribes to the handler before starting it so that no close or message event is
		/// missed, then announces the controller.
		/// </summary>
		protected override void BeginReceiving()
		{
			ServerHandler.Closed += ServerHandler_Closed;
			ServerHandler.CdmpMessagesReceived += ServerHandler_CdmpMessagesReceived;
			ServerHandler.Start();

			SendCabinetControllerInfo();
		    if (!InLimpMode)
		    {
		        SendException(_cabinetControllerAddress, 0, ExceptionType.StartOfDay, null);
		    }
            else
            {
                // temporary limp mode test - allow a few transitions to limp mode
                if (LimpModeTestCycles != 0)
                {
                    // Each connection made in limp mode uses up one test cycle. With cycles at 2,
                    // the next two connections report limp mode in their information event, the
                    // second of them clears the mode, and the connection after that sends
                    // StartOfDay.
                    if (--LimpModeTestCycles == 0)
                    {
                        InLimpMode = false;
                        LimpModeReason = LimpModeReasonFlags.None;
                    }
                }
            }
		}

		/// <summary>
		/// Detaches from the closed handler and nulls ServerHandler before Disconnect, so State
		/// stops reporting Connected and the null-checked send paths stop sending.
		/// </summary>
		private void ServerHandler_Closed(object sender, EventArgs args)
		{
			var pccpHandler = (PccpServerHandler)sender;
			pccpHandler.Closed -= ServerHandler_Closed;
			pccpHandler.CdmpMessagesReceived -= ServerHandler_CdmpMessagesReceived;
			ServerHandler = null;
			Disconnect();
		}

		/// <summary>
		/// Only Command messages are acted on; other message types in the batch are ignored.
		/// </summary>
		private void ServerHandler_CdmpMessagesReceived(object sender, CdmpMessagesReceivedEventArgs e)
		{
			foreach(var message in e.Messages)
			{
				switch(message.Header.MessageType)
				{
					case CdmpMessageType.Command:
						HandleCommandMessage(message);
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Picks the message class whose argument type matches the mnemonic, so FromCdmpMessage can
		/// parse typed arguments; other mnemonics return null.
		/// </summary>
		private static DeviceCommandMessage CreateCommandMessage(string commandString)
		{
			DeviceCommandMessage commandMessage = null;
			switch (commandString)
			{
				case CommandMnemonic.GetConfiguration:
					commandMessage = new DeviceCommandMessage<GetConfigurationCommandArguments>();
					break;
				case CommandMnemonic.GetStatus:
					commandMessage = new DeviceCommandMessage();
					break;
				case CommandMnemonic.ControlOption:
					commandMessage = new DeviceCommandMessage<CabinetControllerControlOptionCommandArgs>();
					break;
				case CommandMnemonic.QueryLegacyFlashDevices:
					commandMessage = new DeviceCommandMessage();
					break;
			}
			return commandMessage;
		}

		private void HandleCommandMessage(CdmpDataUnit commandDataUnit)
		{
			// Commands addressed to this controller or to ID 0 are handled here; any other ID is
			// forwarded to the matching simulated device.
			if (commandDataUnit.Header.DeviceID == _cabinetControllerAddress || commandDataUnit.Header.DeviceID == 0)
			{
				// Mnemonics without a typed class, GetStatistics among them, are parsed as a plain
				// DeviceCommandMessage.
				var commandMessage = CreateCommandMessage((string)new CommandMnemonic(commandDataUnit.MessageCode)) ?? new DeviceCommandMessage();
				commandMessage.FromCdmpMessage(commandDataUnit);
				ProcessCommandMessage(commandMessage);
				
			}
			else
			{
				var commandMessage = new DeviceCommandMessage();
				commandMessage.FromCdmpMessage(commandDataUnit);
				var device = DeviceSet.Current.GetDevice((uint)commandMessage.DeviceID, false);
				// Commands for unknown or non-communicating devices are dropped without a reply.
				if (device != null && device.IsCommunicating)
				{
					var connector = device.Connector as CabinetControllerDeviceConnector;
					connector.SendCommandToDevice(commandMessage);
				}
			}

		}

		/// <summary>
		/// In limp mode only ControlOption gets a reply; the other commands, and any mnemonic not
		/// listed, get no reply at all.
		/// </summary>
		private void ProcessCommandMessage(DeviceCommandMessage commandMessage)
		{
			var mnemonic = (string)new CommandMnemonic(commandMessage.MessageCode);
			switch(mnemonic)
			{
				case CommandMnemonic.GetConfiguration:
					if(!InLimpMode)
						GetConfiguration(commandMessage);
					break;
				case CommandMnemonic.GetStatus:
					if(!InLimpMode)
						GetStatus(commandMessage);
					break;
				case CommandMnemonic.ControlOption:
					HandleControlCommand(commandMessage);
					break;
				case CommandMnemonic.QueryLegacyFlashDevices:
					if (!InLimpMode)
						HandleQueryLegacyFlashDevices(commandMessage);
					break;
                case CommandMnemonic.GetStatistics:
			        if (!InLimpMode)
					    HandleGetStatisticsCommand(commandMessage);
			        break;
			}
		}

        private void HandleGetStatisticsCommand(DeviceCommandMessage commandMessage)
        {
            // Reads the first argument byte, so the command must carry at least one argument byte;
            // the reply holds a newly built switch-statistics structure.
            byte optionCode = commandMessage.Arguments.GetBytes()[0];
            var mibSwitchStats = new MainInterfaceBoardSwitchStatisticsDeviceStructure();
            var replyMsg = new DeviceReplyMessage(mibSwitchStats)
            {
                BusType = CdmpBusType.Cc,
                DeviceID = commandMessage.DeviceID,
                MessageNumber = commandMessage.MessageNumber,
                MessageCode = DeviceReplyCode.Ok
            };
            ServerHandler.SendDeviceReply(replyMsg);
        }

		#region Query Legacy Flash Devices
		/// <summary>
		/// Replies Ok with no arguments, echoing the command's device ID and message number.
		/// </summary>
		private void HandleQueryLegacyFlashDevices(DeviceCommandMessage commandMessage)
		{
			DeviceReplyCode response = DeviceReplyCode.Ok;

			var reply = new DeviceReplyMessage
							{
								BusType = CdmpBusType.Cc,
								DeviceID = commandMessage.DeviceID,
								MessageNumber = commandMessage.MessageNumber,
								MessageCode = response
							};
			ServerHandler.SendDeviceReply(reply);
		}
		#endregion

		#region Handle Control
		/// <summary>
		/// Clears DeviceControl.LegacyBootMode at the start of every call. Arguments of any length
		/// other than two give InvalidCommand; with two bytes, {code, 0} or {code, 1} give Ok and
		/// {code, 5} gives InvalidCommandBaudEnable.
		/// </summary>
		private DeviceReplyCode HandleLegacyFlashMode(byte[] commandArgs)
		{
			// process the status flash enable
			DeviceReplyCode response = DeviceReplyCode.InvalidCommand;
			DeviceControl.LegacyBootMode = false;

			if(commandArgs != null && commandArgs.Length == EnableLegacyFlashModeCommandLength)
			{
				response = DeviceReplyCode.InvalidCommandBaudEnable;
				if(commandArgs[EnableLegacyFlashModeCommandControlByteOffset] == DisableLegacyFlashMode || commandArgs[EnableLegacyFlashModeCommandControlByteOffset] == EnableLegacyFlashMode)
				{
					response = DeviceReplyCode.Ok;
				}
			}

			return response;
		}

		/// <summary>
		/// Takes the test cycle count from byte 1 and enters limp mode with the
		/// CabinetControllerTest reason; BeginReceiving counts the cycles down on each connection.
		/// Fewer than two bytes give InvalidCommand and leave the state unchanged.
		/// </summary>
		private DeviceReplyCode HandleLimpModeTestControl(byte[] commandArgs)
		{

			DeviceReplyCode response = DeviceReplyCode.InvalidCommand;

			if (commandArgs != null && commandArgs.Length >= 2)
			{
				LimpModeTestCycles = commandArgs[1];
				InLimpMode = true;
				LimpModeReason = LimpModeReasonFlags.CabinetControllerTest;
				response = DeviceReplyCode.Ok;
			}

			return response;
		}

		private void HandleControlCommand(DeviceCommandMessage command)
		{
            // certification changes get the sequence of device events from the CC 
            // after it receives the co attach and starts the heartbeat
			DeviceReplyCode response = DeviceReplyCode.InvalidCommand;
		    // Query and Attach set this so the controller disconnects and reconnects, but only
		    // after the Ok reply has been sent.
		    var resetAfterAck = false;
			
			// Arguments shorter than two bytes skip the switch and get InvalidCommand, as do
			// option codes not listed below.
			if(command.Arguments != null 
				&& command.Arguments.GetBytes() != null
				&& command.Arguments.GetBytes().Length >= ControlOptionCodeMinimumLength)
			{
				var statusOptionCode = (CabinetControllerStatusOptionCodes)command.Arguments.GetBytes()[0];
				
				switch(statusOptionCode)
				{
					case CabinetControllerStatusOptionCodes.Query:
						response = DeviceReplyCode.Ok;
				        resetAfterAck = true;
						break;
					case CabinetControllerStatusOptionCodes.Attach:
						response = DeviceReplyCode.Ok;
				        resetAfterAck = true;
						break;
					case CabinetControllerStatusOptionCodes.LegacyFlashModeEnable:
						response = HandleLegacyFlashMode(command.Arguments.GetBytes());
						break;
					// Uses argument bytes 1 to 3 for the enable flag, interval and timeout
					// multiplier.
					case CabinetControllerStatusOptionCodes.Heartbeat:
						HandleHeartbeatControl(command.Arguments.GetBytes());
						response = DeviceReplyCode.Ok;
						break;
					case CabinetControllerStatusOptionCodes.Operational:
					case CabinetControllerStatusOptionCodes.Reset:
					case CabinetControllerStatusOptionCodes.X5ModeDisable:
					case CabinetControllerStatusOptionCodes.X5ModeEnable:
					case CabinetControllerStatusOptionCodes.X5hModeEnable:
						response = DeviceReplyCode.Ok;
						break;
				}
			}

			// A reply is sent for every control command, whatever its outcome.
			var reply = new DeviceReplyMessage
			            	{
			            		BusType = CdmpBusType.Cc,
			            		DeviceID = command.DeviceID,
			            		MessageNumber = command.MessageNumber,
			            		MessageCode = response
			            	};
			ServerHandler.SendDeviceReply(reply);
		    if (resetAfterAck)
		    {
                // according to QRF, the Pyxis FW shouldn't issue any more commands after the ACK for a reset
                // and should just reset when ready, so issue the reset after replying
		        Reset();
		    }
		}

		private void HeartbeatControl(bool enable, byte interval, byte multiplier)
		{
			ServerHandler.HeartbeatControl(enable, interval, multiplier);
		}

		/// <summary>
		/// Byte 1 is read as a boolean (any non-zero value enables), byte 2 as the heartbeat
		/// interval and byte 3 as the timeout multiplier; all three are handed to the server
		/// handler.
		/// </summary>
		private void HandleHeartbeatControl(byte[] controlArgs)
		{
			var enable = Convert.ToBoolean(controlArgs[1]);
			var heartbeatInterval = controlArgs[2];
			var timeoutMultiplier = controlArgs[3];
			HeartbeatControl(enable, heartbeatInterval, timeoutMultiplier);
		}

		private void ResetTimerProc(object state)
		{
			((Timer)state).Dispose();
			Instance.Disconnect();
			Instance.Connect();
		}

		/// <summary>
		/// Called after the reply has gone out, because Disconnect closes the handler the reply is
		/// sent through.
		/// </summary>
		private void Reset()
		{
			Disconnect();
            Connect();
		}
		#endregion

		/// <summary>
		/// The first argument byte selects the status type. MainInterfaceBoardStatus, unknown types
		/// and a power supply status equal to its default value give a NoStatusAvailable reply
		/// instead of Ok.
		/// </summary>
		private void GetStatus(DeviceCommandMessage commandMessage)
		{
			var deviceStatusRequested = (StatusType)commandMessage.Arguments.GetBytes()[0];
			DeviceReplyMessage status = null;

			if (deviceStatusRequested == StatusType.CabinetControllerStatus)
			{
				status = GetCabinetControllerStatus();
			}
			else if (deviceStatusRequested == StatusType.MainInterfaceBoardStatus)
			{
				status = GetMainInterfaceBoardStatus();
			}
			else if (deviceStatusRequested == StatusType.PowerSupplyStatus)
			{
				status = GetPowerSupplyStatus();
			}

			if (status != null)
			{
                status.BusType = CdmpBusType.Cc;
                // Status replies carry the controller's own address, not the device ID from the
                // command.
                status.DeviceID = _cabinetControllerAddress;
                status.MessageNumber = commandMessage.MessageNumber;
				status.MessageCode = DeviceReplyCode.Ok;
			}
		    else
		    {
		        status = new DeviceReplyMessage
		            {
		                BusType = CdmpBusType.Cc,
		                DeviceID = _cabinetControllerAddress,
		                MessageNumber = commandMessage.MessageNumber,
		                MessageCode = DeviceReplyCode.NoStatusAvailable
		            };
		    }

			ServerHandler.SendDeviceReply(status);
		}

		private DeviceReplyMessage GetCabinetControllerStatus()
		{
			// A missing or unparsable file gives null, so a default status of the current version
			// is sent instead, still with Ok.
			CabinetControllerStatusReplyArgs arg = ReadXmlStatusFile<CabinetControllerStatusReplyArgs>(CcStatusFilename);

		    if (arg == null)
		    {
		        arg =
                    new CabinetControllerStatusReplyArgs(CabinetControllerStatusReplyArgs.CurrentVersion);
		    }

			return new DeviceReplyMessage(arg);
		}

		private enum StatusType
		{
			None = 0,
			CabinetControllerStatus = 1,
			MainInterfaceBoardStatus = 2,
			PowerSupplyStatus = 3
		}

		/// <summary>
		/// Always null, so main interface board status requests are answered with
		/// NoStatusAvailable.
		/// </summary>
		private DeviceReplyMessage GetMainInterfaceBoardStatus()
		{
			return null;
		}

		private DeviceReplyMessage GetPowerSupplyStatus()
		{
			var pssStatus = ReadXmlStatusFile<_PowerSubsystemStatus>(PssStatusFilename);

			// ReadXmlStatusFile returns the default value on failure, and a default status
			// produces no reply arguments, which leads to NoStatusAvailable.
			if (!pssStatus.Equals(default(_PowerSubsystemStatus)))
			{
				var status = new PowerSubsytemStatusReplyArgs(pssStatus);
				return new DeviceReplyMessage(status);
			}

			return null;
		}

	    /// <summary>
	    /// Any failure, such as a missing file or malformed XML, is swallowed and returns
	    /// default(TResult): null for classes, zeroed fields for structs.
	    /// </summary>
	    private TResult ReadXmlStatusFile<TResult>(string filename)
	    {
	        var result = default(TResult);

	        // get xml value as struct
	        try
	        {
                var serializer = new XmlSerializer(typeof(TResult));
                using (var reader = new StreamReader(filename))
                {
                    result = (TResult)serializer.Deserialize(reader);
                }
            }
	        catch
	        {
	        }

	        return result;
	    }

		private void GetConfiguration(DeviceCommandMessage commandMessage)
		{
			// A First flag in the arguments, or having no saved cursor, restarts the walk over the
			// device set.
			var argument = commandMessage.Arguments as GetConfigurationCommandArguments;
			if (deviceEnumerator == null || argument.First)
			{
				deviceEnumerator = DeviceSet.Current.Devices.GetEnumerator();
			}

			var fwVersion = new HWFWVersionInformation(new VersionInformation(0xaa, 0xaa), new VersionInformation(0xaa, 0xaa));

			var ccInfo = new DeviceInformationDeviceStructure(
				CdmpBusType.Cc,
				CabinetControllerSerialNumber,
				PccpHandlerBase.CabinetControllerDeviceType,
				0, // port
				0, // position
				0,
				0,
				0,
				0,
				fwVersion);

			var ccResults = new List<DeviceInformationDeviceStructure>();
			ccResults.Add(ccInfo);

			// Running size of the reply: header, message number and code, and the controller's own
			// entry, which leads every page.
			int messageSize = CdmpHeader.HeaderLength + CdmpDataUnit.MessageNumberAndCodeLength + ccInfo.GetBytes().Length;

			// Size of one device entry, measured from an empty structure and added once for each
			// device.
			int infoSize = new DeviceInformationDeviceStructure(CdmpBusType.Cc, 0, 0, 0, 0, new HWFWVersionInformation()).GetBytes().Length;

			bool someLeft = true;

			// Adds devices while one more entry still fits in the payload. For example, with a
			// running size of 40, entries of 20 and a limit of 100, three devices are added (60,
			// 80, 100).
			while (messageSize + infoSize <= PccpHeader.MaxPayloadLength)
			{
				someLeft = deviceEnumerator.MoveNext();
				if (someLeft == false)
					break;

				var device = (IPyxiSimDevice)deviceEnumerator.Value;

				var connectedDeviceInfo = new DeviceInformationDeviceStructure(
					DeviceBusTypeToCdmpBusType(device.BusType),
					device.DeviceID,
					device.DeviceType,
					device.ConnectorProperties.Port,
					device.ConnectorProperties.Position,
					fwVersion);
				ccResults.Add(connectedDeviceInfo);
				messageSize += infoSize;
			}

			// Once the device set is exhausted the cursor is dropped, so the next request starts
			// over. If the page fills up just as the last device is added, More stays true, and
			// the next request returns only the controller entry with More false.
			if (someLeft == false)
				deviceEnumerator = null;

			var results = new ConfigurationInformationDeviceStructure(ccResults)
			              	{
			              		More = someLeft
			              	};

			var reply = new DeviceReplyMessage(new GetConfigurationReplyArgs(results))
			            	{
			            		BusType = CdmpBusType.Cc,
			            		DeviceID = _cabinetControllerAddress,
			            		MessageNumber = commandMessage.MessageNumber,
			            		MessageCode = DeviceReplyCode.Ok
			            	};

			ServerHandler.SendDeviceReply(reply);
		}

		/// <summary>
		/// Bus types not listed here map to Cc.
		/// </summary>
		private static CdmpBusType DeviceBusTypeToCdmpBusType(DeviceBusType type)
		{
			CdmpBusType result = CdmpBusType.Cc;
			switch(type)
			{
				case DeviceBusType.MedCart:
					result = CdmpBusType.MedCart;
					break;
				case DeviceBusType.LowSpeedBus:
					result = CdmpBusType.LowSpeed;
					break;
				case DeviceBusType.PyxiBus:
					result = CdmpBusType.PyxiBus;
					break;
			}
			return result;
		}

		public override void OnDeserialization()
		{
			// Makes the deserialized connection the singleton, so Instance returns it.
			instance = this; // Singleton replacement
		}

		/// <summary>
		/// Registers a connector under the device ID so commands forwarded by HandleCommandMessage
		/// can reach the device, then announces the device to the host.
		/// </summary>
		public override void ConnectDevice(DeviceControl device)
		{
			var connector = new CabinetControllerDeviceConnector(this);
			Connectors.Add(device.DeviceID, connector);
			device.Connector = connector;
			DeviceAdded(device);
		}

		public override void DisconnectDevice(DeviceControl device)
		{
			base.DisconnectDevice(device);

			DeviceRemoved(device);
		}

		private void DeviceAdded(DeviceControl device)
		{
			var fwVersion = new HWFWVersionInformation(new VersionInformation(0xaa, 0xbb), new VersionInformation(0xcc, 0xdd));
			var infoNotify = new DeviceMessageArgs<DeviceInformationDeviceStructure>(
				new DeviceInformationDeviceStructure(
					DeviceBusTypeToCdmpBusType(device.BusType),
					device.DeviceID,
					device.DeviceType,
					device.ConnectorProperties.Port,
					device.ConnectorProperties.Position,
					0,
					0,
					0,
					0,
					fwVersion));

			var notification = new DeviceEventMessage((DeviceEventCode)DeviceNotificationType.DeviceAdded, infoNotify)
			{
				DeviceID = _cabinetControllerAddress
			};
		    // Devices added while no handler exists produce no event.
		    if (ServerHandler != null)
			    ServerHandler.SendDeviceEvent(notification);
		}

		private void DeviceRemoved(DeviceControl device)
		{
			var infoNotify = new DeviceMessageArgs<DeviceInformationDeviceStructure>(
				new DeviceInformationDeviceStructure(
					DeviceBusTypeToCdmpBusType(device.BusType),
					device.DeviceID,
					device.DeviceType,
					device.ConnectorProperties.Port,
					device.ConnectorProperties.Position));

			var notification = new DeviceEventMessage((DeviceEventCode)DeviceNotificationType.DeviceDisconnected, infoNotify)
			{
				DeviceID = _cabinetControllerAddress
			};
		    if (ServerHandler != null)
			    ServerHandler.SendDeviceEvent(notification);					
		}

		/// <summary>
		/// Sends replies for simulated devices: the ErrorCode is cast directly to DeviceReplyCode,
		/// and bus type, device ID and message number come from the original command.
		/// </summary>
		public void SendCommandResponse(DeviceCommandMessage commandMessage, ErrorCode error, object [] responseParams)
		{
			var reply = new DeviceReplyMessage
			{
				BusType = commandMessage.BusType,
				DeviceID = commandMessage.DeviceID,
				MessageNumber = commandMessage.MessageNumber,
				MessageCode = (DeviceReplyCode)error
			};

			if (responseParams != null)
			{
				reply.Arguments = new DeviceMessageArgs(BuildParamsBuffer(responseParams));
			}
            if (ServerHandler != null)
			    ServerHandler.SendDeviceReply(reply);
		}


		/// <summary>
		/// Writes each value with the BinaryWriter.Write overload chosen by reflection from its
		/// runtime type, so {(byte)1, (ushort)2} gives three bytes, 01 02 00, because BinaryWriter
		/// writes little-endian.
		/// </summary>
		private byte[] BuildParamsBuffer(object[] values)
		{
			var stream = new MemoryStream();
			var writer = new BinaryWriter(stream);

			foreach (var v in values)
				writer.GetType().InvokeMember("Write", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, writer, new[] { v });

			// Shrinks the backing buffer to the written length, so GetBuffer returns only the
			// written bytes with no trailing zeros.
			stream.Capacity = (int)stream.Length;
			return stream.GetBuffer();
		}

		public void SendException(UInt40 deviceID, byte messageNumber, ExceptionType exceptionType, object[] exceptionParams)
		{
			SendException(deviceID, messageNumber, (ushort)exceptionType, exceptionParams, false);
		}

		/// <summary>
		/// The first two ASCII bytes of the code become the ushort through BitConverter, so the
		/// code needs at least two characters; on a little-endian machine "AB" gives 0x4241.
		/// </summary>
		public void SendLowSpeedException(UInt40 deviceID, string exceptionCode, object[] exceptionParams)
		{
			SendException(deviceID, 0, BitConverter.ToUInt16(Encoding.ASCII.GetBytes(exceptionCode), 0), exceptionParams, true);
		}

		private void SendException(UInt40 deviceID, byte messageNumber, ushort exceptionCode, object[] exceptionParams, bool lowSpeed)
		{
            // Nothing is sent while no device set exists.
            if (DeviceSet.Current == null) return;
			// Events that are not low-speed, the controller's own events among them, go out with
			// the PyxiBus bus type.
			var deviceEvent = new DeviceEventMessage
			{
				BusType = lowSpeed ? CdmpBusType.LowSpeed : CdmpBusType.PyxiBus,
				DeviceID = deviceID,
				MessageNumber = messageNumber,
				MessageCode = (DeviceEventCode)exceptionCode,
			};

			if (exceptionParams != null)
			{
				deviceEvent.Arguments = new DeviceMessageArgs(BuildParamsBuffer(exceptionParams));
			}
            if (ServerHandler != null)
			    ServerHandler.SendDeviceEvent(deviceEvent);
		}

		/// <summary>
		/// Closing and nulling the handler makes State fall back to Connecting or Disconnected, and
		/// the null-checked send paths stop sending.
		/// </summary>
		protected override void DisconnectTransport()
		{
			if (ServerHandler != null)
			{
				ServerHandler.Close();
				ServerHandler = null;
			}
		}

		/// <summary>
		/// Runs before each connection attempt: it applies the serial number from the settings and
		/// resolves the host to an endpoint.
		/// </summary>
		protected override void PreConnectTransport()
		{
			ipeServer = null;
			var settings = (PccpConnectionSettings)settingsControl;
			var host = settings.Host;
			var port = settings.Port;
			SerialNumberManager.FreeSerialNumber(CabinetControllerSerialNumber);
			CabinetControllerSerialNumber = settings.SerialNumber;
			try
			{
				IPHostEntry ipHostInfo = Dns.GetHostEntry(host);
				IPAddress ipAddress = null;
				// The first address is taken and any later IPv4 address replaces it, so [IPv6,
				// IPv4] gives the IPv4 one, two IPv4 addresses give the last one, and an all-IPv6
				// list gives the first.
				foreach (var address in ipHostInfo.AddressList)
				{
					if (ipAddress == null)
						ipAddress = address;
					else if (address.AddressFamily == AddressFamily.InterNetwork)
						ipAddress = address;
				}

				ipeServer = new IPEndPoint(ipAddress, port);
			}
			catch(SocketException se)
			{
				// ipeServer stays null after a resolution failure, so GetTcpClient returns null
				// and AttemptConnect restarts the connect timer; 11001 is reported as host not
				// found and any other code with its number.
				if(se.ErrorCode == 11001)
				{
					PyxiSimForm.UpdateConnectionStatus("Host not found", StatusLevel.Error);
				}
				else
				{
					PyxiSimForm.UpdateConnectionStatus("Error resolving host: " + se.ErrorCode, StatusLevel.Error);
				}
			}
		}

		/// <summary>
		/// Returns a connected client, or null when there is no endpoint or the connect throws a
		/// SocketException.
		/// </summary>
		private TcpClient GetTcpClient()
		{
			TcpClient client = null;
			if (ipeServer != null)
			{
				try
				{
					client = new TcpClient(ipeServer.AddressFamily);
					client.Connect(ipeServer);
				}
				catch (SocketException se)
				{
					client = null; // Set the return value to null so we don't switch state
					if(se.ErrorCode != 10061) // Don't care if 'Connection refused' error
					{
						if(se.ErrorCode == 11001)
						{
							PyxiSimForm.UpdateConnectionStatus("Host not found", StatusLevel.Error);
						}
						else
						{
							PyxiSimForm.UpdateConnectionStatus("Error connecting to host: " + se.ErrorCode, StatusLevel.Error);
						}
					}
				}
			}
			return client;
		}

		private void ClientSideHandshake(SslStream stream)
		{
            /* Connect using TLS 1.2, which is required for CC connections. */
            var clientCertificates = GetClientCertificates();
            var server = "127.0.0.1"; //dummy value which is not used for validation.
            // Client certificates come from GetClientCertificates, and revocation is not checked
            // (last argument false).
            stream.AuthenticateAsClient(server, clientCertificates, SslProtocols.Tls12, false);
		}

        private X509CertificateCollection GetClientCertificates()
        {
            // Unescapes the CodeBase path so the certificate file is found next to the assembly
            // even when its path contains escaped characters such as spaces.
            var executingAssemblyPath = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            var clientCert =
                new X509Certificate2(Path.Combine(Path.GetDirectoryName(Uri.UnescapeDataString(executingAssemblyPath.Path)), "rx7.pfx"),
                    "<pfx-password>");
            return new X509CertificateCollection(new[] {clientCert});
        }
	    /// <summary>
	    /// Returns the authenticated SslStream, or null after logging to the console when the
	    /// handshake fails; with null the caller creates no handler for that attempt.
	    /// </summary>
	    private Stream GoEncrypted(NetworkStream stream)
		{
            try
            {
                var sslStream = new SslStream(stream, false, ServerValidationCallback, ClientCertificateSelectionCallback, EncryptionPolicy.RequireEncryption);
                ClientSideHandshake(sslStream);
                return sslStream;
            }
            catch (AuthenticationException e)
            {
                Console.WriteLine("\nAuthentication Exception: " + e.Message);
            }
            catch (Exception e)
            {
                Console.WriteLine("\nError detected: " + e.Message);
            }

            return null;
		}

        /// <summary>
        /// Returns the first certificate offered, which is the one loaded by GetClientCertificates.
        /// </summary>
        public static X509Certificate ClientCertificateSelectionCallback(object sender,
            string                 targetHost,
            X509CertificateCollection  localCertificates,
            X509Certificate            remoteCertificate,
            string[]        acceptableIssuers)
        {
            // There may be multiple clients certificates to choose from if multiple
            // certificates are found in personal store. This example just uses first certificate found.
            return localCertificates[0];
        }
        
        private bool ServerValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // The host name passed to the handshake is a dummy value,
            // so only a name mismatch is tolerated.
            return sslPolicyErrors == SslPolicyErrors.None
                || sslPolicyErrors == SslPolicyErrors.RemoteCertificateNameMismatch;
        }

		/// <summary>
		/// Runs on a thread-pool thread. A failed TCP connect restarts the connect timer for
		/// another try; a successful one wraps the stream in a PccpChannel and a PccpServerHandler,
		/// after which State reports Connected, and then calls OnConnect.
		/// </summary>
		private void AttemptConnect(object state)
		{
			TcpClient client = GetTcpClient();
			if (client != null)
			{
			    var useEncryption = 0;
				Stream stream = client.GetStream();

                if (useEncryption != 0)
                {
                    stream = GoEncrypted(client.GetStream());
                } 

				if (stream != null)
				{
					var pccpChannel = new PccpChannel(stream, DateTime.Now);
					ServerHandler = new PccpServerHandler(pccpChannel);
					OnConnect();
				}
			}
			else
            {
               RestartConnectTimer();
            }
		}

		/// <summary>
		/// Queues the attempt and returns true at once; the actual outcome arrives later through
		/// AttemptConnect.
		/// </summary>
		protected override bool ConnectTransport()
		{
			ThreadPool.QueueUserWorkItem(AttemptConnect);

			return true;
		}

		#endregion
	}
}
