/*
 * Base class that forwards log messages to the supplied logger, tagged with the derived object's
 * runtime type, a friendly name and the current local time.
 */
using System;

namespace JalsaZo
{
    public abstract class ALogable
    {

        #region data

        protected ILogger m_Logger;

        protected string m_FriendlyName;

        protected bool m_LoggingOn;

        #endregion data

        #region methods


        #region constructor

        public ALogable( ILogger pLogger, string pFriendlyName )
        {
            m_Logger = pLogger;
            m_FriendlyName = pFriendlyName;
            m_LoggingOn = true;
        }

        ~ALogable()
        {
        }

        #endregion constructor

        /// <summary>
        /// logs supplied message
        /// </summary>
        protected void Log( string pMessage )
        {
            // Set true in the constructor; derived classes may clear it to make Log a no-op.
            if ( m_LoggingOn )
            {
                m_Logger.Log( pMessage, GetType(), m_FriendlyName, DateTime.Now );
            }
        }

        #endregion methods

    } // class

} // namespace
