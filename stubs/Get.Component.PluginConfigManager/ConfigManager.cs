// Stand-in for the maker's config component Get.Component.PluginConfigManager: keeps a plug-in's parameters in
// a JSON file (one property per parameter name; an option as {"Name": ..., "Id": ...}) and edits them on the
// console (Console.Out / Console.ReadLine) in place of the maker's settings window.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Get.Component.PluginConfigManager.Events;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Get.Component.PluginConfigManager
{
    public class ConfigManager
    {
        private readonly string _path;
        private readonly string _pluginName;
        private readonly List<IParameterValue> _parameters;
        private readonly JObject _file = new JObject();

        /// <summary>
        ///     Loads the file at <paramref name="path" />; parameters it lacks keep their defaults and are written
        ///     back. The manager works on copies, so the given parameter objects keep their defaults.
        /// </summary>
        public ConfigManager(string path, string pluginName, List<IBaseParameter> parameters)
        {
            _path = path;
            _pluginName = pluginName;
            _parameters = parameters.Cast<IParameterValue>().Select(p => p.Copy()).ToList();

            var isComplete = File.Exists(path);
            if (isComplete)
            {
                try
                {
                    _file = JObject.Parse(File.ReadAllText(path));
                    Log(LogLevel.Info, $"Config file loaded: {path}");
                }
                catch (Exception ex)
                {
                    // An unreadable file is left as it is until the editor saves.
                    Log(LogLevel.Error, $"Config file {path} could not be read, the defaults are used", ex);
                    return;
                }
            }

            foreach (var parameter in _parameters)
            {
                if (!_file.TryGetValue(parameter.Name, out var token))
                {
                    isComplete = false;
                    continue;
                }

                try
                {
                    parameter.Value = FromJson(token, parameter.ValueType);
                }
                catch (Exception ex)
                {
                    Log(LogLevel.Error, $"Parameter {parameter.Name} in {path} could not be read, its default is used", ex);
                }
            }

            if (!isComplete)
            {
                Save();
            }
        }

        public event EventHandler<(LogLevel level, string message, Exception exception)> LogMessage;

        public event EventHandler<ConfigurationSavedEventArgs> ConfigurationChanged;

        /// <summary>The parameter of that name and value type, or null.</summary>
        public ConfigParameter<T> GetParameter<T>(string name) =>
            _parameters.OfType<ConfigParameter<T>>().FirstOrDefault(p => p.Name == name);

        public List<T> GetAllParameters<T>() => _parameters.OfType<T>().ToList();

        /// <summary>
        ///     Prints the parameters with their values (and options), reads "Name=Value" lines until an empty line
        ///     or the end of input, saves and raises <see cref="ConfigurationChanged" /> when something changed.
        ///     The width and height size the maker's window; the console has none.
        /// </summary>
        public void OpenEditorView(List<IBaseParameter> parameters, int width = 0, int height = 0)
        {
            var editable = parameters.OfType<IParameterValue>().ToList();
            Console.Out.WriteLine($"Settings of {_pluginName}:");
            foreach (var parameter in editable)
            {
                var options = parameter.SelectionOptions?.Count > 0
                    ? $" [options: {string.Join(", ", parameter.SelectionOptions.Select(o => $"{o.Name} ({o.Id})"))}]"
                    : string.Empty;
                Console.Out.WriteLine($"  {parameter.Name} = {Show(parameter.Value, parameter.IsSensitive)}{options}");
            }

            Console.Out.WriteLine("Enter Name=Value lines, an empty line to save:");
            var modified = new List<ModifiedParameter>();
            string line;
            while (!string.IsNullOrEmpty(line = Console.ReadLine()))
            {
                var separator = line.IndexOf('=');
                var name = (separator < 0 ? line : line.Substring(0, separator)).Trim();
                var parameter = editable.FirstOrDefault(p => p.Name == name);
                if (separator < 0 || parameter == null)
                {
                    Console.Out.WriteLine($"Unknown parameter: {name}");
                    continue;
                }

                object value;
                try
                {
                    value = Parse(parameter, line.Substring(separator + 1));
                }
                catch (Exception ex)
                {
                    Console.Out.WriteLine($"Invalid value for {name}: {(ex.InnerException ?? ex).Message}");
                    continue;
                }

                if (JToken.DeepEquals(ToJson(parameter.Value), ToJson(value)))
                {
                    continue;
                }

                parameter.Value = value;
                modified.RemoveAll(m => m.Name == name);
                modified.Add(new ModifiedParameter(name, value, parameter.IsSensitive));
            }

            if (modified.Count == 0)
            {
                Console.Out.WriteLine("No changes.");
                return;
            }

            if (!Save())
            {
                Console.Out.WriteLine($"Settings could not be saved to {_path}.");
                return;
            }

            Console.Out.WriteLine($"Settings saved: {string.Join(", ", modified)}");
            try
            {
                ConfigurationChanged?.Invoke(this, new ConfigurationSavedEventArgs(modified));
            }
            catch (Exception ex)
            {
                Log(LogLevel.Error, "A handler of the saved configuration failed", ex);
            }
        }

        internal static string Show(object value, bool isSensitive) =>
            isSensitive && !string.IsNullOrEmpty(value?.ToString()) ? "******" : value?.ToString() ?? string.Empty;

        private static object Parse(IParameterValue parameter, string text)
        {
            if (parameter.ValueType != typeof(ConfigOption))
            {
                return parameter.ValueType == typeof(string)
                    ? text
                    : TypeDescriptor.GetConverter(parameter.ValueType).ConvertFromString(null, CultureInfo.InvariantCulture, text);
            }

            var options = parameter.SelectionOptions ?? new List<ConfigOption>();
            return options.FirstOrDefault(o => string.Equals(o.Name, text, StringComparison.OrdinalIgnoreCase))
                   ?? options.FirstOrDefault(o => string.Equals(o.Id, text, StringComparison.OrdinalIgnoreCase))
                   ?? throw new FormatException($"no option named or with id '{text}'");
        }

        private static JToken ToJson(object value) =>
            value is ConfigOption option
                ? new JObject { ["Name"] = option.Name, ["Id"] = option.Id }
                : value == null ? JValue.CreateNull() : JToken.FromObject(value);

        private static object FromJson(JToken token, Type type)
        {
            if (type != typeof(ConfigOption))
            {
                return token.ToObject(type);
            }

            return token.Type == JTokenType.Null ? null : new ConfigOption((string)token["Name"], (string)token["Id"]);
        }

        private bool Save()
        {
            foreach (var parameter in _parameters)
            {
                _file[parameter.Name] = ToJson(parameter.Value);
            }

            try
            {
                var directory = Path.GetDirectoryName(_path);
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                File.WriteAllText(_path, _file.ToString(Formatting.Indented));
                Log(LogLevel.Info, $"Config file written: {_path}");
                return true;
            }
            catch (Exception ex)
            {
                Log(LogLevel.Error, $"Config file {_path} could not be written", ex);
                return false;
            }
        }

        private void Log(LogLevel level, string message, Exception exception = null) =>
            LogMessage?.Invoke(this, (level, message, exception));
    }
}
