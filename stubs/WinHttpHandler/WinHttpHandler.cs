// Stand-in for System.Net.Http.WinHttpHandler (WinHTTP, a Windows component that Mono on Linux
// lacks): the download program only constructs it and hands it to an HttpClient, so it is the
// framework's HttpClientHandler under the WinHTTP name.
namespace System.Net.Http
{
    public class WinHttpHandler : HttpClientHandler
    {
    }
}
