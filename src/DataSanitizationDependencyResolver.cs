/*
 * Keeps one process-wide resolver instance and builds the plugin's service provider from a chain
 * of registration extensions. Instance and GetInstance both create that instance lazily under the
 * same lock, so either one may be used. Register must run before ServiceProvider is read, because
 * ServiceProvider stays null until then.
 */
using System;
using System.Runtime.Versioning;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Common;
using Microsoft.Extensions.DependencyInjection;


namespace Torritix.SupportAssist.Client.Plugin.DataSanitization
{
    /// <summary>
    /// Handles all dependency injection for Data Sanitization plugin
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class DataSanitizationDependencyResolver
    {
        /// <summary>
        /// Shared lock object that guards the lazy creation in both Instance and GetInstance.
        /// </summary>
        private static readonly object locker = new object();

        private static DataSanitizationDependencyResolver instance;

        public IServiceProvider ServiceProvider { get; private set; }

        public static DataSanitizationDependencyResolver Instance
        {
            get
            {
                lock (locker)
                {
                    if (instance == null)
                    {
                        instance = new DataSanitizationDependencyResolver();
                    }

                    return instance;
                }
            }
        }

        private DataSanitizationDependencyResolver()
        {
        }

        public static DataSanitizationDependencyResolver GetInstance()
        {
            lock (locker)
            {
                if (instance == null)
                {
                    instance = new DataSanitizationDependencyResolver();
                }

                return instance;
            }
        }

        /// <summary>
        /// Adds all required dependent dlls to service collection
        /// </summary>
        /// <param name="services">Service collection</param>
        /// <returns>IServiceProvider instance.</returns>
        internal IServiceProvider Register(IServiceCollection services)
        {
            // Only the first call builds a provider; later calls return that provider and ignore
            // the services argument, so registrations made on a later collection never take
            // effect.
            if (ServiceProvider != null)
            {
                return ServiceProvider;
            }

            services.AddServiceWindowLauncher();
            services.AddUtilities();
            services.AddFlowManager();
            services.AddDownloadManager();
            services.AddCommon();
            services.AddSatdRestInterface();
            services.AddBlanccoPreInstaller();
            // UseUrlRegistry is applied to the finished provider, so it can only come after
            // BuildServiceProvider.
            ServiceProvider = services.BuildServiceProvider();
            ServiceProvider.UseUrlRegistry();
            return ServiceProvider;
        }
    }
}
