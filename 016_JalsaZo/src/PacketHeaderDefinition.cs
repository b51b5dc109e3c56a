/*
 * Maps packet type IDs to definitions that hold the ID, a friendly name and the ID encoded by
 * Utils.CreateByteArrayFromInt, which PacketHeader writes at the front of every packet. IDs 1 to 6
 * are system types whose fixed names are set by InitialiseSystemPacketHeader. Any other ID up to
 * 255 is rejected, and IDs above 255 are stored with the caller's name. The static helpers decode
 * a type ID from the front of a received buffer and classify it, returning -1 or NonSystemPacket
 * when the ID is incomplete or is not a system one.
 */
using System;

namespace JalsaZo
{
    /// <summary>
    /// Definition of a PacketHeader, each PacketHeader has HeaderID associated with it,
    /// and a friendly name should one be required
    /// </summary>
    public class PacketHeaderDefinition
    {
        #region Private Members

        /// <summary>
        /// IDs at or below this value are reserved: the int constructor accepts only 1 to 6 among
        /// them and stores any larger ID as a user type.
        /// </summary>
        private const int MAX_SYSTEM_ID         = 255;
        private const int DISCONNECT_PACKET_ID  = 1;
        private const int COMMAND_PACKET_ID     = 2;
        private const int RESPONSE_PACKET_ID    = 3;
        private const int ERROR_PACKET_ID       = 4;
        private const int CONFIRM_CONNECTION_PACKET_ID = 5;
        private const int AUTH_DATA_PACKET_ID   = 6;

        /// <summary>
        /// Friendly name to summarise what the PacketHeader Type is
        /// </summary>
        private string m_FriendlyName;

        /// <summary>
        /// HeaderID of specified PacketType, used to identify the packet
        /// upon arrival from other computers
        /// </summary>
        private int m_PacketTypeID;

        /// <summary>
        /// Packet type ID as a byte array
        /// </summary>
        private byte[] m_PacketHeaderBytes;

        #endregion

        #region Public Enumerators

        /// <summary>
        /// A list of the possible packet Types that reside internally
        /// Packets with IDs up to MAX_SYSTEM_ID
        /// are reserved for internal system processes
        /// </summary>
        public enum SystemPacketType
        {
            /// <summary>
            /// Result of GetSystemPacketType for any ID that is not one of the six system IDs;
            /// InitialiseSystemPacketHeader throws NotImplementedException for it.
            /// </summary>
            NonSystemPacket = 0,
            Disconnect      = DISCONNECT_PACKET_ID,
            Command         = COMMAND_PACKET_ID,
            Response        = RESPONSE_PACKET_ID,
            Error           = ERROR_PACKET_ID,  
            ConfirmConnection = CONFIRM_CONNECTION_PACKET_ID,
            AuthData        = AUTH_DATA_PACKET_ID
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Packet Type constructor that takes in a SystemPacketType and formulates the
        /// appropriate header
        /// </summary>
        /// <param name="pPacketType">System packet type that needs to be constructed</param>
        public PacketHeaderDefinition( SystemPacketType pPacketType )
        {
            // Create the system packet header
            InitialiseSystemPacketHeader( pPacketType );
        }

        /// <summary>
        /// Packet Type constructor that takes in a packet type ID
        /// </summary>
        /// <param name="pPacketTypeID">Non-system packet type ID</param>
        public PacketHeaderDefinition( int pPacketTypeID, string pFriendlyName )
        {
            // Example: 300 is stored as given, with header bytes [255, 1, 45] from
            // CreateByteArrayFromInt.
            if ( pPacketTypeID > MAX_SYSTEM_ID )
            {
                m_PacketTypeID           = pPacketTypeID;
                m_FriendlyName           = pFriendlyName;
                m_PacketHeaderBytes      = Utils.CreateByteArrayFromInt( pPacketTypeID );
            }
            else
            {
                // Negative IDs also reach this branch and end in the exception below. For a system
                // ID the pFriendlyName argument is ignored and the fixed name is used instead, so
                // 3 gives "Response" with header bytes [0, 3].
                SystemPacketType packetType =
                    GetSystemPacketType( pPacketTypeID );

                if ( packetType != SystemPacketType.NonSystemPacket )
                {
                    InitialiseSystemPacketHeader( packetType );
                }
                else
                {
                    // Thrown for 0, for 7 to 255 and for negative IDs; PacketHeader.FromByteArray
                    // lets this propagate when a received type ID falls in that range.
                    throw ( new FormatException( "Packet Type ID is invalid. All Packet IDs less than " + MAX_SYSTEM_ID.ToString() + " are reserved for internal system use only." ) );
                }
            }
        }

        /// <summary>
        /// Destructor that is called when the object is required for GarbageCollection
        /// </summary>
        ~PacketHeaderDefinition()
        {
        }


        #endregion

        #region Public Properties

        /// <summary>
        /// Writable after construction, while the ID and header bytes stay as built;
        /// ACommand.IsValidCommand and PacketHeader.FriendlyName both change it.
        /// </summary>
        public string FriendlyName
        {
            get { return ( m_FriendlyName ); }
            set { m_FriendlyName = value; }
        }

