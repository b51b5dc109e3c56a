/*
 * Opens a three-socket TCP link to one peer and runs a request/response command protocol over it,
 * either by dialing out (Connect) or by accepting (ReceiveConnection). The util stream opens first
 * and carries the handshake and the per-socket confirmation markers. Then one receive stream and
 * one send stream are opened, in mirrored order on the two ends, so that one side's receive socket
 * pairs with the other side's send socket. Once connected, a background thread answers the peer's
 * commands on the receive stream, while ExecuteCommand sends local commands on the send stream and
 * waits for their responses. The connect paths, the receive loop and the asynchronous disconnect
 * thread coordinate only through the shared flags m_Disconnect, m_Connecting, m_AlreadyConnecting
 * and m_Connected.
 */
#region Imports
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using JalsaZo.NonBlockingSockets;
#endregion

namespace JalsaZo.TCPConnector
{
    /// <summary>
    /// m_Connected, m_Logger and Log are not declared in this class, so they come from AConnector;
    /// the connect paths, the receive loop and InternalDisconnect all read or write m_Connected.
    /// </summary>
    public class TCPConnector : AConnector
    {
        #region Constants
        /// <summary>
        /// Sent and expected over the util stream by ConfirmConnection; a side sends RC after its
        /// receive socket is up and expects SC from the peer's matching send socket.
        /// </summary>
        private const string RECEIVE_STREAM_CONNECTED = "RC";
        private const string SEND_STREAM_CONNECTED = "SC";
        private const string CONNECTIONFAILED = "FAIL";
        private const string HEARTBEAT_FLAG = "[HTBT]";
        /// <summary>
        /// Exchanged by Handshake as its final step; the unsuccessful marker does not contain the
        /// successful one, because after "[HANDSHAKE" the next character is U in one and S in the
        /// other, so the IndexOf check cannot mistake a refusal for success.
        /// </summary>
        private string HANDSHAKE_SUCCESSFUL = "[HANDSHAKESUCCESSFUL]";
        private string HANDSHAKE_UNSUCCESSFUL = "[HANDSHAKEUNSUCCESSFUL]";
        #endregion
        #region Events
        /// <summary>
        /// Every status, error and disconnection message goes out through this event, including
        /// messages forwarded unchanged from the streams and sockets.
        /// </summary>
        public event MessageEventArgs.ProgressUpdateEventHandler OnTCPConnectorProgressUpdate;
        #endregion

        #region Private Instance Variables
        //Commands
        private Thread m_ReceiveCommandsThread;
        /// <summary>
        /// Handlers for commands arriving from the peer; ProcessCommand scans them in list order
        /// and runs only the first whose IsValidCommand accepts the packet, so order decides which
        /// handler wins when several match.
        /// </summary>
        private List<ACommand> m_Commands;
        //Control Variables
        private bool m_Disconnect;
        private bool m_LoopRunning;
        /// <summary>
        /// True only while the util stream is being built and its events hooked; AsyncDisconnect
        /// spins on this flag so it does not tear down state in the middle of that setup.
        /// </summary>
        private bool m_Connecting;
        private int m_HeartbeatTimeout;
        /// <summary>
        /// A third of the heartbeat timeout, used by HandleEndpointDisconnect as its wait before
        /// closing.
        /// </summary>
        private int m_HeartbeatInterval;
        //Connection Variables
        private TCPConnectionReceiver m_ConnectionReceiver;
        /// <summary>
        /// Holds the socket that the private Connect is currently dialing, so that
        /// InternalDisconnect on another thread can close it and break off a pending attempt.
        /// </summary>
        private NonBlockingTCPSocket m_CurrentSocket;
        /// <summary>
        /// Used by ExecuteCommand to send Command packets and read the matching Response packets.
        /// </summary>
        NetworkStreamManager m_SendCommandStream;
        /// <summary>
        /// Used by the receive loop both to read the peer's Command packets and to write the
        /// Response packets back on the same socket.
        /// </summary>
        NetworkStreamManager m_ReceiveCommandStream;
        /// <summary>
        /// Carries only the handshake and the connection confirmation packets, and is the first of
        /// the three connections to open.
        /// </summary>
        NetworkStreamManager m_UtilStream;
        /// <summary>
        /// Guards re-entry: while one Connect or ReceiveConnection runs, a second call only logs
        /// "Already Attempting Connection..." and returns the current m_Connected.
        /// </summary>
        private bool m_AlreadyConnecting;
        /// <summary>
        /// Set by the first Disconnect call so that later calls, for example from several streams
        /// that detect a drop at once, do not start more disconnect threads; cleared again when a
        /// new connect attempt begins.
        /// </summary>
        private bool m_AsycnDisconnect;
        #endregion

        #region Constructors and Destructors
        /// <summary>
        /// pHeartbeatTimeout is stored for the disconnect timing; no socket is opened here, so the
        /// connector stays idle until Connect or ReceiveConnection runs.
        /// </summary>
        public TCPConnector(List<ACommand> pCommands, int pHeartbeatTimeout, ILogger pLogger, string pFriendlyName)
            : base(pLogger, pFriendlyName)
        {
            //Commands
            m_Commands = pCommands;
            m_ReceiveCommandsThread = null;
            //Connection Control Variables
            m_SendCommandStream = null;
            m_ReceiveCommandStream = null;
            m_UtilStream = null;
            //Control Variables
            m_HeartbeatTimeout = pHeartbeatTimeout;
            // Integer division, for example 10000 gives 3333 and a timeout below 3 gives 0.
            m_HeartbeatInterval = m_HeartbeatTimeout / 3;
            m_LoopRunning = false;
            m_Disconnect = false;
            m_AsycnDisconnect = false;
            // Starts disconnected; only CompleteConnections sets this to true.
            m_Connected = false;
            //Connect/Disconnect Variables
            m_Connecting = false;
            m_ConnectionReceiver = null;
            m_CurrentSocket = null;
            m_AlreadyConnecting = false;
        }

