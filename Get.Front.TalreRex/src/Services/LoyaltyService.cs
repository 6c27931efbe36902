using Get.Front.TalreRex.Data.Dto.HttpRequests;
using Get.Front.TalreRex.Data.Dto.HttpResponses;
using Get.Front.TalreRex.Data.Interfaces.Helpers;
using Get.Front.TalreRex.Data.Interfaces.Services;
using Get.Front.TalreRex.Exceptions;
using System.Collections.Generic;
using System.Net.Http;

namespace Get.Front.TalreRex.Services
{
    /// <summary>
    /// Wraps the loyalty HTTP API with sign-in on demand: every call signs in first when no token
    /// is held, and on an authorization failure with a token held from before drops the token and
    /// calls itself again once with the same arguments; a failure right after signing in goes to
    /// the caller. A network failure gives the caller null or false.
    /// </summary>
    internal class LoyaltyService : ILoyaltyService
    {
        private IHttpCallService _httpCallService;
        private readonly ISettingsHelper _settingsHelper;

        public LoyaltyService(IHttpCallService httpCallService,
                              ISettingsHelper settingsHelper)
        {
            _httpCallService = httpCallService;
            _settingsHelper = settingsHelper;
        }

        public AuthorizationResponse Authorization(AuthorizationRequest request)
        {
            var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "grant_type", request.GrantType},
                { "username", request.Username},
                { "password", request.Password },
            });

            // The old token is cleared before the token request so that request is not sent with
            // an expired bearer header.
            _httpCallService.RemoveAuthorizationToken();

            var response = _httpCallService.SendAsync<AuthorizationResponse>("/token", HttpMethod.Post, content).ConfigureAwait(false).GetAwaiter().GetResult();

            // The token is stored only when the request returns; if SendAsync throws or returns
            // null on a network failure, no token is saved and the next call signs in again.
            _httpCallService.SaveAuthorizationToken(response?.AccessToken);

            return response;
        }

        public bool ConsumerLoyalty(ConsumerLoyaltyRequest request, bool isRefund)
        {
            var authorized = _httpCallService.AuthorizeCompleted();
            try
            {
                if(authorized == false)
                {
                    Authorization(new AuthorizationRequest
                    {
                        Username = _settingsHelper.Username,
                        Password = _settingsHelper.Password,
                    });
                }

                // Sign rule for reward points: a spend is always sent as a negative value and a
                // refund as a positive one, whatever sign the caller passed, so 10 becomes -10 for
                // a spend and -10 becomes 10 for a refund. Zero is sent unchanged.
                if (isRefund && request.RewardValue < decimal.Zero  || !isRefund && request.RewardValue > decimal.Zero)
                {
                    // This changes the caller's request object, so a retry after re-authorization
                    // sees the value already flipped; the sign checks above leave it as it is
                    // then.
                    request.RewardValue *= decimal.MinusOne;
                }

                var result = _httpCallService
                    .SendAsync<Response<string>, ConsumerLoyaltyRequest>("/api/Sentinel/ConsumeRewards", HttpMethod.Post, "application/json", request)
                    .ConfigureAwait(false).GetAwaiter().GetResult();

                return result?.Success == true;
            }
            catch(HttpAuthorizationException) when (authorized)
            {
                _httpCallService.RemoveAuthorizationToken();
                // The retry starts without a token, so it signs in anew and is not retried again.
                return ConsumerLoyalty(request, isRefund);
            }
        }

        public bool ConsumerTopup(ConsumerTopupRequest request, bool isRefund)
        {
            var authorized = _httpCallService.AuthorizeCompleted();
            try
            {
                if (authorized == false)
                {
                    Authorization(new AuthorizationRequest
                    {
                        Username = _settingsHelper.Username,
                        Password = _settingsHelper.Password,
                    });
                }

                // Top-up uses the opposite sign rule from rewards: a spend is sent as a positive
                // amount and a refund as a negative one, so 25 becomes -25 for a refund.
                if (isRefund && request.TopupAmount > decimal.Zero || !isRefund && request.TopupAmount < decimal.Zero)
                {
                    request.TopupAmount *= decimal.MinusOne;
                }


                var result = _httpCallService
                    .SendAsync<Response<string>, ConsumerTopupRequest>("/api/Sentinel/ConsumeTopup", HttpMethod.Post, "application/json", request)
                    .ConfigureAwait(false).GetAwaiter().GetResult();

                return result?.Success == true;
            }
            catch (HttpAuthorizationException) when (authorized)
            {
                _httpCallService.RemoveAuthorizationToken();
                return ConsumerTopup(request, isRefund);
            }
        }

        public GetCustomerByMemberShipNumberResponse GetCustomerByMemberShipNumber(GetCustomerByMemberShipNumberRequest request)
        {
            var authorized = _httpCallService.AuthorizeCompleted();
            try
            {
                if (authorized == false)
                {
                    Authorization(new AuthorizationRequest
                    {
                        Username = _settingsHelper.Username,
                        Password = _settingsHelper.Password,
                    });
                }

                var result = _httpCallService
                                .SendAsync<Response<GetCustomerByMemberShipNumberResponse>, GetCustomerByMemberShipNumberRequest>("/api/Sentinel/GetCustomerRewardAndTopupBalanceByMembershipNo", HttpMethod.Post, "application/json", request)
                    .ConfigureAwait(false).GetAwaiter().GetResult();

                // Returns the payload without checking Success, so a failed lookup gives whatever
                // Result holds, possibly null; a network failure gives null.
                return result?.Result;
            }
            catch (HttpAuthorizationException) when (authorized)
            {
                _httpCallService.RemoveAuthorizationToken();
                return GetCustomerByMemberShipNumber(request);
            }
        }

        public List<GetCustomerResponse> GetCustomers(GetCustomersRequest request)
        {
            var authorized = _httpCallService.AuthorizeCompleted();
            try
            {
                if (authorized == false)
                {
                    Authorization(new AuthorizationRequest
                    {
                        Username = _settingsHelper.Username,
                        Password = _settingsHelper.Password,
                    });
                }

                var result = _httpCallService
                                .SendAsync<Response<List<GetCustomerResponse>>, GetCustomersRequest>("/api/Sentinel/GetCustomerSearchOneField", HttpMethod.Post, "application/json", request)
                    .ConfigureAwait(false).GetAwaiter().GetResult();

                return result?.Result;
            }
            catch (HttpAuthorizationException) when (authorized)
            {
                _httpCallService.RemoveAuthorizationToken();
                return GetCustomers(request);
            }
        }
    }
}
