// Stand-in for the maker's config component Get.Component.PluginConfigManager: a named setting of type T with
// its default value.
using System;
using System.Collections.Generic;

namespace Get.Component.PluginConfigManager
{
    public class ConfigParameter<T> : IBaseParameter, IParameterValue
    {
        /// <param name="isSensitive">The editor masks the value (passwords).</param>
        /// <param name="isDynamic">Kept for the callers; the console editor treats every parameter alike.</param>
        public ConfigParameter(string name, T defaultValue, bool isSensitive = false, bool isDynamic = false)
        {
            Name = name;
            Value = defaultValue;
            IsSensitive = isSensitive;
        }

        public ConfigParameter(string name, T defaultValue, List<ConfigOption> selectionOptions)
            : this(name, defaultValue)
        {
            SelectionOptions = selectionOptions;
        }

        public string Name { get; }

        public T Value { get; internal set; }

        public List<ConfigOption> SelectionOptions { get; set; }

        internal bool IsSensitive { get; }

        /// <summary>"True"/"False" named options whose ids are "True"/"False".</summary>
        public static List<ConfigOption> GetDefaultBooleanOptions() =>
            CreateDefaultBooleanOptions(true.ToString(), false.ToString());

        /// <summary>Options named <paramref name="yes" /> and <paramref name="no" /> with ids "True" and "False".</summary>
        public static List<ConfigOption> CreateDefaultBooleanOptions(string yes, string no) =>
            new List<ConfigOption> { new ConfigOption(yes, true.ToString()), new ConfigOption(no, false.ToString()) };

        Type IParameterValue.ValueType => typeof(T);

        object IParameterValue.Value
        {
            get => Value;
            set => Value = (T)value;
        }

        bool IParameterValue.IsSensitive => IsSensitive;

        IParameterValue IParameterValue.Copy() =>
            new ConfigParameter<T>(Name, Value, IsSensitive) { SelectionOptions = SelectionOptions };
    }
}
