/*
 * Sends requests to the loyalty service and turns the responses into typed results through
 * IHttpCallHelper. Both SendAsync overloads build a client from the cached login response and join
 * its base address with the given url. They send the request, log the exchange when full logging
 * is on, and pass the response to ProcessResponse. The login response is a static field, so all
 * instances share one token, which LoyaltyService sets and clears through SaveLoginResponse and
 * RemoveLoginResponse. Network failures and cancellations are logged and shown to the user, and
 * the call returns default instead of throwing.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Get.Front.BrataRex.Core;
using Get.Front.BrataRex.Data.Dto.HttpResponse;
using Get.Front.BrataRex.Data.Interfaces.Helpers;
using Get.Front.BrataRex.Data.Interfaces.Services;
using Get.Front.BrataRex.Exceptions;
using Get.Front.BrataRex.Extensions;
using Get.Front.BrataRex.Localization;
using Resto.Front.Api;

namespace Get.Front.BrataRex.Services
{
    sealed class HttpCallService : IHttpCallService
    {
        private readonly ILoggerService _log;
        private readonly IHttpCallHelper _httpCallHelper;
        private readonly ISettingsHelper _settingsHelper;

        /// <summary>
        /// A null value means no login is cached.
        /// </summary>
        private static LoginResponse _loginResponse;

        public HttpCallService(ILoggerService loggerService, ISettingsHelper settingsHelper, IHttpCallHelper httpCallHelper)
        {
            _log = loggerService;
            _settingsHelper = settingsHelper;
            _httpCallHelper = httpCallHelper;
        }

        #region Api call controller

        public async Task<TResult> SendAsync<TResult, TObjectToSerialize>(string url, HttpMethod httpMethod, string contentType, TObjectToSerialize objectToSerialize)
        {
            try
            {
                // A new client is built from the current login response on each call and disposed
                // afterwards, so a token saved or cleared takes effect on the next request.
                using (var client = _httpCallHelper.GetHttpClient(_loginResponse))
                {
                    var stringContent = _httpCallHelper.JsonFormat(objectToSerialize);

                    if(_settingsHelper.FullLog)
                    {
                        _log.Info("HttpCallService", $"Request [{httpMethod.Method}]: {url}");
                        _log.Info("HttpCallService", $"Request body: {stringContent}");
                    }

                    var request = new HttpRequestMessage
                    {
                        RequestUri = new Uri(client.BaseAddress + url),
                        Method = httpMethod,
                        Content = new StringContent(
                            stringContent,
                            System.Text.Encoding.UTF8,
                            contentType
                        )
                    };

                    // A null response becomes an HttpCallerException. The catch below does not
                    // match that type, so the exception reaches the caller.
                    var responseMessage = await client.SendAsync(request).ConfigureAwait(false)
                        ?? throw new HttpCallerException("SendAsync<TResult, TObjectToSerialize> returned null. With url: " + url);
                    
                    // The body is read here only for the log. ProcessResponse receives the whole
                    // response message.
                    var content = await responseMessage.Content.ReadAsStringAsync();

                    if (_settingsHelper.FullLog)
                    {
                        _log.Info("HttpCallService", $"Response: {content}");
                    }

                    return await _httpCallHelper.ProcessResponse<TResult>(responseMessage).ConfigureAwait(false);
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is OperationCanceledException)
            {
                _log.Error(ex);
                PluginContext.Operations.AddErrorMessage(string.Format(UIResources.ErrorReceivingDataFromServiceCheckConnectionAndSettings, CoreData.LoyaltyServiceName),
                    CoreData.InstanceFullName);
                return default;
            }
        }

        /// <summary>
        /// This form-encoded overload carries the login call from LoyaltyService.Authorization. The
        /// body holds the username and password, so it is logged as hidden, and only the status
        /// code of the response is logged.
        /// </summary>
        public async Task<TResult> SendAsync<TResult>(string url, HttpMethod httpMethod, FormUrlEncodedContent formUrlEncodedContent)
        {
            try
            {
                using (var client = _httpCallHelper.GetHttpClient(_loginResponse))
                {
                    if (_settingsHelper.FullLog)
                    {
                        _log.Info("HttpCallService", $"Request [{httpMethod.Method}]: {url}");
                        _log.Info("HttpCallService", "Request body: [hidden]");
                    }

                    var request = new HttpRequestMessage
                    {
                        RequestUri = new Uri(client.BaseAddress + url),
                        Method = httpMethod,
                        Content = formUrlEncodedContent
                    };

                    var responseMessage = await client.SendAsync(request).ConfigureAwait(false)
                     ?? throw new HttpCallerException("SendAsync<TResult, TObjectToSerialize> returned null. With url: " + url);

                    var content = await responseMessage.Content.ReadAsStringAsync();

                    if (_settingsHelper.FullLog)
                    {
                        _log.Info("HttpCallService", $"Response: {(int)responseMessage.StatusCode}");
                    }
                    
                    return await _httpCallHelper.ProcessResponse<TResult>(responseMessage).ConfigureAwait(false);
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is OperationCanceledException)
            {
                _log.Error(ex);
                // The outcome matches the JSON overload's handler, but the message text is fixed
                // here instead of coming from UIResources.
                PluginContext.Operations.AddErrorMessage("Не удалось получить ответ от сервиса лояльности " + CoreData.LoyaltyServiceName + ". Проверьте подключение к интернету и корректность введенных данных в настройках плагина.",
                    CoreData.InstanceFullName);
                return default;
            }
        }

        #endregion

        public bool AuthorizeCompleted()
        {
            // Returns true only when a login response is cached and its access token is non-empty.
            return _loginResponse != null && !string.IsNullOrEmpty(_loginResponse.AccessToken);
        }

        public void SaveLoginResponse(LoginResponse loginResponse)
        {
            _loginResponse = loginResponse;
        }

        public void RemoveLoginResponse()
        {
            _loginResponse = null;
        }
    }
}
