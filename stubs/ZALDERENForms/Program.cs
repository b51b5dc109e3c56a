// Stand-in for the forms program ZALDERENForms, a host program these machines lack.
// "/install <folder>" leaves what its installer would: the "Install Folder" registry value, the
// program in that folder, ZALDERENSystem.ini naming the data folder, the data folder and the
// licence agreement LD.txt. Started any other way it records its command line in started.log
// beside itself; started with no switch (first start) or with "/a" (add a registration) it also
// writes an unregistered registration file into the data folder, as the program does before its
// user registers. It writes no registration code.
using System;
using System.IO;
using Microsoft.Win32;

namespace ZALDERENForms
{
    internal static class Program
    {
        private const string Key = @"Software\Wow6432Node\ZALDEREN Software\ZALDERENForms";

        private static int Main(string[] args)
        {
            string self = typeof(Program).Assembly.Location;
            if (args.Length == 2 && args[0] == "/install")
            {
                string folder = Path.GetFullPath(args[1]);
                string data = Path.Combine(folder, "data");
                Directory.CreateDirectory(data);
                if (!string.Equals(Path.GetDirectoryName(self), folder, StringComparison.Ordinal))
                    File.Copy(self, Path.Combine(folder, "ZALDERENForms.exe"), true);
                File.WriteAllText(Path.Combine(folder, "ZALDERENSystem.ini"), data + "\r\n");
                File.WriteAllLines(Path.Combine(folder, "LD.txt"), new[] { DateTime.Today.ToString("dd/MM/yyyy"), "1.0", "ZALDERENForms client licence agreement (stand-in text)." });
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Key))
                    key.SetValue("Install Folder", folder);
                Registry.CurrentUser.CreateSubKey(@"Software\ZALDEREN Software\ZALDERENForms").Close();
                Console.WriteLine("ZALDERENForms stand-in installed in " + folder);
                return 0;
            }
            string home = Path.GetDirectoryName(self);
            if (args.Length == 0 || args[0] == "/a")
            {
                string data = File.ReadAllLines(Path.Combine(home, "ZALDERENSystem.ini"))[0];
                string name = "ZALDERENForms.ini";
                for (int i = 1; args.Length > 0 && File.Exists(Path.Combine(data, name)); i++)
                    name = "ZALDERENForms" + i + ".ini";
                if (!File.Exists(Path.Combine(data, name)))
                    File.WriteAllText(Path.Combine(data, name), "[REGISTRATION]\r\nNAME = \r\nTRADING NAME = \r\nUSER TYPE = Unregistered\r\nCLIENT # = \r\n" +
                        "[FILE LOCATIONS]\r\nFORMS FOLDER = " + Path.Combine(home, "Files") + "\r\nTEMPLATE FOLDER = " + Path.Combine(home, "Templates") + "\r\n");
            }
            string line = DateTime.Now.ToString("s") + " " + string.Join(" ", args);
            File.AppendAllText(Path.Combine(home, "started.log"), line + Environment.NewLine);
            Console.WriteLine("ZALDERENForms stand-in started: " + string.Join(" ", args));
            return 0;
        }
    }
}
