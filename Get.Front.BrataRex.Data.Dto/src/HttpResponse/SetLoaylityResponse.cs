/*
 * Reply to a bonus application, holding a single message string.
 */
using Newtonsoft.Json;

namespace Get.Front.BrataRex.Data.Dto.HttpResponse
{
    public class SetLoaylityResponse
    {
        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
