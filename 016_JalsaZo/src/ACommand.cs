/*
 * Base class for commands carried in PacketHeader objects, holding the command's type ID and name
 * in m_CommandID and m_CommandFriendlyName, which the constructor sets to 0 and a placeholder
 * name. IsValidCommand matches an incoming packet to the command by type ID, and
 * GetDefaultPacketHeader starts an outgoing packet with that ID and an empty data list.
 * HandleResponse reads a reply whose first data byte is a status flag, followed by an optional
 * ASCII error text.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace JalsaZo
{
    public abstract class ACommand
    {
        #region Protected Members

        /// <summary>
        /// Compared with PacketHeaderTypeID. GetDefaultPacketHeader passes it to the
        /// PacketHeaderDefinition constructor, which throws FormatException for 0, the
        /// constructor's value, and for any ID up to 255 that is not a system ID.
        /// </summary>
        protected int m_CommandID;
        protected string m_CommandFriendlyName;

        #endregion

        #region Private Members

        private byte INTERNAL_SUCCESS_FLAG  = Convert.ToByte( 1 );
        private byte INTERNAL_FAIL_FLAG     = Convert.ToByte( 2 );

        #endregion

        #region Constructor & Destructor

        public ACommand()
        {
            m_CommandID             = 0;
            m_CommandFriendlyName   = "UnintialisedCommand";
        }

        ~ACommand()
        {

        }

        #endregion

        #region Public Methods

        public abstract PacketHeader Execute( PacketHeader pCommand );

        public abstract bool CreateRequest( ref PacketHeader pRequest, ref string pErrors );

        /// <summary>
        /// On a match this also overwrites the packet definition's FriendlyName with the command's
        /// name, so the error text built in HandleResponse names the command.
        /// </summary>
        public virtual bool IsValidCommand( PacketHeader pCommand )
        {
            bool validity = false;
            if ( pCommand.PacketHeaderTypeID == m_CommandID )
            {
                pCommand.FriendlyName   = m_CommandFriendlyName;
                validity                = true;
            }

            return ( validity );
        }

        public virtual bool HandleResponse( PacketHeader pResponse, ref string pErrors )
        {
            bool success = false;

            try
            {
                // A null Data list throws here and is reported through the catch block below.
                if ( pResponse.Data.Count > 0 )
                {
                    // Only the value 1 counts as success; FAIL_FLAG and any other first byte are
                    // treated as failure.
                    if ( pResponse.Data[0] == SUCCESS_FLAG )
                    {
                        success = true;
                    }
                    else
                    {
                        // Example: data [2, 0x4F, 0x4B] fails and sets pErrors to "OK"; data [2]
                        // fails and leaves pErrors as the caller passed it.
                        if ( pResponse.Data.Count - 1 > 0 )
                        {
                            pErrors = Encoding.ASCII.GetString( pResponse.Data.ToArray(), 1, pResponse.Data.Count - 1 );
                        }
                    }
                }
                else
                {
                    pErrors = "No valid response was returned. No Data could be found in the Data section of the Packet.";
                }
            }
            catch ( Exception ex )
            {
                pErrors = "Error thrown in Handle Response.\nResponse: " + pResponse.FriendlyName + "\n\nActual Error Message:\n" + ex.Message;
            }

            return ( success );
        }

        #endregion

        protected byte SUCCESS_FLAG
        {
            get { return ( INTERNAL_SUCCESS_FLAG ); }
        }

        protected byte FAIL_FLAG
        {
            get { return ( INTERNAL_FAIL_FLAG ); }
        }

        #region Protected Methods

        protected virtual PacketHeader GetDefaultPacketHeader()
        {
            PacketHeaderDefinition pktType      = new PacketHeaderDefinition( m_CommandID, m_CommandFriendlyName );
            PacketHeader pktDataHeader          = new PacketHeader( pktType );
            // Starts with an empty, non-null list because PacketHeader.ToByteArray emits nothing
            // while Data is null.
            pktDataHeader.Data                  = new List<byte>();

            return ( pktDataHeader );
        }

        #endregion
    }
}
