/*
 * Login body that sends the "username" and "password" keys as plain strings.
 */
using Newtonsoft.Json;

namespace Get.Front.BrataRex.Data.Dto.HttpRequest
{
    public class LoginRequest
    {
        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }
    }
}
