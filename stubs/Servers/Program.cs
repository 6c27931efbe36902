// Stand-in for the plug-ins' servers: `mono Servers.exe [--port N]` serves them all on 127.0.0.1 until the
// process is stopped.
using System;
using System.Threading;

namespace Servers
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var port = 18080;
            for (var i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[++i]);
            }

            using (var servers = new LoopbackServers(port))
            {
                Console.WriteLine($"Servers listening on {servers.BaseUrl}");
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
