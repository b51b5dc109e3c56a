/*
 * Runs the netsh command-line tool to add URL reservations and Windows Firewall rules for the
 * ZALDERENSync service, for single programs and for ports. Each add method first calls
 * DoesZALDERENSyncPortRuleExist, which searches the full rule listing for a name substring, and
 * only then sends its inbound and outbound commands through StartNetsh. StartNetsh turns netsh's
 * output text into exceptions. The rule-adding methods swallow these exceptions, while the URL
 * reservation methods let them reach the caller. SetPortsToOpen works differently: it queues one
 * thread-pool job per port and never reads netsh's output.
 */
using System;
using System.Diagnostics;

namespace MimeZo.Installers
{
    public static class Firewall
    {

        /// <summary>
        /// Lists every rule and does a plain substring search of the whole listing, so any rule
        /// whose name contains ruleName counts as existing. An empty name falls back to
        /// ZALDERENSyncPort. If netsh cannot be run, the result is false.
        /// </summary>
        public static bool  DoesZALDERENSyncPortRuleExist(string ruleName="")
        {
            if (string.IsNullOrWhiteSpace(ruleName))
            {
                ruleName = "ZALDERENSyncPort";
            }
  string command = string.Empty;

            command = "advfirewall firewall show rule name=all";
            ProcessStartInfo psi = new ProcessStartInfo("netsh");
            psi.Arguments = command;
            psi.CreateNoWindow = true;
            psi.UseShellExecute = false;
            psi.RedirectStandardInput = true;
            psi.RedirectStandardOutput = true;
            Process proc = new Process();
            try
            {
                proc.StartInfo = psi;
                proc.Start();
                // ReadToEnd blocks until netsh closes its output, so the search below always runs
                // on the complete listing.
                string output = proc.StandardOutput.ReadToEnd();
                // Contains is an ordinal, case-sensitive search. A rule named elbenor_in does not
                // match ElbeNor, but ElbeNor_IN does.
                if (!output.Contains(ruleName))
                {
                    return false;
                }
            }
            catch
            {
                return false;

            }
            return true; 
        }
        public  static void AddServiceNamespaceUser(string user, string domain)
        {
            // Port 0 is replaced with 8080 by the three-argument overload.
            AddServiceNamespaceUser(user, domain, 0);
        }
        public static void AddServiceNamespaceUser(string user, string domain, int port)
        {
            if (port == 0)
                port = 8080;
               string cmd = string.Format("http add urlacl url=http://+:{0}/ZALDERENSync user= \"{1}\"", port, StripQuotes(domain.Length == 0 ? user : domain + @"\" + user));
               StartNetsh(cmd);
            
        }
        public static void RemoveServiceNamespaceUser()
        {
            RemoveServiceNamespaceUser(0);
        }
        public static void RemoveServiceNamespaceUser(int port)
        {
            if (port == 0)
                port = 8080;
      
            // This removes the reservation made by AddServiceNamespaceUser for the same port. Both
            // overload pairs map 0 to 8080, so their default calls match.
            string cmd = string.Format("http delete urlacl url=http://+:{0}/ZALDERENSync", port);
            StartNetsh(cmd);
           
        }

      
        public static void AddProgramException(string pathToProgram, string programName)
        { 
            // The program name is the search text, so an existing ElbeNor_IN, an ElbeNor_OUT or
            // any other rule containing the name stops both adds.
            if(DoesZALDERENSyncPortRuleExist(programName))
            {
                return;
            }
            string cmdIn = string.Format("advfirewall firewall add rule name=\"{0}_IN\" dir=in action=allow program=\"{1}\" enable=yes", StripQuotes(programName), StripQuotes(pathToProgram));
            string cmdOut = string.Format("advfirewall firewall add rule name=\"{0}_OUT\" dir=out action=allow program=\"{1}\" enable=yes", StripQuotes(programName), StripQuotes(pathToProgram));
               
            try
            {
                // If the inbound add throws, the outbound add is never sent, and the exception is
                // discarded.
                StartNetsh(cmdIn);
                StartNetsh(cmdOut);
            }
            catch
            {
                
            }

        }

        public static void AddPortRange(string range)
        { 
            // Spaces are removed because the range also becomes part of the rule name. For
            // example, "8000 - 8010" gives rule MiraTixTCPIn8000-8010. Only TCP rules are
            // added.
            range = range == null ? range : StripQuotes(range).Replace(" ", string.Empty);
            // The search uses the inbound rule name. Example: range "8000-8010" searches for
            // MiraTixTCPIn8000-8010.
            if(DoesZALDERENSyncPortRuleExist( "MiraTixTCPIn" + range))
            {
                return;
            }
            // {0} fills both the rule name and localport, which is why the range must contain no
            // spaces.
            string cmdIn = string.Format("advfirewall firewall add rule name=MiraTixTCPIn{0} dir=in action=allow service=any protocol=tcp localport={0}", range);
            string cmdOut = string.Format("advfirewall firewall add rule name=MiraTixTCPOut{0} dir=out action=allow service=any protocol=tcp localport={0}", range);
               
            try
            {
                StartNetsh(cmdIn);
                StartNetsh(cmdOut);
                
            }
            catch
            {
                
            }
        }
        public static void AddPortsToOpen(int[] ports)
        {
            if (ports == null)
                return;

            foreach(int port in ports)
            {
                // Only the TCP inbound name is checked. When it exists, none of the four rules for
                // that port is added again, even if some are missing.
                if(!DoesZALDERENSyncPortRuleExist("ZALDERENSyncPortTCPIn" + port))
                {
                AddPort(port);                
                }
            }

        }
        private static void AddPort(int port)
        {

            // Each port gets four rules: TCP and UDP, inbound and outbound. Example: port 9000
            // gives ZALDERENSyncPortTCPIn9000, TCPOut9000, UDPIn9000 and UDPOut9000.
            string cmdTCPIn = string.Format("advfirewall firewall add rule name=ZALDERENSyncPortTCPIn{0} dir=in action=allow service=any protocol=tcp localport={0}", port);
            string cmdTCPOut = string.Format("advfirewall firewall add rule name=ZALDERENSyncPortTCPOut{0} dir=out action=allow service=any protocol=tcp localport={0}", port);

            string cmdUDPIn = string.Format("advfirewall firewall add rule name=ZALDERENSyncPortUDPIn{0} dir=in action=allow service=any protocol=udp localport={0}", port);
            string cmdUDPOut = string.Format("advfirewall firewall add rule name=ZALDERENSyncPortUDPOut{0} dir=out action=allow service=any protocol=udp localport={0}", port);
            try
            {
                // The commands run in order and the first failure skips the rest, so a port can
                // end up with only some of its rules.
                StartNetsh(cmdTCPIn);
                StartNetsh(cmdTCPOut);
                StartNetsh(cmdUDPIn);
                StartNetsh(cmdUDPOut);
            }
            catch
            {
                
            }
        }

        private static string StripQuotes(string value)
        {
            // Null passes through unchanged. Otherwise every double quote is removed, so the value
            // cannot end the quoted netsh argument it is placed in.
            return value == null ? value : value.Replace("\"", string.Empty);
        }

        private static void StartNetsh(string command)
        {
            ProcessStartInfo psi = new ProcessStartInfo("netsh");
            psi.Arguments = command;
            psi.CreateNoWindow = true;
            psi.UseShellExecute = false;
            psi.RedirectStandardInput = true;
            psi.RedirectStandardOutput = true;
            Process proc = new Process() { StartInfo = psi };
            proc.Start();
            // The exit code is never read; success or failure is judged only from this text.
            string output = proc.StandardOutput.ReadToEnd();
            // This elevation check is case-sensitive. The general check below lowercases the
            // output, so "Failed" and "FAILED" both throw, with the whole output as the message.
            if (output.Contains("Run as Administrator"))
            {
                throw new UnauthorizedAccessException("You don not have permission to perform this task. Please re-run using 'Run As Adminstrator'");
            }
            if (output.ToLower().Contains("failed"))
            {
                throw new Exception(output);
            }
        }

        
        
        public static void SetPortsToOpen(int[] ports)
        {
            if (ports == null)
                return;

            foreach (int port in ports)
            {
                // Each port runs on a thread-pool thread, so this method returns at once, the
                // ports are handled in no fixed order, and no error reaches the caller.
                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(SetPort), port);
            }

        }

        private static void SetPort(object port)
        {
      
            string command = string.Empty;

            // netsh set changes the existing rule named ZALDERENSyncPortTCPIn plus the port; it
            // does not create one. The boxed int is formatted through ToString.
            command = string.Format("advfirewall firewall set rule name=ZALDERENSyncPortTCPIn{0} new dir=in action=allow service=any protocol=tcp localport={0}", port.ToString());
            ProcessStartInfo psi = new ProcessStartInfo("netsh");
            psi.Arguments = command;
            psi.CreateNoWindow = true;
            psi.UseShellExecute = false;
            Process proc = new Process();
            try
            {
                proc.StartInfo = psi;
                // The process is started but never waited on, and its output is not redirected, so
                // the outcome of netsh is not seen here.
                proc.Start();
            }
            catch
            {
                
            }
        }
    }
}
