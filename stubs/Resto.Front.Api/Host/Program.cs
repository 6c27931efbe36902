// Stand-in for the POS front host: the console host program. It loads one plug-in, constructs its
// IFrontPlugin class and reads commands from standard input, one a line:
//   mono Resto.Front.Api.exe <plugin dll> [--configs DIR] [--host FILE]
using System;
using System.IO;

namespace Resto.Front.Api.Host
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string pluginPath = null;
            var configs = Path.Combine("stubs", "host", "configs");
            var hostJson = Path.Combine("stubs", "host", "host.json");
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--configs" && i + 1 < args.Length)
                {
                    configs = args[++i];
                }
                else if (args[i] == "--host" && i + 1 < args.Length)
                {
                    hostJson = args[++i];
                }
                else
                {
                    pluginPath = args[i];
                }
            }

            if (pluginPath == null)
            {
                Console.Error.WriteLine("usage: mono Resto.Front.Api.exe <plugin dll> [--configs DIR] [--host FILE]");
                return 2;
            }

            using (var host = new FrontHost(hostJson, configs))
            {
                try
                {
                    host.LoadPlugin(pluginPath);
                }
                catch (Exception e)
                {
                    Console.Out.WriteLine($"[error] host: plug-in failed to start: {e}");
                    return 1;
                }

                Console.Out.WriteLine($"[host] {host.Plugin.GetType().FullName} started; type commands, quit to stop");
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    if (Console.IsInputRedirected && line.Trim().Length > 0)
                    {
                        Console.Out.WriteLine("> " + line.Trim());
                    }

                    if (!host.Execute(line))
                    {
                        break;
                    }
                }
            }

            return 0;
        }
    }
}
