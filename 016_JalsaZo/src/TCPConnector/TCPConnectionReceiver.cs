/*
 * Waits for an incoming TCP connection on a configured port, retrying up to Retries times with a
 * short pause between attempts and reporting each failure through the OnError callback.
 * ReceiveConnection does the blocking work on the caller's thread and records the socket it is
 * using, so that CancelReceive, called from another thread, can disconnect that socket and then
 * wait until ReceiveConnection has returned.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using JalsaZo.NonBlockingSockets;

namespace JalsaZo.TCPConnector
{
    internal class TCPConnectionReceiver : ALogable
    {
        #region Constructors

        /// <summary>
        /// Port, timeout and retry count can be changed later through the properties; each attempt
        /// reads their current values.
        /// </summary>
        public TCPConnectionReceiver(int pPort, int pTimeoutLength, int pRetries, ILogger pLogger, string pFriendlyName)
            : base(pLogger, pFriendlyName)
        {
            //Container made object - store supplied variables.
            m_PortNo = pPort;
            m_TimeoutLength = pTimeoutLength;
            m_MaxRetries = pRetries;

            m_ReceiveThreadRunning = false;

            //Set cancellation flags properly.
            m_CancelCalled = false;
            m_CurrentSocket = null;
        }

        //Destructor
        ~TCPConnectionReceiver()
        {
        }

        #endregion

        #region Accessors

        /// <summary>
        /// Must be set before any attempt can fail, since ReceiveConnection calls the callback
        /// without a null check.
        /// </summary>
        public ErrorCallback OnError
        {
            set { m_ErrorCallback = value; }
        }

        public int Retries
        {
            get { return m_MaxRetries; }
            set { m_MaxRetries = value; }
        }

        public int PortNo
        {
            get { return m_PortNo; }
            set { m_PortNo = value; }
        }

        public int Timeout
        {
            get { return m_TimeoutLength; }
            set { m_TimeoutLength = value; }
        }

        #endregion

        #region Public Methods

        public void CancelReceive()
        {
            Log("Cancel Receive Called.");
            // Only the constructor clears this flag, so after a cancel every later
            // ReceiveConnection call on this instance returns false without trying.
            m_CancelCalled = true;
            bool SocketDisconnectCalled = false;

            //If we have a socket, disconnect it to break the blocking Accept call.
            if (m_CurrentSocket != null)
            {
                m_CurrentSocket.Disconnect();
                SocketDisconnectCalled = true;
            }

            // The socket is checked again inside the loop in case ReceiveConnection stored one
            // after the first check.
            while (m_ReceiveThreadRunning)
            {
                if ((m_CurrentSocket != null) && (!SocketDisconnectCalled))
                {
                    m_CurrentSocket.Disconnect();
                    SocketDisconnectCalled = true;
                }

                Log("Waiting for receive thread to stop.");
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Example: with Retries at 3 and every attempt failing, attempts 1, 2 and 3 run,
        /// m_Attempts reaches 4 and false is returned; with Retries at 0 no attempt is made.
        /// </summary>
        public bool ReceiveConnection(ref NonBlockingTCPSocket pSocket)
        {
            m_ReceiveThreadRunning = true;
            m_CurrentSocket = pSocket;

            Log("Receive Connection Called.");
            m_Attempts = 1;
            bool Connected = false;

            Log("Starting while loop...");
            while ((!m_CancelCalled) && (!Connected) && (m_Attempts <= m_MaxRetries))
            {
                Log("Calling Receive...");
                string ErrorMessage = string.Empty;

                // Listens on all local addresses at m_PortNo; the timeout is passed to the socket
                // unchanged.
                if (pSocket.ReceiveConnection(new IPEndPoint(IPAddress.Any, m_PortNo), m_TimeoutLength
                    , ref ErrorMessage))
                {
                    Log("Connected.");
                    Connected = true;
                }
                else
                {
                    Log("Attempt No: " + m_Attempts.ToString() + " Max Retries: "
                        + m_MaxRetries.ToString() + " Connect Failed: " + ErrorMessage);

                    m_ErrorCallback(m_Attempts.ToString() + ". Connection attempt failed: " + ErrorMessage);

                    m_Attempts++;
                    System.Threading.Thread.Sleep(100);
                }

                Log("Receive Call Complete...");
            }
            m_CurrentSocket = null;

            Log("Exited loop.");
            if (m_CancelCalled)
                Log("Cancel was called.");
            if (m_Attempts > m_MaxRetries)
                Log("Reached retry limit.");

            // Clearing this lets a waiting CancelReceive return.
            m_ReceiveThreadRunning = false;
            return Connected;
        }

        #endregion

        #region Delegates

        public delegate void ErrorCallback(string pErrorMessage);

        #endregion

        #region Private Fields

        private int m_PortNo;
        private int m_TimeoutLength;
        private int m_MaxRetries;
        private int m_Attempts;

        private ErrorCallback m_ErrorCallback;

        private bool m_CancelCalled;

        private bool m_ReceiveThreadRunning;

        private NonBlockingTCPSocket m_CurrentSocket;

        #endregion
    }
}
