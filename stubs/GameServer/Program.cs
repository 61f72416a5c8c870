// Stand-in for the game server: starts it on 127.0.0.1 and serves until the input ends.
using System;
using System.IO;

namespace GameServer
{
    public static class Program
    {
        /// <summary>
        /// Arguments: the port (0 or none: a free one), then the project folder whose src/ holds the data
        /// tables (default: the current folder or the nearest parent holding Game.csproj), then the status
        /// options of Server.SetStatus (--state, --notice, --min-client-version).
        /// </summary>
        public static int Main(string[] args)
        {
            int positional = Array.FindIndex(args, x => x.StartsWith("--"));
            positional = positional < 0 ? args.Length : positional;
            int port = positional > 0 ? int.Parse(args[0]) : 0;
            Server server = Server.Start(port, positional > 1 ? args[1] : Server.FindProjectRoot(Directory.GetCurrentDirectory()));
            server.SetStatus(args);
            Console.WriteLine("game server stand-in listening on " + server.Url);
            while (Console.ReadLine() != null)
            {
            }
            server.Stop();
            return 0;
        }
    }
}
