// Stand-in for the agent's web libraries: the HTTP client factory, the download manager, the REST
// client and the API key provider. Downloads and REST calls are real HTTP through HttpClient.
using System.Net;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Torritix.SupportAssist.Client.Host;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.RestFramework;
using Torritix.SupportAssist.Client.WebServiceInfrastructure.Factory;

namespace Torritix.SupportAssist.Client.WebServiceInfrastructure
{
    /// <summary>
    /// Provides the host's keys: the access provider key and a gateway API key per build.
    /// </summary>
    public class EApiKeyProvider
    {
        /// <summary>Gets the access provider key.</summary>
        public string GetAccessProviderKey() => HostSettings.Current.AccessProviderKey;

        /// <summary>Gets the gateway API key of a build, empty when the build has none.</summary>
        public string GetSatdGatewayApiKey(string build)
        {
            return HostSettings.Current.GatewayApiKeys.GetValueOrDefault(build ?? string.Empty, string.Empty);
        }
    }
}

namespace Torritix.SupportAssist.Client.WebServiceInfrastructure.Factory
{
    /// <summary>
    /// Creates HTTP clients.
    /// </summary>
    public interface IHttpClientFactoryExtn
    {
        /// <summary>Creates a client that goes through the proxy, or direct when it is null.</summary>
        HttpClient CreateClient(IWebProxy proxy);
    }

    /// <summary>
    /// Creates HTTP clients.
    /// </summary>
    public class HttpClientFactoryExtn : IHttpClientFactoryExtn
    {
        /// <inheritdoc/>
        public HttpClient CreateClient(IWebProxy proxy)
        {
            return new HttpClient(new HttpClientHandler { Proxy = proxy, UseProxy = proxy != null });
        }
    }
}

namespace Torritix.SupportAssist.Client.DownloadManager
{
    /// <summary>
    /// Outcomes of a download.
    /// </summary>
    public enum EDownloadStatus
    {
        /// <summary>Unknown.</summary>
        Unknown,

        /// <summary>Downloaded.</summary>
        Success,

        /// <summary>Failed.</summary>
        Failed,

        /// <summary>Canceled.</summary>
        Canceled,

        /// <summary>Failed, as its readers name it.</summary>
        Failure = Failed
    }

    /// <summary>
    /// Base locations of downloads.
    /// </summary>
    public enum EBaseLocation
    {
        /// <summary>The URL is absolute.</summary>
        None
    }

    /// <summary>
    /// Progress of a download.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        /// <summary>Status.</summary>
        public EDownloadStatus Status { get; set; }

        /// <summary>Message.</summary>
        public string Message { get; set; }
    }

    /// <summary>
    /// Downloads files.
    /// </summary>
    public interface IDownloadManager
    {
        /// <summary>Raised when a download ends, whatever its outcome.</summary>
        event EventHandler<ProgressEventArgs> DownloadCompleted;

        /// <summary>Starts downloading a URL to a file in the background.</summary>
        void DownLoad(string url, EBaseLocation baseLocation, string targetFile, IWebProxy proxy, bool overwrite);

        /// <summary>Cancels the running download.</summary>
        void CancelDownload();
    }

    /// <summary>
    /// Downloads files with HttpClient.
    /// </summary>
    public class HttpDownloadManager(IHttpClientFactoryExtn httpClientFactory) : IDownloadManager
    {
        private static readonly ILogger _logger = LogManager.GetLogger(typeof(HttpDownloadManager));
        private CancellationTokenSource _cancellation = new();

        /// <inheritdoc/>
        public event EventHandler<ProgressEventArgs> DownloadCompleted;

        /// <inheritdoc/>
        public void DownLoad(string url, EBaseLocation baseLocation, string targetFile, IWebProxy proxy, bool overwrite)
        {
            _cancellation = new CancellationTokenSource();
            var token = _cancellation.Token;
            Task.Run(async () =>
            {
                var args = new ProgressEventArgs { Status = EDownloadStatus.Success };
                try
                {
                    _logger.Info($"Downloading {url}");
                    using var client = httpClientFactory.CreateClient(proxy);
                    using var response = await client.GetAsync(url, token);
                    response.EnsureSuccessStatusCode();
                    await using (var file = new FileStream(targetFile, overwrite ? FileMode.Create : FileMode.CreateNew))
                    {
                        await response.Content.CopyToAsync(file, token);
                    }
                }
                catch (OperationCanceledException)
                {
                    File.Delete(targetFile);
                    args = new ProgressEventArgs { Status = EDownloadStatus.Canceled, Message = "Canceled" };
                }
                catch (Exception ex)
                {
                    File.Delete(targetFile);
                    args = new ProgressEventArgs { Status = EDownloadStatus.Failed, Message = ex.Message };
                }

                DownloadCompleted?.Invoke(this, args);
            });
        }

        /// <inheritdoc/>
        public void CancelDownload()
        {
            _cancellation.Cancel();
        }
    }

    /// <summary>
    /// Registers the download manager.
    /// </summary>
    public static class Extensions
    {
        /// <summary>Registers the download manager.</summary>
        public static IServiceCollection AddDownloadManager(IServiceCollection services)
        {
            services.TryAddSingleton<IDownloadManager, HttpDownloadManager>();
            return services;
        }
    }
}

