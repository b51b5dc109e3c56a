/*
 * Discovers peers on a local network over UDP by exchanging text messages wrapped in start and end
 * marker strings, sent and received through a NonBlockingUDPSocket. A client calls FindServer,
 * which sends an encrypted authentication request to a given endpoint (such as broadcast) and
 * waits for an encrypted reply. A server runs ReceiveClientRequests on its own thread; it
 * authenticates each request, answers the sender and raises OnUDPClientFound. Both sides build a
 * marker-delimited message from incoming datagrams in ReceiveUDPMessage and cut the payload out
 * with GetMessageSubSection. The shared m_Stop flag ends the receive and retry loops, and ShutDown
 * stops the notification thread before closing the socket.
 */
using System;
using System.Text;
using System.Net;
using System.Threading;
using JalsaZo.NonBlockingSockets;

namespace JalsaZo.UDPConnector {

    /// <summary>UDP Connector.</summary>
    public class UDPConnector : ALogable {

        #region Constants

        /// <summary>Server start flag.</summary>
        private const string UDP_SERVER_REQUEST_START = "[DORVARIAUDPSRVRRQSTSTART]";

        /// <summary>Server end flag.</summary>
        private const string UDP_SERVER_REQUEST_END = "[DORVARIAUDPSRVRRQSTEND]";

        /// <summary>Client str flag.</summary>
        private const string UDP_CLIENT_REQUEST_START = "[DORVARIAUDPCLNTRQSTSTART]";

        /// <summary>Client end flag.</summary>
        private const string UDP_CLIENT_REQUEST_END = "[DORVARIAUDPCLNTRQSTEND]";

        /// <summary>Client auth succeeded flag.</summary>
        private const string UDP_SERVER_AUTH_SUCCEEDED = "[AUTHSUCCEEDED]";

        /// <summary>Auth string start flag.</summary>
        private const string UDP_AUTH_START = "[SAUTHSTART]";

        /// <summary>Auth string end flag.</summary>
        private const string UDP_AUTH_END = "[SAUTHEND]";

        #endregion

        #region Update / Event Notifications

        /// <summary>
        /// Raised with status and error text from this connector, and also with messages forwarded
        /// from the underlying socket.
        /// </summary>
        public event JalsaZo.MessageEventArgs.ProgressUpdateEventHandler OnUDPConnectorProgressUpdate;

        /// <summary>
        /// Signature for OnUDPClientFound; the endpoint is the address the authenticated request
        /// came from.
        /// </summary>
        public delegate void UDPClientFoundHandler(object sender, IPEndPoint pClientAddress);
        /// <summary>
        /// Raised on the server side once a client's request has authenticated and a reply has been
        /// queued for it.
        /// </summary>
        public event UDPClientFoundHandler OnUDPClientFound;

        #endregion

        #region Variables

        /// <summary>
        /// Shared stop flag read by ReceiveUDPMessage, FindServer's retry loop and the notification
        /// loop. Starting either role clears it and any shutdown sets it, so stopping the server
        /// also ends a FindServer that is running at the same time.
        /// </summary>
        private bool m_Stop;

        /// <summary>If true Server Notification thread is running.</summary>
        private bool m_ServerNotificationRunning;

        /// <summary>If true findServerThread is running</summary>
        private bool m_FindServerRunning;

        /// <summary>UDP Socket object to handle non blocking socket communications</summary>
        private NonBlockingUDPSocket m_Socket;

        /// <summary>Authentication object.</summary>
        private AAuthenticator m_Authenticator;

        /// <summary>Security object to handle encryption and decryption.</summary>
        private ASecurity m_Security;

        /// <summary>Server message receive timeout</summary>
        private int m_Timeout;

        /// <summary>Sleep Time between searches for Clients etc. in MS.</summary>
        private int m_SleepTime;

        #endregion

        #region Public Methods

        /// <summary>Default Constructor.</summary>
        /// <param name="pLocalEndPoint">Local EndPoint this UDP Communicator should bind to.</param>
        /// <param name="pLogger">Logger object to attach to this connector.</param>
        public UDPConnector(IPEndPoint pLocalEndPoint, ILogger pLogger, string pFriendlyName)
            : base(pLogger, pFriendlyName)
        {
            // Starts out stopped, so ReceiveUDPMessage returns at once until FindServer or
            // StartServerNotificationThread clears the flag.
            m_Stop = true;
            m_ServerNotificationRunning = false;
            m_FindServerRunning = false;
            // The socket binds and starts its own send/receive thread here, so creating a
            // connector already occupies the local endpoint.
            m_Socket = new NonBlockingUDPSocket(pLocalEndPoint, pLogger, "UDPConnectorSocket");
            m_Socket.OnUDPSocketProgressUpdate += new JalsaZo.MessageEventArgs.ProgressUpdateEventHandler(m_Socket_OnUDPSocketProgressUpdate);
        }

