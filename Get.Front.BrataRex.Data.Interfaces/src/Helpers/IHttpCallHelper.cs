using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Get.Front.BrataRex.Data.Dto.HttpResponse;

namespace Get.Front.BrataRex.Data.Interfaces.Helpers
{
    /// <summary>
    /// Builds the HTTP client and reads the loyalty service's answers.
    /// </summary>
    public interface IHttpCallHelper
    {
        /// <summary>
        /// A client for the configured address, authorized by the login response when there is one.
        /// </summary>
        HttpClient GetHttpClient(LoginResponse loginResponse);

        bool IsHttpStatusOk(HttpStatusCode code);

        string JsonFormat<T>(T data);

        /// <summary>
        /// Deserializes a successful answer; otherwise tells the error and throws it.
        /// </summary>
        Task<TResult> ProcessResponse<TResult>(HttpResponseMessage responseMessage);
    }
}
