// Stand-ins for the agent and its other plug-ins: central data store, site configuration sync, account,
// IoT link, scheduler, notification manager and file upload. They answer from the host settings, keep
// what they are given in memory and print each change; nothing here fires a scheduled job, shows a
// window or uploads anything.
using System.Collections.Concurrent;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.Notification;
using Torritix.SupportAssist.Client.Logger;

namespace Torritix.SupportAssist.Client.Host
{
    /// <summary>
    /// The agent: holds the plug-ins and passes raised events to the host.
    /// </summary>
    public class StandInAgent(IReadOnlyList<object> plugins) : IAgent
    {
        /// <summary>Raised for each event a plug-in raises.</summary>
        public event Action<string, EventManagerArgs> EventRaised;

        /// <summary>Names of the events raised so far.</summary>
        public ConcurrentQueue<string> RaisedEvents { get; } = new();

        /// <inheritdoc/>
        public IReadOnlyList<object> Plugins { get; } = plugins;

        /// <inheritdoc/>
        public void RaiseEvent(string eventName, object sender, EventManagerArgs args)
        {
            RaisedEvents.Enqueue(eventName);
            EventRaised?.Invoke(eventName, args);
        }
    }

    /// <summary>
    /// Central data store, site configuration, account and IoT link, answered from the host settings.
    /// </summary>
    public class AgentServices(HostSettings settings, string programDataDir, string deviceKeyPair) : ICentralDataStore, ISiteConfigurationManager, IMyAccount, IIotPlugin
    {
        /// <inheritdoc/>
        public Task<InstallDetails> GetInstallDetailsAsync()
        {
            return Task.FromResult(new InstallDetails { ProgramDataDir = programDataDir, Build = settings.Build });
        }

        /// <inheritdoc/>
        public Task<string> GetSiteConfigSettingValueAsync(ESiteConfigSettings setting)
        {
            return Task.FromResult(settings.SiteConfiguration.GetValueOrDefault(setting.ToString()));
        }

        /// <inheritdoc/>
        public Task<Proxy> GetProxyAsync() => Task.FromResult(settings.Proxy);

        /// <inheritdoc/>
        public Task<string> GetAppSettingsValueAsync(EAppSetting setting)
        {
            return Task.FromResult(setting == EAppSetting.Locale ? settings.Locale : deviceKeyPair);
        }

        /// <inheritdoc/>
        public Task<bool> SyncSiteConfigurationAsync() => Task.FromResult(true);

        /// <inheritdoc/>
        public Task<string> GetAccessTokenAsync() => Task.FromResult(settings.AccessToken);

        /// <inheritdoc/>
        public Task<bool> GetIotConnectionStatusAsync() => Task.FromResult(settings.IotConnected);
    }

    /// <summary>
    /// The scheduler: keeps registered jobs in memory by name.
    /// </summary>
    public class StandInScheduler : IScheduler
    {
        private static readonly ILogger _logger = LogManager.GetLogger(typeof(StandInScheduler));

        /// <summary>Registered jobs by name, with their configuration and expiry time.</summary>
        public ConcurrentDictionary<string, (SchedulerConfiguration Configuration, DateTime? Expiry)> Jobs { get; } = new();

        /// <inheritdoc/>
        public Task<bool> IsScheduledCriteriaAvailableAsync(string name) => Task.FromResult(Jobs.ContainsKey(name));

        /// <inheritdoc/>
        public Task RegisterOrUpdateAsync(SchedulerConfiguration configuration, string name, decimal? expiryHours = null)
        {
            DateTime? expiry = expiryHours.HasValue ? DateTime.UtcNow.AddHours((double)expiryHours.Value) : null;
            Jobs[name] = (configuration, expiry);
            _logger.Info($"Job registered: {name} | {configuration} | expires {expiry?.ToString("u") ?? "never"}");
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public Task UnRegisterAsync(string name)
        {
            Jobs.TryRemove(name, out _);
            _logger.Info($"Job removed: {name}");
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// The notification manager: shows a notification when a user is logged in, else queues it.
    /// </summary>
    public class StandInNotificationManager(HostSettings settings) : INotificationManager
    {
        private static readonly ILogger _logger = LogManager.GetLogger(typeof(StandInNotificationManager));

        /// <summary>Notifications shown, in order, with their custom data.</summary>
        public ConcurrentQueue<(ENotificationName Name, string CustomData)> Shown { get; } = new();

        /// <summary>Queued notifications by queue id.</summary>
        public ConcurrentDictionary<string, ENotificationName> Queued { get; } = new();

        /// <inheritdoc/>
        public Task<NotificationBehavior> ProcessNotificationAsync(ENotificationName name, string customData)
        {
            var behavior = new NotificationBehavior { IsShownToUser = !string.IsNullOrEmpty(settings.LoggedInUser), QueueId = Guid.NewGuid() };
            if (behavior.IsShownToUser)
            {
                Shown.Enqueue((name, customData));
                _logger.Info($"Notification shown: {name} [{customData}]");
            }
            else
            {
                Queued[behavior.QueueId.ToString()] = name;
                _logger.Info($"Notification queued: {name} [{customData}] as {behavior.QueueId}");
            }

            return Task.FromResult(behavior);
        }

        /// <inheritdoc/>
        public Task DeleteNotificationAsync(ENotificationName name, string customData)
        {
            foreach (var queued in Queued.Where(q => q.Value == name))
            {
                Queued.TryRemove(queued.Key, out _);
            }

            _logger.Info($"Notification deleted: {name}");
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public Task<WacNotificationModel> GetWacNotificationModelAsync(string queueId)
        {
            var model = Queued.ContainsKey(queueId) ? new WacNotificationModel { IsShownToUser = false.ToString() } : null;
            return Task.FromResult(model);
        }
    }

    /// <summary>
    /// The file upload plug-in: records and prints each upload.
    /// </summary>
    public class StandInFileUpload : IFileUpload
    {
        private static readonly ILogger _logger = LogManager.GetLogger(typeof(StandInFileUpload));

        /// <summary>Uploads made, in order.</summary>
        public ConcurrentQueue<string> Uploads { get; } = new();

        /// <inheritdoc/>
        public Task UploadCollectionsAsync(EUploadType uploadType) => Record($"Collections:{uploadType}");

        /// <inheritdoc/>
        public Task UploadClickFeedAsync(EUploadType uploadType) => Record($"ClickFeed:{uploadType}");

        private Task Record(string upload)
        {
            Uploads.Enqueue(upload);
            _logger.Info($"Uploaded {upload}");
            return Task.CompletedTask;
        }
    }
}
