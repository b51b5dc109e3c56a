using System;
using System.IO;
using System.Threading;
using System.Net.Sockets;
using System.Net;
using JalsaZo;
namespace JalsaZo.NonBlockingSockets
{
	/// <summary>
	/// Summary description for NonBlockingTCPSocket.
	/// </summary>
	public class NonBlockingTCPSocket : ALogable
	{
		#region Member Variables
		/// <summary>
		/// Events that will be fired to inform the module consumer of occurances
		/// </summary>

		public delegate void StreamDisconnectedEventHandler(object sender, System.EventArgs e);
		/// <summary>
		/// Raised on a separate thread for each message.
		/// </summary>
		public event MessageEventArgs.ProgressUpdateEventHandler OnSocketProgressUpdate;
		/// <summary>
		/// Raised when a send or receive fails while connected, before the automatic disconnect
		/// starts.
		/// </summary>
		public event StreamDisconnectedEventHandler OnStreamDisconnectionDetected;

		/// <summary>
		/// The current state of the connection
		/// </summary>

		private enum CurrentState
		{
			Disconnected = 0,
			Disconnecting,
			Connected,
			Connecting
		};
		
		/// <summary>
		/// Adjustable Socket Pipe Sizes
		/// The pipe sizes are adjustable to increase the effectiveness of the data transfer
		/// A PipeLength change is placed on the receiving pipe, as we are unable to see
		/// the actual amount of data sent across the stream.
		/// </summary>

		private struct PipeDetails
		{
			public int CurrentPipeSize;
			public int LastPipeChangeValue;
		};
		/// <summary>
		/// These are the bounds, in bytes, for every adaptive buffer size.
		/// </summary>
		private const int MAX_PIPE_SIZE = 60000;
		private const int MIN_PIPE_SIZE = 50;

		/// <summary>
		/// Idividual Send and Receive Streams
		/// Needed to eliminate interleaving of data received by
		/// calls to GetReceivedData from the remote host
		/// </summary>

		private MemoryStream m_ReceiveStream;
		private MemoryStream m_SendStream;

		/// <summary>
		/// Data Members
		/// </summary>

		private Socket m_Socket;
		private CurrentState m_CurrentState;
		private bool m_ShowMessages;

		private object m_ReceiveStreamLocker;
		private object m_SendStreamLocker;
		private object m_ListenerSocketLocker;
		private PipeDetails m_ReceivePipe;
		private object m_ReceivePipeLocker;
		private PipeDetails m_SendPipe;
		private object m_SendPipeLocker;
		private bool m_SendReceiveComplete;
		private bool m_ReceiveRunning;
		private bool m_SendRunning;
		private string m_Message;
		private MessageEventArgs.MessageType m_Type;
		#endregion

		#region Constructors and Destructors

		/// <summary>
		/// Default Constructor
		/// </summary>

		public NonBlockingTCPSocket(ILogger pLogger, string pFriendlyName) : 
			base(pLogger, pFriendlyName)
		{
			m_Socket = null;
			m_ReceiveStream = new MemoryStream();
			m_ReceiveStreamLocker = new object();
			m_SendStream = new MemoryStream();
			m_SendStreamLocker = new object();
			m_CurrentState = CurrentState.Disconnected;
			// Both pipes start at the minimum and grow only as traffic fills them.
			m_ReceivePipe.CurrentPipeSize = MIN_PIPE_SIZE;
			m_ReceivePipe.LastPipeChangeValue = 0;
			m_ReceivePipeLocker = new object();
			m_SendPipe.CurrentPipeSize = MIN_PIPE_SIZE;
			m_SendPipe.LastPipeChangeValue = 0;
			m_SendPipeLocker = new object();
			m_ListenerSocketLocker = new object();
			m_SendReceiveComplete = true;
			m_ShowMessages = true;
		}

		/// <summary>
		/// Destructor
		/// </summary>

		~NonBlockingTCPSocket()
		{
		}
		#endregion

		#region Public Property Methods

		/// <summary>
		/// Connected
		/// Test to see if the socket is connected
		/// </summary>

