// Test helper shared by the plug-in test projects (compiled into each of them): starts the stand-in servers on a
// free loopback port, writes the plug-in's config from stubs/host/configs pointed at them into a temporary
// configs directory, and drives the plug-in through the host stand-in with the commands a user types.
using System;
using System.IO;
using System.Reflection;
using System.Text;
using Resto.Front.Api.Host;
using Servers;

namespace Plugins.Tests
{
    public sealed class PluginTestHost : IDisposable
    {
        private readonly StringBuilder _output = new StringBuilder();
        private readonly TextWriter _originalOut = Console.Out;
        private readonly TextReader _originalIn = Console.In;
        private int _read;

        public LoopbackServers Servers { get; }
        public FrontHost Host { get; }
        public string ConfigsDirectory { get; }

        /// <param name="configFileName">The plug-in's config in stubs/host/configs, copied with its server
        /// addresses pointed at the servers started here.</param>
        /// <param name="pluginAssembly">The plug-in assembly; null leaves loading to the test.</param>
        /// <param name="editConfig">Changes the config text before it is written (e.g. a wrong password).</param>
        public PluginTestHost(string configFileName, Assembly pluginAssembly, Func<string, string> editConfig = null)
        {
            var baseDir = Path.GetDirectoryName(typeof(PluginTestHost).Assembly.Location);
            Servers = new LoopbackServers();
            ConfigsDirectory = Path.Combine(Path.GetTempPath(), "plugin-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ConfigsDirectory);
            var config = File.ReadAllText(Path.Combine(baseDir, "host", "configs", configFileName))
                             .Replace("http://127.0.0.1:18080", Servers.BaseUrl.TrimEnd('/'));
            File.WriteAllText(Path.Combine(ConfigsDirectory, configFileName), editConfig == null ? config : editConfig(config));

            Console.SetOut(new StringWriter(_output));
            Console.SetIn(new StringReader(""));
            Host = new FrontHost(Path.Combine(baseDir, "host", "host.json"), ConfigsDirectory);
            if (pluginAssembly != null)
                Host.LoadPlugin(pluginAssembly);
        }

        /// <summary>Runs one command, answering its dialogs with <paramref name="answers"/> in turn; returns
        /// what the host printed since the previous call.</summary>
        public string Run(string command, params string[] answers)
        {
            Console.SetIn(new StringReader(string.Join("\n", answers) + "\n"));
            Host.Execute(command);
            return TakeOutput();
        }

        /// <summary>What the host printed since the previous call (start-up included).</summary>
        public string TakeOutput()
        {
            var text = _output.ToString();
            var fresh = text.Substring(_read);
            _read = text.Length;
            return fresh;
        }

        public void Dispose()
        {
            try { Host.Dispose(); }
            finally
            {
                Servers.Dispose();
                Console.SetOut(_originalOut);
                Console.SetIn(_originalIn);
                try { Directory.Delete(ConfigsDirectory, true); } catch (IOException) { }
            }
        }
    }
}
