// Stand-in for the cloud gateway, on loopback. POST of the sanitization parameters URL, with the build's
// API key and the account's bearer token, answers the parameters XML AES-GCM encrypted, the AES key
// RSA-OAEP encrypted to the device's public key in X-Symkey, and X-Silent-Notification; a wrong key or
// token answers 401. GET of the package URL serves Ddac.cab.
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.SecurityHelper;

namespace Torritix.SupportAssist.Client.Host
{
    /// <summary>
    /// The gateway stand-in.
    /// </summary>
    public sealed class GatewayStandIn : IDisposable
    {
        /// <summary>
        /// The constructor registers a prefix for the parameters URL's scheme, host and port,
        /// starts the listener and hands requests to a background loop that answers them one at a
        /// time. A failure inside Answer is logged and becomes status 500, and each answered
        /// request is logged and closed. The loop ends when the listener stops listening or
        /// GetContextAsync throws, as it does once Dispose closes the listener.
        /// </summary>
        private static readonly ILogger _logger = LogManager.GetLogger(typeof(GatewayStandIn));
        private readonly HttpListener _listener = new();
        private readonly HostSettings _settings;
        private readonly Uri _parametersUrl;
        private readonly Uri _packageUrl;
        private readonly string _packageFile;
        private readonly string _parametersXml;
        private readonly string _devicePublicKey;

        /// <summary>
        /// Starts listening on the parameters URL's host and port.
        /// </summary>
        public GatewayStandIn(HostSettings settings, string parametersUrl, string packageFile, string parametersXml, string devicePublicKey)
        {
            _settings = settings;
            _parametersUrl = new Uri(parametersUrl);
            _packageUrl = new Uri(settings.SiteConfiguration["BaseUpdateUrl"]);
            _packageFile = packageFile;
            _parametersXml = parametersXml;
            _devicePublicKey = devicePublicKey;
            AcceptedToken = settings.AccessToken;
            _listener.Prefixes.Add(_parametersUrl.GetLeftPart(UriPartial.Authority) + "/");
            _listener.Start();
            Task.Run(ServeAsync);
        }

        /// <summary>The bearer token the gateway accepts.</summary>
        public string AcceptedToken { get; set; }

        /// <inheritdoc/>
        public void Dispose() => _listener.Close();

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                try
                {
                    Answer(context.Request, context.Response);
                }
                catch (Exception ex)
                {
                    _logger.Error($"Gateway error: {ex.Message}");
                    context.Response.StatusCode = 500;
                }

                _logger.Info($"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath} -> {context.Response.StatusCode}");
                context.Response.Close();
            }
        }

        private void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath;
            if (request.HttpMethod == "GET" && path == _packageUrl.AbsolutePath)
            {
                response.OutputStream.Write(File.ReadAllBytes(_packageFile));
                return;
            }

            if (request.HttpMethod != "POST" || path != _parametersUrl.AbsolutePath)
            {
                response.StatusCode = 404;
                return;
            }

            string apiKey = _settings.GatewayApiKeys.GetValueOrDefault(_settings.Build);
            if (string.IsNullOrEmpty(apiKey) || request.Headers["apikey"] != apiKey || request.Headers["Authorization"] != $"Bearer {AcceptedToken}")
            {
                response.StatusCode = 401;
                return;
            }

            string aesKey = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
            using var rsa = RSA.Create();
            rsa.FromXmlString(_devicePublicKey);
            response.Headers["X-Symkey"] = Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(aesKey), RSAEncryptionPadding.OaepSHA1));
            response.Headers["X-Silent-Notification"] = _settings.SilentNotification;
            response.OutputStream.Write(Encoding.UTF8.GetBytes(AesGcmEncryptionDecryption.Encrypt(_parametersXml, aesKey)));
        }
    }
}
