/*
 * Common reply envelope. Under System.Text.Json its properties map to the JSON keys "ok", "error"
 * and "message".
 */
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Get.Plugin.SmartScanner.Dtos
{
    public class BaseResponse
    {
        #region Поля и свойства
        [JsonPropertyName("ok")]
        public bool Success { get; set; }

        [JsonPropertyName("error")]
        public string Error { get; set; }

        [JsonPropertyName("message")]
        public string Message { get; set; }
        #endregion
    }
}
