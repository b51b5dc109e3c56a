/*
 * Runs as the Windows service ZALDERENSync. OnStart opens a WCF host for ZALDERENService, whose
 * endpoints come from the application config. OnStop closes that host and drops it, so the next
 * start builds a new one.
 */
using System.ServiceModel;
using System.ServiceProcess;

namespace ZALDERENSync
{
    /// <summary>
    /// The Windows service ZALDERENSync: hosts ZALDERENService on the endpoints of its config.
    /// </summary>
    public class SyncService : ServiceBase
    {
        private ServiceHost _host;

        public SyncService()
        {
            ServiceName = "ZALDERENSync";
        }

        protected override void OnStart(string[] args)
        {
            _host = new ServiceHost(typeof(ZALDERENService));
            _host.Open();
        }

        protected override void OnStop()
        {
            if (_host != null)
            {
                _host.Close();
                _host = null;
            }
        }

        private static void Main()
        {
            ServiceBase.Run(new SyncService());
        }
    }
}
