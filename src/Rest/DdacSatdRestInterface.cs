/*
 * Fetches encrypted sanitization parameters by POSTing an empty body to the URL from
 * IDdacUrlRegistry. Before the call, the URL's domain must pass the certificate utility check.
 * GetRequestHeaders assembles an API key chosen by the install build, a bearer JWT from the
 * account plugin and a locale. On success the response body and two response headers are copied
 * into a SanitizationParametersResponse. Every failure, including exceptions, is logged and yields
 * the freshly constructed, unfilled response.
 */
using Torritix.Client.Framework.Interfaces;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Common;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Rest;
using Torritix.SupportAssist.Client.RestFramework;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.Utilities;
namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Rest
{
    public class DdacSatdRestInterface : IDdacSatdRestInterface
    {
        /// <summary>
        /// Agent object
        /// </summary>
        private readonly IAgent _agent;

        /// <summary>
        /// Plugin resolver
        /// </summary>
        private readonly IPluginResolver _pluginResolver;

        /// <summary>
        /// Certificate utility
        /// </summary>
        private readonly ICertificateUtility _certificateUtility;

        /// <summary>
        /// Ddac url registry
        /// </summary>
        private readonly IDdacUrlRegistry _urlRegistry;

        /// <summary>
        /// Rest Client object
        /// </summary>
        private readonly IRestClient _restClient;

        /// <summary>
        /// DDAC key provider
        /// </summary>
        private readonly IDdacKeyProvider _keyProvider;

        /// <summary>
        /// Logger object
        /// </summary>
        private readonly ILogger _logger = LogManager.GetLogger(typeof(DdacSatdRestInterface));

        /// <summary>
        /// Both plugins are resolved again on each property read, through the agent taken from
        /// DataSanitizationManager in the constructor.
        /// </summary>
        private ICentralDataStore CentralDataStore => _pluginResolver.GetExternalPlugin(_agent, typeof(ICentralDataStore), EServiceType.DCF) as ICentralDataStore;
        private IMyAccount MyAccount => _pluginResolver.GetExternalPlugin(_agent, typeof(IMyAccount), EServiceType.DCF) as IMyAccount;
        public DdacSatdRestInterface(IPluginResolver pluginResolver, ICertificateUtility certificateUtility, IDdacUrlRegistry urlRegistry, IRestClient restClient, IDdacKeyProvider keyProvider)
        {
            // The agent comes from DataSanitizationManager rather than the constructor arguments,
            // so it must be set before this type is built.
            _agent = DataSanitizationManager.Agent;
            _pluginResolver = pluginResolver;
            _certificateUtility = certificateUtility;
            _restClient = restClient;
            _urlRegistry = urlRegistry;
            _keyProvider = keyProvider;
        }

        public SanitizationParametersResponse GetSanitizationParameters()
        {
            SanitizationParametersResponse parametersResponse = new();
            try
            {
                _logger.Info(">> Get Sanitization Parameters.");
                // get Url from registry
                var url = _urlRegistry.SanitizationParametersUrl;
                // validate url domain
                if (!_certificateUtility.ValidateDomain(url))
                {
                    _logger.Error("Invalid Domain for fetching sanitization parameters.");
                    return parametersResponse;
                }

                var requestHeaders = GetRequestHeaders();

                // The apikey header is always added, even when empty, so fewer than two headers
                // means the JWT was missing and GetRequestHeaders stopped before Authorization and
                // language.
                if(requestHeaders.Count < 2)
                {
                    _logger.Error("Failed to get request headers.");
                    return parametersResponse;
                }

                string errorCode = string.Empty;
                // errorCode is filled by reference; the response is examined only after both a
                // null check and an empty error code.
                var response = _restClient.PerformActionAndGetResponseString(url, EHttpRestVerb.Post, requestHeaders, string.Empty, ref errorCode);

                if(response is null)
                {
                    _logger.Error("Failed to get response from the server.");
                    return parametersResponse;
                }

                if (!string.IsNullOrEmpty(errorCode))
                {
                    _logger.Error($"Error occurred while fetching the Sanitization Parameters. Error code : {errorCode}");
                    return parametersResponse;
                }
                // Fields are set only when there is body content and at least one response header;
                // otherwise the empty response is returned without an error log.
                if (!string.IsNullOrEmpty(response.Content))
                {
                    if (response.ResponseHeaders?.Count > 0)
                    {
                        parametersResponse.ParametersXmlCipher = response.Content;
                        // A missing header yields an empty string here, not null.
                        parametersResponse.SymmetricKeyCipher = ExtractHeaderFromResponse(response, "X-Symkey");
                        parametersResponse.SilentNotificationHeader = ExtractHeaderFromResponse(response, "X-Silent-Notification");
                        _logger.Info("<< Get Sanitization Parameters.");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception in GetSanitizationParameters - " + ex.Message);
            }

            return parametersResponse;
        }

        /// <summary>
        /// Order matters for the count check in GetSanitizationParameters: apikey first,
        /// Authorization second, language last. A missing JWT returns after the first entry.
        /// </summary>
        private Dictionary<string, string> GetRequestHeaders()
        {
            Dictionary<string, string> requestHeaders = new();

            // Get build to get api key
            string build = CentralDataStore.GetInstallDetailsAsync().GetAsyncResult().Build;
            // The key depends on the install build read from the central data store.
            string apiKey = _keyProvider.GetSatdGatewayApiKey(build);

            if (string.IsNullOrEmpty(apiKey))
            {
                _logger.Error("Failed to get a valid SATD Gateway key.");
            }
            requestHeaders.Add("apikey", apiKey);

            // get JWT Token
            string jwt = MyAccount.GetAccessTokenAsync().GetAsyncResult();

            if (string.IsNullOrEmpty(jwt))
            {
                _logger.Error("Failed to get a valid JWT.");
                return requestHeaders;
            }
            requestHeaders.Add("Authorization", $"Bearer {jwt}");

            // get language
            var languageCode = CentralDataStore.GetAppSettingsValueAsync(EAppSetting.Locale).GetAsyncResult();
            // An empty locale setting falls back to en-US, so a full header set always has three
            // entries.
            languageCode = string.IsNullOrEmpty(languageCode) ? "en-US" : languageCode;
            requestHeaders.Add("language", languageCode);

            return requestHeaders;
        }

        /// <summary>
        /// Extracts a specified header from the given HTTP response.
        /// </summary>
        /// <param name="response">The HTTP response containing headers.</param>
        /// <param name="headerName">The name of the header to extract.</param>
        /// <returns>
        /// The value of the specified header if it exists; otherwise, an empty string.</returns>
        private string ExtractHeaderFromResponse(DownloadResponse response, string headerName)
        {
            // ResponseHeaders must be non-null here; the caller only calls this after checking its
            // count.
            if (response.ResponseHeaders.TryGetValue(headerName, out string headerValue))
            {
                _logger.Debug($"{headerName} value received.");
                return headerValue;
            }
            return string.Empty;
        }
    }
}
