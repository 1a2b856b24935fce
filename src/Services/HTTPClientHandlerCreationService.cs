/*
 * Returns a new HttpClientHandler with its default settings, created afresh on each call.
 */
using System.Net.Http;

namespace IxnoTo.EltaNix.Services
{
    public class HTTPClientHandlerCreationService
    {
        public HttpClientHandler GetInsecureHandler()
        {
            return new HttpClientHandler();
        }
    }
}
