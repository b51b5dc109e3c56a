/*
 * Bundles a socket with a byte array as one object; the constructor sets both and the properties
 * can replace either later.
 */
using System.Net.Sockets;

namespace JalsaZo.NonBlockingSockets
{
    internal class ReceivedDataParams
    {
        //########### PRIVATE VARIABLES
        private Socket m_Socket;
        private byte[] m_ReceivedData;
        //########### CONSTRUCTOR/DESTRUCTOR
        public ReceivedDataParams(Socket pReceiveSocket, byte[] pReceivedData)
        {
            // Keeps the caller's references without copying, so later changes to that array show
            // through ReceivedData.
            m_Socket = pReceiveSocket;
            m_ReceivedData = pReceivedData;
        }
        ~ReceivedDataParams()
        {
        }
        //########### PUBLIC ACCESSORS
        public Socket ReceiveSocket
        {
            get { return m_Socket; }
            set { m_Socket = value; }
        }

        public byte[] ReceivedData
        {
            get { return m_ReceivedData; }
            set { m_ReceivedData = value; }
        }
    }
}
