using System;

namespace TordaNia
{
    /// <summary>
    /// Defines the backing connector used for device communications.
    /// </summary>
    /// <remarks>
    /// DeviceControl instances
    /// must implement a function to check whether they can connect to particular 
    /// implementations of this interface to guard against setting the wrong type,
    /// defaulting to the SerialCommunicatorConnector for serial devices.
    /// </remarks>
    public interface IDeviceConnector
    {
        /// <summary>
        /// Property for a device to store its connector properties.
        /// </summary>
        ConnectorProperties ConnectorProperties { get; set; }

        /// <summary>
        /// Called by the device when a command message is received from the device/PCL.
        /// </summary>
        event EventHandler<DeviceCommandMessageReceivedEventArgs> CommandMessageReceived;

        /// <summary>
        /// Sends a reply, using the original message (MSN etc.)
        /// </summary>
        /// <param name="errorCode">The ErrorCode to send in the reply.</param>
        /// <param name="replyParams">The parameters to send in the reply.</param>
        void SendCommandReply(ErrorCode errorCode, params object[] replyParams);

        /// <summary>
        /// Sends an exception to the device/PCL.
        /// </summary>
        /// <param name="deviceID">The device id of the device sending the exception.</param>
        /// <param name="exceptionType">The exception type sent.</param>
        /// <param name="exceptionParams">The exception paramaters sent.</param>
        void SendException(UInt32 deviceID, ExceptionType exceptionType, params object[] exceptionParams);

        /// <summary>
        /// This method is used to send low speed serial bus exceptions to the subscribers of this class.
        /// </summary>
        /// <param name="deviceID">The device id of the device responsible for the exception that occurred on the bus.</param>
        /// <param name="exceptionCode">The exception code that occurred on the bus.</param>
        /// <param name="exceptionParams">The exception paramters that occurred on the bus.</param>
        void SendLowSpeedException(UInt32 deviceID, String exceptionCode, object[] exceptionParams);
    }
}