		public bool Connected
		{
			get
			{
				// Only the Connected state counts. Connecting and Disconnecting both report false.
				if(m_CurrentState != CurrentState.Connected)
				{
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// ReceivePipe
		/// </summary>

		private PipeDetails ReceivePipe
		{
			get
			{
				// PipeDetails is a struct, so the getter returns a copy taken under the lock.
				// Changing the copy has no effect until it is assigned back.
				PipeDetails l_Pipe;
				lock(m_ReceivePipeLocker)
				{
					l_Pipe = m_ReceivePipe;
				}
				return l_Pipe;
			}
			set
			{
				lock(m_ReceivePipeLocker)
				{
					m_ReceivePipe = value;
				}
			}
		}

		/// <summary>
		/// SendPipe
		/// </summary>

		private PipeDetails SendPipe
		{
			get
			{
				PipeDetails l_Pipe;
				lock(m_SendPipeLocker)
				{
					l_Pipe = m_SendPipe;
				}
				return l_Pipe;
			}
			set
			{
				lock(m_SendPipeLocker)
				{
					m_SendPipe = value;
				}
			}
		}

		/// <summary>
		/// DataAvailable
		/// Determines if data is available on the stream
		/// </summary>

		public bool DataAvailable
		{
			get
			{
				bool l_DataAvailable = false;
				lock(m_ReceiveStreamLocker)
				{
					if(m_ReceiveStream.Length > 0)
					{
						l_DataAvailable = true;
					}
				}
				return l_DataAvailable;
			}
		}

		/// <summary>
		/// RemoteEndpoint
		/// Returns the IPEntry for the socket connection
		/// </summary>

		public IPEndPoint RemoteEndpoint
		{
			get
			{
				// When no socket is connected, a loopback endpoint on port 1111 is returned
				// instead of null.
				IPEndPoint l_RemoteEndpoint = new IPEndPoint(IPAddress.Loopback,1111);
				if(m_Socket != null && m_Socket.Connected)
				{
					l_RemoteEndpoint = (IPEndPoint)m_Socket.RemoteEndPoint;
				}
				return l_RemoteEndpoint;
			}
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// ReceiveConnection
		/// Create a socket and try to receive connections
		/// </summary>

		public bool ReceiveConnection(IPEndPoint pLocalEndPoint, int pTimeout, ref string pErrors)
		{
			Log("Receive Connection Called...");
			Log("Socket is listening on: "+pLocalEndPoint.ToString());
			if(m_CurrentState == CurrentState.Disconnected)
			{
				// Both connection paths start with no send or receive pending, so
				// InternalDisconnect will not wait.
				m_SendReceiveComplete = true;
				m_CurrentState = CurrentState.Connecting;

				// Destroy the connection socket if it already exists

				if(m_Socket != null)
				{
					m_Socket.Shutdown(SocketShutdown.Both);
					m_Socket.Close();
					m_Socket = null;
				}

				// Setup the socket and message framework

				Log("Creating Listener Socket...");
				Socket l_ListenerSocket = null;
				DateTime l_StartTime = System.DateTime.Now;
				try
				{
					// Setup a listen on the local endpoint
					l_ListenerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
					l_ListenerSocket.Blocking = true;
					l_ListenerSocket.Bind(pLocalEndPoint);
					l_ListenerSocket.Listen(0);
					Log("Calling begin Accept...");
					l_ListenerSocket.BeginAccept(new AsyncCallback(this.OnConnectionRequest), l_ListenerSocket);
					// The clock restarts after BeginAccept, so bind and listen time does not count
					// against pTimeout.
					l_StartTime = DateTime.Now;
					// Polls every 100 ms until OnConnectionRequest sets Connected or pTimeout
					// milliseconds pass. A Disconnect from another thread also ends the wait
					// early.
					while(this.m_CurrentState == CurrentState.Connecting && l_StartTime.AddMilliseconds((double)pTimeout) >= System.DateTime.Now)
					{
						Log("Sleeping...");
						Thread.Sleep(100);
					}
				}
				catch(Exception exc)
				{
					if(pErrors.Length > 0)
					{
						pErrors = pErrors + "\n";
					}
					pErrors = pErrors + exc.Message;
					Log("ERROR THROWN: " + exc.Message);
					if(this.m_CurrentState == CurrentState.Connecting)
					{
						this.m_ShowMessages = false;
						this.InternalDisconnect();
					}
				}
				finally
				{
					// The same lock is taken by OnConnectionRequest, so closing the listener
					// cannot overlap EndAccept. A callback fired by the close raises
					// ObjectDisposedException, which is swallowed there.
					lock(m_ListenerSocketLocker)
					{
						if(l_ListenerSocket != null)
						{
							Log("Destroying Listener...");
							if(l_ListenerSocket.Connected)
							{
								l_ListenerSocket.Shutdown(SocketShutdown.Both);
							}
							l_ListenerSocket.Close();
							l_ListenerSocket = null;
						}
					}
				}
				if(this.m_CurrentState != CurrentState.Connected)
				{
					if(this.m_CurrentState == CurrentState.Disconnecting)
					{
						if(pErrors.Length > 0)
						{
							pErrors = pErrors + "\n";
						}
						pErrors = pErrors + "Socket is being shut down.";
					}

					if(this.m_CurrentState == CurrentState.Disconnected)
					{
						if(pErrors.Length > 0)
						{
							pErrors = pErrors + "\n";
						}
						pErrors = pErrors + "Socket has been closed.";
					}

					// A timeout triggers cleanup here, as an error does above. InternalDisconnect moves the
					// state from Connecting to Disconnected quietly, because m_ShowMessages is
					// cleared first.
					if(l_StartTime.AddMilliseconds((double)pTimeout) < System.DateTime.Now)
					{
						if(pErrors.Length > 0)
						{
							pErrors = pErrors + "\n";
						}
						pErrors = pErrors + "Timeout waiting for connection.";
						this.m_ShowMessages = false;
						this.InternalDisconnect();
					}
					Log("Return message: "+pErrors);
				}
			}
			Log("Receive Connection finished.");
			return Connected;
		}

		/// <summary>
		/// OnConnectionRequest callback
		/// </summary>

		private void OnConnectionRequest(IAsyncResult pResult)
		{
			Log("OnConnectionRequest fired...");
			Socket l_ListenSocket = (Socket)pResult.AsyncState;
			lock (m_ListenerSocketLocker)
			{
				if (l_ListenSocket != null)
				{
					try
					{
						Log("Calling end accept...");
						// m_Socket is replaced only by an accepted connection. The listener itself
						// is never stored here.
						m_Socket = l_ListenSocket.EndAccept(pResult);
						if (m_Socket != null && m_Socket.Connected)
							m_CurrentState = CurrentState.Connected;
					}
					catch (ObjectDisposedException)
					{
					}
				}
			}
		}

		/// <summary>
		/// Connect
		/// Try to connect to the remote endpoint
		/// </summary>

		public bool Connect(IPEndPoint pRemoteEndPoint, int pTimeout, ref string pErrors)
		{
			Log("Connect Called...");
			if(m_CurrentState == CurrentState.Disconnected)
			{
				m_SendReceiveComplete = true;
				m_CurrentState = CurrentState.Connecting;

				// Destroy the connection socket if it already exists

				if(m_Socket != null)
				{
					m_Socket.Shutdown(SocketShutdown.Both);
					m_Socket.Close();
					m_Socket = null;
				}

				// Setup the socket and message framework

				DateTime l_StartTime = System.DateTime.Now;
				try
				{
					Log("Creating socket to connect with...");
					m_Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
					m_Socket.Blocking = false;	// non blocking
					Log("Calling begin connect...");
					m_Socket.BeginConnect(pRemoteEndPoint, new AsyncCallback(this.OnConnection), m_Socket);
					// Polls every 100 ms until OnConnection sets Connected or pTimeout
					// milliseconds from the start pass.
					while(this.m_CurrentState == CurrentState.Connecting && l_StartTime.AddMilliseconds((double)pTimeout) >= System.DateTime.Now)
					{
						Log("Sleeping...");
						Thread.Sleep(100);
					}
				}
				catch(Exception exc)
				{
					if(pErrors.Length > 0)
					{
						pErrors = pErrors + "\n";
					}
					pErrors = pErrors + exc.Message;
					Log("ERROR THROWN: " + exc.Message);
					if(this.m_CurrentState == CurrentState.Connecting)
					{
						this.m_ShowMessages = false;
						this.InternalDisconnect();
					}
				}
				if(this.m_CurrentState != CurrentState.Connected)
				{
					if(this.m_CurrentState == CurrentState.Disconnecting)
					{
						if(pErrors.Length > 0)
						{
							pErrors = pErrors + "\n";
						}
						pErrors = pErrors + "Socket is being shut down.";
					}

					if(this.m_CurrentState == CurrentState.Disconnected)
					{
						if(pErrors.Length > 0)
						{
							pErrors = pErrors + "\n";
						}
						pErrors = pErrors + "Socket has been closed.";
					}

					if(l_StartTime.AddMilliseconds((double)pTimeout) < System.DateTime.Now)
					{
						if(pErrors.Length > 0)
						{
							pErrors = pErrors + "\n";
						}
						pErrors = pErrors + "Timeout waiting for connection.";
						this.m_ShowMessages = false;
						this.InternalDisconnect();
					}
					Log("Return message: "+pErrors);
				}
			}
			return Connected;
		}

		/// <summary>
		/// OnConnection callback
		/// </summary>

		private void OnConnection(IAsyncResult pResult)
		{
			Log("OnConnection fired...");

			Socket l_ConnectionSocket = (Socket)pResult.AsyncState;
			// The callback acts only while Connect is still waiting. After a timeout has moved the
			// state on, a late connection is not marked Connected.
			if(m_CurrentState == CurrentState.Connecting && l_ConnectionSocket != null && l_ConnectionSocket.Connected && pResult.IsCompleted)
			{
				try
				{
					Log("Calling EndConnect...");
					l_ConnectionSocket.EndConnect(pResult);
				}
				catch(ObjectDisposedException exc)
				{
					Log("Error in End Connect: "+exc.Message);
				}
				Log("End Connect complete.");
				if(l_ConnectionSocket.Connected)
				{
					Log("Socket Connected.");
					m_CurrentState = CurrentState.Connected;
				}
			}
			if(!pResult.IsCompleted)
			{
				Log("Connection is not yet complete...");
			}
		}

		/// <summary>
		/// Disconnect
		/// Terminate the connection on the calling thread
		/// </summary>

		public void Disconnect()
		{
			m_ShowMessages = true;
			InternalDisconnect();
		}

		/// <summary>
		/// DisconnectAsync
		/// Terminate the connection on a seperate thread
		/// </summary>

		private void DisconnectAsync()
		{
			// Disconnecting on a new thread keeps the socket callbacks from blocking on the wait
			// loop inside InternalDisconnect.
			ThreadStart l_TS  = new ThreadStart(InternalDisconnect);
			Thread l_Thread = new Thread(l_TS);
			l_Thread.Start();
		}

		/// <summary>
		/// InternalDisconnect
		/// Method used to do the real diconnection work
		/// </summary>

		private void InternalDisconnect()
		{
			// Running twice is harmless: a second call while Disconnecting or Disconnected only
			// reports the state.
			if(m_CurrentState != CurrentState.Disconnecting && m_CurrentState != CurrentState.Disconnected)
			{
				m_CurrentState = CurrentState.Disconnecting;
				string l_Message = "Disconnecting "+ m_FriendlyName + "...";
				Log(l_Message);
				if(m_ShowMessages)
				{
					UpdateDelegates(l_Message, MessageEventArgs.MessageType.CurrentAction);
				}
				int l_ShutdownCount = 0;
				// This waits on m_SendReceiveComplete. Every 11 passes, roughly every 1.1 s, the
				// socket is shut down to force a pending operation to finish. Shutdown errors on
				// an unconnected socket are ignored.
				while(!m_SendReceiveComplete)
				{
					l_Message = "Waiting for send/receive thread to exit...";
					Log(l_Message);
					if(m_ShowMessages)
					{
						UpdateDelegates(l_Message, MessageEventArgs.MessageType.CurrentAction);
					}
					l_ShutdownCount++;
					if(l_ShutdownCount > 10)
					{
						try
						{
							m_Socket.Shutdown(SocketShutdown.Both);
						}
						catch(Exception)
						{
							// Ignore unconnected shutdown exceptions
						}
						l_ShutdownCount = 0;
					}
					Thread.Sleep(100);
				}
				// The socket is closed before the state becomes Disconnected, so a new Connect
				// cannot start until the old socket is gone.
				if(m_Socket != null)
				{
					if(m_Socket.Connected)
					{
						m_Socket.Shutdown(SocketShutdown.Both);
					}
					m_Socket.Close();
					m_Socket = null;
				}
				m_CurrentState = CurrentState.Disconnected;
				l_Message = m_FriendlyName + " Disconnect Completed.";
				Log(l_Message);
				if(m_ShowMessages)
				{
					UpdateDelegates(l_Message, MessageEventArgs.MessageType.CurrentAction);
				}
			}
			else
			{
				string l_Message = m_FriendlyName + " is already Disconnecting/Disconnected.";
				Log(l_Message);
				if(m_ShowMessages)
				{
					UpdateDelegates(l_Message, MessageEventArgs.MessageType.CurrentAction);
				}
			}
		}

		/// <summary>
		/// GetReceivedData
		/// data returned is null if the expected length is not available
		/// </summary>

		public byte[] GetReceivedData()
		{
			byte[] l_DataBytes = new byte[]{};

			// Unwind the forked receive thread

			InitialiseReceive();
			// GetReceivedData starts at most one receive and polls every 50 ms until OnReceive
			// clears m_ReceiveRunning. It therefore returns only what arrived in that single read
			// plus anything queued before it.
			while(m_ReceiveRunning && m_CurrentState == CurrentState.Connected)
			{
				Thread.Sleep(MIN_PIPE_SIZE);
			}

			// Return the received data

			if(m_CurrentState == CurrentState.Connected)
			{
				int l_Length = 0;
				lock(m_ReceiveStreamLocker)
				{
					l_Length = (int)m_ReceiveStream.Length;
					if(l_Length > 0)
					{
						l_DataBytes = new byte[l_Length];
						m_ReceiveStream.Position = 0;
						m_ReceiveStream.Read(l_DataBytes, 0, l_DataBytes.Length);
						m_ReceiveStream.Close();
						m_ReceiveStream = new MemoryStream();
					}
				}
			}
			return l_DataBytes;
		}

		/// <summary>
		/// InitialiseReceive()
		/// This function returns no forked threads on return
		/// </summary>

		private void InitialiseReceive()
		{
			// Conditionally start the receive sequence

			if(m_CurrentState == CurrentState.Connected)
			{
				// Determine we can still receive information

				try
				{
					if(m_Socket != null && m_Socket.Connected)
					{
						m_ReceiveRunning = true;
						OnReceiveParams l_Params;
						l_Params = new OnReceiveParams();
						byte[]	l_Buffer = null;
						l_Buffer = new byte[ReceivePipe.CurrentPipeSize];
						l_Params.ReceiveSocket = m_Socket;
						l_Params.ReceivedData = l_Buffer;
						l_Params.ReceiveStartTime = System.DateTime.Now;
						m_Socket.BeginReceive(l_Buffer, 0, l_Buffer.Length, SocketFlags.None, new AsyncCallback(this.OnReceive), l_Params);
					}
					else
					{
						string l_Message = "Connection has been closed.";
						Log(l_Message);
						m_ShowMessages = true;
						DisconnectAsync();
					}
				}
				catch(Exception exc)
				{
					m_ReceiveRunning = false;
					if(m_CurrentState == CurrentState.Connected)
					{
						string l_Message = "EXCEPTION RECEIVING DATA: " + exc.Message + "\r\nThe Connection will be disconnected.";
						if(exc.InnerException != null)
						{
							l_Message = l_Message + "\r\nINNER EXCEPTION: " + exc.InnerException.Message;
						}
						else
						{
							l_Message = l_Message + "\r\nNO INNER EXCEPTION.";
						}
						Log(l_Message);
						// OnStreamDisconnectionDetected fires before the disconnect starts, while
						// the state is still Connected. m_ShowMessages is then cleared, so the
						// disconnect itself raises no progress messages.
						UpdateDelegates(l_Message, MessageEventArgs.MessageType.Error);
						//Send an error event for channel re-negotiation
						if(OnStreamDisconnectionDetected != null)
							OnStreamDisconnectionDetected(this, new EventArgs());
						m_ShowMessages = false;
						DisconnectAsync();
					}
				}
			}
			else
			{
				string l_Message = "Connection is not connected.";
				Log(l_Message);
				UpdateDelegates(l_Message, MessageEventArgs.MessageType.CurrentAction);
			}
		}

		/// <summary>
		/// OnReceive callback
		/// </summary>

		private struct OnReceiveParams
		{
			public Socket	ReceiveSocket;
			public byte[]	ReceivedData;
			public DateTime ReceiveStartTime;
		}
		private void OnReceive(IAsyncResult pResult)
		{
			try
			{
				OnReceiveParams l_Params = (OnReceiveParams)pResult.AsyncState;
				int l_NumBytes = l_Params.ReceiveSocket.EndReceive(pResult);
				// Bytes arriving after the state left Connected are dropped and the pipe is not
				// adjusted. m_ReceiveRunning is still cleared so waiting callers can exit.
				if(m_CurrentState == CurrentState.Connected)
				{
					if(l_NumBytes > 0)
					{
						DateTime l_ReceiveStopTime = System.DateTime.Now;
						TimeSpan l_ElapsedTime = l_ReceiveStopTime.Subtract(l_Params.ReceiveStartTime);
						string l_Message = l_NumBytes.ToString()+" bytes received in "+l_ElapsedTime.TotalSeconds.ToString()+" seconds.";
						Log(l_Message);
						lock(m_ReceiveStreamLocker)
						{
							m_ReceiveStream.Write(l_Params.ReceivedData, 0, l_NumBytes);
							m_ReceiveStream.Flush();
						}
					}
					else
					{
						Log("No Bytes received...");
					}
					// The pipe is copied into a local, changed there, and written back once
					// through the locked property, so readers never see a half-updated pair.
					PipeDetails l_Pipe;
					l_Pipe.CurrentPipeSize = ReceivePipe.CurrentPipeSize;
					l_Pipe.LastPipeChangeValue = ReceivePipe.LastPipeChangeValue;
					bool l_CorrectLengthChanged = false;
					// A read that fills the whole buffer means more data is probably waiting, so
					// the next receive buffer grows to three times its size. Any shorter read,
					// including 0 bytes, shrinks it instead.
					if(l_Pipe.CurrentPipeSize == l_NumBytes)
					{
						if(l_Pipe.CurrentPipeSize < MAX_PIPE_SIZE)
						{
							l_Pipe.LastPipeChangeValue = l_Pipe.CurrentPipeSize * 2;
							l_Pipe.CurrentPipeSize = l_Pipe.CurrentPipeSize + l_Pipe.LastPipeChangeValue;
							if(l_Pipe.CurrentPipeSize > MAX_PIPE_SIZE)
							{
								l_Pipe.CurrentPipeSize = MAX_PIPE_SIZE;
							}
							l_CorrectLengthChanged = true;
						}
					}
					else
					{
						if(l_Pipe.CurrentPipeSize > MIN_PIPE_SIZE)
						{
							// Big jump step until we find the range
							// Then break it down to fine steps
							if(l_Pipe.CurrentPipeSize/2 > l_NumBytes)
							{
								l_Pipe.LastPipeChangeValue = -1*(l_Pipe.CurrentPipeSize/2);
							}
							else
							{
								// This is a fine step: a previous growth is discarded and the
								// shrink deepens by 1000 each time. With a size of 450 and a read
								// of 300 bytes, the change becomes -1000, the size goes negative
								// and is clamped to MIN_PIPE_SIZE.
								if(l_Pipe.LastPipeChangeValue > 0)
								{
									l_Pipe.LastPipeChangeValue = 0;
								}
								l_Pipe.LastPipeChangeValue = l_Pipe.LastPipeChangeValue - 1000;
							}
							l_Pipe.CurrentPipeSize = l_Pipe.CurrentPipeSize + l_Pipe.LastPipeChangeValue;
							if(l_Pipe.CurrentPipeSize < MIN_PIPE_SIZE)
							{
								l_Pipe.CurrentPipeSize = MIN_PIPE_SIZE;
							}
							l_CorrectLengthChanged = true;
						}
					}
					if(l_CorrectLengthChanged)
					{
						ReceivePipe = l_Pipe;
						Log("Receive Length Modified to: " + l_Pipe.CurrentPipeSize);
					}
				}
				m_ReceiveRunning = false;
			}
			catch(Exception exc)
			{
				m_ReceiveRunning = false;
				if(m_CurrentState == CurrentState.Connected)
				{
					string l_Message = "EXCEPTION RECEIVING DATA: " + exc.Message + "\r\nThe Connection will be disconnected.";
					if(exc.InnerException != null)
					{
						l_Message = l_Message + "\r\nINNER EXCEPTION: " + exc.InnerException.Message;
					}
					else
					{
						l_Message = l_Message + "\r\nNO INNER EXCEPTION.";
					}
					Log(l_Message);
					UpdateDelegates(l_Message, MessageEventArgs.MessageType.Error);
					//Send an error event for channel re-negotiation
					if(OnStreamDisconnectionDetected != null)
						OnStreamDisconnectionDetected(this, new EventArgs());
					m_ShowMessages = false;
					DisconnectAsync();
				}
			}
		}

		/// <summary>
		/// DataReadyToSend
		/// Determines if there is data waiting to be sent
		/// </summary>

		private bool DataReadyToSend
		{
			get
			{
				bool l_DataReady = false;
				lock(m_SendStreamLocker)
				{
					if(m_SendStream.Length > 0)
					{
						l_DataReady = true;
					}
				}
				return l_DataReady;
			}
		}

		/// <summary>
		/// SendData
		/// This function returns with a fork running an receiving thread
		/// IT DOES NOT APPEAR TO BLOCK FOR EXECUTION TO COMPLETE
		/// </summary>

		public void SendData(byte[] pData)
		{
			// Conditionally forward the message

			if(m_CurrentState == CurrentState.Connected)
			{
				// Write the data into the send buffer
				lock(m_SendStreamLocker)
				{
					m_SendStream.Write(pData, 0, pData.Length);
					m_SendStream.Flush();
				}

				// Okay this is a bit of a cheat but we only want one send thread in execution
				// concurrently, so we need to make sure that we can either make sure the send thread
				// is running or, I could dump it....

				while(DataReadyToSend && m_CurrentState == CurrentState.Connected)
				{
					// If the connection leaves Connected, the loop stops waiting. InitialiseSend
					// then reports "not connected" and leaves the data queued, and the outer
					// loop ends.
					while(m_SendRunning && m_CurrentState == CurrentState.Connected) 
					{
						Thread.Sleep(MIN_PIPE_SIZE);
					}
					InitialiseSend();
				}
			}
		}

		/// <summary>
		/// InitialiseSend
		/// This function will do the actual send, non blocking
		/// </summary>

		private void InitialiseSend()
		{
			// Conditionally start the send thread
			if(m_CurrentState == CurrentState.Connected)
			{
				// Determine we can still send information

				try
				{
					if(m_Socket != null && m_Socket.Connected)
					{
						m_SendRunning = true;
						if(DataReadyToSend)
						{
							// Send the data to the socket
							OnSendCompletedParams l_Params;
							l_Params.SendSocket = m_Socket;
							l_Params.SendStartTime = System.DateTime.Now;

							byte[]	l_Buffer = new byte[SendPipe.CurrentPipeSize];
							int l_Length = 0;
							lock(m_SendStreamLocker)
							{
								// The chunk is the smaller of the pipe size and the queued byte
								// count. The bytes after it are copied into a fresh stream, so the
								// next chunk always starts at position 0.
								if(m_SendStream.Length < l_Buffer.Length)
								{
									l_Buffer = new byte[m_SendStream.Length];
								}
								m_SendStream.Position = 0;
								m_SendStream.Read(l_Buffer, 0, l_Buffer.Length);
								if(m_SendStream.Length - l_Buffer.Length > 0)
								{
									byte[] l_Remaining = new byte[m_SendStream.Length - l_Buffer.Length];
									m_SendStream.Read(l_Remaining, 0, l_Remaining.Length);
									m_SendStream.Close();
									m_SendStream = new MemoryStream();
									m_SendStream.Write(l_Remaining, 0, l_Remaining.Length);
									m_SendStream.Flush();
								}
								else
								{
									m_SendStream.Close();
									m_SendStream = new MemoryStream();
								}
								
								// l_Length is the backlog still queued after this chunk was
								// removed, not the size of the chunk being sent. The send pipe
								// adapts to that backlog.
								l_Length = (int)m_SendStream.Length;
							}

							PipeDetails l_Pipe;
							l_Pipe.CurrentPipeSize = SendPipe.CurrentPipeSize;
							l_Pipe.LastPipeChangeValue = SendPipe.LastPipeChangeValue;
							bool l_CorrectLengthChanged = false;
							// A backlog larger than the current chunk size triples the chunk size,
							// capped at 60000. For example, 50 becomes 150, then 450.
							if(l_Length > l_Pipe.CurrentPipeSize)
							{
								if(l_Pipe.CurrentPipeSize < MAX_PIPE_SIZE)
								{
									if(l_Pipe.LastPipeChangeValue < 0)
									{
										l_Pipe.LastPipeChangeValue = 1000;
									}
									l_Pipe.LastPipeChangeValue = l_Pipe.CurrentPipeSize * 2;
									l_Pipe.CurrentPipeSize = l_Pipe.CurrentPipeSize + l_Pipe.LastPipeChangeValue;
									if(l_Pipe.CurrentPipeSize > MAX_PIPE_SIZE)
									{
										l_Pipe.CurrentPipeSize = MAX_PIPE_SIZE;
									}
									l_CorrectLengthChanged = true;
								}
							}
							else
							{
								if(l_Pipe.CurrentPipeSize > MIN_PIPE_SIZE)
								{
									// Big jump step until we find the range
									// Then break it down to fine steps
									if(l_Pipe.CurrentPipeSize/2 > l_Length)
									{
										l_Pipe.LastPipeChangeValue = -1*(l_Pipe.CurrentPipeSize/2);
									}
									else
									{
										if(l_Pipe.LastPipeChangeValue > 0)
										{
											l_Pipe.LastPipeChangeValue = 0;
										}
										l_Pipe.LastPipeChangeValue = l_Pipe.LastPipeChangeValue - 1000;
									}
									l_Pipe.CurrentPipeSize = l_Pipe.CurrentPipeSize + l_Pipe.LastPipeChangeValue;
									if(l_Pipe.CurrentPipeSize < MIN_PIPE_SIZE)
									{
										l_Pipe.CurrentPipeSize = MIN_PIPE_SIZE;
									}
									l_CorrectLengthChanged = true;
								}
							}

							if(l_CorrectLengthChanged)
							{
								SendPipe = l_Pipe;
								Log("Send Length Modified To: " + l_Pipe.CurrentPipeSize);
							}
							m_Socket.BeginSend(l_Buffer, 0, l_Buffer.Length, SocketFlags.None, new AsyncCallback(this.OnSendComplete), l_Params);
						}
						else // Allow the thread to exit, flag is reset on callback of OnSend
						{ 
							m_SendRunning = false;
						}
					}
					else
					{
						string l_Message = "Connection has been closed.";
						Log(l_Message);
						UpdateDelegates(l_Message, MessageEventArgs.MessageType.CurrentAction);
						m_ShowMessages = true;
						DisconnectAsync();
					}
				}
				catch(Exception exc)
				{
					m_SendRunning = false;
					if(m_CurrentState == CurrentState.Connected)
					{
						string l_Message = "EXCEPTION SENDING DATA: " + exc.Message + "\r\nThe Connection will be disconnected.";
						if(exc.InnerException != null)
						{
							l_Message = l_Message + "\r\nINNER EXCEPTION: " + exc.InnerException.Message;
						}
						else
						{
							l_Message = l_Message + "\r\nNO INNER EXCEPTION.";
						}
						Log(l_Message);
						UpdateDelegates(l_Message, MessageEventArgs.MessageType.Error);
						//Send an error event for channel re-negotiation
						if(OnStreamDisconnectionDetected != null)
							OnStreamDisconnectionDetected(this, new EventArgs());
						m_ShowMessages = false;
						DisconnectAsync();
					}
				}
			}
			else
			{
				string l_Message = "Connection is not connected.";
				Log("Send Data:" + l_Message);
				UpdateDelegates(l_Message, MessageEventArgs.MessageType.CurrentAction);
			}
		}

		/// <summary>
		/// OnSendComplete callback
		/// </summary>

		private struct OnSendCompletedParams
		{
			public Socket SendSocket;
			public DateTime SendStartTime;
		}
		private void OnSendComplete(IAsyncResult pResult)
		{
			try
			{
				OnSendCompletedParams l_Params = (OnSendCompletedParams)pResult.AsyncState;
				int	l_BytesSent = l_Params.SendSocket.EndSend(pResult);
				if(m_CurrentState == CurrentState.Connected)
				{
					DateTime l_EndTime = System.DateTime.Now;
					TimeSpan l_ElapsedTime = l_EndTime.Subtract(l_Params.SendStartTime);
					string l_Message = l_BytesSent.ToString()+" bytes sent in "+l_ElapsedTime.TotalSeconds.ToString()+" seconds.";
					Log(l_Message);
				}
				// Clearing this flag lets SendData start the next chunk. It is cleared on both the
				// success and failure paths so the sender never waits forever.
				m_SendRunning = false;
			}
			catch(Exception exc)
			{
				m_SendRunning = false;
				if(m_CurrentState == CurrentState.Connected)
				{
					string l_Message = "EXCEPTION SENDING DATA: " + exc.Message + "\r\nThe Connection will be disconnected.";
					Log(l_Message);
					UpdateDelegates(l_Message, MessageEventArgs.MessageType.Error);
					//Send an error event for channel re-negotiation
					if(OnStreamDisconnectionDetected != null)
						OnStreamDisconnectionDetected(this, new EventArgs());
					m_ShowMessages = false;
					DisconnectAsync();
				}
			}
		}
		#endregion

		#region Support Functions

		/// <summary>
		/// UpdateDelegates
		/// </summary>

		void UpdateDelegates(string pMessage, MessageEventArgs.MessageType pType)
		{
			// The message and type are kept in fields and read later by the handler thread. A
			// second call made before that thread runs overwrites them, so both threads may report
			// the later message.
			m_Message = pMessage;
			m_Type = pType;
			ThreadStart l_Start = new ThreadStart(UpdateDelegatesAsync);
			Thread l_Thread = new Thread(l_Start);
			l_Thread.Start();
		}

		/// <summary>
		/// UpdateDelegatesAsync
		/// </summary>

		void UpdateDelegatesAsync()
		{
			// Handlers run on their own thread, so they must not assume they are on the caller's
			// or the socket's thread.
			if (OnSocketProgressUpdate != null)
				OnSocketProgressUpdate(this, new MessageEventArgs(m_Message, m_Type));
		}
		#endregion
	}
}
