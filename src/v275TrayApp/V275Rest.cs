using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace v275TrayApp
{
    /// <summary>
    /// REST requests to the system server on this machine, at the port the service gives it.
    /// </summary>
    public class V275Rest
    {
        // One client for all requests, as in the service, with a short timeout so that a server
        // that doesn't answer shows as not running.
        private static readonly HttpClient _client = new HttpClient() { Timeout = TimeSpan.FromSeconds(2) };

        public void Connect(int enumeration, Action<HttpResponseMessage> callback)
        {
            Send(HttpMethod.Put, enumeration + "/connection/connect", callback);
        }

        public void Disconnect(int enumeration, Action<HttpResponseMessage> callback)
        {
            Send(HttpMethod.Put, enumeration + "/connection/disconnect", callback);
        }

        public void IsConnected(int enumeration, Action<HttpResponseMessage> callback)
        {
            Send(HttpMethod.Get, enumeration + "/connection", callback);
        }

        /// <summary>
        /// A request that fails gives a Service Unavailable response instead of an exception.
        /// </summary>
        public async Task<HttpResponseMessage> Send(HttpMethod method, string path)
        {
            string uri = String.Format("http://127.0.0.1:{0}/api/printinspection/{1}", V275App.SystemServerPort, path);
            try
            {
                return await _client.SendAsync(new HttpRequestMessage(method, uri));
            }
            catch (Exception e) when (e is HttpRequestException || e is OperationCanceledException)
            {
                return new HttpResponseMessage(HttpStatusCode.ServiceUnavailable);
            }
        }

        private async void Send(HttpMethod method, string path, Action<HttpResponseMessage> callback)
        {
            callback(await Send(method, path));
        }
    }
}
