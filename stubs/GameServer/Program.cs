// Stand-in for the game server: starts it on 127.0.0.1 and serves until the input ends.
using System;
using System.IO;

namespace GameServer
{
    public static class Program
    {
        /// <summary>
        /// Arguments: the port (0 or none: a free one), then the project folder whose src/ holds the data
        /// tables (default: the current folder or the nearest parent holding Game.csproj).
        /// </summary>
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 0;
            Server server = Server.Start(port, args.Length > 1 ? args[1] : Server.FindProjectRoot(Directory.GetCurrentDirectory()));
            Console.WriteLine("game server stand-in listening on " + server.Url);
            while (Console.ReadLine() != null)
            {
            }
            server.Stop();
            return 0;
        }
    }
}
