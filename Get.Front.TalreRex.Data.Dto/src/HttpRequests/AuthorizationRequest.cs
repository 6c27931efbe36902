/*
 * Credentials body sent to get a token.
 */
using Newtonsoft.Json;

namespace Get.Front.TalreRex.Data.Dto.HttpRequests
{
    public class AuthorizationRequest
    {
        [JsonProperty("username")]
        public string Username { get; set; }
        [JsonProperty("password")]
        public string Password { get; set; }
        /// <summary>
        /// This is get-only, so serializing always writes "password" and deserializing cannot
        /// change it.
        /// </summary>
        [JsonProperty("grant_type")]
        public string GrantType => "password";
    }
}
