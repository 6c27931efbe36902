// Stand-in for System.Net.Http.WinHttpHandler (the NuGet package's handler over Windows' winhttp.dll): the same
// type name over Mono's own HttpClientHandler, which also sends the body of a GET request.
namespace System.Net.Http
{
    public class WinHttpHandler : DelegatingHandler
    {
        public WinHttpHandler() : base(new HttpClientHandler())
        {
        }
    }
}
