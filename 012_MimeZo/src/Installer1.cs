/*
 * Stops the ZALDERENSync service before install and before uninstall, and ignores any failure.
 * Install saves the DP_TargetDir parameter in the state dictionary. Commit then reads that value
 * back to reserve the port 8080 URL for Users and to add firewall rules for ElbeNor.exe in that
 * folder.
 */
using System.Collections;
using System.Configuration.Install;
using System.ServiceProcess;
using System.ComponentModel;

using MimeZo.Installers;


namespace MimeZo
{
    [RunInstaller(true)]
    public class Installer1 : Installer
    {
        private IContainer components;

        public Installer1()
        {
            InitializeComponent();
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            // Parameters returns null for a key that was not passed on the command line, so a
            // missing DP_TargetDir makes ToString throw and the install fails.
            stateSaver.Add("TargetDir", this.Context.Parameters["DP_TargetDir"].ToString());
        }
        protected override void OnBeforeInstall(System.Collections.IDictionary savedState)
        {
            //Before we install, stop the running service
            base.OnBeforeInstall(savedState);
            try
            {
                IntegratedServiceInstaller.StopService("ZALDERENSync");
            }
            catch { }
        }
        protected override void OnBeforeUninstall(System.Collections.IDictionary savedState)
        {
            //Before we uninstall, stop the running service
            base.OnBeforeUninstall(savedState);
            try
            {
                IntegratedServiceInstaller.StopService("ZALDERENSync");
            }
            catch { }
        }

        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
            try
            {
                // Reserves the ZALDERENSync URL on port 8080 for the local Users group. netsh
                // errors are ignored so the firewall step still runs.
                Firewall.AddServiceNamespaceUser("Users", string.Empty, 8080);
                
            }
            catch { }
            // This is the value that Install stored. If it is missing or blank, no program rule is
            // added.
            string targetdir = savedState["TargetDir"] as string;
            if (string.IsNullOrWhiteSpace(targetdir))
            {
                return;
            }
            
            // Example: target dir C:\App gives program C:\App\ElbeNor.exe and rules ElbeNor_IN and
            // ElbeNor_OUT. Nothing is added if any existing rule name already contains ElbeNor.
            Firewall.AddProgramException(targetdir + "\\ElbeNor.exe","ElbeNor");
            

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
    }
}