        /// <summary>Destructor.</summary>
        ~UDPConnector()
        {
        }

        /// <summary>Shuts down.</summary>
        public void ShutDown() {
            // Shutdown runs on a new thread because ShutdownServerNotificationThread polls in 500
            // ms steps until the notification loop exits; this call returns at once.
            ThreadStart lShutDownAsyncDelegate = new ThreadStart(ShutDownAsync);
            Thread lShutDownAsyncThread = new Thread(lShutDownAsyncDelegate);
            lShutDownAsyncThread.Start();
        }
        #endregion

        #region Private Methods


        /// <summary>Shuts down asynchronously.</summary>
        private void ShutDownAsync() {
            string lMessage = "Shutting down UDPConnector.";
            SendMessage(lMessage, JalsaZo.MessageEventArgs.MessageType.CurrentAction);
            Log(lMessage);
            // The notification thread must finish before the socket is shut down, because it keeps
            // reading from the socket inside ReceiveUDPMessage.
            ShutdownServerNotificationThread();
            m_Socket.ShutDown();
            lMessage = "UDPConnector shut down successfully.";
            SendMessage(lMessage, JalsaZo.MessageEventArgs.MessageType.CurrentAction);
            Log(lMessage);
        }

        /// <summary>Send a message.</summary>
        /// <param name="pMessage">The message to send.</param>
        /// <param name="pType">The type of message.</param>
        private void SendMessage(string pMessage, MessageEventArgs.MessageType pType) {
            // Skips raising the event when nothing is subscribed.
            if (OnUDPConnectorProgressUpdate != null) {
                OnUDPConnectorProgressUpdate.Invoke(this, new MessageEventArgs(pMessage, pType));
            }
        }

        /// <summary>Handles update messages from the underlying UDP Socket.</summary>
        /// <param name="sender">UDP Socket object.</param>
        /// <param name="e">Message parameters.</param>
        private void m_Socket_OnUDPSocketProgressUpdate(object sender, JalsaZo.MessageEventArgs e) {
            if (OnUDPConnectorProgressUpdate != null) {
                // Forwards the socket as sender unchanged, so subscribers see the socket rather
                // than the connector as the source of these messages.
                OnUDPConnectorProgressUpdate.Invoke(sender, e);
            }
        }

        /// <summary>Sends the client found message.</summary>
        /// <param name="pClientAddress">The client address contents.</param>
        private void SendClientFoundMessage(IPEndPoint pClientAddress) {
            if (OnUDPClientFound != null) {
                OnUDPClientFound.Invoke(this, pClientAddress);
            }
        }

        /// <summary>Sends a UDP Message.</summary>
        /// <param name="pMessage">Message to send.</param>
        /// <param name="pRemoteEndPoint">Destination of message.</param>
        private void SendUDPMessage(string pMessage, IPEndPoint pRemoteEndPoint) {
            // ASCII encoding turns characters outside ASCII into '?', so both the markers and the
            // encrypted payload must be plain ASCII text to survive the round trip.
            byte[] lMessageArr = Encoding.ASCII.GetBytes(pMessage);
            // Only queues the datagram; the socket's own thread sends it later, so returning from
            // here does not mean it has been sent.
            m_Socket.SendData(lMessageArr, pRemoteEndPoint);
        }

