using System;
using System.Collections.Generic;

namespace JalsaZo
{
    /// <summary>
    /// One framed message: the encoded type ID, the encoded data length, then the data bytes. A
    /// null m_Data marks a packet whose header has not been read yet, and an m_DataLength of -1
    /// means the length is unknown.
    /// </summary>
    public class PacketHeader
    {
        #region Public Members

        public const string UNKNOWN_PACKET_TYPE = "UnknownPacketType";

        #endregion

        #region Private Members

        /// <summary>
        /// Definition of the packet type, includes header ID(s) as well as friendly name
        /// </summary>
        private PacketHeaderDefinition m_PacketType;

        /// <summary>
        /// List containing all received Data from incoming packet
        /// </summary>
        private List<byte> m_Data;

        private int m_DataLength;

        #endregion

        #region Constructor & destructor

        /// <summary>
        /// Default constructor
        /// all parameters are set to NULL
        /// </summary>
        public PacketHeader()
        {
            m_PacketType    = null;
            m_Data          = null;
            m_DataLength    = -1;
        }

        /// <summary>
        /// Default constructor to create packet for required PacketType
        /// </summary>
        /// <param name="pPacketType">Type of packet to create</param>
        public PacketHeader( PacketHeaderDefinition.SystemPacketType pPacketType )
        {
            m_PacketType    = new PacketHeaderDefinition( pPacketType );
            m_Data          = null;
            m_DataLength    = -1;
        }

