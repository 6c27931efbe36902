using System;

namespace Get.Plugin.Loyalty.Briraria.Selnoren.Interfaces
{
    /// <summary>
    /// This plugin's services initializer interface.
    /// </summary>
    public interface IPluginServicesInitializer : IDisposable
    {
        /// <summary>
        /// Starts the service.
        /// </summary>
        void Start();
    }
}
