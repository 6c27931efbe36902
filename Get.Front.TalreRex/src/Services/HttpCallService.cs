/*
 * Sends requests to the loyalty service and returns the parsed response, using an HttpClient that
 * the HTTP helper creates with the current JWT token. The token lives in a static field, so every
 * instance shares it: SaveAuthorizationToken sets it, RemoveAuthorizationToken clears it, and
 * AuthorizeCompleted reports whether it is non-empty. Both SendAsync overloads build the request
 * URI from the client's base address and log request and response text when full logging is on.
 * They leave status handling and deserialization to the helper's ProcessResponse. An
 * HttpRequestException is logged, shown to the user and turned into a default result; other
 * exceptions reach the caller.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Get.Front.TalreRex.Core;
using Get.Front.TalreRex.Data.Interfaces.Helpers;
using Get.Front.TalreRex.Data.Interfaces.Services;
using Get.Front.TalreRex.Exceptions;
using Get.Front.TalreRex.Extensions;
using Get.Front.BrataRex.Localization;
using Resto.Front.Api;

namespace Get.Front.TalreRex.Services
{
    /// <summary>
    ///     Сервис HTTP.
    /// </summary>
    internal class HttpCallService : IHttpCallService
    {
        /// <summary>
        ///     Поле для вызова сервиса логгирования.
        /// </summary>
        private readonly ILoggerService _log;

        /// <summary>
        ///     Вызываемый вспомогательный метод для настроек в HTTP.
        /// </summary>
        private readonly ISettingsHelper _settingsHelper;

        /// <summary>
        ///     Поле для вызываемого хелпера сервиса HTTP.
        /// </summary>
        private readonly IHttpCallHelper _httpCallHelper;

        /// <summary>
        ///     Private whole token.
        /// </summary>
        private static string _token;

        /// <summary>
        ///     ctor
        /// </summary>
        /// <param name="log">          Object <see cref="ILoggerService" />.</param>
        /// <param name="settingsHelper">Object <see cref="ISettingsHelper" />.</param>
        /// <param name="httpCallHelper">Object <see cref="IHttpCallHelper" />.</param>
        public HttpCallService(
            ILoggerService log,
            ISettingsHelper settingsHelper,
            IHttpCallHelper httpCallHelper)
        {
            _log            = log;
            _settingsHelper = settingsHelper;
            _httpCallHelper = httpCallHelper;
        }

        /// <summary>
        ///     Authorize completed.
        /// </summary>
        /// <returns>
        ///     Bool value.
        /// </returns>
        public bool AuthorizeCompleted()
        {
            // Only checks that some token text is stored; it does not examine expiry or validity.
            return !string.IsNullOrEmpty(_token);
        }

        /// <summary>
        ///     Remove authorization token.
        /// </summary>
        public void RemoveAuthorizationToken()
        {
            // The default of string is null, so AuthorizeCompleted returns false until a new token
            // is saved.
            _token = default;
        }

        /// <summary>
        ///     Save authorization JWT token.
        /// </summary>
        /// <param name="token">Token.</param>
        public void SaveAuthorizationToken(string token)
        {
            // Saving null or an empty string has the same effect as removing the token.
            _token = token;
        }

        /// <summary>
        ///     Отправка запроса по url.
        /// </summary>
        /// <param name="url">              URL запроса.</param>
        /// <param name="httpMethod">       Метод HTTP.</param>
        /// <param name="contentType">      Тип контента.</param>
        /// <param name="objectToSerialize">Объект для сериализации.</param>
        /// <typeparam name="TResult">              Тип возвращаемого значения.</typeparam>
        /// <typeparam name="TObjectToSerialize">   Тип объекта для сериализации.</typeparam>
        /// <returns>
        ///     <see cref="Task" />.
        /// </returns>
        public async Task<TResult> SendAsync<TResult, TObjectToSerialize>(
            string              url,
            HttpMethod          httpMethod,
            string              contentType,
            TObjectToSerialize  objectToSerialize)
        {
            try
            {
                // A new client is built for each request from the token value at this moment, and
                // the using declaration disposes it when the method leaves, including after an
                // exception.
                using var client = _httpCallHelper.GetHttpClient(_token);

                // Serialized once and reused, so the logged body is exactly the text that is sent.
                var requestBody = _httpCallHelper.JsonFormat(objectToSerialize);
                if (_settingsHelper.FullLog)
                {
                    _log.Info(nameof(HttpCallService), $"Request [{httpMethod.Method}]: {url}");
                    _log.Info(nameof(HttpCallService), $"Request body: {requestBody}");
                }

                // The URI is plain string concatenation with no separator added: a base address
                // ending in /api/ and the url orders give /api/orders, while a base without the
                // trailing slash would give /apiorders. If the result is not an absolute URI, the
                // Uri constructor throws an exception that the catch below does not handle.
                var requestMessage = new HttpRequestMessage
                {
                    RequestUri = new Uri(client.BaseAddress + url),
                    Method     = httpMethod,
                    Content    = new StringContent(
                                                   requestBody,
                                                   Encoding.UTF8,
                                                   contentType)
                };

                // A null response raises HttpCallerException, which is not an HttpRequestException
                // and so passes through the catch below.
                var responseMessage = await client.SendAsync(requestMessage).ConfigureAwait(false)
                                      ?? throw new HttpCallerException(
                                                                       "SendAsync<TResult, TObjectToSerialize>" +
                                                                       " returned null. With url: " + url);

                // The body is read here only for logging; ProcessResponse receives the response
                // message itself.
                var content = await responseMessage.Content.ReadAsStringAsync();
                if (_settingsHelper.FullLog)
                {
                    _log.Info(nameof(HttpCallService), $"Response: {content}");
                }

                // ConfigureAwait(false) lets the continuation run without returning to the
                // caller's synchronization context.
                return await _httpCallHelper.ProcessResponse<TResult>(responseMessage).ConfigureAwait(false);
            }
            catch (HttpRequestException e)
            {
                // Logged with an empty message; the user sees a localized connection error, and
                // callers receive default, which is null for reference types.
                _log.Error(e, string.Empty);
                PluginContext.Operations.AddErrorMessage(
                                                         string.Format(
                                                                       UIResources
                                                                           .ErrorReceivingDataFromServiceCheckConnectionAndSettings,
                                                                       UIResources
                                                                           .LoyaltyServiceName),
                                                         CoreData
                                                             .InstanceFullName);

                return default;
            }
        }

        /// <summary>
        ///     Отправка запроса по url.
        /// </summary>
        /// <param name="url"> URL запроса.</param>
        /// <param name="httpMethod">  Метод HTTP.</param>
        /// <param name="formUrlEncodedContent"> Набор пар кодированных форм.</param>
        /// <typeparam name="TResult"> Тип возвращаемого значения.</typeparam>
        /// <returns> <see cref="Task" />.</returns>
        public async Task<TResult> SendAsync<TResult>(
            string               url,
            HttpMethod           httpMethod,
            FormUrlEncodedContent formUrlEncodedContent)
        {
            try
            {
                using var client = _httpCallHelper.GetHttpClient(_token);

                // The form body is read synchronously and passed through JsonFormat only for
                // logging; nothing is read when full logging is off.
                if (_settingsHelper.FullLog)
                {
                    _log.Info(nameof(HttpCallService), $"Request [{httpMethod.Method}]: {url}");
                    _log.Info(
                              nameof(HttpCallService),
                              $"Request body: {_httpCallHelper.JsonFormat(formUrlEncodedContent.ReadAsStringAsync().Result)}");
                }

                // The form content is sent as given, with the content type it already carries.
                var requestMessage = new HttpRequestMessage
                {
                    RequestUri = new Uri(client.BaseAddress + url),
                    Method     = httpMethod,
                    Content = formUrlEncodedContent
                };

                // Same null handling as the other overload: the exception escapes the catch below.
                var responseMessage = await client.SendAsync(requestMessage).ConfigureAwait(false)
                                      ?? throw new HttpCallerException(
                                                                       "SendAsync<TResult, TObjectToSerialize>" +
                                                                       " returned null. With url: " + url);
                var content = await responseMessage.Content.ReadAsStringAsync();
                if (_settingsHelper.FullLog)
                {
                    _log.Info(nameof(HttpCallService), $"Response: {content}");
                }

                return await _httpCallHelper.ProcessResponse<TResult>(responseMessage).ConfigureAwait(false);
            }
            catch (HttpRequestException e)
            {
                _log.Error(e, string.Empty);
                // Uses a different localized text from the JSON overload, though both insert the
                // loyalty service name.
                PluginContext.Operations.AddErrorMessage(
                                                         string.Format(
                                                                       UIResources
                                                                           .ErrorRecivingResponseFromLoyaltyService,
                                                                       UIResources
                                                                           .LoyaltyServiceName),
                                                         CoreData
                                                             .InstanceFullName);

                return default;
            }
        }
    }
}