namespace Torritix.SupportAssist.Client.RestFramework
{
    /// <summary>
    /// HTTP verbs.
    /// </summary>
    public enum EHttpRestVerb
    {
        /// <summary>GET.</summary>
        Get,

        /// <summary>POST.</summary>
        Post
    }

    /// <summary>
    /// Answer of a REST call.
    /// </summary>
    public class DownloadResponse
    {
        /// <summary>Content.</summary>
        public string Content { get; set; }

        /// <summary>Response and content headers.</summary>
        public Dictionary<string, string> ResponseHeaders { get; set; }
    }

    /// <summary>
    /// Calls REST services.
    /// </summary>
    public interface IRestClient
    {
        /// <summary>
        /// Sends a request and answers its content and headers; a non-success status sets the error
        /// code.
        /// </summary>
        DownloadResponse PerformActionAndGetResponseString(string url, EHttpRestVerb verb, Dictionary<string, string> headers, string body, ref string errorCode);
    }

    /// <summary>
    /// Calls REST services with HttpClient, through the process's default proxy.
    /// </summary>
    public class RestClient(IHttpClientFactoryExtn httpClientFactory) : IRestClient
    {
        /// <inheritdoc/>
        public DownloadResponse PerformActionAndGetResponseString(string url, EHttpRestVerb verb, Dictionary<string, string> headers, string body, ref string errorCode)
        {
            using var client = httpClientFactory.CreateClient(WebRequest.DefaultWebProxy);
            using var request = new HttpRequestMessage(new HttpMethod(verb.ToString().ToUpperInvariant()), url);
            foreach (var header in headers)
            {
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }

            if (verb != EHttpRestVerb.Get)
            {
                request.Content = new StringContent(body ?? string.Empty);
            }

            using var response = client.Send(request);
            if (!response.IsSuccessStatusCode)
            {
                errorCode = ((int)response.StatusCode).ToString();
            }

            IEnumerable<KeyValuePair<string, IEnumerable<string>>> allHeaders = response.Headers.Concat(response.Content.Headers);
            return new DownloadResponse
            {
                Content = response.Content.ReadAsStringAsync().GetAwaiter().GetResult(),
                ResponseHeaders = allHeaders.ToDictionary(h => h.Key, h => string.Join(",", h.Value), StringComparer.OrdinalIgnoreCase)
            };
        }
    }
}

namespace Torritix.SupportAssist.Client.Rest
{
    /// <summary>
    /// Registers the REST client.
    /// </summary>
    public static class RestExtensions
    {
        /// <summary>Registers the REST client.</summary>
        public static IServiceCollection AddRestClient(this IServiceCollection services)
        {
            services.TryAddSingleton<IHttpClientFactoryExtn, HttpClientFactoryExtn>();
            services.TryAddSingleton<IRestClient, RestClient>();
            return services;
        }
    }
}
