/*
 * Sends text messages at the UserDebugging level, and exceptions, to the shared DebugLogger
 * instance.
 */
using ElneVo;
using System;

namespace TorvoVan
{
    public static class Log
    {
        private static DebugLogger logger = DebugLogger.Logger;

        public static void Print(string message)
        {
            logger.Append(message, ElneVo.LogLevel.UserDebugging);
        }

        public static void Print(Exception error)
        {
            logger.Append(error);
        }
    }
}
