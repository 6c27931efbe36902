using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Get.Plugin.SmartScanner.Helpers;
using Get.Plugin.SmartScanner.Interfaces;
using Resto.Front.Api;

namespace Get.Plugin.SmartScanner.Services
{
    /// <summary>
    /// Provides a service for sending http requests with json body format
    /// </summary>
    public class ApiClient : IApiClient
    {
        /// <summary>
        /// Gets an instance of HttpClient
        /// </summary>
        /// <value>Http client</value>
        private HttpClient _httpClient;

        /// <summary>
        /// Gets an instance of ILog to write logs
        /// </summary>
        /// <value>Instance of front api logger</value>
        private readonly ILog _logger;
        /// <summary>
        /// Shared options so request and response bodies use the same naming rules on both sides.
        /// </summary>
        private readonly JsonSerializerOptions _jsonSerializerOptions;
        
        public ApiClient(HttpClient httpClient, ILog logger, JsonSerializerOptions jsonSerializerOptions)
        {
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            _logger = logger;
            _jsonSerializerOptions = jsonSerializerOptions;
        }

        /// <summary>
        /// Обновить настройки клиента
        /// </summary>
        /// <returns>
        /// True, если настройки обновлены,
        /// иначе False
        /// </returns>
        public bool UpdateHttpClient()
        {
            // An invalid base address makes new Uri throw; the old client is then kept and the
            // user is told where to correct the settings.
            try
            {
                // Настройка базового адреса с обработкой завершающего слеша
                var baseAddress = PluginSettingsHelper.BaseAddress;
                var correctedBaseAddress = baseAddress.EndsWith("/") ? baseAddress : $"{baseAddress}/";
                
                // Создание нового экземпляра HttpClient
                var newClient = new HttpClient
                {
                    BaseAddress = new Uri(correctedBaseAddress),
                    Timeout = TimeSpan.FromSeconds(30)
                };

                // Добавление заголовка авторизации
                newClient.DefaultRequestHeaders.Add("X-Authorization", PluginSettingsHelper.ApiKey);
                
                // Освобождение старого клиента
                _httpClient?.Dispose();
                
                // Назначение нового клиента
                _httpClient = newClient;

                // The key itself is never written to the log.
                _logger.Info($"HttpClient settings updated. Uri {correctedBaseAddress}. api_key ***");
                return true;
            }
            catch (Exception e)
            {
                _logger.Error($"[ConfigService] - {e.Message}", e);
                PluginContext.Operations.AddErrorMessage($"{e.Message}\nДля устранения ошибки внесите корректные данные в: Дополнения -> {SmartScannerPlugin.PluginName} -> Настройки.", SmartScannerPlugin.PluginName);
                return false;
            }
        }
        
        /// <summary>
        /// Send HttpClient request with json body format 
        /// </summary>
        /// <param name="endpoint">Example "variants/test"</param>
        /// <param name="data">Data to send to the server</param>
        /// <typeparam name="TRequest">Request data type</typeparam>
        /// <typeparam name="TResponse">Respone data type</typeparam>
        /// <returns>
        /// TResponse if the request was received successfully.
        /// </returns>
        /// <exception cref="HttpRequestException">if can't perform request</exception>
        public async Task<TResponse> PostAsync<TRequest, TResponse>(string endpoint, TRequest data)
        {
            try
            {
                // Blank endpoints are rejected before serialization so nothing is sent to the base
                // address itself.
                if (string.IsNullOrWhiteSpace(endpoint))
                {
                    throw new ArgumentNullException(nameof(endpoint));
                }

                var messageBody = JsonSerializer.Serialize(data, _jsonSerializerOptions);

                // Full bodies are logged only when detailed logging is enabled in the settings.
                if (PluginSettingsHelper.FullLog)
                {
                    _logger.Info(
                        $"POST Request to URL: [{_httpClient.BaseAddress}{endpoint}]\nREQUEST BODY: \n{messageBody}");
                }

                var content = new StringContent(messageBody, Encoding.UTF8, "application/json");

                var response = await _httpClient.PostAsync(endpoint, content);
                
                _logger.Info($"Request [{endpoint}]: Received response with status code: {response.StatusCode}");
                
                
                // The body is read before the status check so the response can be logged even for
                // failures.
                string responseContent = await response.Content.ReadAsStringAsync();
                 
                
                if (!string.IsNullOrWhiteSpace(responseContent) && PluginSettingsHelper.FullLog)
                    _logger.Info("RESPONSE BODY: " + Regex.Unescape(responseContent));
                    
                // Non-success codes become HttpRequestException, which callers must handle.
                if (!response.IsSuccessStatusCode)
                {
                    _logger.Error($"Error when making a request to {endpoint}. Status Code: {response.StatusCode}, Reason: {response.ReasonPhrase}");
                    
                    throw new HttpRequestException($"Error while execute request: {response.StatusCode}, reason: {response.ReasonPhrase}");
                }

                // An empty body yields default(TResponse), null for reference types, instead of a
                // deserialization error.
                return !string.IsNullOrWhiteSpace(responseContent)
                    ? JsonSerializer.Deserialize<TResponse>(responseContent, _jsonSerializerOptions)
                    : default;
            }
            catch (Exception)
            {
                throw;
            }
        }
        
        public void Dispose()
        {
            _httpClient?.Dispose();
        }
    }
}
