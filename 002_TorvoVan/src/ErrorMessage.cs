/*
 * Gathers validation errors in two lists, titled entries with detail lines and plain one-line
 * messages, and renders them as one text block. Callers add errors through the constructors or the
 * AddError overloads, check HasMessages, and read the report through ToString, which lists every
 * titled entry before any plain message.
 */
using System.Collections.Generic;

namespace TorvoVan
{
    public class ErrorMessage
    {
        private List<IndividualErrorMessage> m_DetailedErrorMessages;
        private List<string> m_BasicErrorMessages;

        public ErrorMessage()
        {
            m_DetailedErrorMessages = new List<IndividualErrorMessage>();
            m_BasicErrorMessages = new List<string>();
        }

        /// <summary>
        /// Starts with one titled entry with no detail lines, so HasMessages is already true.
        /// </summary>
        public ErrorMessage(string pErrorMessage)
        {
            m_DetailedErrorMessages = new List<IndividualErrorMessage>();
            m_BasicErrorMessages = new List<string>();

            IndividualErrorMessage l_ErrorMessage = new IndividualErrorMessage();
            l_ErrorMessage.ErrorTitle = pErrorMessage;
            l_ErrorMessage.ErrorDetail = new List<string>();
            m_DetailedErrorMessages.Add(l_ErrorMessage);
        }

        ~ErrorMessage()
        {
        }

        /// <summary>
        /// A title "Size" with detail "too big" renders as " - Size", then "          » too big",
        /// then a blank line; each plain message gets " - " and a blank line after it.
        /// </summary>
        public override string ToString()
        {
            const string l_NL = "\n";
            string l_ReturnValue = "The following Errors occurred:" + l_NL + l_NL;

            foreach (IndividualErrorMessage l_Error in m_DetailedErrorMessages)
            {
                l_ReturnValue = l_ReturnValue + " - " + l_Error.ErrorTitle + l_NL;

                // The loop reads ErrorDetail without a check, so every entry needs a non-null
                // list; the constructor and the two-string AddError always set one.
                foreach (string l_ErrorDetail in l_Error.ErrorDetail)
                {
                    l_ReturnValue = l_ReturnValue + "          » " + l_ErrorDetail + l_NL;
                }
                
                l_ReturnValue += l_NL;
            }

            foreach (string l_Error in m_BasicErrorMessages)
            {
                l_ReturnValue = l_ReturnValue + " - " + l_Error + l_NL + l_NL;
            }

            return l_ReturnValue;
        }

        public bool HasMessages { get { return m_DetailedErrorMessages.Count > 0 || m_BasicErrorMessages.Count > 0; } }

        public void AddError(string pErrorMessage)
        {
            m_BasicErrorMessages.Add(pErrorMessage);
        }
        
        public void AddError(string pErrorTitle, string pErrorDetail)
        {
            IndividualErrorMessage l_ErrorMessage = new IndividualErrorMessage();
            l_ErrorMessage.ErrorTitle = pErrorTitle;
            l_ErrorMessage.ErrorDetail = new List<string>();
            l_ErrorMessage.ErrorDetail.Add(pErrorDetail);
            m_DetailedErrorMessages.Add(l_ErrorMessage);
        }

        public void AddError(IndividualErrorMessage pErrorMessage)
        {
            m_DetailedErrorMessages.Add(pErrorMessage);
        }
    }
}
