using System;
using System.Configuration.Install;
using System.ServiceProcess;
using System.IO;
using System.Threading;
using System.Collections.Specialized;



namespace MimeZo.Installers
{
    public static class IntegratedServiceInstaller
    {
        public const string ZALDERENServiceName = "ZALDERENSync";

        /// <param name="serviceExePath">
        /// the path to the service exe.
        /// </param>
        public static void Install(string serviceExePath, string ServiceName, string DisplayName, string Description, string InstanceID, ServiceAccount Account, ServiceStartMode StartMode)
        {
            // Create an instance of a ServiceProcessInstaller - this is the 
            // thing that determines how our service will run
            ServiceProcessInstaller processInstaller = new ServiceProcessInstaller();
            // ServiceInstaller.Install takes the account from its parent ServiceProcessInstaller,
            // which is linked below.
            processInstaller.Account = Account;

            // Create an instance of a ServiceControllerInstaller
            ServiceInstaller serviceInstaller = new ServiceInstaller();
            InstallContext serviceContext = new InstallContext();
            // /assemblypath tells ServiceInstaller which executable to register, and FileInfo
            // turns a relative path into a full one. With no path, the context carries no assembly
            // path.
            if (serviceExePath != null && serviceExePath.Length > 0)
            {
                FileInfo fi = new FileInfo(serviceExePath);
                //The fully-qualified path to the service assembly. This value 
                //is stored within the registry database and is used by the system 
                //to start your service.

                string cmdline = string.Format("/assemblypath={0}", fi.FullName);
                string[] cmdLineArgs = {cmdline};

                serviceContext = new InstallContext("", cmdLineArgs);
            }
                serviceInstaller.Context = serviceContext;

                // Only string.Empty means no instance; any other value, null included, gets the
                // suffix. Example: ServiceName "ZALDERENSync" with InstanceID "B" gives service
                // ZALDERENSync_B and display name "<DisplayName> - B". Uninstall builds the name
                // the same way and must stay in step.
                serviceInstaller.DisplayName = InstanceID != string.Empty ? string.Format("{0} - {1}", DisplayName, InstanceID) : DisplayName;
                serviceInstaller.Description = InstanceID != string.Empty ? string.Format("{0} - {1}", Description, InstanceID) : Description;
                serviceInstaller.ServiceName = InstanceID != string.Empty ? string.Format("{0}_{1}", ServiceName, InstanceID) : ServiceName;
                serviceInstaller.StartType = StartMode;
                serviceInstaller.Parent = processInstaller;

                // The state dictionary is discarded, so nothing is kept for a later rollback or
                // uninstall.
                ListDictionary state = new ListDictionary();
                serviceInstaller.Install(state);
          
          
        }
        public static void Uninstall(string ServiceName, string InstanceID)
        {
            ServiceInstaller serviceInstaller = new ServiceInstaller();
            // Progress is logged to c:\install.log.
            InstallContext serviceContext = new InstallContext(@"c:\install.log", null);
            serviceInstaller.Context = serviceContext;

            serviceInstaller.ServiceName = InstanceID != string.Empty ? string.Format("{0}_{1}", ServiceName, InstanceID) : ServiceName;
            serviceInstaller.Uninstall(null);
            
        }
        /// <summary>
        /// Service names and indexes are zero based e.g the first service in the enumeration exsits at index 0
        /// </summary>
        public static bool IsServiceInstalled(string svcName)
        {
            int serviceIndex;
            return IsServiceInstalled(svcName, out serviceIndex);
        }
        /// <summary>
        /// Matching ignores case. serviceIndex is the position in the GetServices enumeration and
        /// is set only when the service is running. An installed but stopped service returns true
        /// with -1.
        /// </summary>
        public static bool IsServiceInstalled(string svcName, out int serviceIndex)
        {
            serviceIndex = -1;
            int index = 0;
            foreach(ServiceController svc in ServiceController.GetServices())
            {
                if (string.Compare(svc.ServiceName, svcName, true) == 0)
                {
                    if (svc.Status == ServiceControllerStatus.Running)
                    {
                        serviceIndex = index;
                    }
                    return true;
                }
               
                index++;
            }
            return false;
        }
        public static bool StartService(string svcName)
        {
            foreach (ServiceController svc in ServiceController.GetServices())
            {
                if (string.Compare(svc.ServiceName, svcName, true) == 0)
                {
                    if (svc.Status == ServiceControllerStatus.Running)
                    {
                        return true;
                    }
                    svc.Start();
                    // SpinWait spins 2000 iterations, not milliseconds. If Running is not reached
                    // within 5 seconds, WaitForStatus throws instead of returning.
                    Thread.SpinWait(2000);
                    svc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 5));
                    if (svc.Status == ServiceControllerStatus.Running)
                    {
                        return true;
                    }
                    return false;
                }
            }
            return false;
        }
        public static bool StopService(string svcName)
        {
            foreach (ServiceController svc in ServiceController.GetServices())
            {
                if (string.Compare(svc.ServiceName, svcName, true) == 0)
                {
                    // A service that cannot stop, such as one already stopped, returns false. A
                    // stop taking longer than 5 seconds throws.
                    if (svc.CanStop)
                    {
                        svc.Stop();
                        svc.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 5));
                        return true;
                    }
                    return false;
                }
            }
            return false;
        }

        public static void InstallServiceFromBatFile(string batFilePath)
        {
            // Starts InstallUtil from a fixed framework folder with the given argument and returns
            // without waiting for it to finish.
            System.Diagnostics.Process exeFile = new System.Diagnostics.Process()
            {
                StartInfo = { FileName = "C:\\Windows\\Microsoft.NET\\Framework\\v4.0.30319\\InstallUtil.exe", Arguments = "\"" + batFilePath + "\"" }
            };
            exeFile.Exited += new EventHandler(proc_Exited);
            exeFile.Start();
        }

        private static void proc_Exited(object sender, EventArgs e)
        {
        }
    }
}
