/*
 * Fetches dish data from a server REST API in a login, request, logout cycle. Each public fetch
 * first calls AuthorizeAsync, which stores the response body as a session key in
 * _authorizationKey. The fetch then appends that key to its GET query and calls LogoutAsync with
 * it in a finally block. Errors are logged and returned as an empty list instead of propagating,
 * so an empty list stands for both no data and failure. UpdateHttpClient swaps the shared
 * HttpClient from current settings, and every later request, including login and logout, uses the
 * new base address.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Get.Plugin.SmartScanner.Dtos;
using Get.Plugin.SmartScanner.Helpers;
using Get.Plugin.SmartScanner.Interfaces;
using Resto.Front.Api;

namespace Get.Plugin.SmartScanner.Services
{
    public class ApiClientiikoServer : IApiClientiikoServer
    {
        /// <summary>
        /// Replaced by UpdateHttpClient; all relative request paths in this class are resolved
        /// against its BaseAddress.
        /// </summary>
        private HttpClient _httpClient;
        private readonly ILog _logger;
        /// <summary>
        /// Session key shared by every call: AuthorizeAsync is its only writer, and the fetch
        /// methods and LogoutAsync read it.
        /// </summary>
        private string _authorizationKey;
        private readonly JsonSerializerOptions _jsonSerializerOptions;

        /// <summary>
        /// Only a null client is rejected; the logger and serializer options are stored as given.
        /// </summary>
        public ApiClientiikoServer(HttpClient httpClient, ILog logger, JsonSerializerOptions jsonSerializerOptions)
        {
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            _logger = logger;
            _jsonSerializerOptions = jsonSerializerOptions;
        }

        /// <summary>
        /// Получение актуальных калькуляционных карт для блюда
        /// </summary>
        /// <param name="productId"></param>
        /// <returns></returns>
        public async Task<List<PreparedChart>> GetAssemblyCharts(Guid productId)
        {
            // The try also wraps authorization, so the finally logout runs even when
            // AuthorizeAsync returns false or an early return is taken.
            try
            {
                // AuthorizeAsync has already logged the reason, so a failed login just yields an
                // empty list.
                if (!await AuthorizeAsync()) return new List<PreparedChart>();
                
                // Запрос блюда
                var requestUrl =
                    $"resto/api/v2/assemblyCharts/getTree?date={DateTime.Now:yyyy-MM-dd}&productId={productId}&key={_authorizationKey}";
                
                _logger.Info($"Requesting URL: {requestUrl}");
                
                // The tree is requested for today's local date (DateTime.Now as yyyy-MM-dd) with
                // the product id and session key in the query.
                var response = await _httpClient.GetAsync(requestUrl)
                    .ConfigureAwait(false);

                // A non-success status is not thrown; the body is read only to put the server's
                // error text in the log.
                if (!response.IsSuccessStatusCode)
                {
                    var errorContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    _logger.Error($"API error ({response.StatusCode}): {errorContent}");
                    return new List<PreparedChart>();
                }

                var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // An empty or whitespace body is treated as failure rather than passed to the
                // deserializer, which would throw on it.
                if (string.IsNullOrWhiteSpace(responseString))
                {
                    _logger.Error("AssemblyCharts API returned empty content.");
                    return new List<PreparedChart>();
                }
                
                // The full body is logged only when the FullLog setting is on.
                if (PluginSettingsHelper.FullLog)
                    _logger.Info($"Response AssemblyCharts: [{response.StatusCode}]\n{responseString}");

                AssemblyChartResponse assemblyChartResponse;
                // Only JSON format errors are caught here; a literal JSON null deserializes to
                // null and is handled by the return below.
                try
                {
                    assemblyChartResponse = JsonSerializer.Deserialize<AssemblyChartResponse>(responseString, _jsonSerializerOptions);
                }
                catch (JsonException jsonEx)
                {
                    _logger.Error($"JSON deserialization error: {jsonEx.Message}");
                    return new List<PreparedChart>();
                }

                // Both a null response object and a null PreparedCharts collection collapse to an
                // empty list.
                return assemblyChartResponse?.PreparedCharts ?? new List<PreparedChart>();
            }
            catch (HttpRequestException e)
            {
                // Transport failures also raise a visible error message in the front UI, besides
                // the log entry.
                _logger.Error($"Error receiving AssemblyCharts: {e}");
                PluginContext.Operations.AddErrorMessage("Проверьте подключение к интернету. Не удалось отправить запрос.", SmartScannerPlugin.PluginName);
                return new List<PreparedChart>();
            }
            catch (Exception e)
            {
                // Any other exception is only logged; control passes through the finally to the
                // empty-list return at the end.
                _logger.Error(e.Message);
            }
            finally
            {
                // LogoutAsync catches all its own exceptions, so this finally cannot replace the
                // method's result with an error.
                await LogoutAsync().ConfigureAwait(false);
            }

            // Reached only after the generic catch above.
            return new List<PreparedChart>();
        }

        /// <summary>
        /// Получение списка блюд
        /// </summary>
        /// <returns></returns>
        public async Task<List<ProductResponse>> GetProductList()
        {
            // Same login, single GET, logout-in-finally cycle as GetAssemblyCharts, with the same
            // empty-list results on failure.
            try
            {
                if (!await AuthorizeAsync()) return new List<ProductResponse>();
                
                // Запрос блюда
                var requestUrl =
                    $"resto/api/v2/entities/products/list?includeDeleted=false&key={_authorizationKey}";
                
                _logger.Info($"Requesting URL: {requestUrl}");
                
                // The query passes includeDeleted=false and the session key.
                var response = await _httpClient.GetAsync(requestUrl)
                    .ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    var errorContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    _logger.Error($"API error ({response.StatusCode}): {errorContent}");
                    return new List<ProductResponse>();
                }

                var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (string.IsNullOrWhiteSpace(responseString))
                {
                    _logger.Error("AssemblyCharts API returned empty content.");
                    return new List<ProductResponse>();
                }
                
                // Unlike the chart request, only the status code is logged here, even with FullLog
                // on.
                if (PluginSettingsHelper.FullLog)
                    _logger.Info($"Response ProductList: [{response.StatusCode}]");

                List<ProductResponse> productResponse;
                try
                {
                    // The body is expected to be a top-level JSON array of products.
                    productResponse = JsonSerializer.Deserialize<List<ProductResponse>>(responseString, _jsonSerializerOptions);
                }
                catch (JsonException jsonEx)
                {
                    _logger.Error($"JSON deserialization error: {jsonEx.Message}");
                    return new List<ProductResponse>();
                }

                return productResponse ?? new List<ProductResponse>();
            }
            catch (HttpRequestException)
            {
                // The exception itself is not logged here, only this fixed message.
                _logger.Error("Error receiving product list");
                PluginContext.Operations.AddErrorMessage("Проверьте подключение к интернету. Не удалось отправить запрос.", SmartScannerPlugin.PluginName);
                return new List<ProductResponse>();
            }
            catch (Exception e)
            {
                _logger.Error(e.Message);
            }
            finally
            {
                // Runs on every exit path, including a failed login.
                await LogoutAsync();
            }

            return new List<ProductResponse>();
        }

        /// <summary>
        /// Logs in with the configured login and password passed as query parameters and stores the
        /// raw response body as the session key. Every failure is turned into a false result
        /// instead of an exception.
        /// </summary>
        private async Task<bool> AuthorizeAsync()
        {
            try
            {
                var response = await _httpClient
                    .GetAsync($"resto/api/auth?login={PluginSettingsHelper.LoginServerApi}&pass={PluginSettingsHelper.PasswordServerApi}")
                    .ConfigureAwait(false);

                // The logged URL masks the password with ***.
                if (PluginSettingsHelper.FullLog)
                {
                    _logger.Info(
                        $"AuthorizeAsync {_httpClient.BaseAddress}/resto/api/auth?login={PluginSettingsHelper.LoginServerApi}&pass=***");
                }

                var responseString = await response.Content.ReadAsStringAsync()
                    .ConfigureAwait(false);
                
                // On a non-success status the raw body is shown to the user, and the thrown
                // exception is caught by the generic handler below, which logs it and returns
                // false.
                if (!response.IsSuccessStatusCode)
                {
                    PluginContext.Operations.AddErrorMessage(responseString ?? "", SmartScannerPlugin.PluginName);
                    throw new Exception(
                        $"Unable to authorize\nResponseCode: '{response.StatusCode}'; Reason: {response.ReasonPhrase}; Content: {responseString}.");
                }

                // The key is the whole body taken verbatim, with no trimming or parsing.
                _authorizationKey = responseString;

                if (PluginSettingsHelper.FullLog)
                {
                    _logger.Info($"AuthorizeAsync token: {_authorizationKey}");
                }

                return true;
            }
            catch (HttpRequestException hEx) when (hEx.InnerException is WebException webEx)
            {
                _logger.Error($"Got exception in AuthorizeAsync. Check internet connection. Error: {webEx.Message}");
                return false;
            }
            catch (Exception e)
            {
                _logger.Error("Got exception in AuthorizeAsync", e);
                return false;
            }
        }

        /// <summary>
        /// Returns false without a request when no key has been obtained yet; otherwise sends the
        /// key to the logout endpoint and reports the outcome as a bool, logging instead of
        /// throwing.
        /// </summary>
        private async Task<bool> LogoutAsync()
        {
            try
            {
                if (string.IsNullOrEmpty(_authorizationKey))
                {
                    return false;
                }
                
                var response = await _httpClient.GetAsync($"resto/api/logout?key={_authorizationKey}")
                    .ConfigureAwait(false);

                if (PluginSettingsHelper.FullLog)
                {
                    _logger.Info($"LogoutAsync {_httpClient.BaseAddress}/resto/api/logout?key={_authorizationKey}");
                    _logger.Info($"LogoutAsync with token {_authorizationKey}");
                }

                // A failed logout is thrown only to reach the catch below, which logs it and
                // returns false.
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception(
                        $"Unable to logout\nResponseCode: '{response.StatusCode}'; Reason: {response.ReasonPhrase}.");
                }

                return true;
            }
            catch (Exception e)
            {
                _logger.Error("Got exception in LogoutAsync", e);
                return false;
            }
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
            // The new client is built before the old one is disposed, so an invalid address (new
            // Uri throws) or a null setting leaves the previous client in place.
            try
            {
                // Настройка базового адреса с обработкой завершающего слеша
                var baseAddress = PluginSettingsHelper.BaseAddressServerApi;
                // The slash matters for Uri resolution: a base ending in a segment without a slash
                // would have that segment replaced by the relative path, while with the slash the
                // relative path is appended after it.
                var correctedBaseAddress = baseAddress.EndsWith("/") ? baseAddress : $"{baseAddress}/";
                
                // Создание нового экземпляра HttpClient
                var newClient = new HttpClient
                {
                    BaseAddress = new Uri(correctedBaseAddress),
                    Timeout = TimeSpan.FromSeconds(30)
                };
                
                // Освобождение старого клиента
                _httpClient?.Dispose();
                
                // Назначение нового клиента
                _httpClient = newClient;

                // No authorization header is set on this client; authentication goes through the
                // key query parameter instead.
                _logger.Info($"HttpClient settings updated. Uri {correctedBaseAddress}. api_key ***");
                return true;
            }
            catch (Exception e)
            {
                _logger.Error($"[ConfigService] - {e.Message}", e);
                // Besides logging, the user is told where in the plugin menu to correct the
                // settings.
                PluginContext.Operations.AddErrorMessage($"{e.Message}\nДля устранения ошибки внесите корректные данные в: Дополнения -> {SmartScannerPlugin.PluginName} -> Настройки.", SmartScannerPlugin.PluginName);
                return false;
            }
        }

        /// <summary>
        /// Only releases the current client; no logout request is sent.
        /// </summary>
        public void Dispose()
        {
            _httpClient?.Dispose();
        }
    }
}
