/*
 * Sends JSON POST requests through a named HttpClient and turns every outcome into a typed result.
 * The request is serialized with the injected options, and both request and response are logged.
 * Failed status codes, empty bodies and caught exceptions yield default(TResponse) instead of
 * throwing.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Get.Plugin.Loyalty.Briraria.Selnoren.Interfaces;
using Resto.Front.Api;

namespace Get.Plugin.Loyalty.Briraria.Selnoren.Api
{
    public class ApiClient : IApiClient
    {
        private readonly ILog _logger;
        private readonly JsonSerializerOptions _jsonSerializerOptions;
        private readonly IHttpClientFactory _clientFactory;

        public ApiClient(IHttpClientFactory clientFactory, ILog logger, JsonSerializerOptions jsonSerializerOptions)
        {
            _clientFactory = clientFactory;
            _logger = logger;
            _jsonSerializerOptions = jsonSerializerOptions;
        }

        /// <summary>
        /// The name "ApiClient" must match the name registered in DependencyInjectionContainer,
        /// where base address, timeout and headers are set. A client created under any other name
        /// would get none of that setup.
        /// </summary>
        private HttpClient CreateClient() => _clientFactory.CreateClient("ApiClient");

        /// <summary>
        /// Callers can't tell a failure from an empty answer. Non-success status, blank body and
        /// exceptions all return default, such as null for a class or false for bool.
        /// </summary>
        public async Task<TResponse> PostAsync<TRequest, TResponse>(string endpoint, TRequest data)
        {
            try
            {
                using var httpClient = CreateClient();
                string json = JsonSerializer.Serialize(data, _jsonSerializerOptions);

                // BaseAddress always ends with "/", so a relative endpoint such as "pos-orders" is
                // appended to the base path.
                _logger.Info($"POST Request to URL: {httpClient.BaseAddress}{endpoint}\n{json}");

                var content = new StringContent(json, Encoding.UTF8, "application/json");
                HttpResponseMessage response = await httpClient.PostAsync(endpoint, content);              

                _logger.Info($"Received response with status code: {response.StatusCode}");

                // The body is read before the status check so that error bodies are logged too.
                string responseContent = await response.Content.ReadAsStringAsync();

                if (!string.IsNullOrWhiteSpace(responseContent))
                {
                    _logger.Info("Response body:\n" + responseContent);
                }

                if (!response.IsSuccessStatusCode)
                {
                    _logger.Error($"Error when making a request to {endpoint}. Status Code: {response.StatusCode}");
                    return default;
                }

                // A 204 has no body, which would otherwise fall through to default (false). Bool
                // callers get true instead.
                if (response.StatusCode == HttpStatusCode.NoContent && typeof(TResponse) == typeof(bool))
                {
                    return (TResponse)(object)true;
                }

                // On any other success code, a blank or whitespace body yields default rather than
                // a JSON error.
                return !string.IsNullOrWhiteSpace(responseContent)
                    ? JsonSerializer.Deserialize<TResponse>(responseContent, _jsonSerializerOptions)
                    : default;
            }
            catch (TaskCanceledException ex)
            {
                // The 30-second timeout set in the container surfaces here as a
                // TaskCanceledException.
                _logger.Error("Request was canceled in PostAsync", ex);
                return default;
            }
            catch (HttpRequestException ex)
            {
                _logger.Error("HTTP error in  PostAsync", ex);
                return default;
            }
            catch (Exception ex)
            {
                // This also catches a JsonException when the body doesn't fit TResponse.
                _logger.Error("Got unexpected error in PostAsync", ex);
                return default;
            }
        }
    }
}
