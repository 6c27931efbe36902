// Stand-in for the maker's config component Get.Component.PluginConfigManager: one parameter the editor
// changed, with its new value.
namespace Get.Component.PluginConfigManager.Events
{
    public class ModifiedParameter
    {
        private readonly bool _isSensitive;

        internal ModifiedParameter(string name, object newValue, bool isSensitive)
        {
            Name = name;
            NewValue = newValue;
            _isSensitive = isSensitive;
        }

        public string Name { get; }

        public object NewValue { get; }

        public override string ToString() => $"{Name} = {ConfigManager.Show(NewValue, _isSensitive)}";
    }
}
