// Stand-in for the maker's config component Get.Component.PluginConfigManager: what every parameter shows the
// plug-ins whatever its value type.
using System;
using System.Collections.Generic;

namespace Get.Component.PluginConfigManager
{
    public interface IBaseParameter
    {
        string Name { get; }

        /// <summary>The choices the editor offers; null or empty means a free value.</summary>
        List<ConfigOption> SelectionOptions { get; set; }
    }

    /// <summary>The manager's untyped view of a <see cref="ConfigParameter{T}" />.</summary>
    internal interface IParameterValue : IBaseParameter
    {
        Type ValueType { get; }

        object Value { get; set; }

        bool IsSensitive { get; }

        IParameterValue Copy();
    }
}
