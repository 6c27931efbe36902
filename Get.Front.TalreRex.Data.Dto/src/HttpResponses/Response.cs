/*
 * Generic envelope with a success flag, a message and a typed result.
 */
using Newtonsoft.Json;

namespace Get.Front.TalreRex.Data.Dto.HttpResponses
{
    public class Response<T> where T:class
    {
        [JsonProperty("Success")]
        public bool Success { get; set; }

        [JsonProperty("Message")]
        public string Message { get; set; }

        /// <summary>
        /// Result is left out of the JSON when it is null, and the class constraint lets it be
        /// null.
        /// </summary>
        [JsonProperty("Result", NullValueHandling = NullValueHandling.Ignore)]
        public T Result { get; set; }
    }
}
