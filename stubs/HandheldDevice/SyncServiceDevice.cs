// Stand-in for the handheld device. It keeps its inspections (report XML files, *.adli) in a
// folder and follows the sync service's protocol through 005's ServiceCommClient: it
// authenticates under the desktop's name, polls its status and answers each request: its list of
// inspections, files from the PC, files to the PC, files to delete.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using MiraTix.CALTETIA.Common;
using MiraTix.DeviceCommunication.ZALDERENSyncService;

namespace HandheldDevice
{
    public class SyncServiceDevice
    {
        private readonly ServiceCommClient _client;
        private readonly string _user;
        private readonly string _folder;
        private volatile bool _stop;
        private Thread _thread;

        public SyncServiceDevice(string serviceUrl, string user, string folder)
        {
            BasicHttpBinding binding = new BasicHttpBinding { MaxReceivedMessageSize = 64 * 1024 * 1024 };
            binding.ReaderQuotas.MaxArrayLength = 64 * 1024 * 1024;
            _client = new ServiceCommClient(binding, new EndpointAddress(serviceUrl));
            _user = user;
            _folder = folder;
        }

        public ConnectionStatus Auth()
        {
            return _client.Auth(_user);
        }

        /// <summary>Authenticates, then polls and answers until Stop.</summary>
        public void Start()
        {
            _thread = new Thread(Run) { IsBackground = true };
            _thread.Start();
        }

        public void Stop()
        {
            _stop = true;
            _thread?.Join(5000);
        }

        private void Run()
        {
            while (!_stop && Auth() != ConnectionStatus.Connected)
            {
                Thread.Sleep(300);
            }
            while (!_stop)
            {
                Status status = _client.getStatus(_user);
                switch (status)
                {
                    case Status.SendPhoneList:
                        _client.giveFilelist(_user, Inspections().ToArray());
                        _client.updateStatus(_user, Status.SendPhoneListCompleted);
                        break;
                    case Status.SendToPhone:
                        foreach (string pcFile in _client.getFilelist(_user) ?? new string[0])
                        {
                            userfile file = _client.getFileFromPC(_user, pcFile);
                            if (file.filename != null) File.WriteAllBytes(Path.Combine(_folder, file.filename), file.file);
                        }
                        _client.updateStatus(_user, Status.CompleteSendToPhone);
                        break;
                    case Status.SendToZALDEREN:
                        string[] names = _client.getFilelist(_user) ?? new string[0];
                        foreach (string name in names.Where(n => File.Exists(Path.Combine(_folder, n))))
                        {
                            _client.giveFile(_user, new userfile { filename = name, file = File.ReadAllBytes(Path.Combine(_folder, name)), fileno = names.Length });
                        }
                        _client.updateStatus(_user, Status.CompleteSendToZALDEREN);
                        break;
                    case Status.DeleteInspections:
                        foreach (string name in _client.getFilelist(_user) ?? new string[0])
                        {
                            File.Delete(Path.Combine(_folder, Path.GetFileName(name)));
                        }
                        _client.updateStatus(_user, Status.DeleteInspectionsComplete);
                        break;
                    case Status.Aborted:
                        Auth();
                        break;
                }
                Thread.Sleep(200);
            }
        }

        /// <summary>Six entries an inspection: name, address, date, report type, finalised, PC path.</summary>
        private IEnumerable<string> Inspections()
        {
            foreach (string file in Directory.GetFiles(_folder, "*.adli"))
            {
                Property property = Property.LoadPropertyFromXmlFile(file);
                yield return Path.GetFileName(file);
                yield return property.Address?.Value ?? string.Empty;
                yield return property.InspectionDate?.Value ?? string.Empty;
                yield return property.ReportType ?? string.Empty;
                yield return property.Finalised.ToString();
                yield return property.LocalFormPath ?? string.Empty;
            }
        }
    }
}
