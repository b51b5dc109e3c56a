using System.Linq;

namespace JalsaZo
{
    /// <summary>
    /// Base class for symmetric encryption and decryption of communication data;
    /// if you want to use specific encryption techniques you have to derive your
    /// class from this base class;
    /// </summary>
    public abstract class ASecurity
    {
        /// <summary>
        /// encrypts a given array of bytes and returns the encrypted array of bytes
        /// </summary>
        /// <param name="pData">an array of bytes which has to be encrypted</param>
        /// <returns>encrypted array of bytes</returns>
        public abstract byte[] EncryptBytes(byte[] pData);
        /// <summary>
        /// encrypts a given string and returns the encryptd string
        /// </summary>
        /// <param name="pData">string which has to be encrypted</param>
        /// <returns>encrypted string</returns>
        public abstract string EncryptString(string pData);
        /// <summary>
        /// decrypts a given array of bytes and returns the decrypted array of bytes
        /// </summary>
        /// <param name="pData">encrypted array of bytes</param>
        /// <returns>decrypted array of bytes</returns>
        public abstract byte[] DecryptBytes(byte[] pData);
        /// <summary>
        /// decrypts a given encrypted string and returns the decrypted string
        /// </summary>
        /// <param name="pData">encrypted string</param>
        /// <returns>decrypted string</returns>
        public abstract string DecryptString(string pData);
        //########### CONSTRUCTOR/DESTRUCTOR
        public ASecurity()
        {
        }
        /// <summary>
        /// declaring a finalizer, even an empty one, makes every instance of this class and of each
        /// derived class finalizable; such objects go through the finalization queue and survive
        /// one extra garbage collection; a derived finalizer still runs this one after its own;
        /// </summary>
        ~ASecurity()
        {
        }
    }

    /// <summary>
    /// Base class for user authentication; if you want to use specific
    /// authentication techniques you have to derive your class from this
    /// base class;
    /// </summary>
    public abstract class AAuthenticator
    {
        /// <summary>
        /// gets an authentication string which is relevant for the
        /// derived class, for example a socket password;
        /// </summary>
        /// <returns>authentication string</returns>
        public abstract string GetAuthenticationString();
        /// <summary>
        /// authenticates the given user authentication string
        /// </summary>
        /// <param name="pAuthenticationString">authentication string sent by a user</param>
        /// <returns>true if authentication was successful, otherwise returns false;</returns>
        public abstract bool Authenticate(string pAuthenticationString);
        //########### CONSTRUCTOR/DESTRUCTOR
        public AAuthenticator()
        {
        }
        /// <summary>
        /// the same holds here: the empty finalizer makes every authenticator instance wait for the
        /// finalizer thread before its memory is reclaimed; derived classes can't opt out of it;
        /// </summary>
        ~AAuthenticator()
        {
        }
    }
}
