/*
 * Stands in for a device's link. Command raises CommandMessageReceived with the ASCII mnemonic
 * followed by the argument bytes. Whatever the device sends back is appended to public lists that
 * tests read and clear.
 */
using System;
using System.Collections.Generic;
using TordaNia;

namespace PyxiSim.Tests
{
    /// <summary>
    /// A device connector that records what a device sends, for tests that drive a device's
    /// command handlers directly.
    /// </summary>
    public class TestConnector : IDeviceConnector
    {
        /// <summary>
        /// Each entry holds an error code and its reply parameters, in the order the replies were
        /// sent.
        /// </summary>
        public readonly List<Tuple<ErrorCode, object[]>> Replies = new List<Tuple<ErrorCode, object[]>>();
        /// <summary>
        /// Exceptions are recorded by type and parameters only; the device ID argument is not
        /// stored.
        /// </summary>
        public readonly List<Tuple<ExceptionType, object[]>> Exceptions = new List<Tuple<ExceptionType, object[]>>();
        public readonly List<Tuple<string, object[]>> LowSpeedExceptions = new List<Tuple<string, object[]>>();

        public ConnectorProperties ConnectorProperties { get; set; }

        public event EventHandler<DeviceCommandMessageReceivedEventArgs> CommandMessageReceived;

        /// <summary>Sends a command (two ASCII letters, then argument bytes) to the device.</summary>
        public void Command(string mnemonic, params byte[] arguments)
        {
            var message = new List<byte>(System.Text.Encoding.ASCII.GetBytes(mnemonic));
            message.AddRange(arguments);
            // The handlers run on the calling thread before Command returns, so any reply is
            // already in the lists afterwards.
            CommandMessageReceived(this, new DeviceCommandMessageReceivedEventArgs(message.ToArray()));
        }

        public void SendCommandReply(ErrorCode errorCode, params object[] replyParams)
        {
            Replies.Add(Tuple.Create(errorCode, replyParams));
        }

        public void SendException(uint deviceID, ExceptionType exceptionType, params object[] exceptionParams)
        {
            Exceptions.Add(Tuple.Create(exceptionType, exceptionParams));
        }

        public void SendLowSpeedException(uint deviceID, string exceptionCode, object[] exceptionParams)
        {
            LowSpeedExceptions.Add(Tuple.Create(exceptionCode, exceptionParams));
        }
    }
}
