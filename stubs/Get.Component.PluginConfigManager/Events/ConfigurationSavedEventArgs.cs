// Stand-in for the maker's config component Get.Component.PluginConfigManager: what ConfigurationChanged
// reports after the editor has saved.
using System;
using System.Collections.Generic;

namespace Get.Component.PluginConfigManager.Events
{
    public class ConfigurationSavedEventArgs : EventArgs
    {
        internal ConfigurationSavedEventArgs(List<ModifiedParameter> modifiedParameters)
        {
            ModifiedParameters = modifiedParameters;
        }

        public List<ModifiedParameter> ModifiedParameters { get; }
    }
}
