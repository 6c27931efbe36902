/*
 * Declares the HTTP helpers; here the client is built from a plain token string, and responses are
 * processed asynchronously into the requested result type.
 */
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Get.Front.TalreRex.Data.Interfaces.Helpers
{
    /// <summary>
    ///     Вспомогательные методы сервиса HTTP.
    /// </summary>
    public interface IHttpCallHelper
    {
        HttpClient GetHttpClient(string token);

        bool IsHttpStatusOk(HttpStatusCode code);

        string JsonFormat<T>(T data);

        Task<TResult> ProcessResponse<TResult>(HttpResponseMessage responseMessage);
    }
}
