/*
 * Reply to a batch order upload: a status string plus a list of errors.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Get.Front.BrataRex.Data.Dto.HttpResponse
{
    public class AddLastOrderMagResponse
    {
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("errors")]
        public List<OrderError> Errors { get; set; }        
    }

    /// <summary>
    /// Each error names the affected order only by its buyer's mobile number.
    /// </summary>
    public class OrderError
    {
        [JsonProperty("mobile")]
        public string Mobile { get; set; }
    }
}