        /// <summary>
        /// Property to access PacketTypeID host needs to listen to
        /// </summary>
        public int PacketTypeID
        {
            get { return( m_PacketTypeID ); }
        }

        public byte[] PacketHeaderBytes
        {
            // The stored array itself, which PacketHeader.ToByteArray copies to the front of each
            // outgoing packet.
            get { return( m_PacketHeaderBytes ); }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Always decodes from index 0, whatever pIndex holds on entry. On success pIndex receives
        /// the index of the first byte after the type ID. If the first byte is neither 0 nor 255,
        /// or the bytes end too early, both the result and pIndex are -1, which
        /// PacketHeader.FromByteArray treats as waiting for more bytes.
        /// </summary>
        public static int GetPacketTypeID( byte[] pHeader, ref int pIndex )
        {
            return( Utils.CreateIntFromByteArray( pHeader, 0, ref pIndex ) );
        }


        /// <summary>
        /// A -1 decode result, like any user ID above 255, yields NonSystemPacket.
        /// </summary>
        public static SystemPacketType GetSystemPacketType( byte[] pHeader, ref int pIndex )
        {
            int index = GetPacketTypeID( pHeader, ref pIndex );

            return ( GetSystemPacketType( index ) );
        }

        /// <summary>
        /// Inverse of the enum values for IDs 1 to 6; every other ID, including -1, maps to
        /// NonSystemPacket.
        /// </summary>
        public static SystemPacketType GetSystemPacketType( int pPacketID )
        {
            SystemPacketType packetType = SystemPacketType.NonSystemPacket;
            switch( pPacketID )
            {
                case DISCONNECT_PACKET_ID:
                {
                    packetType = SystemPacketType.Disconnect;
                    break;
                }
                case COMMAND_PACKET_ID:
                {
                    packetType = SystemPacketType.Command;
                    break;
                }
                case RESPONSE_PACKET_ID:
                {
                    packetType = SystemPacketType.Response;
                    break;
                }
                case ERROR_PACKET_ID:
                {
                    packetType = SystemPacketType.Error;
                    break;
                }
                case CONFIRM_CONNECTION_PACKET_ID:
                {
                    packetType = SystemPacketType.ConfirmConnection;
                    break;
                }
                case AUTH_DATA_PACKET_ID:
                {
                    packetType = SystemPacketType.AuthData;
                    break;
                }
                default:
                {
                    break;
                }
            }

            return ( packetType );
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Sets the ID, fixed name and encoded header bytes together, so a definition built here
        /// has all three. Each system ID is below 255, so its header bytes take the two-byte form
        /// [0, ID].
        /// </summary>
        private void InitialiseSystemPacketHeader( SystemPacketType pPacketType )
        {
            switch( pPacketType )
            {
                case SystemPacketType.Disconnect:
                {
                    m_PacketTypeID                = DISCONNECT_PACKET_ID;
                    m_FriendlyName                = "Disconnect";
                    m_PacketHeaderBytes           = Utils.CreateByteArrayFromInt( DISCONNECT_PACKET_ID );
                    break;
                }
                case SystemPacketType.Command:
                {
                    m_PacketTypeID                = COMMAND_PACKET_ID;
                    m_FriendlyName                = "Command";
                    m_PacketHeaderBytes           = Utils.CreateByteArrayFromInt( COMMAND_PACKET_ID );
                    break;
                }
                case SystemPacketType.Response:
                {
                    m_PacketTypeID                = RESPONSE_PACKET_ID;
                    m_FriendlyName                = "Response";
                    m_PacketHeaderBytes           = Utils.CreateByteArrayFromInt( RESPONSE_PACKET_ID );
                    break;
                }
                case SystemPacketType.Error:
                {
                    m_PacketTypeID              = ERROR_PACKET_ID;
                    m_FriendlyName              = "Error";
                    m_PacketHeaderBytes         = Utils.CreateByteArrayFromInt( ERROR_PACKET_ID );
                    break;
                }
                case SystemPacketType.ConfirmConnection:
                {
                    m_PacketTypeID              = CONFIRM_CONNECTION_PACKET_ID;
                    m_FriendlyName              = "ConfirmConnection";
                    m_PacketHeaderBytes         = Utils.CreateByteArrayFromInt( CONFIRM_CONNECTION_PACKET_ID );
                    break;
                }
                case SystemPacketType.AuthData:
                {
                    m_PacketTypeID              = AUTH_DATA_PACKET_ID;
                    m_FriendlyName              = "AuthData";
                    m_PacketHeaderBytes         = Utils.CreateByteArrayFromInt( AUTH_DATA_PACKET_ID );
                    break;
                }
                default:
                {
                    // Reached for NonSystemPacket and for any int cast to the enum that is not one
                    // of its named members, so the enum constructor throws for NonSystemPacket.
                    throw ( new NotImplementedException( "The System Packet Type you have specified(" + pPacketType.ToString() + ") is not implemented." ) );
                }
            }
        }
        #endregion
    }
}