        /// <summary>Receives a UDP message.</summary>
        /// <param name="pStartFlag">What the message should start with.</param>
        /// <param name="pEndFlag">What the message should end with.</param>
        /// <param name="pTimeout">How long to listen for in MS.</param>
        /// <param name="pRemoteEndPoint">Remote EndPoint of received message.</param>
        /// <param name="pMessage">The message received.</param>
        /// <returns>If true message receives.</returns>
        private bool ReceiveUDPMessage(string pStartFlag, string pEndFlag, int pTimeout, ref IPEndPoint pRemoteEndPoint, ref string pMessage) {
            // Phase one reads datagrams until the start flag appears, and phase two keeps
            // appending until the end flag appears. Both phases share one deadline of pTimeout ms
            // measured from entry.
            bool ReceiveOK = false;
            string lBuffer = string.Empty;
            // Example: with pTimeout 3000, if the start flag is found after 2000 ms, only about
            // 1000 ms remain to find the end flag.
            DateTime lNow = DateTime.Now;
            int lStartPos = -1;
            IPEndPoint lSender = null;

            //Check for data to start with
            while (!m_Stop &&
                    lStartPos == -1 &&
                    lNow.AddMilliseconds(pTimeout) >= DateTime.Now) {
                if (m_Socket.DataAvailable) {
                    // pRemoteEndPoint is only a starting value; GetReceivedData overwrites lFrom
                    // with the sender when it dequeues a segment.
                    IPEndPoint lFrom = pRemoteEndPoint;
                    byte[] pDataRecieved = m_Socket.GetReceivedData(ref lFrom);
                    // An empty array means the queue emptied between the DataAvailable check and
                    // the dequeue; the loop tries again without sleeping.
                    if (pDataRecieved.Length == 0) {
                        continue;
                    }
                    //A message is only assembled from data of a single sender
                    if (lSender == null || !lSender.Equals(lFrom)) {
                        // A datagram from a new sender discards the text buffered so far. For
                        // example, data from A followed by data from B leaves only B's text to
                        // search.
                        lBuffer = string.Empty;
                        lSender = lFrom;
                    }
                    // The sender is reported to the caller even if the message later times out.
                    pRemoteEndPoint = lSender;
                    lBuffer += Encoding.ASCII.GetString(pDataRecieved, 0, pDataRecieved.Length);
                    // The start flag may sit anywhere in the buffer; any text before it stays in
                    // lBuffer but is left out by the Substring below.
                    lStartPos = lBuffer.IndexOf(pStartFlag);
                }
                else {
                    // Polls every 500 ms while nothing is queued, so a new datagram can be noticed
                    // up to that long after it arrives.
                    Thread.Sleep(500);
                }
            }

            //Continue reading until the end of the string or timeout...
            if (!m_Stop && lStartPos > -1) {
                // The end flag may already be in the same datagram as the start flag; in that case
                // the loop below does not run.
                int lEndPos = lBuffer.IndexOf(pEndFlag);
                while (!m_Stop && lEndPos == -1 &&
                        lNow.AddMilliseconds(pTimeout) >= DateTime.Now) {
                    if (m_Socket.DataAvailable) {
                        IPEndPoint lFrom = lSender;
                        byte[] pDataRecieved = m_Socket.GetReceivedData(ref lFrom);
                        // In this phase, datagrams from other senders are dequeued and discarded,
                        // not put back in the queue.
                        if (lSender.Equals(lFrom)) {
                            lBuffer += Encoding.ASCII.GetString(pDataRecieved, 0, pDataRecieved.Length);
                            lEndPos = lBuffer.IndexOf(pEndFlag);
                        }
                    }
                }
                if (lEndPos > -1) {
                    // Example: for buffer "xx[S]abc[E]" with start "[S]" at 2 and end "[E]" at 8,
                    // the length is 8+3-2 = 9, giving "[S]abc[E]". Both markers are kept and the
                    // leading text is dropped.
                    pMessage = lBuffer.Substring(lStartPos, (lEndPos + pEndFlag.Length) - lStartPos);
                    ReceiveOK = true;
                }
            }

            // On failure the reason is appended to whatever pMessage already held; callers pass an
            // empty string and then log the result.
            if (!ReceiveOK) {
                if (m_Stop) {
                    pMessage += "Shutdown called. Exiting...";
                }
                else {

                    pMessage += "Timeout waiting for UDP Messsage to be received.";
                }
            }
            return ReceiveOK;
        }

        /// <summary>Gets the message subsection.</summary>
        /// <param name="pMessage">The message to process.</param>
        /// <param name="pStartFlag">The start flag.</param>
        /// <param name="pEndFlag">The end flag.</param>
        /// <returns>The string subsection.</returns>
        private string GetMessageSubSection(string pMessage, string pStartFlag, string pEndFlag) {
            // Returns the text strictly between the first start flag and the first end flag, or
            // empty if either is missing. Example: "[A]xyz[B]" gives lStart 0, moved to 3, and
            // lEnd 6, so Substring(3, 3) returns "xyz".
            string lSubSection = string.Empty;
            int lStart = pMessage.IndexOf(pStartFlag);
            int lEnd = pMessage.IndexOf(pEndFlag);
            if (lStart > -1 && lEnd > -1) {
                lStart += pStartFlag.Length;
                lSubSection = pMessage.Substring(lStart, lEnd - lStart);
            }
            return lSubSection;
        }

