/*
 * Builds the HTTP clients and handles the JSON replies used to talk to the loyalty service.
 * GetHttpClient prepares a client aimed at the configured base URL, with an authorization header
 * built from a login response's token type and token when one is given; request bodies are
 * serialized with JsonFormat, and ProcessResponse turns the reply into the expected type or, for
 * an unsuccessful status, shows the service's error message in the front and throws
 * HttpCallerException. No state is kept between calls beyond the injected logger and settings.
 */
using Get.Front.BrataRex.Core;
using Get.Front.BrataRex.Data.Dto.HttpResponse;
using Get.Front.BrataRex.Data.Interfaces.Helpers;
using Get.Front.BrataRex.Data.Interfaces.Services;
using Get.Front.BrataRex.Exceptions;
using Get.Front.BrataRex.Extensions;
using Get.Front.BrataRex.Localization;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

using Newtonsoft.Json;

using Resto.Front.Api;

namespace Get.Front.BrataRex.Helpers {
    internal class HttpCallHelper : IHttpCallHelper {
        private readonly ILoggerService _log;
        private readonly ISettingsHelper _settingsHelper;

        public HttpCallHelper(ILoggerService loggerService, ISettingsHelper settingsHelper) {
            _log = loggerService;
            _settingsHelper = settingsHelper;
        }

        /// <summary>
        /// Each call creates a new HttpClient with its own WinHttpHandler and a 30-second timeout;
        /// releasing it is left to the caller.
        /// </summary>
        public HttpClient GetHttpClient(LoginResponse loginResponse) {
            // An empty setting falls back to the default base URL.
            string baseUrl = string.IsNullOrEmpty(_settingsHelper.BaseUrl) ? CoreData.DefaultBaseUrl : _settingsHelper.BaseUrl;
            var lastSlashIndex = baseUrl.LastIndexOf("/");
            // One trailing slash is removed, so a value ending in "/api/" ends in "/api"; a value
            // ending in two slashes keeps one.
            baseUrl = baseUrl.EndsWith("/") ? baseUrl.Remove(lastSlashIndex) : baseUrl;
            // An invalid URL is reported in the log and on screen, and the default is used
            // instead.
            if (!Uri.TryCreate(baseUrl, UriKind.Absolute, out Uri uri)) {
                _log.Error($"Failed to get uri from string {baseUrl}. Will use default value: {CoreData.DefaultBaseUrl}");
                PluginContext.Operations.AddErrorMessage(
                    string.Format(UIResources.GetUriFromStringFailedWillUseDefaultValue, baseUrl, CoreData.DefaultBaseUrl),
                    CoreData.InstanceFullName,
                    null);
                Uri.TryCreate(CoreData.DefaultBaseUrl, UriKind.Absolute, out uri);
            }
            HttpClient instance = new HttpClient(new System.Net.Http.WinHttpHandler()) {
                BaseAddress = uri,
                Timeout = TimeSpan.FromSeconds(30),
            };
            // Without a login response no authorization header is set.
            instance.DefaultRequestHeaders.Authorization = loginResponse != null ? new AuthenticationHeaderValue(loginResponse.TokenType, loginResponse.AccessToken) : instance.DefaultRequestHeaders.Authorization;
            return instance;
        }

        /// <summary>
        /// Only 200, 201 and 202 count as success; any other code, including 204, takes the error
        /// path in ProcessResponse.
        /// </summary>
        public bool IsHttpStatusOk(HttpStatusCode code) {
            if (code == HttpStatusCode.OK
                || code == HttpStatusCode.Created
                || code == HttpStatusCode.Accepted) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reference loops are skipped; string values keep their escapes, so a quote or backslash
        /// in a value reaches the service unchanged.
        /// </summary>
        public string JsonFormat<T>(T data) {
            return JsonConvert.SerializeObject(data, new JsonSerializerSettings {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            });
        }

        /// <summary>
        /// The body is read as bytes before the status check because both the success and error
        /// paths need it; on failure the user sees the service's message first, then the exception
        /// carries status, reason and body to the caller.
        /// </summary>
        public async Task<TResult> ProcessResponse<TResult>(HttpResponseMessage responseMessage) {
            byte[] data = await responseMessage.Content.ReadAsByteArrayAsync().ConfigureAwait(continueOnCapturedContext: false);
            if (this.IsHttpStatusOk(responseMessage.StatusCode)) {
                return this.DeserializeBytes<TResult>(data);
            }

            HttpCallerException exception = this.GetErrorInfo<TResult>(data, responseMessage);
            PluginContext.Operations.AddErrorMessage(
                exception.ErrorResponse.Message,
                CoreData.InstanceFullName,
                null);

            throw exception;
        }

        /// <summary>
        /// Bytes are decoded as UTF-8 before Json.NET parses them; a body of "null" gives null for
        /// a reference type.
        /// </summary>
        private TResult DeserializeBytes<TResult>(byte[] bytes) {
            var text = Encoding.UTF8.GetString(bytes);
            return JsonConvert.DeserializeObject<TResult>(text);
        }

        /// <summary>
        /// If the body cannot be parsed as ErrorResponse, or parses to null so that reading Message
        /// throws, the catch builds a substitute ErrorResponse with a generic localized message, so
        /// the caller always gets an exception carrying a non-null ErrorResponse.
        /// </summary>
        private HttpCallerException GetErrorInfo<TResult>(byte[] bytes, HttpResponseMessage responseMessage) {
            try {
                ErrorResponse errorResponse = this.DeserializeBytes<ErrorResponse>(bytes);
                return new HttpCallerException(
                    $"Response message for {nameof(TResult)}: status code = {responseMessage.StatusCode}, reason = {responseMessage.ReasonPhrase}, responseContent = {Encoding.UTF8.GetString(bytes)}, bytesCount = {bytes.Length}, errorMessage = {errorResponse.Message}",
                    errorResponse);
            }
            catch (Exception ex) {
                return new HttpCallerException(
                        $"Response message for {nameof(TResult)}: status code = {responseMessage.StatusCode}, reason = {responseMessage.ReasonPhrase}, responseContent = {Encoding.UTF8.GetString(bytes)}, bytesCount = {bytes.Length}, exceptionMessage = {ex.Message}. Error while deserialize response content.",
                        new ErrorResponse { Message = UIResources.ErrorReadingOrReceivingDataFromService });
            }
        }
    }
}
