using System.Net.Http;
using System.Threading.Tasks;
using Get.Front.BrataRex.Data.Dto.HttpResponse;

namespace Get.Front.BrataRex.Data.Interfaces.Services
{
    /// <summary>
    /// Sends requests to the loyalty service with the cached login response.
    /// </summary>
    public interface IHttpCallService
    {
        /// <summary>
        /// Sends the object as a body of the given content type; default when the service is unreachable.
        /// </summary>
        Task<TResult> SendAsync<TResult, TObjectToSerialize>(string url, HttpMethod httpMethod, string contentType, TObjectToSerialize objectToSerialize);

        /// <summary>
        /// Sends a form; default when the service is unreachable.
        /// </summary>
        Task<TResult> SendAsync<TResult>(string url, HttpMethod httpMethod, FormUrlEncodedContent formUrlEncodedContent);

        bool AuthorizeCompleted();

        void SaveLoginResponse(LoginResponse loginResponse);

        void RemoveLoginResponse();
    }
}
