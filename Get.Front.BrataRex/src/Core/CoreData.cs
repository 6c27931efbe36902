/*
 * Supplies plugin-wide constants and derived values: names, paths, the host terminal group and
 * configuration parameter keys. Every member is a property, so each read recomputes its value, and
 * the terminal-group properties query the host API on each access.
 */
using System.IO;
using System.Reflection;

namespace Get.Front.BrataRex.Core
{
    internal static class CoreData
    {
        internal static string InstanceFullName => typeof(BrataRexPlugin).Assembly.GetName().Name;
        internal static string LoyaltyServiceName => "BrataRex";
        internal static string InstancePath => Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        internal static string Version => Assembly.GetExecutingAssembly().GetName().Version.ToString();
        internal static string TerminalGroupId => Resto.Front.Api.PluginContext.Operations.GetHostTerminalsGroup().Id.ToString();
        internal static string TerminalGroupName => Resto.Front.Api.PluginContext.Operations.GetHostTerminalsGroup().Name;
        /// <summary>
        /// ConfigPath builds on this name: for an assembly named X, the file is X.Config.json in
        /// the host's configs directory.
        /// </summary>
        internal static string ConfigName => InstanceFullName + ".Config";
        internal static string ConfigPath => Path.Combine(Resto.Front.Api.PluginContext.Integration.GetConfigsDirectoryPath(), ConfigName + ".json");
        /// <summary>
        /// Gives "BrataRexCustomData".
        /// </summary>
        internal static string CustomDataKey => LoyaltyServiceName + "CustomData";
        /// <summary>
        /// These parameter names are matched against configuration parameters; FullLogParamName
        /// selects the parameters that ButtonOperations gives a boolean chooser.
        /// </summary>
        internal static string PinParamName => "Pin";
        internal static string FullLogParamName => "FullLog";
        internal static string BaseUrlParamName => "BaseUrl";
        public static string UsernameParamName => "Username";
        public static string PasswordParamName => "Password";
        internal static string DefaultPin => "12345";
        internal static string DefaultBaseUrl => "https://api.loyalty-service.example//api/v1";
    }
}
