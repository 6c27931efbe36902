/*
 * Keeps an authorization token through the save and remove calls, and sends requests either as a
 * serialized object of a given content type or as URL-encoded form content.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace Get.Front.TalreRex.Data.Interfaces.Services
{
    /// <summary>
    ///     Сервис HTTP.
    /// </summary>
    public interface IHttpCallService
    {
        bool AuthorizeCompleted();

        void RemoveAuthorizationToken();

        void SaveAuthorizationToken(string token);

        /// <summary>
        /// The result and the serialized body have separate type parameters.
        /// </summary>
        Task<TResult> SendAsync<TResult, TObjectToSerialize>(
            string url,
            HttpMethod httpMethod,
            string contentType,
            TObjectToSerialize objectToSerialize);

        Task<TResult> SendAsync<TResult>(
            string url,
            HttpMethod httpMethod,
            FormUrlEncodedContent formUrlEncodedContent);
    }
}
