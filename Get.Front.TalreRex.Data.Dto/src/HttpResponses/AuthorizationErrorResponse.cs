/*
 * Error body of a token request, read from the snake_case error and error_description keys.
 */
using Newtonsoft.Json;

namespace Get.Front.TalreRex.Data.Dto.HttpResponses
{
    public class AuthorizationErrorResponse
    {
        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("error_description")]
        public string ErrorDescription { get; set; }
    }
}
