using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Utility.Model;

namespace Utility
{
    public static class SoapClient
    {
        private static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// Posts the request's XML as SOAP 1.2 with its action and returns the response body. The
        /// environment variable UPDATE_SERVICE_URL, when set, replaces the request's address.
        /// </summary>
        public static string PostUrl(SoapRequestModel request)
        {
            var url = Environment.GetEnvironmentVariable("UPDATE_SERVICE_URL") ?? request.SoapUrl;
            var content = new StringContent(request.SoapXml, Encoding.UTF8, "application/soap+xml");
            content.Headers.ContentType.Parameters.Add(new NameValueHeaderValue("action", "\"" + request.SoapAction + "\""));
            using (var response = Client.PostAsync(url, content).GetAwaiter().GetResult())
            {
                response.EnsureSuccessStatusCode();
                return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            }
        }
    }
}
