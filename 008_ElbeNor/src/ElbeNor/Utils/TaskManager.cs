/*
 * Runs file-sync tasks one at a time against the connected sync client. Each task's Command picks
 * a handler that marks its files and asks the client to send, request or delete them, or just
 * records a finished step. Device work finishes only when NotifyCurrentTaskWithStatus reports a
 * status; that pushes a follow-up record task and moves on. _currentTask doubles as the busy flag,
 * so ProcessNextTask does nothing while it is set. TaskCompletedAction fires for each finished
 * task, and ProcessCompletedAction fires when the stack is found empty.
 */
using ElbeNor.Model;
using ElbeNor.Utils.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;
using MiraTix.DeviceCommunication;
using System.Threading.Tasks;
using MiraTix.Manager;

namespace ElbeNor.Utils
{
    public class TaskManager
    {
        /// <summary>
        /// Null means idle. Any non-null value blocks ProcessNextTask until CurrentTaskCompleted or
        /// SetClient clears it.
        /// </summary>
        volatile ElbeNor.Model.Task _currentTask = null;

        public ElbeNor.Model.Task CurrentTask
        {
            get { return _currentTask; }
        }

        /// <summary>
        /// A stack, so the most recently pushed task runs next. A follow-up pushed just before the
        /// current task completes is therefore popped straight away, ahead of older pending tasks.
        /// </summary>
        volatile Stack<ElbeNor.Model.Task> _tasks;

        public ISyncClient ConnectedClient { get; private set; }
        public Action ProcessCompletedAction { get; set; }

        public Action<ElbeNor.Model.Task> TaskCompletedAction { get; set; }

        public TaskManager()
        {
            _tasks = new Stack<Model.Task>();
        }

        public TaskManager(Action processCompletedAction, Action<ElbeNor.Model.Task> taskCompletedAction)
            : this()
        {
            ProcessCompletedAction = processCompletedAction;
            TaskCompletedAction = taskCompletedAction;
        }

        public void SetClient(ISyncClient client)
        {
            // A null or different client discards all pending and in-progress work, because its
            // files belong to the old connection. Passing the same client again keeps the queue.
            if (client == null || ConnectedClient != client)
            {
                // Reset Tasks
                _tasks.Clear();
                _currentTask = null;
            }

            ConnectedClient = client;
        }

        /// <summary>
        /// Called from inside the handlers while a task is current, where Start only pushes.
        /// Processing begins immediately only when the manager is idle.
        /// </summary>
        public void AddTask(Model.Task task)
        {
            _tasks.Push(task);
            Start();
        }

        public void Start()
        {
            if (_tasks.Count > 0)
                ProcessNextTask();
        }

        void ProcessSendToDevice(IEnumerable<Model.RemoteFile> tasks)
        {
            // Without a client nothing can be sent, so the task is reported done and the next one
            // runs.
            if (ConnectedClient == null)
            {
                CurrentTaskCompleted(true);
                return;
            }

            List<string> d = new List<string>();
            foreach (Model.RemoteFile rf in tasks)
            {
                // Delete files that exist on Device
                if (rf.ExistsOnRemote)
                {
                    // A file already on the device is not resent. Its local copy is deleted
                    // instead and its status reset to Nothing.
                    rf.Task = RemoteFile.Tasks.Nothing;
                    ZALDERENFileManager.DeleteFile(rf.FilePath);
                }
                else
                {
                    d.Add(rf.FilePath);
                    rf.Task = RemoteFile.Tasks.SendingToDevice;
                }
            }

            // Files already on the device are not sent. When nothing is sent the task completes at
            // once; otherwise only NotifyCurrentTaskWithStatus completes it.
            if (d.Count > 0)
                ConnectedClient?.SendFiles(d.ToArray());
            else
                CurrentTaskCompleted(true);
        }

        void ProcessRetrieveFromDevice(IEnumerable<Model.RemoteFile> tasks)
        {
            // Received files are stored under the user's mobile inspection folder.
            string mainPath = UserProfile.SingletonInstance.CurrentUserSettings.MobileInspectionPath;

            List<string> d = new List<string>();
            List<Model.RemoteFile> deletedFiles = new List<RemoteFile>(100);
            foreach (Model.RemoteFile rf in tasks)
            {
                if (!rf.ExistsOnRemote)
                {
                    rf.Task = RemoteFile.Tasks.RemoteFileRemoved;
                    deletedFiles.Add(rf);
                }
                else
                {
                    d.Add(rf.Name);
                    rf.Task = RemoteFile.Tasks.ReceivingFromDevice;

                    // Forces a single ".adli" extension on a bare file name. For example,
                    // "site/Block A.adli" becomes "Block A" and then "Block A.adli", which is made
                    // file-name-safe and joined to mainPath.
                    string nextName = Tools.GetFileNameWithoutExtension(rf.Name, ".adli") + ".adli";
                    rf.FilePath = Path.Combine(mainPath, nextName.SafeFileName());
                    ElneVo.DebugLogger.Logger.Append("Request File: " + rf.Name, ElneVo.LogLevel.Debug);
                }
            }

            // Queue up.
            if (deletedFiles.Count > 0)
                AddTask(new ElbeNor.Model.Task(Model.RemoteFile.Tasks.RemoteFileRemoved, deletedFiles));

            // With nothing to request, or no client, there is no device reply to wait for, so the
            // task completes at once. Otherwise the UploadComplete status completes it.
            if (d.Count > 0 && ConnectedClient != null)
                ConnectedClient.RequestFiles(d.ToArray());
            else
                CurrentTaskCompleted(true);
        }

