using System;
using Resto.Front.Api;
using Resto.Front.Api.UI;

namespace Get.Plugin.SmartScanner.Interfaces
{
    /// <summary>
    /// Registers the plugin's buttons; disposing removes them.
    /// </summary>
    public interface IButtonService : IDisposable
    {
        /// <summary>
        /// Opens the settings editor and applies the saved changes.
        /// </summary>
        void ShowPluginSettings((IViewManager viewManager, IReceiptPrinter printer) tuple);
    }
}
