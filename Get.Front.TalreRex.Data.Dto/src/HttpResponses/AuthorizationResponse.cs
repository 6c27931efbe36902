/*
 * Token reply body that maps only its access_token key to AccessToken.
 */
using Newtonsoft.Json;

namespace Get.Front.TalreRex.Data.Dto.HttpResponses
{
    public class AuthorizationResponse
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }
    }
}