        /// <summary>
        /// Constructor to create packet based on packet definition
        /// </summary>
        /// <param name="pPacketType"></param>
        public PacketHeader( PacketHeaderDefinition pPacketType )
        {
          m_PacketType = pPacketType;
          m_Data = null;
          m_DataLength = -1;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~PacketHeader()
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Property to access packet type ID
        /// </summary>
        public int PacketHeaderTypeID
        {
            get { return ( m_PacketType.PacketTypeID ); }
        }

        public string FriendlyName
        {
            get { return ( m_PacketType.FriendlyName ); }
            set { m_PacketType.FriendlyName = value; }
        }

        /// <summary>
        /// Packet data list
        /// </summary>
        public List<byte> Data
        {
            get { return ( m_Data ); }
            set { m_Data = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Get the packet as a byte array
        /// Converting the packet structure to: <MESSAGE_ID><DATA_LENGTH><DATA>
        /// </summary>
        /// <returns>Packet as byte array</returns>
        public byte[] ToByteArray()
        {
            // Returns an empty array unless both the type and the data list are set, so a header
            // with null Data serializes to nothing. Example: type 300 with data [7, 8] gives [255,
            // 1, 45, 0, 2, 7, 8].
            byte[] data = new byte[0];
            if ( m_PacketType != null && m_Data != null )
            {
                byte[] headerData = m_PacketType.PacketHeaderBytes;
                byte[] dataSize = Utils.CreateByteArrayFromInt( m_Data.Count );
                data = new byte[headerData.Length + dataSize.Length + m_Data.Count];

                headerData.CopyTo( data, 0 );
                dataSize.CopyTo( data, headerData.Length );
                m_Data.CopyTo( data, headerData.Length + dataSize.Length );
            }

            return data;
        }

        /// <summary>
        /// Determines if the given packet is of the type defined by this PacketHeaderDefinition class
        /// </summary>
        /// <param name="pPacket">pPacket in its raw state as it arrives</param>
        /// <returns>true if the header matches the PacketHeaderDefinition Type, false otherwise</returns>
        public bool IsValidHeader( byte[] pPacket )
        {
            bool isValid    = false;
            // The starting value does not matter because GetPacketTypeID always reads from index
            // 0. An undecodable header gives -1, which no constructed definition can have.
            int index       = -1;

            int packetID    = PacketHeaderDefinition.GetPacketTypeID( pPacket, ref index );
            if ( packetID == m_PacketType.PacketTypeID )
            {
                isValid = true;
            }

            return ( isValid );
        }

        /// <summary>
        /// If the given packet matches the defined type of our current data, the
        /// Data from the packet is added to our local Data and removed from pPacket
        /// which allows for multiple calls to this method to bring back multi-part
        /// Data
        /// </summary>
        /// <param name="pPacket">List of bytes containing a received Data</param>
        /// <returns>True if the pPacket List contains at least one instance of the packet</returns>
        public bool FromByteArray( List<byte> pPacket, ref int pWaitingLength )
        {
            // Create the byte[] to be sent to the overloaded function call
            byte[] newPacket = pPacket.ToArray();

            // After the call the list holds only the bytes that were not consumed, ready for the
            // next packet.
            bool success = FromByteArray( ref newPacket, ref pWaitingLength );

            // Remove the values that have been retrieved from the passing in pPacket
            pPacket.Clear();
            pPacket.AddRange( newPacket );

            return ( success );
        }

        /// <summary>
        /// If the given packet matches the defined type of our current data, the
        /// Data from the packet is added to our local Data and removed from pPacket
        /// which allows for multiple calls to this method to bring back multi-part
        /// Data
        /// </summary>
        /// <param name="pPacket">List of bytes containing a received Data</param>
        /// <returns>True if the pPacket List contains at least one instance of the packet</returns>
        public bool FromByteArray( ref byte[] pPacket, ref int pWaitingLength )
        {
            // A null m_Data starts a new packet, and the type and length are decoded from the
            // front of pPacket. A non-null m_Data continues a packet, and every incoming byte
            // counts as data until m_DataLength is reached. A type ID that cannot be decoded yet
            // consumes nothing and waits for more bytes. An unassigned reserved type ID throws
            // FormatException from the definition constructor.
            bool containsAtLeastOnePacket = false;

            // Ensure the packet received contains at least one instance of the current packet type
            if ( pPacket.Length > 0 )
            {
                int packetStart = 0;

                // Check if the data bytes have been created
                if ( m_Data == null )
                {
                    // Create the packet type
                    int packetTypeID = PacketHeaderDefinition.GetPacketTypeID( pPacket, ref packetStart );
                    if ( packetTypeID == -1 )
                    {
                        // The type ID bytes have not all arrived, leave pPacket as it was
                        return ( false );
                    }
                    m_PacketType = new PacketHeaderDefinition( packetTypeID, UNKNOWN_PACKET_TYPE );

                    // Reset the waiting length
                    pWaitingLength = -1;

                    int dataLengthIndex = -1;
                    // Returns -1 when the length bytes have not all arrived. In that case nothing
                    // is consumed, pPacket is left as it was and m_Data stays null, so the next
                    // call decodes the header again from the start.
                    m_DataLength = Utils.CreateIntFromByteArray( pPacket, packetStart, ref dataLengthIndex );

                    // Check if the Data Length byte was found in the packet, if so, increase the index.
                    if ( m_DataLength > -1 )
                    {
                        packetStart = dataLengthIndex;
                    }
                }
                else
                {
                    packetStart = 0;
                }

                if ( m_DataLength > -1 )
                {
                    // Ensure the Data byte array has been created
                    if ( m_Data == null )
                    {
                        m_Data = new List<byte>();
                    }

                    // Loop around until we either reach the end of the packet or the Data is fully
                    // extracted
                    while ( packetStart < pPacket.Length && m_Data.Count < m_DataLength )
                    {
                        m_Data.Add( pPacket[packetStart] );
                        packetStart++;
                    }

                    // A zero length completes at once with empty data. Example: [255, 1, 45, 0, 2,
                    // 7] leaves one byte waiting. A following call with [8, 0, ...] completes the
                    // data and passes back the bytes from the 0 onward.
                    if ( m_Data.Count == m_DataLength )
                    {
                        containsAtLeastOnePacket = true;
                    }
                    else
                    {
                        // pWaitingLength is written only here and at the start of a new packet.
                        // When a continuing call completes the packet, it keeps the count from the
                        // previous call.
                        pWaitingLength = m_DataLength - m_Data.Count;
                    }

                    // Bytes after the data belong to the next packet and are passed back in
                    // pPacket. The size is clamped so the remainder buffer never gets a negative
                    // length.
                    int arraySize = pPacket.Length - packetStart;
                    if ( arraySize < 0 )
                    {
                        arraySize = 0;
                    }
                    // Remove the rest of the packet to allow recursive calls to this function
                    byte[] pRemainderBuffer = new byte[arraySize];
                    for ( int i = 0; i < pRemainderBuffer.Length; i++ )
                    {
                        pRemainderBuffer[i] = pPacket[packetStart + i];
                    }

                    // Pass back the remaining buffer
                    pPacket = pRemainderBuffer;
                }
            }

            return ( containsAtLeastOnePacket );
        }

        #endregion
    }
}
