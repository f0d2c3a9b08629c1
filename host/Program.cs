using System;
using System.Linq;
using UnityEngine;

namespace BelriNex.Host
{
    /// <summary>
    /// dotnet run --project host [frames] [server address[:port]]: builds the start scene, runs the
    /// frames (600, ten seconds, by default) and quits. The address may also come from
    /// BELRINEX_SERVER; it defaults to 127.0.0.1. Arguments Field=value, in any place, set fields of
    /// Main as the engine player's inspector does (GameMode, AuthMode, AdminLogin, AdminPassword, AdminVictimId).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var settings = args.Where(a => a.Contains('=')).ToArray();
            args = args.Where(a => !a.Contains('=')).ToArray();
            int frames = 600;
            if (args.Length > 0 && !int.TryParse(args[0], out frames))
            {
                Console.Error.WriteLine("usage: host [frames] [server address[:port]] [Field=value ...]");
                return 2;
            }
            var endpoint = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("BELRINEX_SERVER");
            if (string.IsNullOrEmpty(endpoint))
                endpoint = "127.0.0.1";

            StartScene.Build(endpoint, settings);
            StartScene.RunFrames(frames);
            Console.WriteLine("Host: {0} frames run", frames);

            Application.Quit();
            UnityEngine.Engine.Reset();
            return 0;
        }
    }
}
