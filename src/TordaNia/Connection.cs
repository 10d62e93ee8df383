/*
 * Runs the connect-and-retry cycle shared by the transports and keeps one connector per device ID.
 * Connect marks the connection active, creates a new timer and tries ConnectTransport. A failed
 * attempt arms the timer for one retry after RetryInterval, and the retries go on until OnConnect
 * disposes the timer and starts receiving. Disconnect clears the timer under the same lock, so a
 * late OnConnect or retry finds it gone and stops. StateChange is always raised outside the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace TordaNia
{
    /// <summary>
    /// Base of the connections to the station: connect with retry, state changes, and the
    /// connectors that tie the device set's devices to the connection.
    /// </summary>
    [Serializable]
    public abstract class Connection : IConnection
    {
        /// <summary>Delay before a failed connection attempt is retried.</summary>
        public static int RetryInterval = 2000;

        [NonSerialized]
        protected UserControl settingsControl;
        protected ConnectionType type;
        [NonSerialized]
        protected System.Threading.Timer connectTimer;
        [NonSerialized]
        private Dictionary<uint, IDeviceConnector> connectors = new Dictionary<uint, IDeviceConnector>();
        [NonSerialized]
        private bool active;

        [field: NonSerialized]
        public event ConnectionStateChangeEventHandler StateChange;

        protected Connection()
        {
        }

        protected Dictionary<uint, IDeviceConnector> Connectors
        {
            // A deserialized instance skips the field initializer, which leaves connectors null,
            // so the dictionary is created on first use.
            get { return connectors ?? (connectors = new Dictionary<uint, IDeviceConnector>()); }
        }

        public ConnectionType ConnectionType { get { return type; } }

        public UserControl SettingsControl { get { return settingsControl; } }

        public abstract ConnectionState State { get; }

        public abstract List<DeviceBusType> SupportedBusTypes { get; }

        public virtual void OnDeserialization() { }

        public void Connect()
        {
            lock (this)
            {
                // This returns at once unless State reports Disconnected, so a second Connect
                // while connecting or connected does nothing.
                if (State != ConnectionState.Disconnected)
                    return;
                PyxiSimForm.UpdateConnectionStatus("Not connected: trying to connect", StatusLevel.Warn);
                PreConnectTransport();
                active = true;
                // The timer passes itself to RetryConnect, so that a retry of an earlier attempt is ignored.
                connectTimer = new System.Threading.Timer(RetryConnect);
            }
            // The event is raised after the lock is released, so its handlers run without holding
            // it.
            OnStateChange(ConnectionState.Connecting);
            // The timer was created with no due time and is armed only by RestartConnectTimer,
            // which uses an infinite period, so each failure schedules exactly one retry.
            if (!ConnectTransport())
                RestartConnectTimer();
        }

        public void Disconnect()
        {
            System.Threading.Timer timer;
            bool wasActive;
            lock (this)
            {
                // The timer is taken and cleared under the lock, because OnConnect,
                // RestartConnectTimer and RetryConnect all check connectTimer under that same lock
                // and so see the disconnect.
                timer = connectTimer;
                connectTimer = null;
                wasActive = active;
                active = false;
            }
            // A callback already queued can still run after Dispose; RetryConnect then finds that
            // its timer is no longer connectTimer and returns.
            if (timer != null)
                timer.Dispose();
            DisconnectTransport();
            // Only a connection that was connecting or connected changes state.
            if (!wasActive)
                return;
            PyxiSimForm.UpdateConnectionStatus("Disconnected", StatusLevel.Idle);
            OnStateChange(ConnectionState.Disconnected);
        }

        public void ConnectDevices()
        {
            if (DeviceSet.Current == null)
                return;
            // ToList takes a snapshot of the devices first. Devices that already have a connector
            // are skipped, so calling this twice connects each device only once.
            foreach (var device in DeviceSet.Current.Devices.Values.ToList())
            {
                if (!Connectors.ContainsKey(device.DeviceID))
                    ConnectDevice(device);
            }
        }

        public void ClearConnectors()
        {
            if (DeviceSet.Current == null)
                return;
            foreach (var device in DeviceSet.Current.Devices.Values.ToList())
            {
                // Only devices in the current set are disconnected, so connectors of IDs no longer
                // in the set stay in the dictionary.
                if (Connectors.ContainsKey(device.DeviceID))
                    DisconnectDevice(device);
            }
        }

        public abstract void ConnectDevice(DeviceControl device);

        public virtual void DisconnectDevice(DeviceControl device)
        {
            Connectors.Remove(device.DeviceID);
            device.Connector = null;
        }

        protected abstract void BeginReceiving();

        protected abstract void DisconnectTransport();

        protected abstract void PreConnectTransport();

        /// <summary>
        /// Starts a connection attempt; it ends in OnConnect or RestartConnectTimer.
        /// </summary>
        protected abstract bool ConnectTransport();

        /// <summary>
        /// Called by the transport once it is connected (from any thread).
        /// </summary>
        protected void OnConnect()
        {
            lock (this)
            {
                if (connectTimer == null)
                {
                    // Disconnected while the attempt was in progress.
                    DisconnectTransport();
                    return;
                }
                // Disposing and nulling the timer stops any queued retry, which compares its own
                // timer with connectTimer.
                connectTimer.Dispose();
                connectTimer = null;
                // Receiving starts while the lock is still held, so a Disconnect cannot clear the
                // timer between the check above and this call.
                BeginReceiving();
            }
            PyxiSimForm.UpdateConnectionStatus("Connected", StatusLevel.Good);
            OnStateChange(ConnectionState.Connected);
        }

        /// <summary>
        /// Retries the connection after RetryInterval, unless it was disconnected meanwhile.
        /// </summary>
        protected void RestartConnectTimer()
        {
            lock (this)
            {
                // This does nothing once OnConnect or Disconnect has nulled the timer. For
                // example, with RetryInterval at 2000 a failed attempt is retried once, 2 s later.
                if (connectTimer != null)
                    connectTimer.Change(RetryInterval, Timeout.Infinite);
            }
        }

        private void RetryConnect(object timer)
        {
            lock (this)
            {
                if (timer != connectTimer)
                    return;
            }
            // ConnectTransport runs after the lock is released, so a Disconnect during the attempt
            // is caught by OnConnect, which then finds connectTimer null.
            if (!ConnectTransport())
                RestartConnectTimer();
        }

        protected void OnStateChange(ConnectionState state)
        {
            // The handler is copied to a local so that a handler removed on another thread between
            // the null check and the call cannot cause a null reference.
            var handler = StateChange;
            if (handler != null)
                handler(this, new ConnectionStateChangeEventArgs(state));
        }
    }
}
