// Part of the Unity stand-in: the host that plays the part of Unity's player executable (see README, stubs/).
using System;
using System.Threading;

namespace UnityPlayer
{
    /// <summary>
    /// Command line: <c>UnityPlayer [-server] [-frames N] [-root DIR] [game arguments...]</c>.
    /// <c>-server</c> stands in for the dedicated-server player, else the client player; <c>-frames</c> stops
    /// after N frames (else Ctrl+C or <c>Application.Quit</c>); <c>-root</c> is the folder that holds the
    /// player's data and persistent data (default: the working directory). Every argument reaches the game
    /// through <c>Environment.GetCommandLineArgs</c>.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var options = HostOptions.Parse(args);
            using var stop = new CancellationTokenSource();
            Console.CancelKeyPress += (_, e) =>
            {
                e.Cancel = true;
                stop.Cancel();
            };

            var host = Host.Start(options);
            host.Run(options.Frames, stop.Token);
            host.Shutdown();
            return 0;
        }
    }
}
