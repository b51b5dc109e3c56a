// Stand-in for the handheld device (see SyncServiceDevice).
// Usage: HandheldDevice sync <service url> <user name> <inspections folder>
using System;
using System.Threading;

namespace HandheldDevice
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length == 4 && args[0] == "sync")
            {
                new SyncServiceDevice(args[1], args[2], args[3]).Start();
                Console.WriteLine("Device of " + args[2] + " syncing through " + args[1] + " from " + args[3]);
                Thread.Sleep(Timeout.Infinite);
            }
            Console.Error.WriteLine("Usage: HandheldDevice sync <service url> <user name> <inspections folder>");
            return 1;
        }
    }
}
