// Stand-in for the agent's plug-in contracts: the interfaces of the agent's other plug-ins that the
// plug-in calls, the plug-in resolver, and the data sanitization contract the host calls.
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.Notification;
using Torritix.SupportAssist.Client.DomainModel.Sanitization;

namespace Torritix.SupportAssist.Client.AgentContracts
{
    /// <summary>
    /// Descriptor of a plug-in.
    /// </summary>
    public class AgentPluginInfo
    {
        /// <summary>Name.</summary>
        public string PluginName { get; set; }

        /// <summary>Id.</summary>
        public Guid PluginGuid { get; set; }

        /// <summary>Version.</summary>
        public string PluginVersion { get; set; }

        /// <summary>Description.</summary>
        public string PluginDescription { get; set; }

        /// <summary>API version.</summary>
        public string PluginApiVersion { get; set; }

        /// <summary>Whether the plug-in runs.</summary>
        public bool PluginEnabled { get; set; }
    }

    /// <summary>
    /// The data sanitization plug-in, as the agent calls it.
    /// </summary>
    public interface IDataSanitization
    {
        /// <summary>Raised when the sanitization status changes.</summary>
        event EventHandler<SanitizationStatusChangedEventArgs> OnStatusChanged;

        /// <summary>Gets the plug-in descriptor.</summary>
        AgentPluginInfo GetAgentPluginInfo();

        /// <summary>Starts the plug-in.</summary>
        void OnStartPlugin();

        /// <summary>Stops the plug-in.</summary>
        void OnStopPlugin();

        /// <summary>Gets the kind of service.</summary>
        Task<EServiceType> GetServiceTypeAsync();

        /// <summary>Receives an erase command.</summary>
        Task SanitizeAsync(SanitizationParameters sanitizationParameters);

        /// <summary>Receives a notification button.</summary>
        Task HandleNotificationActionAsync(ENotificationName notificationName, ESanitizationNotificationAction action);

        /// <summary>Receives a scheduled event.</summary>
        Task HandleSanitizationActionAsync(ESanitizationAction action);
    }

    /// <summary>
    /// The agent's central data store.
    /// </summary>
    public interface ICentralDataStore
    {
        /// <summary>Gets the install details.</summary>
        Task<InstallDetails> GetInstallDetailsAsync();

        /// <summary>Gets a site configuration value.</summary>
        Task<string> GetSiteConfigSettingValueAsync(ESiteConfigSettings setting);

        /// <summary>Gets the proxy settings.</summary>
        Task<Proxy> GetProxyAsync();

        /// <summary>Gets an application setting.</summary>
        Task<string> GetAppSettingsValueAsync(EAppSetting setting);
    }

    /// <summary>
    /// The site configuration plug-in.
    /// </summary>
    public interface ISiteConfigurationManager
    {
        /// <summary>Syncs the site configuration.</summary>
        Task<bool> SyncSiteConfigurationAsync();
    }

    /// <summary>
    /// The account plug-in.
    /// </summary>
    public interface IMyAccount
    {
        /// <summary>Gets the access token.</summary>
        Task<string> GetAccessTokenAsync();
    }

    /// <summary>
    /// The IoT plug-in.
    /// </summary>
    public interface IIotPlugin
    {
        /// <summary>Whether the IoT connection is established.</summary>
        Task<bool> GetIotConnectionStatusAsync();
    }

    /// <summary>
    /// The agent's scheduler.
    /// </summary>
    public interface IScheduler
    {
        /// <summary>Whether a job is registered under the name.</summary>
        Task<bool> IsScheduledCriteriaAvailableAsync(string name);

        /// <summary>Registers or updates a job; a null expiry never expires.</summary>
        Task RegisterOrUpdateAsync(SchedulerConfiguration configuration, string name, decimal? expiryHours = null);

        /// <summary>Removes a job.</summary>
        Task UnRegisterAsync(string name);
    }

    /// <summary>
    /// The agent's notification manager.
    /// </summary>
    public interface INotificationManager
    {
        /// <summary>Shows or queues a notification.</summary>
        Task<NotificationBehavior> ProcessNotificationAsync(ENotificationName name, string customData);

        /// <summary>Deletes a notification.</summary>
        Task DeleteNotificationAsync(ENotificationName name, string customData);

        /// <summary>Gets the state of a queued notification, or null when unknown.</summary>
        Task<WacNotificationModel> GetWacNotificationModelAsync(string queueId);
    }

    /// <summary>
    /// The agent's file upload plug-in.
    /// </summary>
    public interface IFileUpload
    {
        /// <summary>Uploads the collections.</summary>
        Task UploadCollectionsAsync(EUploadType uploadType);

        /// <summary>Uploads the click feed.</summary>
        Task UploadClickFeedAsync(EUploadType uploadType);
    }
}

namespace Torritix.SupportAssist.Client.ServiceRegistry
{
    /// <summary>
    /// Finds the agent's other plug-ins.
    /// </summary>
    public interface IPluginResolver
    {
        /// <summary>
        /// Gets the agent's plug-in that implements a type.
        /// </summary>
        /// <param name="agent">Agent.</param>
        /// <param name="type">Type the plug-in implements.</param>
        /// <param name="serviceType">Kind of service.</param>
        /// <returns>The plug-in, or null.</returns>
        object GetExternalPlugin(IAgent agent, Type type, EServiceType serviceType = EServiceType.Unknown);
    }

    /// <summary>
    /// Finds plug-ins among the agent's plug-ins.
    /// </summary>
    public class PluginResolver : IPluginResolver
    {
        /// <inheritdoc/>
        public object GetExternalPlugin(IAgent agent, Type type, EServiceType serviceType = EServiceType.Unknown)
        {
            return agent?.Plugins.FirstOrDefault(type.IsInstanceOfType);
        }
    }
}