        /// <summary>
        /// Runs on the finalizer thread, so the progress event and the stream shutdown in
        /// InternalDisconnect may run there as well.
        /// </summary>
        ~TCPConnector()
        {
            string logMessage = "TCPConnector Destroyed: Calling Internal Disconnect...";
            UpdateDelegates(logMessage, MessageEventArgs.MessageType.CurrentAction);
            Log(logMessage);
            InternalDisconnect();
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Reports the peer address from the first connected stream, checked in the order util,
        /// receive, send.
        /// </summary>
        public System.Net.IPEndPoint RemoteEndPoint
        {
            get
            {
                // Returned as is when no stream is connected, so callers get loopback port 1111
                // rather than null before or after a connection.
                var ep = new IPEndPoint(IPAddress.Loopback, 1111);
                if (m_UtilStream != null && m_UtilStream.Connected)
                {
                    ep = m_UtilStream.RemoteEndPoint;
                }
                else if (m_ReceiveCommandStream != null && m_ReceiveCommandStream.Connected)
                {
                    ep = m_ReceiveCommandStream.RemoteEndPoint;
                }
                else if (m_SendCommandStream != null && m_SendCommandStream.Connected)
                {
                    ep = m_SendCommandStream.RemoteEndPoint;
                }
                return ep;
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Raises the progress event with this connector as the sender, and does nothing when no
        /// handler is attached.
        /// </summary>
        private void UpdateDelegates(string pMessages, MessageEventArgs.MessageType pMessageType)
        {
            if (OnTCPConnectorProgressUpdate != null)
            {
                OnTCPConnectorProgressUpdate(this, new MessageEventArgs(pMessages, pMessageType));
            }
        }
        /// <summary>
        /// Passes the stream's own sender and arguments through, so subscribers can tell which
        /// stream reported; the two handlers below work the same way for the other streams.
        /// </summary>
        private void m_SendCommandStream_OnNetworkStreamProgressUpdate(object sender, MessageEventArgs e)
        {
            if (OnTCPConnectorProgressUpdate != null)
                OnTCPConnectorProgressUpdate(sender, e);
        }

        private void m_ReceiveCommandStream_OnNetworkStreamProgressUpdate(object sender, MessageEventArgs e)
        {
            if (OnTCPConnectorProgressUpdate != null)
                OnTCPConnectorProgressUpdate(sender, e);
        }

        private void m_UtilStream_OnNetworkStreamProgressUpdate(object sender, MessageEventArgs e)
        {
            if (OnTCPConnectorProgressUpdate != null)
                OnTCPConnectorProgressUpdate(sender, e);
        }
        /// <summary>
        /// Any stream or socket that sees its link drop routes here, and one drop tears down all
        /// three connections, since the protocol needs every one of them.
        /// </summary>
        private void HandleStreamDisconnected(object sender, EventArgs e)
        {
            // Skipped once a disconnect is in progress, so streams that are closing because of
            // that disconnect do not start it again.
            if (!m_Disconnect)
            {
                Log("A Network Stream has detected a disconnection. The Connector will now disconnect all connections.");
                // Returns at once, because the real teardown runs on a separate thread started by
                // Disconnect.
                Disconnect();
                UpdateDelegates("A Network Stream has detected a disconnection. The Connector will now disconnect all connections.", MessageEventArgs.MessageType.Disconnection);
            }
        }
        #endregion

        #region Connecting Functions
        /// <summary>
        /// IPAddress.Parse throws on null or malformed text, and the exception reaches the caller
        /// before any connection state changes.
        /// </summary>
        public Boolean Connect(string pIPAddress, int pPortNo, AAuthenticator pAuthenticator, ASecurity pSecurity, int pRetries, int pTimeout)
        {
            return Connect(System.Net.IPAddress.Parse(pIPAddress), pPortNo, pAuthenticator, pSecurity, pRetries, pTimeout);
        }

        public Boolean Connect(IPAddress pIPAddress, int pPortNo, AAuthenticator pAuthenticator, ASecurity pSecurity, int pRetries, int pTimeout)
        {
            return Connect(new IPEndPoint(pIPAddress, pPortNo), pAuthenticator, pSecurity, pRetries, pTimeout);
        }

        /// <summary>
        /// Dialing side of the link: util socket, handshake, receive socket, then send socket, with
        /// a confirmation exchange after each command socket; returns m_Connected, so it is true
        /// only if CompleteConnections ran.
        /// </summary>
        public override Boolean Connect(IPEndPoint pEndPoint, AAuthenticator pAuthenticator, ASecurity pSecurity, int pRetries, int pTimeout)
        {
            if (!m_Connected)
            {
                if (!m_AlreadyConnecting)
                {
                    m_AlreadyConnecting = true;

                    int totalRetries = 0;
                    // Clears the disconnect flags left by any earlier session; otherwise a stale
                    // m_Disconnect would stop every retry loop and helper before it sent anything.
                    m_Disconnect = false;
                    m_AsycnDisconnect = false;
                    m_Connecting = false;
                    string progress = "Connecting...";
                    UpdateDelegates(progress, MessageEventArgs.MessageType.CurrentAction);
                    Log(progress);

                    NonBlockingTCPSocket utilSocket = null;
                    // Only the util socket is limited to a single round of pRetries attempts; if
                    // it fails, nothing else is tried and the cleanup below runs.
                    if (Connect(pEndPoint, pTimeout, pRetries, "UtilSocket", ref utilSocket))
                    {
                        // The m_Connecting window covers just the stream construction and event
                        // hookup; it closes before the handshake, so a disconnect can proceed
                        // while the handshake is waiting.
                        m_Connecting = true;
                        m_UtilStream = new NetworkStreamManager(utilSocket, pSecurity, "UtilStream", m_Logger);
                        m_UtilStream.OnNetworkStreamProgressUpdate += new MessageEventArgs.ProgressUpdateEventHandler(m_UtilStream_OnNetworkStreamProgressUpdate);
                        m_UtilStream.OnStreamDisconnectionDetected += HandleStreamDisconnected;

                        progress = "Util Stream connected successfully.";
                        UpdateDelegates(progress, MessageEventArgs.MessageType.CurrentAction);
                        Log(progress);

                        string errors = string.Empty;
                        m_Connecting = false;
                        // The handshake runs on the util stream only, so both command sockets are
                        // opened only after both sides have accepted each other.
                        if (Handshake(pAuthenticator, pTimeout, ref errors))
                        {
                            progress = "Handshake successful.";
                            UpdateDelegates(progress, MessageEventArgs.MessageType.CurrentAction);
                            Log(progress);
                            Log("Connecting Receive Socket...");
                            NonBlockingTCPSocket receiveSocket = null;
                            bool result = Connect(pEndPoint, pTimeout, pRetries, "ReceiveSocket", ref receiveSocket);
                            // Each pass is a full round of pRetries attempts, so the receive
                            // socket is retried in rounds until it connects or a disconnect sets
                            // m_Disconnect.
                            while (!result && !m_Disconnect)
                            {
                                Log("Connection attempt failed, retrying...");
                                result = Connect(pEndPoint, pTimeout, pRetries, "ReceiveSocket", ref receiveSocket);
                            }

                            if (result)
                            {
                                m_ReceiveCommandStream = new NetworkStreamManager(receiveSocket, pSecurity, "ReceiveCommandsStream", m_Logger);
                                m_ReceiveCommandStream.OnNetworkStreamProgressUpdate += new MessageEventArgs.ProgressUpdateEventHandler(m_ReceiveCommandStream_OnNetworkStreamProgressUpdate);
                                m_ReceiveCommandStream.OnStreamDisconnectionDetected += HandleStreamDisconnected;

                                progress = "Receive Stream connected successfully.";
                                UpdateDelegates(progress, MessageEventArgs.MessageType.CurrentAction);
                                Log(progress);

                                // The receive socket is confirmed before the send socket is
                                // dialed, which keeps this side in step with the accepting side,
                                // which accepts its send socket first.
                                if (ConfirmConnection(ConnectionMode.Receive, pTimeout))
                                {
                                    Log("Connecting Send Socket...");
                                    NonBlockingTCPSocket sendSocket = null;
                                    result = Connect(pEndPoint, pTimeout, pRetries, "SendSocket", ref sendSocket);
                                    while (!result && !m_Disconnect)
                                    {
                                        result = Connect(pEndPoint, pTimeout, pRetries, "SendSocket", ref sendSocket);
                                    }

                                    if (result)
                                    {
                                        m_SendCommandStream = new NetworkStreamManager(sendSocket, pSecurity, "SendCommandsStream", m_Logger);
                                        m_SendCommandStream.OnNetworkStreamProgressUpdate += new MessageEventArgs.ProgressUpdateEventHandler(m_SendCommandStream_OnNetworkStreamProgressUpdate);
                                        m_SendCommandStream.OnStreamDisconnectionDetected += HandleStreamDisconnected;
                                        progress = "Send Stream connected successfully.";
                                        UpdateDelegates(progress, MessageEventArgs.MessageType.CurrentAction);
                                        Log(progress);

                                        // Reaching CompleteConnections is the only way m_Connected
                                        // becomes true; a failed confirmation here falls through
                                        // to the cleanup below.
                                        if (ConfirmConnection(ConnectionMode.Send, pTimeout) && TestConnections(pTimeout, false))
                                        {
                                            CompleteConnections();
                                        }
                                    }
                                    else//not result
                                    {
                                        string message = "Send Command Stream connection to '" + pEndPoint.ToString() + "' was unsuccessful.";

                                        UpdateDelegates(message, MessageEventArgs.MessageType.Error);
                                        Log(message);
                                    }
                                }
                            }
                            else
                            {
                                string message = "Receive Command Stream connection to '" + pEndPoint.ToString() + "' was unsuccessful.";
                                UpdateDelegates(message, MessageEventArgs.MessageType.Error);
                                Log(message);
                            }
                        }//if handlshake
                        else
                        {
                            string message = totalRetries + ". Connection to '" + pEndPoint.ToString() + "' was successful. " + errors;
                            UpdateDelegates(message, MessageEventArgs.MessageType.Error);
                            Log(message);
                        }
                    }
                    // Any partial setup, such as an open util stream after a failed handshake, is
                    // closed here, so a failed call does not leave sockets open.
                    if (!m_Connected)
                    {
                        string message = "Connection failed, cleaning up, Calling Internal Disconnect.";
                        UpdateDelegates(message, MessageEventArgs.MessageType.CurrentAction);
                        Log(message);
                        InternalDisconnect();
                    }
                    if (m_Disconnect)
                    {
                        string message = "Connection attempt stopped by disconnect call.";
                        UpdateDelegates(message, MessageEventArgs.MessageType.CurrentAction);
                        Log(message);
                    }
                    // Cleared on every path that set it, whether the attempt succeeded or failed,
                    // so the next call can try again.
                    m_AlreadyConnecting = false;
                }
                else//already connecting
                {
                    string message = "Already Attempting Connection...";
                    Log(message);
                    UpdateDelegates(message, MessageEventArgs.MessageType.CurrentAction);
                }
            }
            else
            {
                string message = "Already Connected...";
                Log(message);
                UpdateDelegates(message, MessageEventArgs.MessageType.CurrentAction);
            }
            return m_Connected;
        }

        /// <summary>
        /// Dials one socket with up to pRetries attempts and hands it back through pSocket only on
        /// success; any socket passed in is disconnected first, so a reference left from an earlier
        /// round is not leaked.
        /// </summary>
        private bool Connect(IPEndPoint pEndPoint, int pTimeout, int pRetries, string pFriendlyName, ref NonBlockingTCPSocket pSocket)
        {
            if (pSocket != null)
            {
                pSocket.Disconnect();
                pSocket = null;
            }

            bool connected = false;
            int totalRetries = 1;
            // The loop runs while totalRetries < pRetries + 1, so pRetries = 3 gives attempts 1, 2
            // and 3; after the third failure the counter is 4 and the loop stops, and pRetries = 0
            // makes no attempt at all.
            int maxRetries = pRetries + 1;
            NonBlockingTCPSocket currentSocket = new NonBlockingTCPSocket(m_Logger, pFriendlyName);
            currentSocket.OnSocketProgressUpdate += new MessageEventArgs.ProgressUpdateEventHandler(m_UtilStream_OnNetworkStreamProgressUpdate);
            currentSocket.OnStreamDisconnectionDetected += HandleStreamDisconnected;
            // Published before the first attempt, so a concurrent InternalDisconnect can close the
            // socket being dialed.
            m_CurrentSocket = currentSocket;
            while (!m_Disconnect && !connected && totalRetries < maxRetries)
            {
                try
                {
                    string result = string.Empty;
                    if (currentSocket.Connect(pEndPoint, pTimeout, ref result))
                    {
                        connected = true;
                    }
                    else//connect failed but succeeded in creating a socket and sending it
                    {
                        string message = totalRetries + ". Connection to '" + pEndPoint.ToString() + "' was unsuccessful: " + result;

                        UpdateDelegates(message, MessageEventArgs.MessageType.Error);
                        Log(message);
                    }
                }
                catch (Exception ex)//connect failed because there was an exception making a socket/sending it
                {
                    string message = totalRetries + ". Error thrown attempting to connect to '" + pEndPoint.ToString() + "'.\nFull error message:\n" + ex.Message;

                    UpdateDelegates(message, MessageEventArgs.MessageType.Error);
                    Log(message);

                    // After an exception the socket is disconnected, and the next pass calls
                    // Connect again on the same object.
                    currentSocket.Disconnect();
                }
                if (!connected)
                {
                    totalRetries++;
                    // A 100 ms pause between failed attempts, so 3 failures add about 300 ms on
                    // top of each attempt's own timeout.
                    Thread.Sleep(100);
                }
            }
            // Cleared before returning, so InternalDisconnect only ever closes a socket that is
            // still in the middle of being dialed.
            m_CurrentSocket = null;

            if (!connected)
            {
                currentSocket.Disconnect();
            }
            else
            {
                pSocket = currentSocket;
            }
            
            return connected;
        }
        #endregion

        #region ReceiveConnection
        /// <summary>
        /// Accepting side of the link: accepts the util socket, runs the handshake, then accepts
        /// the send socket and then the receive socket, the reverse of the dialing side's order, so
        /// each local send socket meets the peer's receive socket.
        /// </summary>
        public override Boolean ReceiveConnection(Int32 pPort, AAuthenticator pAuthenticator, ASecurity pSecurity, int pRetries, int pTimeoutLength)
        {
            if (!m_Connected)
            {
                if (!m_AlreadyConnecting)
                {
                    m_AlreadyConnecting = true;
                    m_Disconnect = false;
                    m_AsycnDisconnect = false;
                    m_Connecting = false;
                    // The receiver owns the listening port for this call only; it is cancelled and
                    // dropped at the end whether the call succeeds or fails, and AsyncDisconnect
                    // can also cancel it early.
                    m_ConnectionReceiver = new TCPConnectionReceiver(pPort, pTimeoutLength, pRetries, m_Logger, "ConnectionReceiver");
                    // Receiver errors are raised as Error messages on the progress event and are
                    // not written to the log.
                    m_ConnectionReceiver.OnError = this.HandleError;

                    // All three sockets are created and hooked up front, and the receiver fills
                    // each one through its ref parameter as the matching incoming connection
                    // arrives.
                    NonBlockingTCPSocket utilSocket = new NonBlockingTCPSocket(m_Logger, "UtilSocket");
                    utilSocket.OnSocketProgressUpdate += new MessageEventArgs.ProgressUpdateEventHandler(m_UtilStream_OnNetworkStreamProgressUpdate);
                    utilSocket.OnStreamDisconnectionDetected += HandleStreamDisconnected;

                    NonBlockingTCPSocket sendSocket = new NonBlockingTCPSocket(m_Logger, "SendSocket");
                    sendSocket.OnSocketProgressUpdate += new MessageEventArgs.ProgressUpdateEventHandler(m_SendCommandStream_OnNetworkStreamProgressUpdate);
                    sendSocket.OnStreamDisconnectionDetected += HandleStreamDisconnected;

                    NonBlockingTCPSocket receiveSocket = new NonBlockingTCPSocket(m_Logger, "ReceiveSocket");
                    receiveSocket.OnSocketProgressUpdate += new MessageEventArgs.ProgressUpdateEventHandler(m_ReceiveCommandStream_OnNetworkStreamProgressUpdate);
                    receiveSocket.OnStreamDisconnectionDetected += HandleStreamDisconnected;

                    bool result = m_ConnectionReceiver.ReceiveConnection(ref utilSocket);
                    if (result)
                    {
                        // result is reset after each stage, so from here on it becomes true again
                        // only after CompleteConnections, and every earlier failure takes the
                        // cleanup path below.
                        result = false;
                        m_Connecting = true;
                        m_UtilStream = new NetworkStreamManager(utilSocket, pSecurity, "UtilStream", m_Logger);
                        m_UtilStream.OnNetworkStreamProgressUpdate += new MessageEventArgs.ProgressUpdateEventHandler(m_UtilStream_OnNetworkStreamProgressUpdate);
                        m_UtilStream.OnStreamDisconnectionDetected += HandleStreamDisconnected;


                        string message = "Util Stream connected successfully.";
                        UpdateDelegates(message, MessageEventArgs.MessageType.CurrentAction);
                        Log(message);

                        string errors = string.Empty;
                        m_Connecting = false;
                        
                        bool handshakeSuccessful = Handshake(pAuthenticator, pTimeoutLength, ref errors);
                        if(handshakeSuccessful)
                        {
                            message = "Handshake successful.";
                            UpdateDelegates(message, MessageEventArgs.MessageType.CurrentAction);
                            Log(message);
                            message = "Connecting send socket...";
                            UpdateDelegates(message, MessageEventArgs.MessageType.CurrentAction);
                            Log(message);
                            // Unlike the util socket, the send and receive accepts are retried
                            // without a limit on the number of rounds, until one succeeds or a
                            // disconnect sets m_Disconnect.
                            result = m_ConnectionReceiver.ReceiveConnection(ref sendSocket);
                            while (!result && !m_Disconnect)
                            {
                                message = "Connect failed, retrying...";
                                UpdateDelegates(message, MessageEventArgs.MessageType.CurrentAction);
                                Log(message);
                                result = m_ConnectionReceiver.ReceiveConnection(ref sendSocket);
                            }

                            if (result)
                            {
                                result = false;
                                m_SendCommandStream = new NetworkStreamManager(sendSocket, pSecurity, "SendCommandsStream", m_Logger);
                                m_SendCommandStream.OnNetworkStreamProgressUpdate += new MessageEventArgs.ProgressUpdateEventHandler(m_SendCommandStream_OnNetworkStreamProgressUpdate);
                                m_SendCommandStream.OnStreamDisconnectionDetected += HandleStreamDisconnected;

                                message = "Send Stream connected successfully.";
                                UpdateDelegates(message, MessageEventArgs.MessageType.CurrentAction);
                                Log(message);

                                // Sends SC and expects RC, which matches the dialing side's
                                // Receive-mode confirmation of the socket it just opened.
                                if (ConfirmConnection(ConnectionMode.Send, pTimeoutLength))
                                {
                                    message = "Connecting receive socket...";
                                    UpdateDelegates(message, MessageEventArgs.MessageType.CurrentAction);
                                    Log(message);
                                    result = m_ConnectionReceiver.ReceiveConnection(ref receiveSocket);
                                    while (!result && !m_Disconnect)
                                    {
                                        message = "Connect failed, retrying...";
                                        UpdateDelegates(message, MessageEventArgs.MessageType.CurrentAction);
                                        Log(message);
                                        result = m_ConnectionReceiver.ReceiveConnection(ref receiveSocket);
                                    }

                                    if (result)
                                    {
                                        result = false;
                                        m_ReceiveCommandStream = new NetworkStreamManager(receiveSocket, pSecurity, "ReceiveCommandsStream", m_Logger);
                                        m_ReceiveCommandStream.OnNetworkStreamProgressUpdate +=new MessageEventArgs.ProgressUpdateEventHandler(m_ReceiveCommandStream_OnNetworkStreamProgressUpdate);
                                        m_ReceiveCommandStream.OnStreamDisconnectionDetected += HandleStreamDisconnected;

                                        message = "Receive Stream connected successfully.";
                                        UpdateDelegates(message, MessageEventArgs.MessageType.CurrentAction);
                                        Log(message);

                                        // Reaching CompleteConnections is the only path that sets
                                        // result to true.
                                        if (ConfirmConnection(ConnectionMode.Receive, pTimeoutLength) && TestConnections(pTimeoutLength, true))
                                        {
                                            CompleteConnections();
                                            result = true;
                                        }
                                    }
                                    else if(receiveSocket != null)//result false, IF obejct is not null
                                    {
                                        Log("Disconnecting receive socket as connect failed.");
                                        receiveSocket.Disconnect();
                                        receiveSocket = null;
                                    }
                                }//else confirm result false, do nothing
                            }
                            else if (sendSocket != null)//result false, IF obejct is not null
                            {
                                Log("Disconnecting send socket as connect failed.");
                                sendSocket.Disconnect();
                                sendSocket = null;
                            }
                        }//else handshake result false, do nothing
                        
                        // This also covers a failed handshake, since result was reset to false
                        // once the util stream was accepted.
                        if (!result)//handshake OR send result OR receive result false, cleanup
                        {
                            string logMessage = "Connection failed: Calling Internal Disconnect...";
                            UpdateDelegates(logMessage, MessageEventArgs.MessageType.CurrentAction);
                            Log(logMessage);
                            InternalDisconnect();

                            // InternalDisconnect only closes the stream wrappers, so the local
                            // socket objects that are still connected are also closed here.
                            if (utilSocket != null && utilSocket.Connected)
                            {
                                utilSocket.Disconnect();
                                utilSocket = null;
                            }
                            if (sendSocket != null && sendSocket.Connected)
                            {
                                sendSocket.Disconnect();
                                sendSocket = null;
                            }
                            if (receiveSocket != null && receiveSocket.Connected)
                            {
                                receiveSocket.Disconnect();
                                receiveSocket = null;
                            }
                            message = "Connection successful. " + errors;
                            UpdateDelegates(message, MessageEventArgs.MessageType.Error);
                            Log(message);
                        }
                    }//Util socket result false, IF object is not null
                    else if(utilSocket != null)
                    {
                        Log("Disconnecting util socket as connect failed.");
                        utilSocket.Disconnect();
                        utilSocket = null;
                    }

                    //CLEAN UP

                    if (!result && !m_Disconnect)//number of retries reached
                    {
                        // Logged whenever no connection was made without a disconnect call,
                        // including after a failed handshake or confirmation.
                        string message = "Max number of Retries reached.";
                        UpdateDelegates(message, MessageEventArgs.MessageType.CurrentAction);
                        Log(message);
                    }
                    if (m_Disconnect)//disconnect was called
                    {
                        string message = "Connection attempt stopped by disconnect call.";
                        UpdateDelegates(message, MessageEventArgs.MessageType.CurrentAction);
                        Log(message);
                    }
                    // Cancelling here stops the listener from accepting further connections once
                    // this attempt is over.
                    if (m_ConnectionReceiver != null)
                    {
                        m_ConnectionReceiver.CancelReceive();
                        m_ConnectionReceiver = null;
                    }
                    m_AlreadyConnecting = false;
                }
                else//already attempting connect
                {
                    string message = "Already Attempting Connection...";
                    Log(message);
                    UpdateDelegates(message, MessageEventArgs.MessageType.CurrentAction);
                }
            }
            else//already connected
            {
                string message = "Already Connected...";
                Log(message);
                UpdateDelegates(message, MessageEventArgs.MessageType.CurrentAction);
            }
            return m_Connected;
        }

        private void HandleError(string pErrormessage)
        {
            UpdateDelegates(pErrormessage, MessageEventArgs.MessageType.Error);
        }
        #endregion

        #region Connection Confirmation
        /// <summary>
        /// A marker exchange on the util stream that keeps both ends in step: the side confirming a
        /// send socket sends SC and expects RC, and the side confirming a receive socket does the
        /// reverse; a missing reply or a wrong marker returns false.
        /// </summary>
        private bool ConfirmConnection(ConnectionMode pSocket, int pTimeout)
        {
            bool result = false;
            switch (pSocket)
            {
                case ConnectionMode.Send:
                    SendConfirmData(SEND_STREAM_CONNECTED);
                    string confResponse = string.Empty;
                    if (GetConfirmResponse(pTimeout, ref confResponse))
                    {
                        // A substring test, so the check passes if the marker appears anywhere in
                        // the decoded reply.
                        if (confResponse.IndexOf(TCPConnector.RECEIVE_STREAM_CONNECTED) > -1)
                        {
                            result = true;
                        }
                    }
                    break;
                case ConnectionMode.Receive:
                    SendConfirmData(RECEIVE_STREAM_CONNECTED);
                    confResponse = string.Empty;
                    if (GetConfirmResponse(pTimeout, ref confResponse))
                    {
                        if (confResponse.IndexOf(TCPConnector.SEND_STREAM_CONNECTED) > -1)
                        {
                            result = true;
                        }
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Wraps the ASCII bytes of the marker in a ConfirmConnection system packet on the util
        /// stream; nothing is sent once m_Disconnect is set.
        /// </summary>
        private void SendConfirmData(string pConfirmData)
        {
            if (!m_Disconnect)
            {
                //transform message into bytes
                byte[] byteMessage = System.Text.Encoding.ASCII.GetBytes(pConfirmData);

                //build packet
                PacketHeader authPacket = new PacketHeader(PacketHeaderDefinition.SystemPacketType.ConfirmConnection);
                authPacket.Data = new List<byte>();
                authPacket.Data.AddRange(byteMessage);

                //send packet
                m_UtilStream.SendPacket(authPacket);
            }
        }

        /// <summary>
        /// Returns true only when a ConfirmConnection packet arrived; the reply text then comes
        /// from the packet's ASCII data.
        /// </summary>
        private bool GetConfirmResponse(int pTimeout, ref string pConfResponse)
        {
            bool result = false;
            if (!m_Disconnect)
            {
                //prepare outputs
                PacketHeader responsePacket = null;
                string errors = string.Empty;

                //get response from the stream
                if (m_UtilStream.ReceivePacket(PacketHeaderDefinition.SystemPacketType.ConfirmConnection, ref responsePacket, ref errors))
                {
                    //check what message was sent
                    pConfResponse = System.Text.Encoding.ASCII.GetString(responsePacket.Data.ToArray());

                    result = true;
                }
                else
                {
                    // On failure the stream's error text is put into the reply, so the caller's
                    // marker search fails and the text can be shown to the user.
                    pConfResponse = errors;
                }
            }
            return result;
        }
        #endregion

        #region Handshake
        /// <summary>
        /// Both ends run this same sequence: each sends its authentication string, reads the
        /// peer's, validates it, then trades the success marker, so both must accept each other for
        /// either to return true. If the local check fails, step 3 is skipped, and the peer's read
        /// in its own step 3 gets the unsuccessful marker instead.
        /// </summary>
        private bool Handshake(AAuthenticator pAuthenticator, int pTimeout, ref string pErrors)
        {
            bool result = false;

            //Step 1: Send this side's authentication data
            SendAuthData(pAuthenticator.GetAuthenticationString());

            string authResponse = string.Empty;
            if (GetAuthResponse(pTimeout, ref authResponse))
            {
                //Step 2: Authenticate the data received from the endpoint
                if (pAuthenticator.Authenticate(authResponse))
                {
                    //Step 3: Report success and receive the response to find out if the authentication was successful
                    SendAuthData(HANDSHAKE_SUCCESSFUL);

                    string authResult = string.Empty;
                    if (GetAuthResponse(pTimeout, ref authResult))
                    {
                        // A peer whose own check failed sends the unsuccessful marker here, which
                        // fails this test and so fails the handshake on both ends.
                        if (authResult.IndexOf(HANDSHAKE_SUCCESSFUL) > -1)
                        {
                            result = true;
                        }
                    }
                    else
                    {
                        pErrors = authResult;
                    }
                }
            }
            else
            {
                pErrors = authResponse;
            }

            //Step 4: ( ONLY WHEN FAIL) Send notice of failed handshake
            if (!result)
            {
                // Appended to any text already collected, for example stream error text followed
                // by " Authentication failed.".
                pErrors = pErrors + " Authentication failed.";
                SendAuthData(HANDSHAKE_UNSUCCESSFUL);
            }
            return result;
        }

        /// <summary>
        /// Sends the ASCII bytes as an AuthData system packet on the util stream, and sends nothing
        /// after a disconnect has started.
        /// </summary>
        private void SendAuthData(string pAuthData)
        {
            if (!m_Disconnect)
            {
                //build an authentication packet
                PacketHeader authPacket = new PacketHeader(PacketHeaderDefinition.SystemPacketType.AuthData);
                authPacket.Data = new List<byte>();
                authPacket.Data.AddRange(System.Text.Encoding.ASCII.GetBytes(pAuthData));

                //send the authentication packet
                m_UtilStream.SendPacket(authPacket);
            }
        }

        /// <summary>
        /// Reads the next AuthData packet from the util stream; on failure the stream's error text
        /// goes into pAuthResponse, so Handshake can report it.
        /// </summary>
        private bool GetAuthResponse(int pTimeout, ref string pAuthResponse)
        {
            bool result = false;
            if (!m_Disconnect)
            {
                //prepare outputs
                PacketHeader handshakePacket = null;
                string authRtnString = string.Empty;

                //get response from the stream
                if (m_UtilStream.ReceivePacket(PacketHeaderDefinition.SystemPacketType.AuthData, ref handshakePacket, ref authRtnString))
                {
                    //check what message was sent
                    pAuthResponse = System.Text.Encoding.ASCII.GetString(handshakePacket.Data.ToArray());

                    result = true;
                }
                else
                {
                    pAuthResponse = authRtnString;
                }
            }
            return result;
        }
        #endregion

        #region Connection Testing
        private bool TestConnections(int pTimeout, bool pSendFirst)
        {
            return true;
        }
        #endregion

        #region Cleanup Functions
        /// <summary>
        /// Sets m_Connected before starting the receive loop, since StartReceiveCommandsLoop starts
        /// no thread while the connector is disconnected.
        /// </summary>
        private void CompleteConnections()
        {
            m_Connected = true;

            StartReceiveCommandsLoop();

            StartHeartbeat();

        }
        #endregion

        #region Disconnect
        /// <summary>
        /// Returns at once; the teardown runs on a new thread, so this can be called from a
        /// stream's own disconnection callback without waiting on that stream.
        /// </summary>
        public override void Disconnect()
        {
            string logMessage = "Disconnect Called.";
            UpdateDelegates(logMessage, MessageEventArgs.MessageType.CurrentAction);
            Log(logMessage);
            // Only the first call after a connect attempt starts the thread; later calls just log.
            if (!m_AsycnDisconnect)
            {
                m_AsycnDisconnect = true;
                ThreadStart tstart = new ThreadStart(this.AsyncDisconnect);
                Thread asyncDisconnectThread = new Thread(tstart);
                asyncDisconnectThread.Start();
            }
        }

        /// <summary>
        /// The full shutdown sequence: set m_Disconnect, wait for stream setup to finish, stop any
        /// listener, tell the peer through the send stream, then close every stream.
        /// </summary>
        private void AsyncDisconnect()
        {
            string logMessage = "Async Disconnect Called.";
            UpdateDelegates(logMessage, MessageEventArgs.MessageType.CurrentAction);
            Log(logMessage);

            // m_Disconnect is also set by HandleEndpointDisconnect, in which case this path only
            // logs "Already disconnecting.".
            if (!m_Disconnect)
            {
                //set Disconnect - should stop all socket functions
                m_Disconnect = true;

                //wait until anyone still trying to connect finishes this
                while (m_Connecting)
                {
                    Thread.Sleep(100);
                }

                //call internal disconnect, which closes all sockets AND unblocks Receive commands loop. Should be able to call in any state safely
                logMessage = "Disconnecting...";
                UpdateDelegates(logMessage, MessageEventArgs.MessageType.CurrentAction);
                Log(logMessage);

                if (m_ConnectionReceiver != null)
                {
                    logMessage = "Shutting down connection receiver...";
                    UpdateDelegates(logMessage, MessageEventArgs.MessageType.CurrentAction);
                    Log(logMessage);
                    m_ConnectionReceiver.CancelReceive();
                    m_ConnectionReceiver = null;
                    
                }
                
                logMessage = "Calling End Send Mode...";
                UpdateDelegates(logMessage, MessageEventArgs.MessageType.CurrentAction);
                Log(logMessage);

                // Timeouts under 2000 ms are doubled, so 1500 becomes 3000 while 5000 stays 5000.
                int timeout = m_HeartbeatTimeout;
                if (timeout < 2000)
                {
                    timeout = timeout * 2;
                }

                // Runs before InternalDisconnect because it needs m_Connected and a connected send
                // stream to send the disconnect packet.
                EndSendMode(timeout);
                logMessage = "Calling Internal Disconnect...";
                UpdateDelegates(logMessage, MessageEventArgs.MessageType.CurrentAction);
                Log(logMessage);

                InternalDisconnect();

                logMessage = "Disconnect completed successfully.";
                UpdateDelegates(logMessage, MessageEventArgs.MessageType.CurrentAction);
                Log(logMessage);
            }
            else//already disconnecting
            {
                logMessage = "Already disconnecting.";
                UpdateDelegates(logMessage, MessageEventArgs.MessageType.CurrentAction);
                Log(logMessage);
            }
        }

        /// <summary>
        /// Closes whatever exists in any state: each stream that is not null, and a socket that is
        /// still being dialed, then marks the connector disconnected. The stream fields keep their
        /// references, which is harmless for RemoteEndPoint because it also checks Connected.
        /// </summary>
        private void InternalDisconnect()
        {
            string logMessage = "Internal Disconnect Called.";
            UpdateDelegates(logMessage, MessageEventArgs.MessageType.CurrentAction);
            Log(logMessage);

            //Step 1: Clean up the Connector
            //close any open connections
            if (m_UtilStream != null)
            {
                logMessage = "Disconnecting Util Stream...";
                UpdateDelegates(logMessage, MessageEventArgs.MessageType.CurrentAction);
                Log(logMessage);
                m_UtilStream.Disconnect();
            }
            if (m_SendCommandStream != null)
            {
                logMessage = "Disconnecting Send Stream...";
                UpdateDelegates(logMessage, MessageEventArgs.MessageType.CurrentAction);
                Log(logMessage);
                m_SendCommandStream.Disconnect();
            }
            if (m_ReceiveCommandStream != null)
            {
                logMessage = "Disconnecting Receive Stream...";
                UpdateDelegates(logMessage, MessageEventArgs.MessageType.CurrentAction);
                Log(logMessage);
                m_ReceiveCommandStream.Disconnect();
            }
            // Breaks off a dial still in progress on another thread.
            if (m_CurrentSocket != null)
            {
                logMessage = "Closing open socket...";
                UpdateDelegates(logMessage, MessageEventArgs.MessageType.CurrentAction);
                Log(logMessage);
                m_CurrentSocket.Disconnect();
                m_CurrentSocket = null;
            }
            // Together with m_Disconnect, this ends the receive loop's while condition.
            m_Connected = false;
        }
        #endregion

        #region Transmit Functions
        /// <summary>
        /// True while the command thread is inside its loop; it is cleared in that thread's finally
        /// block, so it also drops after an exception.
        /// </summary>
        public Boolean ReceiveLoopRunning
        {
            get { return m_LoopRunning; }
        }

        /// <summary>
        /// Starts at most one command thread at a time, and only while connected, because the
        /// thread sets m_LoopRunning itself.
        /// </summary>
        private void StartReceiveCommandsLoop()
        {
            if ((!m_LoopRunning) && m_Connected)
            {
                
                ThreadStart tstart = new ThreadStart(this.ReceiveCommands);
                m_ReceiveCommandsThread = new Thread(tstart);
                m_ReceiveCommandsThread.Start();

            }
        }

        /// <summary>
        /// Thread body that serves the peer: it blocks for each Command packet on the receive
        /// stream, runs the matching handler and writes the wrapped response back on the same
        /// stream until the connection ends.
        /// </summary>
        private void ReceiveCommands()
        {
            try
            {
                if (m_Connected)
                {
                    m_LoopRunning = true;

                    // Read again on every pass, so a disconnect from any thread ends the loop
                    // after the current receive returns.
                    while (m_Connected && !m_Disconnect)
                    {
                        string message = "Waiting for next Command...";
                        UpdateDelegates(message, MessageEventArgs.MessageType.CurrentAction);
                        Log(message);                        

                        PacketHeader commandPacket = new PacketHeader();
                        message = string.Empty;
                        if (GetNextCommand(ref commandPacket, ref message))
                        {
                            if (!m_Disconnect)
                            {
                                message = "Processing Command...";
                                UpdateDelegates(message, MessageEventArgs.MessageType.CurrentAction);
                                Log(message);
                                // m_Disconnect is checked both before and after the handler runs,
                                // so no response is sent once shutdown has begun.
                                PacketHeader responsePacket = ProcessCommand(commandPacket, m_Commands);
                                if (!m_Disconnect)
                                {
                                    message = "Sending Response...";
                                    UpdateDelegates(message, MessageEventArgs.MessageType.CurrentAction);
                                    Log(message);
                                    // The reply goes back over the same socket the command came in
                                    // on, and the peer reads it with GetResponse on its send
                                    // stream.
                                    m_ReceiveCommandStream.SendPacket(responsePacket);
                                }
                            }
                        }
                        else//get next packet failed
                        {
                            Log(message);
                            if (!m_Disconnect)
                            {
                                UpdateDelegates(message, MessageEventArgs.MessageType.Error);
                            }
                            else
                            {
                                UpdateDelegates(message, MessageEventArgs.MessageType.CurrentAction);
                            }
                        }
                    }//while connected message
                    // The loop exits only once the connector is disconnected or disconnecting, so
                    // the disconnected message is the one reported.
                    if (!m_Connected || m_Disconnect)
                    {
                        string message = "Connection disconnected.";
                        UpdateDelegates(message, MessageEventArgs.MessageType.CurrentAction);
                        Log(message);
                    }
                    else
                    {
                        string message = "Transmission Complete.";
                        UpdateDelegates(message, MessageEventArgs.MessageType.CurrentAction);
                        Log(message);
                    }
                }
                else
                {
                    string message = "The Connector has not been successfully connected.\n\nPlease connect and then try again.";
                    UpdateDelegates(message, MessageEventArgs.MessageType.CurrentAction);
                    Log(message);
                }
            }
            catch (Exception ex)
            {
                string message = "Error thrown during Transmission.\n\nError Message:\n" + ex.Message;
                UpdateDelegates(message, MessageEventArgs.MessageType.CurrentAction);
                Log(message);
            }
            finally
            {
                // Runs on every exit, including exceptions, so StartReceiveCommandsLoop can start
                // a new thread later.
                m_LoopRunning = false;
            }
        }


        /// <summary>
        /// Sends an empty Disconnect system packet on the send stream, then waits a fixed 500 ms;
        /// pTimeout only appears in the log line.
        /// </summary>
        private void EndSendMode(int pTimeout)
        {
            string logMessage = "End Send Mode Called, Timeout value: " + pTimeout;
            UpdateDelegates(logMessage, MessageEventArgs.MessageType.Disconnection);
            Log(logMessage);
            // When the connector is not connected, nothing is sent, and only the enter and exit
            // messages are reported.
            if (m_Connected)
            {
                logMessage = "Sending disconnect flag...";
                UpdateDelegates(logMessage, MessageEventArgs.MessageType.Disconnection);
                Log(logMessage);
                if (m_SendCommandStream != null && m_SendCommandStream.Connected)
                {
                    PacketHeader commandPacket = new PacketHeader(PacketHeaderDefinition.SystemPacketType.Disconnect);
                    commandPacket.Data = new List<byte>();

                    m_SendCommandStream.SendPacket(commandPacket);
                    //wait for timeout to allow other connection to receive the message and exit receive mode
                    Thread.Sleep(500); 
                }
            }

            logMessage = "End Send Mode Exited.";
            UpdateDelegates(logMessage, MessageEventArgs.MessageType.Disconnection);
            Log(logMessage);
        }


        /// <summary>
        /// Sets m_Disconnect itself, so a later AsyncDisconnect only logs that a disconnect is
        /// already in progress.
        /// </summary>
        private void HandleEndpointDisconnect()
        {
            string logMessage = "Disconnect command received.";
            UpdateDelegates(logMessage, MessageEventArgs.MessageType.CurrentAction);
            Log(logMessage);

            //wait until the other connection receives the message and exits receive loop
            logMessage = "Disconnecting...";
            UpdateDelegates(logMessage, MessageEventArgs.MessageType.CurrentAction);
            Log(logMessage);
            if (!m_Disconnect)
            {
                m_Disconnect = true;
                // With a heartbeat timeout of 9000 ms, this waits 3000 ms before closing the
                // streams.
                Thread.Sleep(m_HeartbeatInterval);

                logMessage = "Endpoint Disconnected: Calling Internal Disconnect...";
                UpdateDelegates(logMessage, MessageEventArgs.MessageType.CurrentAction);
                Log(logMessage);
                InternalDisconnect();

                logMessage = "Disconnect completed successfully.";
                UpdateDelegates(logMessage, MessageEventArgs.MessageType.Disconnection);
                Log(logMessage);
            }
        }

        /// <summary>
        /// Reads the next Command packet from the receive stream, and returns false without reading
        /// once m_Disconnect is set.
        /// </summary>
        private bool GetNextCommand(ref PacketHeader pCommand, ref string pMessages)
        {
            bool result = false;
            if (!m_Disconnect)
            {
                result = m_ReceiveCommandStream.ReceivePacket(PacketHeaderDefinition.SystemPacketType.Command, ref pCommand, ref pMessages);
            }
            return result;
        }

        /// <summary>
        /// The Command packet's Data holds a whole serialized inner packet: it is parsed back into
        /// a PacketHeader, run by the first matching handler, and whatever comes back, even an
        /// Error packet, is wrapped as the Data of an outer Response packet.
        /// </summary>
        private PacketHeader ProcessCommand(PacketHeader pCommand, List<ACommand> pCommands)
        {
            PacketHeader responsePacket = null;
            if (!m_Disconnect)
            {
                bool commandFound = false;
                PacketHeader commandHeader = new PacketHeader();
                // Passed by ref to FromByteArray together with the byte array; the same -1
                // starting value is used when ExecuteCommand unpacks a response.
                int pos = -1;
                byte[] commandBytes = pCommand.Data.ToArray();
                
                if (commandHeader.FromByteArray(ref commandBytes, ref pos))
                {
                    // Stops at the first handler that accepts the packet, so a later handler that
                    // would also match never runs.
                    foreach (ACommand command in pCommands)
                    {
                        if (command.IsValidCommand(commandHeader))
                        {
                            responsePacket = command.Execute(commandHeader);

                            commandFound = true;
                            break;
                        }
                    }
                    // The reply text names the command through the parsed packet's FriendlyName,
                    // so the caller sees which request had no handler.
                    if (!commandFound)
                    {
                        responsePacket = new PacketHeader(PacketHeaderDefinition.SystemPacketType.Error);
                        responsePacket.Data = new List<byte>();
                        responsePacket.Data.AddRange(System.Text.Encoding.ASCII.GetBytes("Command '" + commandHeader.FriendlyName + "' not found. Execution did not occur."));
                    }
                }
                else
                {
                    responsePacket = new PacketHeader(PacketHeaderDefinition.SystemPacketType.Error);
                    responsePacket.Data = new List<byte>();
                    responsePacket.Data.AddRange(System.Text.Encoding.ASCII.GetBytes("Command was not in a valid format. Execution did not occur."));
                }
            }
            //pack the response packet into another response packet to the system
            PacketHeader finalResponsePacket =  new PacketHeader(PacketHeaderDefinition.SystemPacketType.Response);
            finalResponsePacket.Data = new List<byte>();
            finalResponsePacket.Data.AddRange(responsePacket.ToByteArray());

            return finalResponsePacket;
        }

        #endregion

        #region Execute Command
        /// <summary>
        /// Reads the Response packet from the send stream, the same socket the command went out on,
        /// and returns false once m_Disconnect is set.
        /// </summary>
        private bool GetResponse(ref PacketHeader pResponse, ref string pMessages)
        {
            bool result = false;
            if (!m_Disconnect)
            {
                result = m_SendCommandStream.ReceivePacket(PacketHeaderDefinition.SystemPacketType.Response, ref pResponse, ref pMessages);
            }
            return result;
        }

        /// <summary>
        /// Sends one command and waits for its reply: the request packet is wrapped in a Command
        /// packet on the send stream, the Response reply is unwrapped, and an inner Error packet
        /// becomes the pErrors text. Returns true only when the command's HandleResponse does; when
        /// not connected it returns false and leaves pErrors unchanged.
        /// </summary>
        public override bool ExecuteCommand(ACommand pCommand, int pTimeoutOnResponse, ref string pErrors)
        {
            bool result = false;

            string progress = "Executing Command: " + pCommand.GetType().ToString() + "...";
            Log(progress);
            try 
            {
                // Commands and responses are not matched by any id, so replies are assumed to
                // arrive in the order the commands were sent.
                if (m_Connected)
                {
                    PacketHeader commandPacket = null;

                    if (pCommand.CreateRequest(ref commandPacket, ref pErrors))
                    {
                        progress = "Transmitting Command request...";
                        Log(progress);
                        // The peer's ProcessCommand expects exactly this layout: the whole
                        // serialized request as the Data of a Command system packet.
                        PacketHeader messagePacket = new PacketHeader(PacketHeaderDefinition.SystemPacketType.Command);
                        messagePacket.Data = new List<byte>();
                        messagePacket.Data.AddRange(commandPacket.ToByteArray());
                        m_SendCommandStream.SendPacket(messagePacket);

                        progress = "Getting Response...";
                        Log(progress);
                        PacketHeader responsePacket = null;
                        if (GetResponse(ref responsePacket, ref pErrors))
                        {
                            progress = "Success. Handling Response...";
                            Log(progress);
                            PacketHeader responseHeader = new PacketHeader();
                            int pos = -1;
                            // Parses the inner packet that the peer's ProcessCommand serialized
                            // into the Response packet's Data.
                            if (responseHeader.FromByteArray(responsePacket.Data, ref pos))
                            {
                                // An inner Error packet comes from the peer's ProcessCommand when
                                // no handler matched or the request failed to parse; its ASCII
                                // text replaces pErrors and the result stays false.
                                if (PacketHeaderDefinition.GetSystemPacketType(responseHeader.PacketHeaderTypeID) == PacketHeaderDefinition.SystemPacketType.Error)
                                {
                                    progress = "Failure. Generating error message...";
                                    Log(progress);
                                    pErrors = System.Text.Encoding.ASCII.GetString(responseHeader.Data.ToArray());
                                }
                                else
                                {
                                    result = pCommand.HandleResponse(responseHeader, ref pErrors);
                                }
                            }
                            else
                            {
                                progress = "Failure to load internal packet from the response. An Invalid Packet was returned.";
                                Log(progress);
                                pErrors = progress;
                            }
                        }
                        else
                        {
                            progress = "Failure. Generating error message...";
                            Log(progress);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                progress = "Error thrown attempting to execute command: " + ex.Message;
                // Appended, so errors that CreateRequest or GetResponse already wrote before the
                // exception are kept.
                pErrors = pErrors + progress;
                UpdateDelegates(progress, MessageEventArgs.MessageType.Error);
                Log(progress);
            }
            progress = "Execute Command Complete.";
            Log(progress);
            return result;
        }
        #endregion

        #region Heartbeat
        private void StartHeartbeat()
        {
        }
        private void HeartbeatLoop()
        {
            string logMessage = "Exiting Heartbeat loop.";
            UpdateDelegates(logMessage, MessageEventArgs.MessageType.CurrentAction);
            Log(logMessage);
        }
        #endregion



        #region Packet Classes
        /// <summary>
        /// Chooses which marker ConfirmConnection sends and which one it expects back for the
        /// socket just opened.
        /// </summary>
        public enum ConnectionMode
        {
            Send, Receive
        }
        #endregion
    }
}
