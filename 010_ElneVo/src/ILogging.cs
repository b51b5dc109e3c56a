/*
 * Contract for logging a message at a level or an exception.
 */
using System;

namespace ElneVo
{
    interface ILogging
    {
        void Append(string Message, LogLevel LogLevel);
        void Append(Exception ex);
    }
}
