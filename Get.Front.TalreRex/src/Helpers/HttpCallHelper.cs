/*
 * Builds HttpClient instances for the remote service and turns its responses into typed results or
 * exceptions. GetHttpClient takes the base address from settings, falls back to a default, and
 * attaches a bearer token. Callers send requests on that client and pass the HttpResponseMessage
 * to ProcessResponse. ProcessResponse reads the body once and deserializes it on a 200, 201 or 202
 * status. On any other status it checks the body for an authorization denial, then has
 * GetErrorInfo build the message of the exception it throws. JsonFormat produces request bodies
 * with Newtonsoft.Json.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Get.Front.TalreRex.Core;
using Get.Front.TalreRex.Data.Dto.HttpResponses;
using Get.Front.TalreRex.Data.Interfaces.Helpers;
using Get.Front.TalreRex.Data.Interfaces.Services;
using Get.Front.TalreRex.Exceptions;
using Get.Front.BrataRex.Localization;
using Newtonsoft.Json;
using Resto.Front.Api;

namespace Get.Front.TalreRex.Helpers
{
    internal class HttpCallHelper : IHttpCallHelper
    {
        private ILoggerService _log;
        private ISettingsHelper _settingsHelper;

        public HttpCallHelper(ILoggerService log, ISettingsHelper settingsHelper)
        {
            _log = log;
            _settingsHelper = settingsHelper;
        }

        public HttpClient GetHttpClient(string token)
        {
            // A null or empty setting falls back to the default base URL.
            var baseUrl = string.IsNullOrEmpty(_settingsHelper.BaseUrl) ? CoreData.DefaultBaseUrl : _settingsHelper.BaseUrl;
            var indexOfSlash = baseUrl.LastIndexOf("/");
            baseUrl = baseUrl.EndsWith("/") ? baseUrl.Remove(indexOfSlash) : baseUrl;
            // A setting that does not parse as an absolute URI is logged and shown to the user as
            // an error message, then replaced by the default.
            if (!Uri.TryCreate(baseUrl, UriKind.Absolute, out var apiRootUri))
            {
                _log.Error($"Failed to get uri from string {baseUrl}. Will use default value: {CoreData.DefaultBaseUrl}");
                PluginContext.Operations.AddErrorMessage(
                    string.Format(UIResources.GetUriFromStringFailedWillUseDefaultValue, baseUrl,
                        CoreData.DefaultBaseUrl), CoreData.InstanceFullName);
                Uri.TryCreate(CoreData.DefaultBaseUrl, UriKind.Absolute, out apiRootUri);
            }

            // Each call creates a new client, and a request that takes longer than 30 seconds
            // fails with a timeout.
            var httpClient = new HttpClient
            {
                BaseAddress = apiRootUri,
                Timeout = TimeSpan.FromSeconds(30),
            };

            // With a null or empty token the header keeps the fresh client's default, so no bearer
            // token is added.
            httpClient.DefaultRequestHeaders.Authorization =
                !string.IsNullOrEmpty(token) ? new AuthenticationHeaderValue("Bearer", token) : httpClient.DefaultRequestHeaders.Authorization;

            return httpClient;
        }

        /// <summary>
        /// Only 200, 201 and 202 count as success, so other 2xx codes such as 204 take the error
        /// path in ProcessResponse.
        /// </summary>
        public bool IsHttpStatusOk(HttpStatusCode code)
        {
            return code == HttpStatusCode.OK || code == HttpStatusCode.Accepted || code == HttpStatusCode.Created;
        }

        public string JsonFormat<T>(T data)
        {
            // Reference loops are skipped rather than throwing; escapes inside string values are
            // kept, so quotes, backslashes and newlines reach the service unchanged.
            return JsonConvert.SerializeObject(data,
                    new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
        }

        public async Task<TResult> ProcessResponse<TResult>(HttpResponseMessage responseMessage)
        {
            // The body is read before the status check because the success path and both error
            // paths all need it.
            var content = await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (IsHttpStatusOk(responseMessage.StatusCode))
            {
                // A body that does not parse as TResult throws from Newtonsoft here rather than
                // being wrapped in HttpCallerException.
                return Deserialize<TResult>(content);
            }
            // An authorization denial is recognized by text alone, ignoring case, and needs both
            // phrases anywhere in the body. This check runs before the generic error path.
            if (content.ToLower().Contains("authorization") && content.ToLower().Contains("has been denied"))
            {
                throw new HttpAuthorizationException(content);
            }
            // GetErrorInfo returns the exception instead of throwing it, so the only throw is
            // here.
            throw GetErrorInfo<TResult>(content, responseMessage);
        }
        private HttpCallerException GetErrorInfo<TResult>(string response, HttpResponseMessage responseMessage)
        {
            HttpCallerException httpCallerException;

            try
            {
                // A body that parses as an error response with a description yields that
                // description; otherwise a message is built from status, reason and raw body.
                if (TryGetErrorResponse(response, out var authorizationErrorResponse))
                {
                    httpCallerException = new HttpCallerException(authorizationErrorResponse.ErrorDescription);
                }
                else
                {
                    var deserializedResponse = Deserialize<Response<object>>(response);
                    var message = $"Response message for {typeof(TResult).Name}: status code = {responseMessage.StatusCode}, reason = {responseMessage.ReasonPhrase}, responseContent = {response}, errorMessage = {deserializedResponse.Message}";
                    httpCallerException = new HttpCallerException(message);
                }
            }
            catch (Exception e)
            {
                var message = $"Response message for {typeof(TResult).Name}: status code = {responseMessage.StatusCode}, reason = {responseMessage.ReasonPhrase}, responseContent = {response}, exceptionMessage = {e.Message}. Error while deserialize response content.";
                httpCallerException = new HttpCallerException(message);
            }
            return httpCallerException;
        }
        /// <summary>
        /// Parse errors are swallowed and reported as false, and so is a parsed object with an
        /// empty description. Either way GetErrorInfo falls through to its generic message.
        /// </summary>
        private bool TryGetErrorResponse(string response, out AuthorizationErrorResponse errorResponse)
        {
            try
            {
                errorResponse = Deserialize<AuthorizationErrorResponse>(response);
                return !string.IsNullOrEmpty(errorResponse?.ErrorDescription);
            }
            catch (Exception)
            {
                errorResponse = null;
                return false;
            }
        }
        private TResult Deserialize<TResult>(string response)
        {
            return JsonConvert.DeserializeObject<TResult>(response);
        }
    }
}
