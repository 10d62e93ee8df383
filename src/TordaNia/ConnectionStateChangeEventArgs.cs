/*
 * Carries the state a connection has just entered to StateChange handlers; the constructor sets it
 * once and it cannot be changed afterwards.
 */
using System;

namespace TordaNia
{
    public class ConnectionStateChangeEventArgs : EventArgs
    {
        public ConnectionStateChangeEventArgs(ConnectionState currentState)
        {
            CurrentState = currentState;
        }

        public ConnectionState CurrentState { get; private set; }
    }
}
