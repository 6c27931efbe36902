using System;
using System.Threading.Tasks;

namespace Get.Plugin.SmartScanner.Interfaces
{
    /// <summary>
    /// Provides methods for sending synchronization requests to the external server.
    /// </summary>
    public interface IApiClient : IDisposable
    {
        #region Methods

        /// <summary>
        /// Sends a POST request to the specified endpoint with the given data.
        /// </summary>
        /// <typeparam name="TRequest">The type of the request data.</typeparam>
        /// <typeparam name="TResponse">The type of the expected response.</typeparam>
        /// <param name="endpoint">The endpoint to send the request to.</param>
        /// <param name="data">The data to send in the request.</param>
        /// <returns>The response from the server.</returns>
        Task<TResponse> PostAsync<TRequest, TResponse>(string endpoint, TRequest data);

        /// <summary>
        /// Updates the HTTP client with the latest settings.
        /// </summary>
        /// <returns>True if the update was successful, otherwise false.</returns>
        bool UpdateHttpClient();

        #endregion
    }
}
