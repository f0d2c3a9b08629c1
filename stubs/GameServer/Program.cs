// The stand-in game server: the console entry, `GameServer [address] [port]` (default 127.0.0.1 5170).
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;

namespace BelriNex.GameServer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var address = args.Length > 0 ? IPAddress.Parse(args[0]) : IPAddress.Loopback;
            var port = args.Length > 1 ? int.Parse(args[1]) : Server.DefaultPort;
            var stop = new ManualResetEventSlim();
            Action<PosixSignalContext> stopOn = context =>
            {
                context.Cancel = true;
                stop.Set();
            };
            // Ctrl+C and a plain kill both stop it.
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, stopOn))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, stopOn))
            using (Server.Start(address, port))
            {
                Console.WriteLine("Game server on {0}:{1}; Ctrl+C stops it.", address, port);
                stop.Wait();
            }
            return 0;
        }
    }
}
