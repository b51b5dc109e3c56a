using System;

namespace JalsaZo
{
	/// <summary>
	/// Summary description for MessageEventArgs.
	/// </summary>
	public class MessageEventArgs : EventArgs
	{
		#region Delegates Definition
		/// <summary>
		/// The handler receives a message text and its category.
		/// </summary>
		public delegate void ProgressUpdateEventHandler(object sender, MessageEventArgs e);
		#endregion

		#region Member Variables
		string m_Message;
		MessageType m_MessageType;

		/// <summary>
		/// Disconnection is the default value 0. Error is used by the socket for failed transfers.
		/// </summary>
		public enum MessageType 
		{
			Disconnection = 0,
			CurrentAction,
			Error,
			// The name the device synchronisation reports its progress under.
			Information = CurrentAction
		}
		#endregion

		#region Constructors and Destructors
		/// <summary>
		/// Both values stay changeable afterwards through the properties.
		/// </summary>
		public MessageEventArgs(string pMessage, MessageType pType)	
		{
			m_Message = pMessage;
			m_MessageType = pType;
		}
		#endregion

		#region Public Member Functions
		/// <summary>
		/// Message
		/// </summary>

		public string Message
		{
			get
			{
				return m_Message;
			}
			set
			{
				m_Message = value;
			}
		}

		/// <summary>
		/// Type
		/// </summary>

		public MessageType Type
		{
			get
			{
				return m_MessageType;
			}
			set
			{
				m_MessageType = value;
			}
		}
		#endregion
	}
}
