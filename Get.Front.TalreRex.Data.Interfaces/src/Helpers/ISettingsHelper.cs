/*
 * Declares the plugin settings: service address, login, staff PIN, logging level and how each
 * payment kind is fiscalized.
 */
using Resto.Front.Api.Data.Security;

namespace Get.Front.TalreRex.Data.Interfaces.Helpers
{
    /// <summary>
    ///     Настройки плагина.
    /// </summary>
    public interface ISettingsHelper
    {
        string BaseUrl { get; }

        string Username { get; }

        string Password { get; }

        string Pin { get; }

        bool FullLog { get; }

        /// <summary>
        /// The wallet and the points each have their own fiscalize-as-discount flag.
        /// </summary>
        bool WalletFiscalizeAsDiscount { get; }

        bool LoyaltyFiscalizeAsDiscount { get; }

        bool TryGetCredentials(out ICredentials credentials);
    }
}
