/*
 * Defines an abstract connection endpoint on top of the logging base. It keeps a connected flag
 * and leaves outgoing connect, listening on a port, disconnect and command execution to
 * subclasses.
 */
using System.Net;


namespace JalsaZo
{
    public abstract class AConnector : ALogable
    {
        #region properties

        public bool Connected
        {
            get
            {
                return m_Connected;
            }
        }

        #endregion properties

        #region data
        /// <summary>
        /// Set false by the constructor and exposed read-only through Connected; nothing here
        /// changes it afterwards, so derived classes must update it themselves.
        /// </summary>
        protected bool m_Connected;

        #endregion data


        #region constructor

        public AConnector( ILogger pLogger, string pFriendlyName ) : base( pLogger, pFriendlyName )
        {
            m_Connected = false;
        }

        ~AConnector()
        {
        }

        #endregion constructor

        #region Connection

        public abstract bool Connect( IPEndPoint pEndPoint, AAuthenticator pAuthenticator, ASecurity pSecurity, int pRetries, int pTimeout );
        public abstract bool ReceiveConnection( int pPort, AAuthenticator pAuthenticator, ASecurity pSecurity, int pRetries, int pTimeoutLength );
        public abstract void Disconnect();


        // execute command
        public abstract bool ExecuteCommand( ACommand pCommand, int pTimeoutOnResponse, ref string pErrors );


        #endregion Connection

    } // Class


} // Namespace
