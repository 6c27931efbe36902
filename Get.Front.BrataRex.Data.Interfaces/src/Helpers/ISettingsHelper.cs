using Resto.Front.Api.Data.Security;

namespace Get.Front.BrataRex.Data.Interfaces.Helpers
{
    /// <summary>
    /// Reads the plugin settings.
    /// </summary>
    public interface ISettingsHelper
    {
        /// <summary>
        /// The loyalty service address; the default one when the setting is empty.
        /// </summary>
        string BaseUrl { get; }

        string Username { get; }

        string Password { get; }

        /// <summary>
        /// The PIN of the staff member the plugin acts for.
        /// </summary>
        string Pin { get; }

        bool FullLog { get; }

        /// <summary>
        /// Gets the staff member's credentials by the PIN in the settings.
        /// </summary>
        bool TryGetCredentials(out ICredentials credentials);
    }
}
