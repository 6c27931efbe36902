// Stand-in for the maker's config component Get.Component.PluginConfigManager: one choice of a selection
// parameter, a shown name and a stored id.
namespace Get.Component.PluginConfigManager
{
    public class ConfigOption
    {
        public ConfigOption(string name, string id)
        {
            Name = name;
            Id = id;
        }

        public string Name { get; }

        public string Id { get; }

        public override string ToString() => Name;
    }
}
