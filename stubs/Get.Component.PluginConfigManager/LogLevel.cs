// Stand-in for the maker's config component Get.Component.PluginConfigManager: the level of the messages
// ConfigManager.LogMessage reports (the plug-ins test for Info and Debug; the component reports failures as Error).
namespace Get.Component.PluginConfigManager
{
    public enum LogLevel
    {
        Debug,
        Info,
        Error
    }
}
