/*
 * Error body that accepts either a "message" or a "detail" key.
 */
using Newtonsoft.Json;

namespace Get.Front.BrataRex.Data.Dto.HttpResponse
{
    public class ErrorResponse
    {
        private string _message;

        [JsonProperty("message")]
        public string Message
        {
            // If no message is set, Detail is returned instead, so {"detail":"x"} reads as Message
            // "x".
            get => _message ?? Detail;
            set => _message = value;
        }

        [JsonProperty("detail")]
        public string Detail { get; set; }
    }
}
