/*
 * Declares one logging call taking a message, source type, friendly name and time.
 */
using System;
using System.Net.Sockets;

namespace JalsaZo
{
    public interface ILogger
    {
        void Log(string pMessage, Type pObjectType, string pObjectFriendlyName
            , DateTime pLogTime);
    }
}