        #endregion

        #region Client Methods

        /// <summary>Finds a server on the local connected network.</summary>
        /// <param name="pSendEndPoint">EndPoint to send Client Requests to - should be '.Broadcast' for broadcast requests.</param>
        /// <param name="pAuthenticator">Authentication object to use.</param>
        /// <param name="pSecurity">Security Object to use.</param>
        /// <param name="pRetries">How many times to retry.</param>
        /// <param name="pTimeout">How long to wait for each retry</param>
        /// <param name="pRemoteEndPoint">Remote EndPoint of located Server.</param>
        /// <returns>True if a Server was found.</returns>
        public bool FindServer(IPEndPoint pSendEndPoint, AAuthenticator pAuthenticator, ASecurity pSecurity, int pRetries, int pTimeout, ref IPEndPoint pRemoteEndPoint) {
            bool FoundServer = false;
            
            // A second call while a search is running only logs a notice and returns false,
            // without sending anything.
            if (!m_FindServerRunning) {
                m_FindServerRunning = true;
                // Clearing the shared stop flag lets ReceiveUDPMessage wait; a later shutdown sets
                // it again and ends the retries.
                m_Stop = false;
                string lMessage = "Starting search for Server on the local network...";
                Log(lMessage);
                SendMessage(lMessage, JalsaZo.MessageEventArgs.MessageType.CurrentAction);
                lMessage = "Server EndPoint: " + pSendEndPoint.ToString();
                Log(lMessage);
                SendMessage(lMessage, JalsaZo.MessageEventArgs.MessageType.CurrentAction);

                // The request is the authenticator's string wrapped in auth markers, encrypted,
                // then wrapped in server-request markers. The outer markers stay readable so the
                // server's ReceiveUDPMessage can find them, while the inner ones are checked only
                // after decryption.
                try {
                    //Create Messages
                    string lServerRequestMsg = UDP_SERVER_REQUEST_START +
                                            pSecurity.EncryptString(UDP_AUTH_START + pAuthenticator.GetAuthenticationString() + UDP_AUTH_END) +
                                            UDP_SERVER_REQUEST_END;

                    Log("Server request created.");


                    //Find the server - up to pRetries attempts
                    for (int i = 1; i <= pRetries && !m_Stop; i++) {
                        // Each attempt resends the same request and waits up to pTimeout ms for a
                        // reply. With pRetries 3 and pTimeout 2000, a search where nothing answers
                        // lasts about 6 s.
                        lMessage = "Starting Search Attempt " + i.ToString();
                        Log(lMessage);
                        SendMessage(lMessage, JalsaZo.MessageEventArgs.MessageType.CurrentAction);
                        // Requests go to pSendEndPoint, but the reply may come from any address;
                        // pRemoteEndPoint is set to whichever sender replied.
                        SendUDPMessage(lServerRequestMsg, pSendEndPoint);
                        lMessage = "Server Request sent.";
                        Log(lMessage);
                        SendMessage(lMessage, JalsaZo.MessageEventArgs.MessageType.CurrentAction);

                        string lResponse = string.Empty;
                        // Any datagram carrying the client-request markers is accepted here;
                        // authentication below decides whether it counts.
                        if (ReceiveUDPMessage(UDP_CLIENT_REQUEST_START, UDP_CLIENT_REQUEST_END, pTimeout, ref pRemoteEndPoint, ref lResponse)) {
                            // The outer markers are stripped before decryption. The decrypted text
                            // must contain the success flag and the server's auth string between
                            // auth markers.
                            lResponse = pSecurity.DecryptString(GetMessageSubSection(lResponse, UDP_CLIENT_REQUEST_START, UDP_CLIENT_REQUEST_END));
                            Log("Auth string received.");
                            SendMessage("Response received.", JalsaZo.MessageEventArgs.MessageType.CurrentAction);
                            if (lResponse.IndexOf(UDP_SERVER_AUTH_SUCCEEDED) > -1) {

                                //Process the authentication string
                                lResponse = GetMessageSubSection(lResponse, UDP_AUTH_START, UDP_AUTH_END);

                                Log("Auth string processed.");

                                // The server's authentication string is checked by the same
                                // authenticator that produced the request string.
                                if (pAuthenticator.Authenticate(lResponse)) {
                                    lMessage = "Authorisation successful. Server Endpoint: " + pRemoteEndPoint.ToString();
                                    Log(lMessage);
                                    SendMessage(lMessage, JalsaZo.MessageEventArgs.MessageType.CurrentAction);
                                    FoundServer = true;
                                    // Leaves the retries at the first server that authenticates;
                                    // pRemoteEndPoint then holds its address.
                                    break;
                                }
                                else {
                                    lMessage = "Authorisation failed.";
                                    Log(lMessage);
                                    SendMessage(lMessage, JalsaZo.MessageEventArgs.MessageType.CurrentAction);
                                }
                            }
                            else {
                                lMessage = "Server Authorisation failed.";
                                Log(lMessage);
                                SendMessage(lMessage, JalsaZo.MessageEventArgs.MessageType.CurrentAction);
                            }
                            
                        }
                        else {
                            Log("Error receiving Server response:\n" + lResponse);
                            SendMessage("Error receiving Server response:\n" + lResponse, JalsaZo.MessageEventArgs.MessageType.CurrentAction);
                        }
                        lMessage = "End Search Attempt " + i.ToString();
                        Log(lMessage);
                        SendMessage(lMessage, JalsaZo.MessageEventArgs.MessageType.CurrentAction);
                    }
                }
                catch (Exception ex) {
                    // An exception from encryption, decryption or authentication ends the whole
                    // search, not just the current attempt.
                    lMessage = "Exception Thrown: " + ex.Message + "\nStack Trace: " + ex.StackTrace;
                    Log(lMessage);
                    SendMessage(lMessage, JalsaZo.MessageEventArgs.MessageType.Error);
                }

                if (!FoundServer) {
                    lMessage = "No associated Server could be located on the local network.";
                    Log(lMessage);
                    SendMessage(lMessage, JalsaZo.MessageEventArgs.MessageType.CurrentAction);
                }
                // Reached even after an exception, since the catch above handles it, so a later
                // FindServer call can run again.
                m_FindServerRunning = false;
            }
            else {
                string lMessage = "Find server is already running...";
                Log(lMessage);
                SendMessage(lMessage, JalsaZo.MessageEventArgs.MessageType.CurrentAction);
            }

            return FoundServer;
        }
        #endregion

