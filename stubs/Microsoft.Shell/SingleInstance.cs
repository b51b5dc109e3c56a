// Stand-in for the outside SingleInstance helper (namespace Microsoft.Shell): only what the desktop
// app calls. The first instance holds a named mutex; a later one hands its command line to the
// first through a file beside the mutex and a named event, and the first passes it on to
// SignalExternalCommandLineArgs on its UI thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;

namespace Microsoft.Shell
{
    public interface ISingleInstanceApp
    {
        bool SignalExternalCommandLineArgs(IList<string> args);
    }

    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
    {
        private static Mutex _mutex;
        private static EventWaitHandle _signal;
        private static string _argsFile;

        /// <summary>True for the first instance; a later one hands its arguments over and gets false.</summary>
        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            string name = uniqueName + Environment.UserName;
            _argsFile = Path.Combine(Path.GetTempPath(), name + ".args");
            bool first;
            _mutex = new Mutex(true, name, out first);
            _signal = new EventWaitHandle(false, EventResetMode.AutoReset, name + ".signal");
            if (!first)
            {
                File.WriteAllLines(_argsFile, Environment.GetCommandLineArgs());
                _signal.Set();
                return false;
            }
            new Thread(WaitForOtherInstances) { IsBackground = true }.Start();
            return true;
        }

        public static void Cleanup()
        {
            if (_mutex != null)
            {
                _mutex.Close();
                _mutex = null;
            }
        }

        private static void WaitForOtherInstances()
        {
            while (_mutex != null && _signal.WaitOne())
            {
                IList<string> args = File.Exists(_argsFile) ? File.ReadAllLines(_argsFile).ToList() : new List<string>();
                Application app = Application.Current;
                app?.Dispatcher.BeginInvoke(new Action(() => ((TApplication)app).SignalExternalCommandLineArgs(args)));
            }
        }
    }
}
