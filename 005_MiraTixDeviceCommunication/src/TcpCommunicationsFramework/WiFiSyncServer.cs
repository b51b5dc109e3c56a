using System;
using System.Linq;
using System.Text;
using ElneVo;
using JalsaZo;

namespace MiraTix.DeviceCommunication.WiFiSyncServer
{
    /// <summary>
    /// The cipher of the TCP connection to the device: each byte is XORed with a fixed key, so
    /// data decrypts piece by piece as it arrives; strings travel as Base64.
    /// </summary>
    public class SyncServerSecurity : ASecurity
    {
        private const byte Key = 0x5A;

        public override byte[] EncryptBytes(byte[] pData)
        {
            return pData.Select(b => (byte)(b ^ Key)).ToArray();
        }

        public override byte[] DecryptBytes(byte[] pData)
        {
            return EncryptBytes(pData);
        }

        public override string EncryptString(string pData)
        {
            return Convert.ToBase64String(EncryptBytes(Encoding.UTF8.GetBytes(pData)));
        }

        public override string DecryptString(string pData)
        {
            return Encoding.UTF8.GetString(DecryptBytes(Convert.FromBase64String(pData)));
        }
    }

    /// <summary>
    /// The desktop and the device each present the suite's sync name and accept only it.
    /// </summary>
    public class SyncServerAuthenticator : AAuthenticator
    {
        private const string SyncName = "ZALDERENWiFiSync";

        public override string GetAuthenticationString()
        {
            return SyncName;
        }

        public override bool Authenticate(string pAuthenticationString)
        {
            return SyncName.Equals(pAuthenticationString, StringComparison.Ordinal);
        }
    }

    /// <summary>
    /// Writes the TCP connection's messages to the suite's log.
    /// </summary>
    public class SyncLogger : ILogger
    {
        public void Log(string pMessage, Type pObjectType, string pObjectFriendlyName, DateTime pLogTime)
        {
            DebugLogger.Logger.Append(pObjectFriendlyName, pMessage, LogLevel.DeviceSync);
        }
    }
}
