// Stand-in for the file copier ZALDERENSilentFileCopier, a separate program the updater hands the
// files it could not replace over to. What the updater asks of it:
//   /d <flag file>          delete the update-running flag when done
//   /c <list> <separator>   copy each "source<separator>destination" line of the list, removing the
//                           source once copied (the updater takes a file left in its Updates folder
//                           as still pending), then delete the list
//   /r <program> <argument> start the program with the argument
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace ZALDERENSilentFileCopier
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string flag = null, list = null, separator = null, program = null, argument = null;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "/d": flag = args[++i]; break;
                    case "/c": list = args[++i]; separator = args[++i]; break;
                    case "/r": program = args[++i]; argument = i + 1 < args.Length ? args[++i] : string.Empty; break;
                }
            }

            // The updater exits just after starting the copier: give it that moment.
            Thread.Sleep(1000);
            if (list != null && File.Exists(list))
            {
                foreach (string line in File.ReadAllLines(list))
                {
                    string[] paths = line.Split(new[] { separator }, StringSplitOptions.None);
                    if (paths.Length != 2) continue;
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(paths[1].Replace('\\', Path.DirectorySeparatorChar))));
                    File.Copy(paths[0], paths[1], true);
                    File.Delete(paths[0]);
                    Console.WriteLine("copied " + paths[0] + " to " + paths[1]);
                }
                File.Delete(list);
            }
            if (flag != null && File.Exists(flag))
            {
                File.Delete(flag);
            }
            if (program != null)
            {
                Process.Start(program, argument);
            }
            return 0;
        }
    }
}
