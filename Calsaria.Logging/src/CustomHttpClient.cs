/*
 * Implements the HTTP sink's client contract over one HttpClient that adds program-name and
 * machine-name headers to every request, so the receiving service can tell senders apart.
 * PostAsync wraps each batch stream as JSON content and posts it, and Dispose releases the
 * HttpClient.
 */
using Microsoft.Extensions.Configuration;
using Serilog.Sinks.Http;
using System;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Calsaria.Logging
{
    public class CustomHttpClient : Serilog.Sinks.Http.IHttpClient, IDisposable
    {
        private readonly HttpClient httpClient;

        public CustomHttpClient(string programName)
        {
            // The validation callback accepts a server certificate only when there are no policy
            // errors, so a name mismatch or an untrusted chain fails the request.
            var handler = new HttpClientHandler
            {
                ClientCertificateOptions = ClientCertificateOption.Manual,
                ServerCertificateCustomValidationCallback =
                    (httpRequestMessage, cert, certChain, policyErrors) =>
                    {
                        return policyErrors == SslPolicyErrors.None;
                    }
            };
            httpClient = new HttpClient(handler);
            httpClient.DefaultRequestHeaders.Add("X-program-name", programName);
            httpClient.DefaultRequestHeaders.Add("X-machine-name", Environment.MachineName);
        }

        public void Configure(IConfiguration configuration)
        {
        }

        public async Task<HttpResponseMessage> PostAsync(string requestUri, System.IO.Stream contentStream, CancellationToken cancellationToken)
        {
            // The await sits inside the using, so the content is disposed only after the post has
            // completed.
            using (var content = new StreamContent(contentStream))
            {
                content.Headers.Add("Content-Type", "application/json");
                await content.ReadAsStringAsync();
                return await httpClient.PostAsync(requestUri, content, cancellationToken).ConfigureAwait(false);
            }
        }

        public void Dispose()
        {
            httpClient?.Dispose();
        }
    }
}
