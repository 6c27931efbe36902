/*
 * Groups the plugin's shared constants with values that are recomputed on every read from the
 * executing assembly and the host plugin context. These include config names and paths, terminal
 * group details, and parameter names with their defaults.
 */
using System.IO;
using System.Reflection;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Get.Front.BrataRex.Localization;

namespace Get.Front.TalreRex.Core;

internal class CoreData
{
    /// <summary>
    /// This comes from the TalreRexPlugin assembly name, which ConfigName and ConfigPath are built
    /// on.
    /// </summary>
    internal static string InstanceFullName =>
        typeof(TalreRexPlugin).Assembly.GetName().Name;

    /// <summary>
    /// The folder that holds the executing assembly file.
    /// </summary>
    internal static string InstancePath =>
        Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

    internal static string Version => Assembly.GetExecutingAssembly().GetName().Version.ToString();
    /// <summary>
    /// Each read queries the host again; nothing is cached.
    /// </summary>
    internal static string TerminalGroupId =>
        PluginContext.Operations.GetHostTerminalsGroup().Id.ToString();
    internal static string TerminalGroupName =>
        PluginContext.Operations.GetHostTerminalsGroup().Name;
    internal static string CurrencyName => "AED";
    internal static string ConfigName => $"{InstanceFullName}.Config";
    /// <summary>
    /// For an assembly named X, this gives X.Config.json inside the host's configs directory.
    /// </summary>
    internal static string ConfigPath =>
        Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), ConfigName + ".json");
    internal static string CustomDataKey => $"{UIResources.LoyaltyServiceName}CustomData";
    internal static string PinParamName => "Pin";
    /// <summary>
    /// ShowPluginSettings looks up this name and the two fiscalize names to attach boolean options
    /// to them.
    /// </summary>
    internal static string FullLogParamName => "FullLog";
    internal static string BaseUrlParamName => "BaseUrl";
    internal static string UsernameParamName => "Username";
    internal static string PasswordParamName => "Password";
    internal static string WalletFiscalizeAsDiscountParamName =>
        "PayWalletAsDiscount";
    internal static string LoyaltyFiscalizeAsDiscountParamName =>
        "PayLoyaltyAsDiscount";

    internal static string DefaultPin => "12345";
    internal static string DefaultBaseUrl => "https://uat-api.example";
}
