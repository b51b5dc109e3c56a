/*
 * Wraps a connected non-blocking TCP socket as a packet stream: outgoing packets are serialized,
 * encrypted by the supplied security object and sent, while incoming bytes are decrypted into a
 * buffer and parsed into packets on demand. ReceivePacket waits for one packet type, queuing
 * packets of other types for later requests and answering peer Disconnect packets by raising
 * OnStreamDisconnectionDetected on a new thread. Send and receive exceptions share one error
 * count, and passing the limit raises the same event and starts a background Disconnect. The
 * m_ShuttingDown and m_ReceiveLooping flags coordinate Disconnect with a receive in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using JalsaZo.NonBlockingSockets;

namespace JalsaZo.TCPConnector
{
    /// <summary>
    /// Log is inherited from ALogable, which receives the logger and friendly name from the
    /// constructor.
    /// </summary>
    internal class NetworkStreamManager : ALogable
    {
        #region Constructors

        /// <summary>
        /// Nothing in this class connects the socket, so sends and receives only do anything if the
        /// socket is already connected.
        /// </summary>
        public NetworkStreamManager(NonBlockingTCPSocket pSocket, ASecurity pSecurity
            , string pFriendlyName, ILogger pLogger)
            : base(pLogger, pFriendlyName)
        {
            m_Connector = pSocket;
            m_ReceivedData = new List<byte>();
            m_ReceivedPackets = new List<PacketHeader>();

            m_ReceiveLooping = false;
            m_ShuttingDown = false;

            m_Security = pSecurity;

            m_SendErrorCount = 0;
            m_ReceiveErrorCount = 0;
        }

        #endregion

        #region Destructor

        /// <summary>
        /// Finalization runs Disconnect, which blocks the finalizer thread for as long as a
        /// ReceivePacket call is still marked as looping.
        /// </summary>
        ~NetworkStreamManager()
        {
            //Shutdown our network stream.
            Disconnect();
        }

        #endregion

        #region Accessors

        public IPEndPoint RemoteEndPoint
        {
            // Falls back to loopback port 1111 when there is no socket or it is not connected, so
            // callers always get an endpoint rather than null.
            get 
            {
                //Default IPEndPoint Value
                IPEndPoint IP = new IPEndPoint(IPAddress.Loopback, 1111);

                //If we have connected, return that.
                if (m_Connector != null)
                {
                    if (m_Connector.Connected)
                    {
                        IP = m_Connector.RemoteEndpoint;
                    }
                }

                return IP;
            }
        }

        /// <summary>
        /// False once Disconnect has set m_Connector to null.
        /// </summary>
        public bool Connected
        {
            get
            {
                return m_Connector != null && m_Connector.Connected;
            }
        }

        #endregion

        #region Control Methods

        /// <summary>
        /// Disconnect runs on a new thread because the caller may be the receive thread, which
        /// would otherwise wait forever on the m_ReceiveLooping flag it set itself.
        /// </summary>
        private void DisconnectAsync()
        {
            if (!m_ShuttingDown)
            {
                // Set before the thread starts, so a second error cannot start a second shutdown
                // thread. The thread clears it again just before its own Disconnect call, which
                // would otherwise see the flag and do nothing.
                m_ShuttingDown = true;

                ThreadStart ThreadMethod = new ThreadStart(() => { m_ShuttingDown = false; Disconnect(); });
                Thread ShutdownThread = new Thread(ThreadMethod);
                ShutdownThread.Start();
            }
        }

        /// <summary>
        /// Only the first call does any work: m_ShuttingDown stays set afterwards, so later calls
        /// return at once.
        /// </summary>
        public void Disconnect()
        {
            if (!m_ShuttingDown)
            {
                // Setting the flag first also makes the receive loop in ReceiveNextPacket stop at
                // its next check, which is what lets the wait below end.
                m_ShuttingDown = true;

                Log("Disconnecting network stream...");

                //Wait until our receive thread has terminated.
                while (m_ReceiveLooping)
                {
                    Thread.Sleep(500);
                }

                if (m_Connector != null)
                {
                    // The socket is released only after the receive side has finished, so no
                    // receive is still using it when it is nulled.
                    m_Connector.Disconnect();
                    m_Connector = null;
                }

                // Only unparsed bytes are dropped; packets already queued in m_ReceivedPackets
                // stay.
                m_ReceivedData.Clear();
                Log("Disconnect complete.");
            }
        }

        #endregion

        #region Event Handling

        public delegate void StreamDisconnectedEventHandler(object sender, EventArgs e);

        /// <summary>
        /// Carries progress and error text; raised through UpdateDelegate, which stays silent once
        /// shutdown has begun.
        /// </summary>
        public event MessageEventArgs.ProgressUpdateEventHandler OnNetworkStreamProgressUpdate;
        /// <summary>
        /// Raised synchronously on the erroring thread when the error limit is passed, or on a new
        /// thread when the peer sends a Disconnect packet.
        /// </summary>
        public event StreamDisconnectedEventHandler OnStreamDisconnectionDetected;

        #endregion

        #region Data Sending

        /// <summary>
        /// The bytes are copied into a new packet of the given type, so later changes to the
        /// caller's array do not affect what is sent.
        /// </summary>
        public void SendPacket(byte[] pData, PacketHeaderDefinition.SystemPacketType pPacketType)
        {
            PacketHeader TempPacket = new PacketHeader(pPacketType);
            TempPacket.Data = new List<byte>();
            TempPacket.Data.AddRange(pData);
            SendPacket(TempPacket);
        }

        /// <summary>
        /// Not being connected is reported as a CurrentAction message and is not counted; only
        /// exceptions from serializing, encrypting or sending raise m_SendErrorCount.
        /// </summary>
        public void SendPacket(PacketHeader pPacket)
        {
            //Send the StreamMessage on the network stream.
            try
            {
                if ((m_Connector != null) && (m_Connector.Connected))
                {
                    if (!m_ShuttingDown)
                    {
                        // While shutting down, the send is skipped without any message.
                        m_Connector.SendData(m_Security.EncryptBytes(pPacket.ToByteArray()));
                    }
                }
                else
                {
                    string ErrorString = "Connection has been closed.";
                    Log(ErrorString);
                    UpdateDelegate(ErrorString, MessageEventArgs.MessageType.CurrentAction);
                }
            }
            catch (Exception Ex)
            {
                string ErrorString = "EXCEPTION SENDING DATA: " + Ex.Message;
                Log(ErrorString);
                UpdateDelegate(ErrorString, MessageEventArgs.MessageType.Error);

                // The two counters share one limit and are not reset after construction, so the
                // sixth error overall (for example four send failures plus two receive failures)
                // triggers disconnection.
                m_SendErrorCount += 1;
                if ((m_SendErrorCount + m_ReceiveErrorCount) > MAX_ERRORS)
                {
					if (OnStreamDisconnectionDetected != null)
					{
						OnStreamDisconnectionDetected(this, new EventArgs());
					}

					DisconnectAsync();
                }
            }
        }

        #endregion

        #region Data Receiving

        /// <summary>
        /// Decrypts each chunk the socket returns on its own and appends it to m_ReceivedData,
        /// where ReceiveNextPacket parses it.
        /// </summary>
        private int Receive()
        {
            int ReturnVal = 0;
            try
            {
                //Receive data
                if ((m_Connector != null) && (m_Connector.Connected))
                {
                    if (!m_ShuttingDown)
                    {
                        byte[] RealValue = m_Connector.GetReceivedData();
                        RealValue = m_Security.DecryptBytes(RealValue);
                        m_ReceivedData.AddRange(RealValue);
                    }
                }
                else
                {
                    // Being disconnected here is reported but not counted as an error.
                    string ErrorString = "Connection has been closed.";
                    Log(ErrorString);
                    UpdateDelegate(ErrorString, MessageEventArgs.MessageType.CurrentAction);
                }
            }
            catch (Exception Ex)
            {
                string ErrorString = "EXCEPTION RECEIVING DATA: " + Ex.Message;
                Log(ErrorString);
                UpdateDelegate(ErrorString, MessageEventArgs.MessageType.Error);

                m_ReceiveErrorCount += 1;
                if ((m_SendErrorCount + m_ReceiveErrorCount) > MAX_ERRORS)
                {
					if (OnStreamDisconnectionDetected != null)
					{
						OnStreamDisconnectionDetected(this, new EventArgs());
					}

                    DisconnectAsync();
                }
            }

            return ReturnVal;
        }

        public bool ReceivePacket(PacketHeaderDefinition.SystemPacketType pPacketTypeID
            , ref PacketHeader pData, ref string pMessages)
        {
            // Set and cleared here only; cleared on every exit path, exceptions and thread aborts
            // included, so Disconnect (and the finalizer that calls it) does not wait for a
            // receive that has ended.
            m_ReceiveLooping = true;
            try
            {
                return ReceiveNextPacket(pPacketTypeID, ref pData, ref pMessages);
            }
            finally
            {
                m_ReceiveLooping = false;
            }
        }

        /// <summary>
        /// Looks in m_ReceivedPackets first, then parses m_ReceivedData, reading more from the
        /// socket whenever parsing needs more bytes, until the requested type turns up or the
        /// connection closes or shutdown begins. Example: the buffer holds a type A packet followed
        /// by a type B packet and B is requested; A is queued, B is returned, and a later request
        /// for A is served from the queue without touching the socket.
        /// </summary>
        private bool ReceiveNextPacket(PacketHeaderDefinition.SystemPacketType pPacketTypeID
            , ref PacketHeader pData, ref string pMessages)
        {
            //Variables returned by this method...
            bool PacketFound = false;
            // Reset on every call, so pMessages describes only this call.
            pMessages = string.Empty;

            //Check for waiting Disconnect messages.
            PacketHeader TempPacket = null;
            if (CheckForExistingSystemPacket(PacketHeaderDefinition.SystemPacketType.Disconnect, ref TempPacket))
            {
                //Handle disconnect requests from the other end immediately.
                DisconnectionDetected();
                pMessages += "Disconnection message received. Disconnecting...";
            }
            else
            {
                //Check stored packets.
                if (CheckForExistingSystemPacket(pPacketTypeID, ref TempPacket))
                {
                    PacketFound = true;
                }
                else
                {
                    TempPacket = new PacketHeader();

                    //Check Pre-Received Packets
                    int Position = -1;
                    // Parsing works on an array copy; FromByteArray takes both the array and
                    // Position by ref, and whatever it leaves in the array is written back to
                    // m_ReceivedData.
                    byte[] ReceivedData = m_ReceivedData.ToArray();
                    while ((m_Connector != null) && (m_Connector.Connected)
                            && (!m_ShuttingDown) && !PacketFound)
                    {
                        if (TempPacket.FromByteArray(ref ReceivedData, ref Position))
                        {
                            PacketHeaderDefinition.SystemPacketType PacketType =
                                PacketHeaderDefinition.GetSystemPacketType(TempPacket.PacketHeaderTypeID);

                            //Packet found now, any other packets are not read in.
                            if (PacketType == pPacketTypeID)
                            {
                                PacketFound = true;
                            }
                            else if (PacketType == PacketHeaderDefinition.SystemPacketType.Disconnect)
                            {
                                //Handle disconnect requests from the other end immediately.
                                DisconnectionDetected();
                                // The Disconnect packet is dropped rather than queued, and the
                                // loop keeps looking for the requested type until the connection
                                // closes or shutdown begins.
                                TempPacket = new PacketHeader();
                            }
                            else
                            {
                                // Kept in arrival order for a later ReceivePacket call that asks
                                // for this type.
                                m_ReceivedPackets.Add(TempPacket);
                                TempPacket = new PacketHeader();
                            }

                            //Clear out the unprocessed, old version of the m_ReceivedData byte array and 
                            //re-insert it with the new data.
                            m_ReceivedData.Clear();
                            m_ReceivedData.AddRange(ReceivedData);
                        }
                        else
                        {
                            //Data existed in array but was not enough to construct a packet.
                            //Receive more data, clear out old data and save new data to m_ReceivedData.
                            m_ReceivedData.Clear();
                            m_ReceivedData.AddRange(ReceivedData);
                            // The return value is ignored; progress shows up as m_ReceivedData
                            // growing.
                            Receive();
                            ReceivedData = m_ReceivedData.ToArray();
                        }
                    }
                }

                // These notes are added even when a packet was found, including one taken from the
                // queue.
                if ((m_Connector == null) || (!m_Connector.Connected))
                {
                    pMessages += "Connection has been closed.";
                }
                else if (m_ShuttingDown)
                {
                    pMessages += "Network stream is being shut down.";
                }

                // pData is assigned only on success; otherwise the caller's packet is left as it
                // was.
                if (PacketFound)
                {
                    //Return value
                    pData = TempPacket;
                }
            }

            return PacketFound;
        }

        #endregion

        #region Private Helper Methods

        /// <summary>
        /// Takes the first queued packet of the given type, in arrival order. The removal happens
        /// after the foreach because changing a List while enumerating it throws
        /// InvalidOperationException.
        /// </summary>
        private bool CheckForExistingSystemPacket(PacketHeaderDefinition.SystemPacketType pPacketType
            , ref PacketHeader pPacket)
        {
            bool ReturnVal = false;

            int i = -1;
            foreach (PacketHeader TempPacket in m_ReceivedPackets)
            {
                ++i;
                if (PacketHeaderDefinition.GetSystemPacketType(TempPacket.PacketHeaderTypeID) == pPacketType)
                {
                    pPacket = TempPacket;
                    ReturnVal = true;
                    break;
                }
            }

            if (ReturnVal)
                m_ReceivedPackets.RemoveAt(i);

            return ReturnVal;
        }

        /// <summary>
        /// Progress events are dropped once shutdown has begun, so handlers hear nothing during or
        /// after a disconnect.
        /// </summary>
        private void UpdateDelegate(string pMessage, MessageEventArgs.MessageType pMessageType)
        {
            if (OnNetworkStreamProgressUpdate != null)
            {
                if (!m_ShuttingDown)
                {
                    OnNetworkStreamProgressUpdate(this, new MessageEventArgs(pMessage, pMessageType));
                }
            }
        }

        /// <summary>
        /// Handlers run on a new thread, not the receiving thread, where a call to Disconnect would
        /// wait forever on the m_ReceiveLooping flag that thread has set.
        /// </summary>
        private void DisconnectionDetected()
        {
            //Fire Event, but in an async way.
            ThreadStart ThreadMethod = new ThreadStart(FireDisconnectAsync);
            Thread FireThread = new Thread(ThreadMethod);
            FireThread.Start();
        }

        private void FireDisconnectAsync()
        {
            if (OnStreamDisconnectionDetected != null)
            {
                OnStreamDisconnectionDetected(this, new EventArgs());
            }
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Limit on combined send and receive errors; disconnection starts once the total exceeds
        /// it.
        /// </summary>
        private const int MAX_ERRORS = 5;

        private NonBlockingTCPSocket m_Connector;
        /// <summary>
        /// Decrypted bytes not yet parsed, possibly holding a partial packet between calls.
        /// </summary>
        private List<byte> m_ReceivedData;
        /// <summary>
        /// Parsed packets waiting for a request of their type.
        /// </summary>
        private List<PacketHeader> m_ReceivedPackets;
        private ASecurity m_Security;

        /// <summary>
        /// True while a ReceivePacket call is running; Disconnect polls it every 500 ms.
        /// </summary>
        private bool m_ReceiveLooping;

        /// <summary>
        /// While set, sends and receives are skipped, progress events are suppressed and the
        /// receive loop exits.
        /// </summary>
        private bool m_ShuttingDown;

        private int m_SendErrorCount;
        private int m_ReceiveErrorCount;

        #endregion
    }
}
