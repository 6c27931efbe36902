using System;
using System.Threading.Tasks;

namespace Get.Plugin.SmartScanner.Interfaces
{
    /// <summary>
    /// Interface for the menu synchronization service.
    /// </summary>
    public interface IMenuSyncService : IDisposable
    {
        /// <summary>
        /// Starts the synchronization service asynchronously.
        /// </summary>
        /// <returns>A task representing the asynchronous operation.</returns>
        Task StartAsync();

        /// <summary>
        /// Sends menu items asynchronously.
        /// </summary>
        /// <returns>A task representing the asynchronous operation.</returns>
        Task SendMenuItemsAsync();

        /// <summary>
        /// Updates the send product info timer.
        /// </summary>
        void UpdateSendProductInfoTimer();

        /// <summary>
        /// Validates the tag configuration to ensure all required tags are set.
        /// </summary>
        /// <param name="logTags">Whether to log the tag values</param>
        /// <returns>True if all required tags are valid, false otherwise</returns>
        bool ValidateRequiredTagIds(bool logTags = false);

        /// <summary>
        /// Validates a single tag identifier
        /// </summary>
        bool ValidateTag(Guid tagId);
    }
}
