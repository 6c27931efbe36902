/*
 * Token reply from login, giving an access token, a refresh token and the token type.
 */
using Newtonsoft.Json;

namespace Get.Front.BrataRex.Data.Dto.HttpResponse
{
    public class LoginResponse
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }
    }
}
