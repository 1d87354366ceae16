// Stand-in for ModernHttpClient.NativeMessageHandler and Xamarin.Android.Net.AndroidClientHandler: the
// platforms' native HTTP stacks; here real HttpClientHandlers (so the proxy set by HTTP_PROXY or
// HttpClient.DefaultProxy applies as for any handler).
using System.Net.Http;

namespace ModernHttpClient
{
    public class NativeMessageHandler : HttpClientHandler { }
}

namespace Xamarin.Android.Net
{
    // Imported by FileUpLoadUtility (under __ANDROID__); not constructed by the app.
    public class AndroidClientHandler : HttpClientHandler { }
}
