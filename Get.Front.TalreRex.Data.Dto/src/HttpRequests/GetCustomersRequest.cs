/*
 * Request body holding one search string under the SearchText key.
 */
using Newtonsoft.Json;

namespace Get.Front.TalreRex.Data.Dto.HttpRequests
{
    public class GetCustomersRequest
    {
        [JsonProperty("SearchText")]
        public string SearchText { get; set; }
    }
}
