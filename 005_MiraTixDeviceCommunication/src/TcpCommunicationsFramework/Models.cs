using System;
using System.IO;

namespace MiraTix.DeviceCommunication.TcpCommunicationsFramework.Models
{
    /// <summary>
    /// The operations a TCP connection reports as completed to its listener.
    /// </summary>
    public enum TCPMessage
    {
        /// <summary>The device's list of inspections has arrived.</summary>
        FileList,
        /// <summary>The files requested from the device have arrived.</summary>
        FileUploaded,
        /// <summary>The files have been sent to the device.</summary>
        FileSent,
        /// <summary>The files have been deleted on the device.</summary>
        FilesDeleted
    }

    /// <summary>
    /// A file received from the device.
    /// </summary>
    public class TCPFile
    {
        public TCPFile(string fileName, byte[] data)
        {
            FileName = fileName;
            Data = data;
        }

        public string FileName { get; private set; }
        public byte[] Data { get; private set; }

        /// <summary>Writes the file into the folder; false when it cannot be written.</summary>
        public bool SaveFileTo(string folder)
        {
            try
            {
                Directory.CreateDirectory(folder);
                File.WriteAllBytes(Path.Combine(folder, Path.GetFileName(FileName)), Data);
                return true;
            }
            catch (Exception ex)
            {
                ElneVo.DebugLogger.Logger.Append(ex);
                return false;
            }
        }
    }
}
