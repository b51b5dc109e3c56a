// Stand-in for the handheld device (see SyncServiceDevice and TcpDevice).
// Usage: HandheldDevice sync <service url> <user name> <inspections folder>
//        HandheldDevice tcp <desktop address> <port> <inspections folder>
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
            if (args.Length == 4 && args[0] == "tcp")
            {
                TcpDevice device = new TcpDevice(args[3]);
                if (!device.Connect(args[1], int.Parse(args[2])))
                {
                    Console.Error.WriteLine("Could not connect to " + args[1] + ":" + args[2]);
                    return 1;
                }
                Console.WriteLine("Device connected to " + args[1] + ":" + args[2] + " from " + args[3]);
                while (device.Connected) Thread.Sleep(1000);
                return 0;
            }
            Console.Error.WriteLine("Usage: HandheldDevice sync <service url> <user name> <inspections folder>");
            Console.Error.WriteLine("       HandheldDevice tcp <desktop address> <port> <inspections folder>");
            return 1;
        }
    }
}
