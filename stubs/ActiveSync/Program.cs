// Stand-in for ActiveSync's application manager CEAPPMGR.EXE, a host program these machines lack.
//   CEAPPMGR /setup <folder>            leaves what ActiveSync's installer would: the program in the
//                                       folder, its "App Paths" key and "Windows CE Services"
//                                       InstalledDir in Mono's registry
//   CEAPPMGR <ini file> /SilentInstall  installs the package the ini describes onto the device (the
//                                       folder of RAPI_DEVICE_FOLDER, see stubs/OpenNETCF): the .NET
//                                       Compact Framework package records its version in the device
//                                       registry; each call is recorded in CEAPPMGR.log beside it
using System;
using System.IO;
using Microsoft.Win32;

namespace CEAPPMGR
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string self = typeof(Program).Assembly.Location;
            if (args.Length == 2 && args[0] == "/setup")
            {
                string folder = Path.GetFullPath(args[1]);
                Directory.CreateDirectory(folder);
                string program = Path.Combine(folder, "CEAPPMGR.EXE");
                File.Copy(self, program, true);
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\CEAPPMGR.EXE"))
                    key.SetValue(null, program);
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows CE Services"))
                    key.SetValue("InstalledDir", folder);
                Console.WriteLine("ActiveSync stand-in set up in " + folder);
                return 0;
            }
            if (args.Length >= 1 && File.Exists(args[0]))
            {
                File.AppendAllText(Path.Combine(Path.GetDirectoryName(self), "CEAPPMGR.log"), string.Join(" ", args) + Environment.NewLine);
                string device = Environment.GetEnvironmentVariable("RAPI_DEVICE_FOLDER");
                if (Path.GetFileName(args[0]).StartsWith("NETCF", StringComparison.OrdinalIgnoreCase) && Directory.Exists(device))
                {
                    string key = Path.Combine(device, "Registry", "LocalMachine", "SOFTWARE", "Microsoft", ".NETCompactFramework");
                    Directory.CreateDirectory(key);
                    File.WriteAllText(Path.Combine(key, "2.0.7045.00"), "1");
                }
                return 0;
            }
            Console.Error.WriteLine("Usage: CEAPPMGR /setup <folder> | CEAPPMGR <ini file> /SilentInstall");
            return 1;
        }
    }
}