        #region Server Methods

        /// <summary>Starts the Server Notification Thread.</summary>
        /// <param name="pAuthenticator">Authentication object to use.</param>
        /// <param name="pSecurity">Security object to use.</param>
        /// <param name="pTimeout">Timeout in MS.</param>
        /// <param name="pSleepTime">Sleep Time in MS.</param>
        public void StartServerNotificationThread(AAuthenticator pAuthenticator, ASecurity pSecurity, int pTimeout, int pSleepTime) {
            // The settings are stored in fields because ReceiveClientRequests, the thread method,
            // takes no parameters.
            if (!m_ServerNotificationRunning) {
                m_ServerNotificationRunning = true;
                string lMessage = "Starting Server Notification Thread...";
                SendMessage(lMessage, JalsaZo.MessageEventArgs.MessageType.CurrentAction);
                Log(lMessage);
                m_Stop = false;
                m_Authenticator = pAuthenticator;
                m_Security = pSecurity;
                m_Timeout = pTimeout;
                m_SleepTime = pSleepTime;
                ThreadStart lUDPConnectorDelegate = new ThreadStart(ReceiveClientRequests);
                Thread lUDPConnectorThread = new Thread(lUDPConnectorDelegate);
                lUDPConnectorThread.Start();
            }
            else {
                string lMessage = "A Server Notification Thread is already running!!!\nThread was not started.";
                SendMessage(lMessage, JalsaZo.MessageEventArgs.MessageType.CurrentAction);
                Log(lMessage);
            }
        }

        /// <summary>Stops the Server Notification Thread.</summary>
        public void StopServerNotificationThread() {
            // Runs shutdown on another thread so the caller is not held up by the 500 ms polling.
            ThreadStart lShutDownAsyncDelegate = new ThreadStart(ShutdownServerNotificationThread);
            Thread lShutDownAsyncThread = new Thread(lShutDownAsyncDelegate);
            lShutDownAsyncThread.Start();
        }


        /// <summary>Shuts down Server Notification Thread.</summary>
        private void ShutdownServerNotificationThread() {
            // Set before the check, so a running FindServer stops too, even when no notification
            // thread exists.
            m_Stop = true;
            if (m_ServerNotificationRunning) {
                string lMessage = "Shutting down Server Notification Thread.";
                SendMessage(lMessage, JalsaZo.MessageEventArgs.MessageType.CurrentAction);
                Log(lMessage);

                //Give the Server Notification Thread time to shut down.
                while (m_ServerNotificationRunning) {
                    // The thread notices m_Stop at its next check inside ReceiveUDPMessage or
                    // after its sleep, so this wait can last up to about m_SleepTime ms.
                    Log("Waiting for shutdown.");
                    Thread.Sleep(500);
                }
                lMessage = "Server Notification Thread shut down successfully.";
                SendMessage(lMessage, JalsaZo.MessageEventArgs.MessageType.CurrentAction);
                Log(lMessage);
            }
        }

