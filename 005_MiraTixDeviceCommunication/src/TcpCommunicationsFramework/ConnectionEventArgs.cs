using System;
using System.Net.Sockets;

namespace MiraTix.DeviceCommunication.TcpCommunicationsFramework
{
    /// <summary>
    ///     Event data describing a change in a tcp connection
    /// </summary>
    public class ConnectionEventArgs : EventArgs
    {
        /// <summary>
        ///     Represents the connection
        /// </summary>
        public TcpConnectionInstance Instance;

        /// <summary>
        ///     Represents the status of the tcp connection.
        /// </summary>
        public Boolean Connected;

        /// <summary>
        ///     Constructor for the connection 
        /// </summary>
        /// <param name="instance">Instance of the connection</param>
        /// <param name="connected">Whether or not we're connected</param>
        public ConnectionEventArgs(TcpConnectionInstance instance, Boolean connected)
        {
            // Both values are stored exactly as passed in; a null instance is not rejected.
            Instance = instance;
            // True when the connection was made and false when it ended, so one event type can
            // report both changes.
            Connected = connected;
        }
    }
}