        void ProcessRemoveRemoteFiles(IEnumerable<Model.RemoteFile> tasks)
        {
            List<string> d = new List<string>(tasks.Count());
            List<Model.RemoteFile> deletedFiles = new List<RemoteFile>();
            foreach (Model.RemoteFile rf in tasks)
            {
                // A file counts as already removed when it is gone from the device, has no name to
                // delete by, or no client is connected. These files go to a RemoteFileRemoved task
                // instead of a delete request.
                if (!rf.ExistsOnRemote || string.IsNullOrWhiteSpace(rf.Name) || ConnectedClient == null)
                {
                    deletedFiles.Add(rf);
                }
                else
                {
                    d.Add(rf.Name);
                    rf.Task = RemoteFile.Tasks.Removing;
                }
            }

            // Queue up.
            if (deletedFiles.Count > 0)
                AddTask(new ElbeNor.Model.Task(Model.RemoteFile.Tasks.RemoteFileRemoved, deletedFiles));

            if (d.Count > 0)
                ConnectedClient?.DeleteFiles(d.ToArray());

            // The task completes here only when no delete request went out. Otherwise the
            // RemoteFileRemoved status completes it.
            if (ConnectedClient == null || d.Count == 0)
            {
                CurrentTaskCompleted(true);
            }
        }

        static void MarkFileTasks(IEnumerable<RemoteFile> tasks, RemoteFile.Tasks newTask)
        {
            foreach (RemoteFile f in tasks)
                f.Task = newTask;
        }

        void SetCurrentTask(Model.Task t)
        {
            _currentTask = t;
        }

        void DelayProcessCompleted(double waitInterval)
        {
            // One-shot timer: when it elapses it reports completion only if no tasks are pending,
            // then disposes itself.
            Timer t = new Timer(waitInterval) { AutoReset = false };
            t.Elapsed += (s, e) =>
            {
                if (_tasks.Count == 0)
                    OnProcessCompleted();

                (s as Timer)?.Dispose();
            };
        }

        void OnProcessCompleted()
        {
            ProcessCompletedAction?.Invoke();
        }

        void OnTaskCompleted(ElbeNor.Model.Task obj)
        {
            TaskCompletedAction?.Invoke(obj);
        }

        /// <summary>
        /// Pass false for the ReceivedFromDevice record, which only reports through
        /// TaskCompletedAction: the import of the received files starts the queued work again.
        /// </summary>
        void CurrentTaskCompleted(bool startNextProcess)
        {
            OnTaskCompleted(_currentTask);
            _currentTask = null;
            if (startNextProcess)
                ProcessNextTask();
        }

        void ProcessNextTask()
        {
            if (_currentTask != null)
                return;

            // Reaching an empty stack, including right after the last task completes, is what
            // fires ProcessCompletedAction.
            if (_tasks.Count == 0)
            {
                OnProcessCompleted();
                return;
            }

            SetCurrentTask(_tasks.Pop());

            // Guards against a null entry pushed through AddTask.
            if (_currentTask == null)
                return;

            switch (_currentTask.Command)
            {
                case RemoteFile.Tasks.RetrieveFromDevice:
                    ProcessRetrieveFromDevice(_currentTask.Files);
                    break;
                case RemoteFile.Tasks.ReceivedFromDevice:
                    // The received files still need importing, so the queue is not advanced here.
                    // Processing continues only when something calls Start or AddTask.
                    CurrentTaskCompleted(false);
                    break;
                case RemoteFile.Tasks.SendToDevice:
                    ProcessSendToDevice(_currentTask.Files);
                    break;
                case RemoteFile.Tasks.SentToDevice:
                    // The next pending task runs; with none left, ProcessCompletedAction.
                    CurrentTaskCompleted(true);
                    break;
                case RemoteFile.Tasks.DeleteRemoteFile:
                    ProcessRemoveRemoteFiles(_currentTask.Files);
                    break;
                case RemoteFile.Tasks.RemoteFileRemoved:
                    CurrentTaskCompleted(true);
                    break;

                // An unknown command leaves _currentTask set, so nothing further runs until a
                // status notification or SetClient clears it.
                default:
                    break;
            }
        }

        public void NotifyCurrentTaskWithStatus(MiraTix.DeviceCommunication.ZALDERENSyncService.Status status)
        {
            // A status arriving while idle has no task to apply to and is dropped.
            if (_currentTask == null)
                return;

            List<RemoteFile> rf = null;

            RemoteFile.Tasks t = RemoteFile.Tasks.Nothing;
            switch (status)
            {
                case MiraTix.DeviceCommunication.ZALDERENSyncService.Status.UploadComplete:
                    rf = _currentTask.Files.ToList();
                    t = RemoteFile.Tasks.ReceivedFromDevice;
                    break;
                case MiraTix.DeviceCommunication.ZALDERENSyncService.Status.SyncSuccessful:
                    rf = _currentTask.Files.ToList();
                    t = RemoteFile.Tasks.SentToDevice;
                    break;
                case MiraTix.DeviceCommunication.ZALDERENSyncService.Status.RemoteFileRemoved:
                    rf = _currentTask.Files.ToList();
                    t = RemoteFile.Tasks.RemoteFileRemoved;
                    break;
                default:
                    break;
            }
            // Statuses other than the three above are progress reports and leave the current task
            // running.
            if (t == RemoteFile.Tasks.Nothing)
                return;

            MarkFileTasks(rf, t);
            // The follow-up is pushed before the current task is completed, so the ProcessNextTask
            // call inside CurrentTaskCompleted pops it at once. For example, SyncSuccessful pushes
            // a SentToDevice record, reports the send task done, and then that record completes
            // and the next older task runs.
            AddTask(new ElbeNor.Model.Task(t, rf));

            CurrentTaskCompleted(true);
        }
    }
}
