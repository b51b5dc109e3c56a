/*
 * Pairs a byte array with a remote IP endpoint in one mutable object; both start null, and the
 * properties store and return the same references without copying.
 */
namespace JalsaZo.NonBlockingSockets
{
    public class DataSegment
    {
        ///########### PRIVATE VARIABLES
        private byte[] m_Data;
        private System.Net.IPEndPoint m_RemoteEndPoint;
        //########### CONSTRUCTOR/DESTRUCTOR
        public DataSegment()
        {
        }
        ~DataSegment()
        {
        }
        //########### PUBLIC ACCESSORS
        public byte[] Data
        {
            get { return m_Data; }
            set { m_Data = value; }
        }

        public System.Net.IPEndPoint RemoteEndPoint
        {
            get { return m_RemoteEndPoint; }
            set { m_RemoteEndPoint = value; }
        }
    }
}