        /// <summary>Receive client requests.</summary>
        private void ReceiveClientRequests() {
            string lMessage = "Server Notification Thread started successfully.";
            SendMessage(lMessage,JalsaZo.MessageEventArgs.MessageType.CurrentAction);
            Log(lMessage);


            while (!m_Stop)
            {
                try
                {
                    // Placeholder endpoint; ReceiveUDPMessage replaces it with the actual sender,
                    // so the reply goes back to that sender.
                    IPEndPoint lServerRequestEndPoint = new IPEndPoint(IPAddress.Broadcast, 0);
                    string lRequest = string.Empty;

                    // A timeout with no request takes the else branch: the failure text is
                    // reported, then the thread sleeps m_SleepTime ms before listening again.
                    if (ReceiveUDPMessage(UDP_SERVER_REQUEST_START, UDP_SERVER_REQUEST_END, m_Timeout, ref lServerRequestEndPoint, ref lRequest))
                    {
                        //Received a request - now authenticate..
                        lRequest = GetMessageSubSection(m_Security.DecryptString(GetMessageSubSection(lRequest, UDP_SERVER_REQUEST_START, UDP_SERVER_REQUEST_END)), UDP_AUTH_START, UDP_AUTH_END);
                        Log("Auth string received.");
                        // The request is unwrapped in three steps: strip the server-request
                        // markers, decrypt, then take the text between the auth markers. A missing
                        // marker produces an empty string, which is still passed to Authenticate.
                        if (m_Authenticator.Authenticate(lRequest))
                        {
                            lMessage = "Authorisation successful. Client EndPoint: " + lServerRequestEndPoint.ToString();
                            Log(lMessage);
                            SendMessage(lMessage, JalsaZo.MessageEventArgs.MessageType.CurrentAction);
                            //If authorisation successful - send a response
                            string lClientRequestMsg = m_Security.EncryptString(UDP_SERVER_AUTH_SUCCEEDED + UDP_AUTH_START + m_Authenticator.GetAuthenticationString() + UDP_AUTH_END);

                            // The reply puts the success flag ahead of the auth markers, and
                            // FindServer looks for that flag with IndexOf before it authenticates.
                            Log("Client request created.");
                            // The reply goes only to the request's sender, not to a broadcast
                            // address.
                            SendUDPMessage(UDP_CLIENT_REQUEST_START + lClientRequestMsg + UDP_CLIENT_REQUEST_END, lServerRequestEndPoint);
                            // Raised once the reply is queued, not once it is confirmed sent.
                            SendClientFoundMessage(lServerRequestEndPoint);
                        }
                        else {
                            lMessage = "Authorisation failed.";
                            Log(lMessage);
                            SendMessage(lMessage, JalsaZo.MessageEventArgs.MessageType.CurrentAction);
                        }
                    }
                    else {
                        // lRequest now holds the failure reason that ReceiveUDPMessage appended.
                        lRequest = "Error receiving Client request:\n" + lRequest;
                        SendMessage(lRequest, JalsaZo.MessageEventArgs.MessageType.CurrentAction);
                        Log(lRequest);
                        if (!m_Stop)
                        {
                            Thread.Sleep(m_SleepTime);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions, such as a failure to decrypt, are reported and followed by half
                    // the usual sleep; for example 500 ms when m_SleepTime is 1000.
                    lMessage = "Exception Thrown: " + ex.Message;
                    Log(lMessage);
                    SendMessage(lMessage, JalsaZo.MessageEventArgs.MessageType.Error);
                    if (!m_Stop)
                    {
                        Thread.Sleep(m_SleepTime / 2);
                    }
                }
            }
            // Cleared only after the loop exits; ShutdownServerNotificationThread waits for this
            // before it returns.
            m_ServerNotificationRunning = false;
        }
        #endregion

        /// <summary>
        /// True from StartServerNotificationThread until the notification loop has exited.
        /// </summary>
        public bool ServerNotificationThreadRunning
        {
            get
            {
                return m_ServerNotificationRunning;
            }
        }
    }
}
