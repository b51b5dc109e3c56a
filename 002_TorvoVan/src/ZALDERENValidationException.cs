/*
 * An exception that carries an ErrorMessage and reports its text as the exception message.
 */
using System;

namespace TorvoVan
{
    public class ZALDERENValidationException: Exception
    {
        private ErrorMessage m_ErrorMessage;

        public ZALDERENValidationException(ErrorMessage pErrorMessage)
        {
            m_ErrorMessage = pErrorMessage;
        }

        ~ZALDERENValidationException()
        { }

        /// <summary>
        /// The text is rebuilt on each read, so errors added later still appear.
        /// </summary>
        public override string Message { get { return m_ErrorMessage.ToString(); } }
    }
}
