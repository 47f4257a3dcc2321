// Stand-in for the Serilog.Sinks.Http package, which no registry serves here. It holds only what
// Calsaria.Logging calls: the IHttpClient interface and the WriteTo.Http extension, which batches
// the events of each period on Serilog's own batching and posts them as a JSON array through the
// given client to the URI.
using Microsoft.Extensions.Configuration;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Serilog.Sinks.Http
{
    public interface IHttpClient : IDisposable
    {
        void Configure(IConfiguration configuration);

        Task<HttpResponseMessage> PostAsync(string requestUri, Stream contentStream, CancellationToken cancellationToken);
    }

    public static class LoggerSinkConfigurationExtensions
    {
        /// <summary>
        /// Posts the events of each period as one JSON array. The queue is unbounded: a byte limit
        /// is not kept by this stand-in, and its only caller passes none.
        /// </summary>
        public static LoggerConfiguration Http(this LoggerSinkConfiguration sinkConfiguration, string requestUri,
            long? queueLimitBytes, IHttpClient httpClient, TimeSpan? period = null)
        {
            var options = new BatchingOptions { BufferingTimeLimit = period ?? TimeSpan.FromSeconds(2), QueueLimit = null };
            return sinkConfiguration.Sink(new HttpSink(requestUri, httpClient), options);
        }
    }

    internal class HttpSink : IBatchedLogEventSink, IDisposable
    {
        private readonly string _requestUri;
        private readonly IHttpClient _httpClient;
        private readonly JsonFormatter _formatter = new JsonFormatter(renderMessage: true);

        public HttpSink(string requestUri, IHttpClient httpClient)
        {
            _requestUri = requestUri;
            _httpClient = httpClient;
        }

        public async Task EmitBatchAsync(IReadOnlyCollection<LogEvent> batch)
        {
            var json = new StringWriter();
            json.Write('[');
            var first = true;
            foreach (var logEvent in batch)
            {
                if (!first)
                {
                    json.Write(',');
                }
                first = false;
                _formatter.Format(logEvent, json);
            }
            json.Write(']');

            using (var content = new MemoryStream(Encoding.UTF8.GetBytes(json.ToString())))
            using (var response = await _httpClient.PostAsync(_requestUri, content, CancellationToken.None))
            {
                // A failed post throws, so Serilog's batching keeps the batch and retries it.
                response.EnsureSuccessStatusCode();
            }
        }

        public Task OnEmptyBatchAsync() => Task.CompletedTask;

        public void Dispose() => _httpClient.Dispose();
    }
}
