using System;

namespace TordaNia
{
    /// <summary>
    /// The connector of a device that is not connected: replies and exceptions go nowhere.
    /// </summary>
    public class DummyConnector : IDeviceConnector
    {
        public ConnectorProperties ConnectorProperties { get; set; }

        public event EventHandler<DeviceCommandMessageReceivedEventArgs> CommandMessageReceived
        {
            add { }
            remove { }
        }

        public void SendCommandReply(ErrorCode errorCode, params object[] replyParams) { }

        public void SendException(uint deviceID, ExceptionType exceptionType, params object[] exceptionParams) { }

        public void SendLowSpeedException(uint deviceID, string exceptionCode, object[] exceptionParams) { }
    }
}
