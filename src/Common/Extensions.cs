/*
 * Extension methods that register the data sanitization plugin's services into a dependency
 * injection collection, plus a lazily built configuration read from endPoints.json. The Add
 * methods only record registrations and each returns the same collection so calls can be chained.
 * UseUrlRegistry runs afterwards on the built provider: it resolves the encryption service, URL
 * registry and key provider that AddSatdRestInterface registers, then decrypts the configured
 * parameters URL into the registry. GetApiName strips a trailing Api suffix from handler names.
 */
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DownloadManager;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.MessageRouter;
using Torritix.SupportAssist.Client.MessageRouter.Handler;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Blancco;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.DataStore;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.DCC;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Flow;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Flow.Api;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Blancco;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Common;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.DataStore;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.DCC;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Flow;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Rest;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Utility;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Rest;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Utility;
using Torritix.SupportAssist.Client.Rest;
using Torritix.SupportAssist.Client.RestFramework;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.SystemInformation.RDP;
using Torritix.SupportAssist.Client.Utilities;
using Torritix.SupportAssist.Client.Utilities.Contracts;
using Torritix.SupportAssist.Client.Utilities.KeyCodeConverters;
using Torritix.SupportAssist.Client.WebServiceInfrastructure.Enum;
using Torritix.SupportAssist.Client.WebServiceInfrastructure.Factory;
using Discovery.DCF.Interfaces;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using IConfigurationBuilder = Microsoft.Extensions.Configuration.IConfigurationBuilder;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Common
{
    /// <summary>
    /// Contains extensions required for the Data Sanitization plugin
    /// </summary>
    internal static class Extensions
    {
        /// <summary>
        /// IConfigurationRoot instance for this plugin
        /// </summary>
        private static IConfigurationRoot? _configuration;

        /// <summary>
        /// IConfigurationRoot instance for this plugin
        /// </summary>
        public static IConfigurationRoot? Configuration
        {
            // The root is built on first read and stored in _configuration, so reads made after it
            // is set return that cached instance instead of loading endPoints.json again.
            get
            {
                if (_configuration == null)
                {
                    ConfigurationBuilder builder = new ConfigurationBuilder();
                    // AddJsonFile without the optional flag makes Build throw when endPoints.json
                    // cannot be found, and because no base path is set here the file is looked up
                    // against the builder's default base path.
                    _configuration = builder.AddJsonFile("endPoints.json").Build();
                }
                return _configuration;
            }
        }

        /// <summary>
        /// Shared logger for the Debug messages written by the registration methods in this class.
        /// </summary>
        private static readonly ILogger logger = LogManager.GetLogger(typeof(Extensions));

        /// <summary>
        /// Adds the flow manager, flow factory and API handlers
        /// </summary>
        /// <param name="services">IServiceCollection instance</param>
        /// <returns>IServiceCollection instance</returns>
        internal static IServiceCollection AddFlowManager(this IServiceCollection services)
        {
            // Initializes the message router for a single client source, DdacPlugin, using this
            // collection, before the flow manager, flow factory and handlers are registered.
            MessageRouterContainer.InitializeMessageRouter(services as ServiceCollection, new List<EClientSource> { EClientSource.DdacPlugin });
            services.AddSingleton<Diagnostics.IFlowManager, Diagnostics.FlowManager>();
            services.AddSingleton<IFlowFactory,FlowFactory>();
            // Nine handlers share the IBaseHandler service type, so resolving
            // IEnumerable<IBaseHandler> yields all of them in this registration order, while
            // resolving a single IBaseHandler returns only the last one, UploadApi.
            services.AddSingleton<IBaseHandler, CabDownloadApi>();
            services.AddSingleton<IBaseHandler, DccApi>();
            services.AddSingleton<IBaseHandler, PreinstallerApi>();
            services.AddSingleton<IBaseHandler, SiteConfigurationApi>();
            services.AddSingleton<IBaseHandler, SanitizationParametersApi>();
            services.AddSingleton<IBaseHandler, DdacNotificationApi>();
            services.AddSingleton<IBaseHandler, ValidationApi>();
            services.AddSingleton<IBaseHandler, NetworkStatusApi>();
            services.AddSingleton<IBaseHandler, UploadApi>();

            return services;
        }

        /// <summary>
        /// Adds Service Window Launcher to service collection
        /// </summary>
        /// <param name="services">IServiceCollection instance</param>
        /// <returns>IServiceCollection services</returns>
        internal static IServiceCollection AddServiceWindowLauncher(this IServiceCollection services)
        {
            //Utilities
            services.AddSingleton<IDllImports, DllImports>();
            // Registered as singletons, so every resolution from the same root provider shares one
            // launcher and one RDP session utility.
            services.AddSingleton<IServiceWindowLauncher, ServiceWindowLauncher>();
            services.AddSingleton<IRdpSessionUtility, RdpSessionUtility>();
            return services;
        }

        /// <summary>
        /// Add utilities
        /// </summary>
        /// <param name="services">service collection</param>
        /// <returns>service collection</returns>
        internal static IServiceCollection AddUtilities(this IServiceCollection services)
        {
            // Every utility here is a singleton, and IVcInstallationUtility is bound to
            // Vc2022InstallationUtility.
            services.AddSingleton<ICertificateUtility, CertificateUtility>();
            services.AddSingleton<ICertificateUtilityExtn, CertificateUtilityExtn>();
            services.AddSingleton<ITimerUtility, TimerUtility>();
            services.AddSingleton<IDdacFileUtility, DdacFileUtility>();
            services.AddSingleton<IDdacRegistryUtility,DdacRegistryUtility>();
            services.AddSingleton<ISchedulerUtility, DdacSchedulerUtility>();
            services.AddSingleton<IDdacNotificationUtility, DdacNotificationUtility>();
            services.AddSingleton<ICabUtility, CabUtility>();
            services.AddSingleton<IVcInstallationUtility, Vc2022InstallationUtility>();
            services.AddSingleton<IPackageDownloadUtility, PackageDownloadUtility>();
            services.AddSingleton<IDdacProcessUtility, DdacProcessUtility>();
            services.AddSingleton<IDdacSystemUtility, DdacSystemUtility>();
            services.AddSingleton<IDdacUtilityManager, UtilityManager>();
            services.AddSingleton<IDdacTerminateUtility, DdacTerminateUtility>();
            services.AddSingleton<INetworkUtility, NetworkUtility>();
            return services;
        }

        /// <summary>
        /// Adds common services
        /// </summary>
        /// <param name="services">IServiceCollection instance</param>
        /// <returns>IServiceCollection services</returns>
        internal static IServiceCollection AddCommon(this IServiceCollection services)
        {
            services.AddSingleton<IPluginResolver, PluginResolver>();
            services.AddSingleton<ISanitizationStatusNotifier, SanitizationStatusNotifier>();
            // Plain AddSingleton appends even when a registration already exists, while
            // AddSatdRestInterface registers the same pair with TryAddSingleton; if AddCommon runs
            // first the TryAdd is skipped and one descriptor exists, otherwise two exist and
            // single resolution uses the last.
            services.AddSingleton<IEncryptionDecryption, EncryptionDecryption>();
            services.AddSingleton<ISanitizationDataAccess, SanitizationDataAccess>();
            services.AddSingleton<IPipeServerFactory, PipeServerFactory>();
            services.AddSingleton<INetworkConnectionChecker, NetworkConnectionChecker>();
            services.AddSingleton<IAesGcmEncryptionDecryption, AesGcmEncryptionDecryption>();
            return services;
        }

        /// <summary>
        /// Adds Satd Rest Interface dependencies
        /// </summary>
        /// <param name="services">IServiceCollection instance</param>
        /// <returns>IServiceCollection services</returns>
        internal static IServiceCollection AddSatdRestInterface(this IServiceCollection services)
        {
            logger.Debug("Adding SATD rest interface.");
            // TryAddSingleton leaves any existing registration for the service type in place, so
            // these lines only fill gaps left by earlier registration calls.
            services.TryAddSingleton<IDdacUrlRegistry, DdacUrlRegistry>();
            // The KeyCodeConverter object is created at registration time even when an
            // IKeyCodeConverter is already registered and this one is then discarded; when it is
            // kept, that one object is served for every resolution.
            services.TryAddSingleton<IKeyCodeConverter>(new KeyCodeConverter());
            services.TryAddSingleton<IDdacKeyProvider, DdacKeyProvider>();
            services.TryAddSingleton<IEncryptionDecryption, EncryptionDecryption>();
            services.TryAddSingleton<IDdacSatdRestInterface, DdacSatdRestInterface>();
            // The REST client is added unconditionally, unlike the TryAdd registrations above it.
            services.AddRestClient();
            return services;
        }

        /// <summary>
        /// Adds download manager dependencies
        /// </summary>
        /// <param name="services">IServiceCollection instance</param>
        /// <returns>IServiceCollection services</returns>
        internal static IServiceCollection AddDownloadManager(this IServiceCollection services)
        {
            logger.Debug("Adding Download Manager.");
            // Added only if no IHttpClientFactoryExtn is registered yet, and before the download
            // manager library adds its own services.
            services.TryAddSingleton<IHttpClientFactoryExtn, HttpClientFactoryExtn>();
            // Called by its full static name because writing services.AddDownloadManager() here
            // would bind to this class's method of the same name and recurse.
            Torritix.SupportAssist.Client.DownloadManager.Extensions.AddDownloadManager(services);
            return services;
        }

        /// <summary>
        /// Registers Blancco Dependencies
        /// </summary>
        /// <param name="services"> IServiceCollection instance</param>
        /// <returns>IServiceCollection instance</returns>
        internal static IServiceCollection AddBlanccoPreInstaller(this IServiceCollection services)
        {
            logger.Debug("Registering Blancco Dependencies.");
            services.AddSingleton<IDccManager, DccManager>();
            services.AddSingleton<ISanitizationPreinstallerAgent, BlanccoPresinstallerAgent>();
            return services;
        }

        /// <summary>
        /// Used to add restful service and fields
        /// </summary>
        /// <param name="serviceProvider">IServiceProvider instance</param>
        /// <returns>IServiceProvider instance</returns>
        internal static IServiceProvider UseUrlRegistry(this IServiceProvider serviceProvider)
        {
            // GetRequiredService throws InvalidOperationException if any of these three services
            // is unregistered, so their registrations must be in the collection before the
            // provider is built.
            IEncryptionDecryption encryptionDecryption = serviceProvider.GetRequiredService<IEncryptionDecryption>();
            IDdacUrlRegistry urlRegistry = serviceProvider.GetRequiredService<IDdacUrlRegistry>();
            IDdacKeyProvider ddacKeyProvider = serviceProvider.GetRequiredService<IDdacKeyProvider>();

            // The setter exists on the concrete DdacUrlRegistry only; any other IDdacUrlRegistry
            // implementation is returned unchanged.
            if (urlRegistry is DdacUrlRegistry registry)
            {
                // Reading DdacParametersUrl goes through the Configuration property, which loads
                // endPoints.json on first use; the stored value is encrypted and is decrypted with
                // the access provider key before being assigned.
                registry.SanitizationParametersUrl = encryptionDecryption.DecryptString(Configuration["DdacParametersUrl"], ddacKeyProvider.GetAccessProviderKey());
            }

            // Returns the same provider so startup calls can be chained.
            return serviceProvider;
        }

        /// <summary>
        /// Method to get the API name after trimming "Api"
        /// </summary>
        /// <param name="methodName">Name of the APi method ex: ApplySettingsApi</param>
        /// <returns>API name without the trailing "Api"</returns>
        internal static string GetApiName(this string methodName)
        {
            // Null or empty input yields an empty string rather than throwing.
            if (string.IsNullOrEmpty(methodName))
                return string.Empty;
            else if(methodName.EndsWith("Api"))
            {
                // The EndsWith test above is case-sensitive, so only names ending exactly in Api
                // reach here; LastIndexOf then locates that final suffix, e.g. ApplySettingsApi
                // gives index 13 and returns ApplySettings, and a name equal to Api returns an
                // empty string.
                int index = methodName.LastIndexOf("Api", StringComparison.OrdinalIgnoreCase);
                return methodName.Substring(0, index);
            }
            else
            {
                // Names without the exact suffix, such as DccAPI, come back unchanged.
                return methodName;
            }
        }
    }
}
