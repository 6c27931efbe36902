/*
 * Blocking wrappers over the loyalty service endpoints. Each data call first logs in with the
 * stored username and password when no token is cached. It then waits synchronously on
 * HttpCallService.SendAsync. Authorization drops the cached token, posts the credentials as form
 * data and stores whatever comes back.
 */
using System.Net.Http;
using Get.Front.BrataRex.Core;
using Get.Front.BrataRex.Data.Dto.HttpRequest;
using Get.Front.BrataRex.Data.Dto.HttpResponse;
using Get.Front.BrataRex.Data.Interfaces.Helpers;
using Get.Front.BrataRex.Data.Interfaces.Services;
using Get.Front.BrataRex.Extensions;
using Resto.Front.Api;

namespace Get.Front.BrataRex.Services
{
    class LoyaltyService : ILoyaltyService
    {
        private readonly IHttpCallService _httpCallService;
        private readonly ISettingsHelper _settingsHelper;

        public LoyaltyService
        (
            IHttpCallService httpCallService,
            ISettingsHelper settingsHelper
        )
        {
            _httpCallService = httpCallService;
            _settingsHelper = settingsHelper;
        }

        public LoginResponse Authorization(LoginRequest request)
        {
            var requestContent = new FormUrlEncodedContent(
                new System.Collections.Generic.Dictionary<string, string>
                {
                    { "username", request.Username },
                    { "password", request.Password }
                });

            // Clearing first means the login request itself is built without an earlier token.
            _httpCallService.RemoveLoginResponse();
            var result = _httpCallService.SendAsync<LoginResponse>("/login", HttpMethod.Post, requestContent)
                .ConfigureAwait(false)
                .GetAwaiter()
                .GetResult();

            // A null result is stored too, so AuthorizeCompleted stays false and the next data
            // call tries to log in again.
            _httpCallService.SaveLoginResponse(result);

            return result;
        }

        public GetLoyaltyResponse GetLoyalty(GetLoyaltyRequest request)
        {
            // The result of this login is not checked. If it fails, the request below is sent with
            // no cached login.
            if (!_httpCallService.AuthorizeCompleted())
            {
                Authorization(new LoginRequest
                {
                    Username = _settingsHelper.Username,
                    Password = _settingsHelper.Password
                });
            }

            return _httpCallService.SendAsync<GetLoyaltyResponse, GetLoyaltyRequest>("/get_loaylity", HttpMethod.Get, "application/json", request)
                .ConfigureAwait(false)
                .GetAwaiter()
                .GetResult();
        }

        public bool SetLoaylity(SetLoaylityRequest request, bool isRefund)
        {
            if (!_httpCallService.AuthorizeCompleted())
            {
                Authorization(new LoginRequest
                {
                    Username = _settingsHelper.Username,
                    Password = _settingsHelper.Password
                });
            }

            // Without a refund the bonus string gets a leading minus, so "50" is sent as "-50";
            // with a refund it is sent unchanged. The caller's request object is changed in place.
            request.Bonuses = isRefund == false ? "-" + request.Bonuses : request.Bonuses;

            var result = _httpCallService.SendAsync<SetLoaylityResponse, SetLoaylityRequest>("/set_loaylity", HttpMethod.Put, "application/json", request)
                .ConfigureAwait(false)
                .GetAwaiter()
                .GetResult();

            // Success means only that a response object was produced. A transport failure, which
            // yields null, gives false.
            return result != null;
        }

        public bool AddLastOrderMag(AddLastOrderMagRequest request)
        {
            if (!_httpCallService.AuthorizeCompleted())
            {
                Authorization(new LoginRequest
                {
                    Username = _settingsHelper.Username,
                    Password = _settingsHelper.Password
                });
            }

            var result = _httpCallService.SendAsync<AddLastOrderMagResponse, AddLastOrderMagRequest>("/add_last_order_mag", HttpMethod.Post, "application/json", request)
                .ConfigureAwait(false)
                .GetAwaiter()
                .GetResult();

            // This has the same rule as SetLoaylity: a non-null response counts as success.
            return result != null;
        }
    }
}
