/*
 * Defines the progress report and the base class for ways of synchronising with a device. A
 * subclass connects, runs SyncItems, and reports through UpdateProgress, which raises
 * SynchronisationProgress with a message, its type and a sync status. Disposing only raises the
 * shutdown flag, which the subclass's threads can read.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using JalsaZo;
using MiraTix.CALTETIA.Common;
using MiraTix.Manager;

namespace MiraTix.DeviceCommunication
{
    public class SynchronisationEventArgs : EventArgs
    {
        public enum SyncStatus { Syncronising, DeviceDisconnected, Syncronised, ErrorThrown }

        /// <summary>
        /// All three values are fixed here and cannot change afterwards.
        /// </summary>
        public SynchronisationEventArgs(string message, MessageEventArgs.MessageType messageType, SyncStatus status)
        {
            Message = message;
            MessageType = messageType;
            Status = status;
        }

        public string Message { get; private set; }
        public MessageEventArgs.MessageType MessageType { get; private set; }
        public SyncStatus Status { get; private set; }
    }

    /// <summary>
    /// A way of synchronising the library with a handheld device.
    /// </summary>
    public abstract class SyncDevice : IDisposable
    {
        public delegate void SynchronisationEventHandler(object sender, SynchronisationEventArgs e);
        public event SynchronisationEventHandler SynchronisationProgress;

        protected UserProfile _UserProfile;
        protected Thread _SyncThread;
        /// <summary>
        /// These flags are volatile because the sync thread and the caller that disposes read and
        /// write them from different threads.
        /// </summary>
        protected volatile bool _isShuttingDown;
        protected volatile bool isSyncRunning;

        /// <summary>
        /// Its single object parameter has the shape a ParameterizedThreadStart accepts.
        /// </summary>
        internal abstract void SyncItems(object args);
        public abstract bool IsConnected { get; }
        public abstract bool IsServerNotificationThreadRunning { get; }
        public abstract bool Connect();
        public abstract void Disconnect();
        public abstract List<Property> GetAllMobilePropertyFiles();
        public abstract List<Property> GetAllMobilePropertyFiles(string userName);

        protected void UpdateProgress(string message, MessageEventArgs.MessageType messageType, SynchronisationEventArgs.SyncStatus status)
        {
            // With no subscriber nothing is raised. The handler is read once, so a subscriber that
            // leaves at the same moment may still be called.
            SynchronisationProgress?.Invoke(this, new SynchronisationEventArgs(message, messageType, status));
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Subclasses override this to release their own resources. The shutdown flag is set only
        /// when isDisposing is true.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                _isShuttingDown = true;
            }
        }
    }
}
