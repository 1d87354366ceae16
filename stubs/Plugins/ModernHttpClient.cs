// Stand-in for ModernHttpClient.NativeMessageHandler, the platform's native HTTP stack: here a real
// HttpClientHandler (so the proxy set by HTTP_PROXY or HttpClient.DefaultProxy applies).
using System.Net.Http;

namespace ModernHttpClient
{
    public class NativeMessageHandler : HttpClientHandler { }
}
