using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace JalsaZo.NonBlockingSockets {
    /// <summary>UDP Socket that doesn't block thread while sending or receiving.</summary>
    internal class NonBlockingUDPSocket : ALogable {


        #region Message Updates

        /// <summary>
        /// Raised on the loop thread when a send or receive cannot be started, so handlers run on
        /// that thread and not the caller's.
        /// </summary>
        public event JalsaZo.MessageEventArgs.ProgressUpdateEventHandler OnUDPSocketProgressUpdate;

        #endregion

        #region Variables

        /// <summary>
        /// Set by StopSendReceiveLoop. The loop thread checks it once per pass and clears
        /// m_SendReceiveLoopRunning on exit.
        /// </summary>
        private bool m_Stop;

        /// <summary>UDP Send / Receive loop running.</summary>
        private bool m_SendReceiveLoopRunning;

        /// <summary>IPv4 UDP Communication Socket.</summary>
        private Socket m_Socket;

        /// <summary>Queue containing received data.</summary>
        private Queue<DataSegment> m_ReceiveQueue;

        /// <summary>Lock for accessing receive queue.</summary>
        private object m_ReceiveQueueLocker;

        /// <summary>Queue of data that is waiting to be sent.</summary>
        private Queue<DataSegment> m_SendQueue;

        /// <summary>Lock for accessing send queue.</summary>
        private object m_SendQueueLocker;

        /// <summary>Receive operation complete.</summary>
        private bool m_ReceiveComplete;

        /// <summary>Send operation complete.</summary>
        private bool m_SendComplete;
        #endregion

        #region Public Methods

        /// <summary>Default Constructor.</summary>
        /// <param name="pLocalEndPoint">IP Endpoint this socket is to bind to.</param>
        /// <param name="pLogger">Logger object to attach to this UDP socket.</param>
        public NonBlockingUDPSocket(IPEndPoint pLocalEndPoint, ILogger pLogger, string pFriendlyName) : base(pLogger, pFriendlyName)  {
            m_ReceiveQueue = new Queue<DataSegment>();
            m_ReceiveQueueLocker = new object();
            m_SendQueue = new Queue<DataSegment>();
            m_SendQueueLocker = new object();
            // The socket is bound and the loop thread is started before the constructor returns,
            // so a bind failure throws from the constructor.
            StartSendReceiveLoop(pLocalEndPoint);
        }

        /// <summary>Destructor.</summary>
        ~NonBlockingUDPSocket() {
        }

        /// <summary>Shuts down.</summary>
        public void ShutDown() {
            StopSendReceiveLoop();
        }
        #endregion

        #region Private Methods

        /// <summary>Creates a UDP socket.</summary>
        private Socket CreateSocket() {
            Socket CreateSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            CreateSocket.Blocking = false;
            // Without the broadcast option, sending to a broadcast address is refused by the
            // socket.
            CreateSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1); //Enable Broadcast
            return CreateSocket;
        }

        /// <summary>Starts the send receive loop.</summary>
        private void StartSendReceiveLoop(IPEndPoint pLocalEndPoint) {
            if (!m_SendReceiveLoopRunning) {
                m_SendReceiveLoopRunning = true;
                m_Stop = false;

                //Create the Socket and Bind to the end point
                m_Socket = CreateSocket();
                m_Socket.Bind(pLocalEndPoint);

                //Create and begin the send-receive loop.
                ThreadStart lSendAndReceiveDelegate = new ThreadStart(SendReceiveLoop);
                Thread lSendReceiveThread = new Thread(lSendAndReceiveDelegate);
                lSendReceiveThread.Start();
            }
        }

        /// <summary>Stops the Send Receive Loop.</summary>
        private void StopSendReceiveLoop() {
            // The stop flag is set first, then this waits in 200 ms steps for the loop to exit
            // before closing the socket. This way the loop never posts a new operation on a closed
            // socket. The wait has no limit.
            m_Stop = true;
            while (m_SendReceiveLoopRunning) {
                Thread.Sleep(200);
            }
            //Shut down and close the communication socket.
            m_Socket.Shutdown(SocketShutdown.Both);
            // Closing completes any receive still pending. Its callback then throws in
            // EndReceiveFrom, and that exception is swallowed there.
            m_Socket.Close();
            m_Socket = null;
        }

        /// <summary>Send and receive loop.</summary>
        private void SendReceiveLoop() {
            // Both flags start true so the first pass posts a receive, and a send if one is
            // queued. Afterwards each flag is set back only by its callback or by a failed start,
            // so at most one send and one receive are outstanding.
            m_SendComplete = true;
            m_ReceiveComplete = true;
            while (!m_Stop) {
                bool lLoopSleep = false;
                // Queued segments go out one at a time in FIFO order. The next one waits for
                // OnSendData.
                if (DataReadyToSend && m_SendComplete) {
                    m_SendComplete = false;
                    SendSegment();
                    lLoopSleep = true;
                }
                if (m_ReceiveComplete) {
                    m_ReceiveComplete = false;
                    StartRecieve();
                    lLoopSleep = true;
                }
                // Sleeps 50 ms only when nothing was started on this pass, that is, when both
                // operations are still pending or there is nothing to send.
                if (!lLoopSleep) {
                    Thread.Sleep(50);
                }

            }
            // Cleared last, because StopSendReceiveLoop closes the socket only after seeing this
            // false.
            m_SendReceiveLoopRunning = false;
        }


        #endregion

        #region Receive Methods

        /// <summary>Checks if data has been received.</summary>
        /// <returns>True if data received.</returns>
        public bool DataAvailable {
            get {
                bool DataAvailable = false;
                object dataQueueLock;
                lock(dataQueueLock = m_ReceiveQueueLocker) {
                    DataAvailable = m_ReceiveQueue.Count > 0;
                }
                return DataAvailable;
            }
        }

        /// <summary>Fetches the received data.</summary>
        /// <param name="pRemoteEndPoint">Remote endpoint identifying the sender.</param>
        /// <returns>Received data.</returns>
        public byte[] GetReceivedData(ref IPEndPoint pRemoteEndPoint)
        {
            // When nothing is queued this returns an empty array and leaves pRemoteEndPoint
            // unchanged. Callers treat length 0 as "no data".
            byte[] lReceivedData = new byte[0];
            // Assumes a single reader: the count check and the dequeue take the lock separately.
            if (DataAvailable) {
                DataSegment lSegment = null;
                object dataQueueLock;
                lock (dataQueueLock = m_ReceiveQueueLocker) {
                    lSegment = m_ReceiveQueue.Dequeue();
                }
                if (lSegment != null) {
                    pRemoteEndPoint = lSegment.RemoteEndPoint;
                    lReceivedData = lSegment.Data;
                }
            }
            return lReceivedData;
        }

        /// <summary>
        /// Starts the receive data thread.
        /// </summary>
        private void StartRecieve() {
            
            // This buffer is at least as large as any IPv4 UDP payload, so a datagram fits in one
            // receive.
            byte[] lReceiveBuffer = new byte[65535];
            // BeginReceiveFrom needs a ref endpoint to start. The actual sender is read back in
            // OnReceiveData.
            EndPoint lRemoteEndPoint = new IPEndPoint(IPAddress.Broadcast, 0);
            ReceivedDataParams lParams = new ReceivedDataParams(m_Socket, lReceiveBuffer);
            //Receive data
            try {
                m_Socket.BeginReceiveFrom(lReceiveBuffer, 0, lReceiveBuffer.Length, SocketFlags.None, ref lRemoteEndPoint, new AsyncCallback(OnReceiveData), lParams);
            } catch (Exception ex) {
                // Resetting the flag makes the loop post a new receive on its next pass.
                m_ReceiveComplete = true;
                if (OnUDPSocketProgressUpdate != null) {
                    OnUDPSocketProgressUpdate.Invoke(this, new JalsaZo.MessageEventArgs("Error Thrown on Receive:\n" + ex.Message, JalsaZo.MessageEventArgs.MessageType.Error));
                }
            }
        }

        /// <summary>Receive data asynchronous handler.</summary>
        /// <param name="pResult">Async result.</param>
        private void OnReceiveData(IAsyncResult pResult) {
            ReceivedDataParams lParams = (ReceivedDataParams)pResult.AsyncState;
            //Decode the received data
            if (lParams.ReceiveSocket != null) {
                try {
                    EndPoint lEndPoint = new IPEndPoint(IPAddress.Broadcast, 0);
                    // EndReceiveFrom overwrites lEndPoint with the sender's address.
                    int lBytesReceived = lParams.ReceiveSocket.EndReceiveFrom(pResult, ref lEndPoint); 
                    // Zero-length datagrams are dropped, so the queue never holds an empty
                    // segment.
                    if (lBytesReceived > 0) {
                        DataSegment lReceivedData = new DataSegment();
                        // Copies only the bytes received. For example, a 12-byte datagram yields a
                        // 12-byte array, and the rest of the 65535-byte buffer is discarded.
                        byte[] lBuffer = new byte[lBytesReceived];
                        for(int i = 0; i < lBuffer.Length; i++) {
                            lBuffer[i] = lParams.ReceivedData[i];
                        }
                        lReceivedData.Data = lBuffer;
                        lReceivedData.RemoteEndPoint = (IPEndPoint)lEndPoint;
                        object lQueueLock;
                        lock (lQueueLock = m_ReceiveQueueLocker) {
                            m_ReceiveQueue.Enqueue(lReceivedData);
                        }
                    }
                }
                catch (Exception) {
                    //Catch any errors
                }
            }
            // Set even after an exception, so the loop always re-posts a receive.
            m_ReceiveComplete = true;
        }

        #endregion

        #region Send Methods


        /// <summary>Sends the specified data to the specified endpoint.</summary>
        /// <param name="pData">Data to send.</param>
        /// <param name="pDestination">Where to send the data to.</param>
        public void SendData(byte[] pData, IPEndPoint pDestination) {
            DataSegment lSegment = new DataSegment();
            lSegment.Data = pData;
            lSegment.RemoteEndPoint = pDestination;
            object queueLock;
            lock (queueLock = m_SendQueueLocker)
            {
                // Only queued here. The loop thread sends it on a later pass.
                m_SendQueue.Enqueue(lSegment);
            }
        }

        /// <summary>Checks if data is ready to send in the data queue.</summary>
        /// <returns>True if at least one packet ready to send.</returns>
        private bool DataReadyToSend 
        {
            get 
            {
                bool lDataReady = false;
                object queueLock;
                lock (queueLock = m_SendQueueLocker)
                {
                    lDataReady = m_SendQueue.Count > 0;
                }
                return lDataReady;
            }
            
        }

        /// <summary>Sends a data segment from the queue.</summary>
        private void SendSegment() {
            if (DataReadyToSend) {
                DataSegment lData = new DataSegment();
                object queueLock;
                lock (queueLock = m_SendQueueLocker)
                {
                    if (m_SendQueue.Count > 0)
                    {
                        lData = m_SendQueue.Dequeue();
                    }
                    
                }
                    
                try {
                    // The socket is passed as state so OnSendData ends the send on the socket that
                    // began it.
                    m_Socket.BeginSendTo(lData.Data, 0, lData.Data.Length, SocketFlags.None, lData.RemoteEndPoint, new AsyncCallback(OnSendData), m_Socket);
                }
                catch (Exception ex) {
                    m_SendComplete = true;
                    if (OnUDPSocketProgressUpdate != null) {
                        OnUDPSocketProgressUpdate.Invoke(this, new JalsaZo.MessageEventArgs("Error Thrown on Send:\n" + ex.Message, JalsaZo.MessageEventArgs.MessageType.Error));
                    }
                }
            }
        }

        /// <summary>Send data asynchronous handler.</summary>
        /// <param name="pResult">Async result.</param>
        private void OnSendData(IAsyncResult pResult) {
            try {
                Socket lSendSocket = (Socket)pResult.AsyncState;
                lSendSocket.EndSendTo(pResult);
            }catch (Exception) {
                //Catch any errors
            }
            // Set whatever the outcome, so the next queued segment is sent. Errors from EndSendTo
            // are not reported.
            m_SendComplete = true;
        }

        #endregion
    }

}
