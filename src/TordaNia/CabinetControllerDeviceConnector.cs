using System;
using System.Collections.Generic;
using System.Text;
using BraraZo.Dispensing.DeviceManagement.DeviceMessages;

namespace TordaNia
{
	/// <summary>
	/// This class handles converting cabinet controller specific communication to
	/// device and controller agnostic communication.
	/// </summary>
	public class CabinetControllerDeviceConnector : IDeviceConnector
	{
		private readonly PccpConnection Connection;

		/// <summary>
		/// Non-null only while SendCommandToDevice raises CommandMessageReceived, so replies and
		/// CommandCompleted exceptions must be sent from that handler, synchronously.
		/// </summary>
		private DeviceCommandMessage CurrentCommandMessage;

		public ConnectorProperties ConnectorProperties
		{
			get;set;
		}

		/// <summary>
		/// Create a connector.
		/// </summary>
		/// <param name="connection">The PCCP connection to the device.</param>
		public CabinetControllerDeviceConnector(PccpConnection connection)
		{
			Connection = connection;
			ConnectorProperties = new ConnectorProperties(0x00,0x00);
		}

		public event EventHandler<DeviceCommandMessageReceivedEventArgs> CommandMessageReceived;

		#region IDeviceConnector Members

		/// <summary>
		/// Send a command response to the cabinet controller.  This generates a Command Completed message
		/// to the controller for the same command received by the device.
		/// </summary>
		/// <param name="errorCode">The error code of the command completed message.</param>
		/// <param name="replyParams">The reply parameters of the command completed message.</param>
		public void SendCommandReply(ErrorCode errorCode, params object[] replyParams)
		{
			// We can't send command responses unless we have received a request.
			if (CurrentCommandMessage == null)
				return;

			Connection.SendCommandResponse(CurrentCommandMessage, errorCode, replyParams);
		}

		/// <summary>
		/// Send an exception to the cabinet controller.
		/// </summary>
		/// <param name="deviceID">The device ID of the exception parameter list.</param>
		/// <param name="exceptionType">The type of exception.</param>
		/// <param name="exceptionParams">The list of exception parameters.</param>
		public void SendException(uint deviceID, ExceptionType exceptionType, params object[] exceptionParams)
		{
			// CommandCompleted reuses the pending command's message number and needs a command in
			// progress; every other exception type is sent with message number 0.
			Byte messageNumber = (byte)((exceptionType == ExceptionType.CommandCompleted)
							   ? CurrentCommandMessage.MessageNumber : 0);
			Connection.SendException(deviceID, messageNumber, exceptionType, exceptionParams);
		}

		/// <summary>
		/// Send a low speed bus exception to the cabinet controller.
		/// </summary>
		/// <param name="deviceID"> The address of the device raising the exception.</param>
		/// <param name="exceptionCode"> The code that indicates the reason for the exception.</param>
		/// <param name="exceptionParams"> An array of zero to three parameters returned along with the exception code.</param>
		public void SendLowSpeedException(uint deviceID, string exceptionCode, object[] exceptionParams)
		{
			Connection.SendLowSpeedException(deviceID, exceptionCode, exceptionParams);
		}

		/// <summary>
		/// Send a command to the device.  The command code and its arguments are passed on as a raw
		/// byte stream.  Returns false if a command is already being processed.
		/// </summary>
		/// <param name="commandMessage">The command message to process.</param>
		public bool SendCommandToDevice(DeviceCommandMessage commandMessage)
		{
			// The device isn't ready to send a command.
			if (CurrentCommandMessage != null)
				return false;

			// Save the current command message.  This is used to generate a command completed
			// message while the device processes the command.
			CurrentCommandMessage = commandMessage;

			// construct a byte stream from the command message code and parameters.
			List<byte> commandBytes = new List<Byte>();
			// BitConverter writes the code in the machine's byte order; the device sees the code
			// bytes first, then any argument bytes.
			commandBytes.AddRange(BitConverter.GetBytes(commandMessage.MessageCode));
			// With no arguments the stream holds only the code bytes. The pending command is
			// cleared once the handlers return, so a reply sent later is dropped.
			if (commandMessage.Arguments != null)
				commandBytes.AddRange(commandMessage.Arguments.GetBytes());

			/* Send the command message to the device. */
			if (CommandMessageReceived != null)
				CommandMessageReceived(this, new DeviceCommandMessageReceivedEventArgs(commandBytes.ToArray()));

			// Now that the command has been received and we've sent it to the device, clear the current command.
			CurrentCommandMessage = null;
			
			// Tell the controller the message was processed.
			return true;
		}

		#endregion
	}
}
