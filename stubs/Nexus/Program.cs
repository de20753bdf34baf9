// Stand-in for the motion-capture server: serves a scene file on 127.0.0.1 until the process is killed.
using System;
using System.Threading;

namespace Nexus
{
    static class Program
    {
        /// <summary>
        /// Arguments: the scene file, then an optional port (default 800).
        /// </summary>
        static void Main(string[] args)
        {
            NexusServer server = new NexusServer(args[0]);
            int port = server.Start(args.Length > 1 ? int.Parse(args[1]) : 800);
            Console.WriteLine("Serving " + args[0] + " on 127.0.0.1:" + port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
