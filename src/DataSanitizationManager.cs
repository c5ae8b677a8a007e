/*
 * Exposes data sanitization to the plugin host and coordinates commands, user notification
 * responses and scheduled actions, using services resolved from the shared resolver's provider.
 * OnStartPlugin must run first: it builds that provider and hands RaiseStatusChanged to the status
 * notifier, which re-raises changes through OnStatusChanged. SanitizeAsync accepts a new command,
 * cancels any earlier one, creates the schedules and starts the download flow in the background.
 * HandleNotificationActionAsync and HandleSanitizationActionAsync then react to user choices and
 * fired schedules. They start sanitization flows, show notifications or terminate the DDAC
 * sub-agent, after checking job expiry, package download and network availability where required.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using System.Threading;

using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Common;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.DataStore;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Flow;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Common;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Utility;

using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.Diagnostics;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.Sanitization;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.MessageRouter;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.Utilities;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization
{
    /// <summary>
    /// Data sanitization plugin
    /// </summary>
    [Plugin(PluginId, PluginName, Version = PluginVersion)]
    [Descriptor(Description = PluginDesc)]
    [Publisher(Website = PublisherWebsite, Name = PublisherCompany, Support = PublisherSupport)]
    [PublishedInterface(typeof(IDataSanitization))]
    [SupportedOSPlatform("windows")]
    public class DataSanitizationManager : IDataSanitization
    {
        #region Private Fields
        private const string PluginName = "Data Sanitization Plugin";
        private const string PluginVersion = "1.0";
        /// <summary>
        /// Parsed into a Guid in GetAgentPluginInfo; the Guid constructor accepts this braced
        /// format.
        /// </summary>
        private const string PluginId = "{2b5e9703-eaec-44de-8625-0ff6438ffb66}";
        private const string PluginDesc = "Data Sanitization Plugin for Commercial.";
        private const string PublisherCompany = "Torritix Inc.";
        private const string PublisherWebsite = "https://torritix.com";
        private const string PublisherSupport = "SupportAssist Client";
        private static readonly ILogger _logger = LogManager.GetLogger(typeof(DataSanitizationManager));
        /// <summary>
        /// Static with a count of one, so across all instances only one SanitizeAsync call runs its
        /// body at a time; the finally block releases it on every exit path.
        /// </summary>
        private static readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Reported as PluginEnabled; only OnStartPlugin and OnStopPlugin change it.
        /// </summary>
        private bool _isPluginStarted = false;
        /// <summary>
        /// Cache for the resolver's provider, filled on first successful read by the
        /// ServiceProvider property.
        /// </summary>
        private IServiceProvider _serviceProvider;
        #endregion Private Fields

        #region Public Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DataSanitizationManager"/> class.
        /// </summary>
        /// <param name="agent">Plugin Agent.</param>
        public DataSanitizationManager(IAgent agent)
        {
            // Agent is static, so constructing another manager replaces the agent every instance
            // sees, including for CentralDataStore lookups.
            Agent = agent;
        }
        #endregion Public Constructors

        #region Public Properties
        /// <summary>
        /// Gets the plugin <see cref="IAgent"/> instance.
        /// </summary>
        public static IAgent Agent
        {
            get;
            private set;
        }
        /// <summary>
        /// Flag to track Ddac Cab file download flow
        /// </summary>
        public static bool IsCabDownloadInProgress { get; internal set; }
        #endregion Public Properties

        #region Private Properties
        private IServiceProvider ServiceProvider
        {
            get
            {
                // A null provider is not cached, so a read before Register has run returns null
                // and the next read asks the resolver again.
                if (_serviceProvider == null)
                {
                    _serviceProvider = DataSanitizationDependencyResolver.GetInstance().ServiceProvider;
                }

                return _serviceProvider;
            }
        }
        /// <summary>
        /// Looked up afresh on every read through IPluginResolver; the result is null when there is
        /// no provider, when nothing is found, or when the found object is not an
        /// ICentralDataStore.
        /// </summary>
        private ICentralDataStore CentralDataStore => ServiceProvider?.GetRequiredService<IPluginResolver>()
                                                                     ?.GetExternalPlugin(Agent, typeof(ICentralDataStore), EServiceType.Unknown) as ICentralDataStore;
        #endregion Private Properties

        #region Public Methods
        /// <summary>
        /// Gets the<see cref="AgentPluginInfo"/>.
        /// This is the primary plugin descriptor providing plugin and publisher information.
        /// </summary>
        /// <returns>Returns  <see cref="AgentPluginInfo"/>.</returns>
        public AgentPluginInfo GetAgentPluginInfo()
        {
            // PluginApiVersion reuses the plugin version string, and PluginEnabled is true only
            // after a successful OnStartPlugin with no OnStopPlugin since.
            return new AgentPluginInfo()
            {
                PluginName = PluginName,
                PluginGuid = new Guid(PluginId),
                PluginVersion = PluginVersion,
                PluginDescription = PluginDesc,
                PluginApiVersion = PluginVersion,
                PluginEnabled = _isPluginStarted,
            };
        }

        /// <summary>
        /// Starts the plugin process. Adds dependency to the required services.
        /// </summary>
        public void OnStartPlugin()
        {
            _logger.Info("Attempting to start DataSanitization plugin.");

            var services = new ServiceCollection();

            // Register builds the provider only on the first start, so a restart after
            // OnStopPlugin reuses the same provider and registrations.
            var serviceProvider = DataSanitizationDependencyResolver.GetInstance().Register(services);
            if (serviceProvider == null)
            {
                // service registration failed.
                _isPluginStarted = false;
                _logger.Error("Failed to load DataSanitization Plugin.");
                return;
            }

            _logger.Info("Plugin has started.");
            _isPluginStarted = true;

            // GetService rather than GetRequiredService, so a missing notifier still leaves the
            // plugin started, but status changes are then never forwarded to OnStatusChanged.
            var statusNotifier = serviceProvider.GetService<ISanitizationStatusNotifier>();

            statusNotifier?.SetNotifier(RaiseStatusChanged);

        }

        /// <summary>
        /// Stops the plugin process.
        /// </summary>
        public void OnStopPlugin()
        {
            _logger.Info($"Stopped the data sanitization plugin");
            // Only clears the flag; running flows, schedules and the built provider are not
            // touched by this method.
            _isPluginStarted = false;
        }

        public Task<EServiceType> GetServiceTypeAsync()
        {
            return Task.FromResult(EServiceType.DataSanitization);
        }

        /// <summary>
        /// Router commands and responses are accepted and ignored by both overloads.
        /// </summary>
        public Task NotifyAsync(BaseCommand eventMessage)
        {
            return Task.CompletedTask;
        }

        public Task NotifyAsync(MessageResponse eventMessage)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Raised by RaiseStatusChanged with this manager as sender, once OnStartPlugin has given
        /// that callback to the status notifier.
        /// </summary>
        public event EventHandler<SanitizationStatusChangedEventArgs> OnStatusChanged;


        public async Task SanitizeAsync(SanitizationParameters sanitizationParameters)
        {
            try
            {
                _logger.Debug($"{nameof(SanitizeAsync)}");
                // Waits for any other SanitizeAsync call to finish; the lock covers only the setup
                // up to launching the flow, not the flow itself.
                await _semaphore.WaitAsync();
                _logger.Debug($"{nameof(SanitizeAsync)}>>");

                // Resolved before the null check because even an invalid command ends by
                // terminating the DDAC sub-agent.
                var terminateUtility = ServiceProvider.GetRequiredService<IDdacTerminateUtility>();
                if (sanitizationParameters == null)
                {
                    _logger.Error("Invalid Sanitization parameters. Dropping the Data Sanitization command");
                    terminateUtility.TerminateDdacSubAgent();
                    return;
                }

                var messageRouter = ServiceProvider.GetRequiredService<IMessageRouterManager>();
                var flowManager = ServiceProvider.GetRequiredService<IFlowManager>();
                var dataAccess = ServiceProvider.GetRequiredService<ISanitizationDataAccess>();
                var flowFactory = ServiceProvider.GetRequiredService<IFlowFactory>();

                // Drop the duplicate DD command
                if (IsCommandAlreadyExecuted(sanitizationParameters.CommandTime, dataAccess))
                {
                    // Duplicates are recognised by CommandTime alone, and the sub-agent is not
                    // terminated here, so the earlier run of the same command is left as it is.
                    _logger.Warning("Command is already executed.");
                    return;
                }

                // SaveCommand
                dataAccess.SaveCommand(sanitizationParameters.CommandTime);
                //cancel all in progress jobs and flow
                await CancelInProgressCommandAsync();

                // Drop the incoming DataSanitization command, if it has expired.
                var commandDateTime = sanitizationParameters.CommandTime.ConvertToSystemDateTimeFromUnixTimeStamp();
                // The command is saved and earlier work canceled before this age check, so even an
                // expired command replaces the previous one before it is rejected.
                var commandTime = commandDateTime.ToUniversalTime();
                // The comparison is strictly greater: with a limit of 72 hours, a command 72.5
                // hours old is rejected, while one exactly 72 hours old goes on.
                if ((DateTime.UtcNow.Subtract(commandTime).TotalHours) > DataSanitizationConstants.Misc.MaxCommandAgeInHours)
                {
                    _logger.Warning($"Command Time {commandDateTime} is older than 72 hours. Rejecting the command.");
                    terminateUtility.TerminateDdacSubAgent();
                    return;
                }

                var schedulerUtility = ServiceProvider.GetRequiredService<ISchedulerUtility>();
                // Each of the three schedules is created from the command's own time rather than
                // from the current time.
                await schedulerUtility.CreateDownloadRetryScheduleAsync(sanitizationParameters.CommandTime);
                await schedulerUtility.CreateSixtyEightHourNotificationScheduleAsync(sanitizationParameters.CommandTime);
                await schedulerUtility.CreateSeventyTwoHourNotificationScheduleAsync(sanitizationParameters.CommandTime);

                _logger.Info("CreateDownloadFlowSteps>>");
                // The flow then starts on a thread-pool task that is not awaited, so the semaphore
                // is released as soon as it is launched, and exceptions from the flow never reach
                // the catch below.
                var sanitizationSteps = flowFactory.CreateDownloadFlowSteps();

                //Run the flow steps asynchronously.
                _ = Task.Run(() => flowManager.Start(sanitizationSteps, messageRouter));
            }
            catch (Exception e)
            {
                // Only the message is logged and nothing is rethrown, so callers see a completed
                // task even when setup fails.
                _logger.Error("Failed to start the data sanitization process: " + e.Message);
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Runs synchronously and returns a completed task; notification and action pairs not
        /// listed below do nothing.
        /// </summary>
        public Task HandleNotificationActionAsync(ENotificationName notificationName, ESanitizationNotificationAction action)
        {
            _logger.Info($"NotificationName : {notificationName} | Action : {action} .");

            var flowManager = ServiceProvider.GetRequiredService<IFlowManager>();
            var messageRouter = ServiceProvider.GetRequiredService<IMessageRouterManager>();
            var flowFactory = ServiceProvider.GetRequiredService<IFlowFactory>();
            var notificationUtility = ServiceProvider.GetRequiredService<IDdacNotificationUtility>();
            var terminateUtility = ServiceProvider.GetRequiredService<IDdacTerminateUtility>();

            switch (notificationName)
            {
                case ENotificationName.PRE_SANITIZATION_NOTIFICATION:
                case ENotificationName.SANITIZATION_RETRY_NOTIFICATION:
                    switch (action)
                    {
                        case ESanitizationNotificationAction.REMIND_ME_LATER:
                            _logger.Info("User has clicked on 'Remind me later' button.");
                            terminateUtility.TerminateDdacSubAgent();
                            break;
                        case ESanitizationNotificationAction.START_NOW:
                            _logger.Info("User has clicked on 'Start now' button.");
                            _logger.Info($"Display Confirm DataErase Notification to user.");
                            // Started without awaiting, so this method returns before the
                            // confirmation notification is shown, and a failure there is not seen
                            // here.
                            notificationUtility.DisplayConfirmDataEraseNotificationAsync();
                            break;
                    }
                    break;

                case ENotificationName.USER_CONFIRM_NOTIFICATION:
                    switch (action)
                    {
                        case ESanitizationNotificationAction.CONFIRM_ERASE_DATA:
                            _logger.Info("User has decided to sanitize the device and clicked on EraseData button.");
                            // Unlike the scheduled CONFIRM_DATA_ERASE action, a user confirmation
                            // starts sanitization without job expiry, package or network checks,
                            // and runs Start on the calling thread.
                            var confirmedSanitizationSteps = flowFactory.CreateSanitizationFlowSteps(false);
                            flowManager.Start(confirmedSanitizationSteps, messageRouter);
                            break;
                        case ESanitizationNotificationAction.CANCEL_ERASE_DATA:
                            _logger.Info("User has clicked on Cancel button.");
                            terminateUtility.TerminateDdacSubAgent();
                            break;
                    }
                    break;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Handles actions raised by fired schedules; the three non-download actions first pass
        /// ValidateDataSanitizationJobAsync, which can itself cancel the job and terminate the
        /// sub-agent.
        /// </summary>
        public async Task HandleSanitizationActionAsync(ESanitizationAction action)
        {
            _logger.Info($"{nameof(HandleSanitizationActionAsync)} | Action : {action}");
            var flowManager = ServiceProvider.GetRequiredService<IFlowManager>();
            var messageRouter = ServiceProvider.GetRequiredService<IMessageRouterManager>();
            var flowFactory = ServiceProvider.GetRequiredService<IFlowFactory>();
            var notificationUtility = ServiceProvider.GetRequiredService<IDdacNotificationUtility>();

            List<IFlowStep> flowSteps;

            switch (action)
            {
                case ESanitizationAction.DOWNLOAD:
                    // While the static IsCabDownloadInProgress flag is true, a DOWNLOAD action
                    // starts nothing, so a second download flow does not overlap the running one.
                    if (IsCabDownloadInProgress)
                    {
                        _logger.Warning("DDAC cab download is already in progress. So, skipping to execute download flow.");
                        return;
                    }

                    _logger.Info("Executing download flow steps");
                    flowSteps = flowFactory.CreateDownloadFlowSteps();
                    flowManager.Start(flowSteps, messageRouter);
                    break;

                case ESanitizationAction.CONFIRM_DATA_ERASE:
                    // Check job expiry and make sure the all preconditions are met before executing DataSanitization confirmation flow
                    var scheduleJobName = EScheduleEventName.SanitizationRetryEvent;
                    // scheduleJobName is declared in this case and assigned again in the later
                    // cases, which C# allows because all sections of one switch share a scope.
                    if (!await ValidateDataSanitizationJobAsync(scheduleJobName))
                    {
                        _logger.Warning($"Job {scheduleJobName} validation failed. Skipped to execute it");
                        return;
                    }

                    _logger.Info("Executing sanitization flow steps");
                    // The flag passed here is true, whereas the user-confirmed path and the
                    // 72-hour path pass false.
                    flowSteps = flowFactory.CreateSanitizationFlowSteps(true);
                    flowManager.Start(flowSteps, messageRouter);
                    break;

                case ESanitizationAction.SHOW_SIXTY_EIGHT_HOUR_NOTIFICATION:
                    // Check job expiry and make sure the all preconditions are met before executing SIXTY_EIGHT_HOUR_NOTIFICATION flow
                    scheduleJobName = EScheduleEventName.SixtyEightHourNotificationEvent;
                    if (!await ValidateDataSanitizationJobAsync(scheduleJobName))
                    {
                        _logger.Warning($"Job {scheduleJobName} validation failed. Skipped to execute it");
                        return;
                    }
                    await notificationUtility.DisplaySixtyEightHourNotificationAsync();
                    break;

                case ESanitizationAction.SHOW_SEVENTYTWO_HOURS_NOTIFICATION:
                    // Check job expiry and make sure the all preconditions are met before executing SeventyTwoHourNotificationEvent flow
                    scheduleJobName = EScheduleEventName.SeventyTwoHourNotificationEvent;
                    if (!await ValidateDataSanitizationJobAsync(scheduleJobName))
                    {
                        _logger.Warning($"Job {scheduleJobName} validation failed. Skipped to execute it");
                        return;
                    }
                    // Once the notification has been awaited, sanitization starts with no further
                    // user input.
                    await notificationUtility.DisplaySeventyHourNotificationAsync();

                    _logger.Info($"Sanitizing the device forcefully.");
                    var flowStepsForSeventyTwoHourEvent = flowFactory.CreateSanitizationFlowSteps(false);
                    flowManager.Start(flowStepsForSeventyTwoHourEvent, messageRouter);
                    break;
                // Any other action value is ignored.
                default:
                    break;
            }
        }
        #endregion Public Methods

        private static bool IsCommandAlreadyExecuted(long? commandTime, ISanitizationDataAccess dataAccess)
        {
            // Short-circuits: with no command time the store is not queried and the command counts
            // as new; otherwise any stored record with the same time marks it as a duplicate.
            return commandTime.HasValue && dataAccess.GetCommandByTime(commandTime.Value) != null;
        }

        /// <summary>
        /// Passed to the status notifier in OnStartPlugin; with no subscribers the call only logs.
        /// </summary>
        private void RaiseStatusChanged(SanitizationStatusChangedEventArgs args)
        {
            _logger.Debug($"Status changed. Arguments : {args}");
            OnStatusChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Clears a previous command in a fixed order: schedules, notifications and the download
        /// first; then, after a wait, the DDAC folder and four app settings; then a canceled signal
        /// to the flow manager and a second wait.
        /// </summary>
        private async Task CancelInProgressCommandAsync()
        {
            _logger.Info(">> Cancel previous in progress DataErase command");
            var schedulerUtility = ServiceProvider.GetRequiredService<ISchedulerUtility>();
            var notificationUtility = ServiceProvider.GetRequiredService<IDdacNotificationUtility>();
            var packageDownloadUtility = ServiceProvider.GetRequiredService<IPackageDownloadUtility>();
            var ddacFileUtility = ServiceProvider.GetRequiredService<IDdacFileUtility>();
            var systemUtility = ServiceProvider.GetRequiredService<IDdacSystemUtility>();

            //Cancel all scheduler
            await schedulerUtility.CancelAllAsync();

            //Cancel all notifications
            await notificationUtility.DeleteAllNotificationAsync();

            // Cancel downloads
            packageDownloadUtility.CancelDownload();

            //Add Delay
            await systemUtility.AddDelayAsync(TimeSpan.FromMilliseconds(DataSanitizationConstants.Misc.CancelCommandWaitIntervalMilliseconds));

            // A missing CentralDataStore, like a null result, only affects the folder path
            // argument.
            var installDetails = CentralDataStore is { } centralDataStore ? await centralDataStore.GetInstallDetailsAsync() : null;
            // The download is canceled and the first delay awaited before this folder is looked up
            // and removed, so deletion follows the cancellation request.
            var ddacFolderPath = FolderPath.GetFolderPath(EFeaurePath.DdacDir, installDetails?.ProgramDataDir);

            //Delete DDAC folder if exists
            if (ddacFileUtility.DirectoryExists(ddacFolderPath))
            {
                _logger.Info("Deleting the existing DDAC packages");
                ddacFileUtility.DeleteDirectory(ddacFolderPath, true);
            }
            //Clear AppSettings
            _logger.Info("Deleting Application Settings.");
            // Removes the stored parameters, the notification-shown flag, the failed notification
            // queue id and the ISO file hash, so the next command starts without them.
            var sanitizationDataAccess = ServiceProvider.GetRequiredService<ISanitizationDataAccess>();
            sanitizationDataAccess.DeleteAppSettingValue(EDataSanitizationAppSetting.SanitizationParametersXml);
            sanitizationDataAccess.DeleteAppSettingValue(EDataSanitizationAppSetting.IsNotificationShown);
            sanitizationDataAccess.DeleteAppSettingValue(EDataSanitizationAppSetting.FailedNotificationQueueId);
            sanitizationDataAccess.DeleteAppSettingValue(EDataSanitizationAppSetting.SanitizationIsoFileHash);

            //Stop all flow steps execution
            _logger.Info("Canceling flow manager execution");
            var flowManager = ServiceProvider.GetRequiredService<IFlowManager>();
            // The canceled signal is sent only after files and settings are removed, and a second
            // wait of the same interval follows before SanitizeAsync goes on to its age check.
            flowManager.SignalStepStatusChaged(nameof(FlowStateSignalStatus.CANCELED));

            //Add delay
            await systemUtility.AddDelayAsync(TimeSpan.FromMilliseconds(DataSanitizationConstants.Misc.CancelCommandWaitIntervalMilliseconds));
            _logger.Info("<< Canceled previous in progress DataErase command");
        }

        /// <summary>
        /// Stops at the first failed check, in this order: job expiry, which has side effects, then
        /// package download, then network. Returns true only when all three pass.
        /// </summary>
        private async Task<bool> ValidateDataSanitizationJobAsync(EScheduleEventName scheduleEventName)
        {
            var isJobExpired = await CheckAndHandleSchedulerJobExpiryAsync(scheduleEventName);
            if (isJobExpired)
            {
                _logger.Warning($"Job {scheduleEventName} is expired.");
                return false;
            }

            var packageDownloadUtility = ServiceProvider.GetRequiredService<IPackageDownloadUtility>();
            var networkUtility = ServiceProvider.GetRequiredService<INetworkUtility>();

            var isPackageDownloaded = packageDownloadUtility.IsPackageAlreadyDownloaded();
            if (!isPackageDownloaded)
            {
                _logger.Warning($"Package is not downloaded. So, skipping to execute {scheduleEventName}");
                return false;
            }

            var isNetworkAvailable = await networkUtility.IsNetworkAvailableAsync();
            if (!isNetworkAvailable)
            {
                _logger.Warning($"Network is not available. So, skipping to execute {scheduleEventName}");
                return false;
            }
            return true;
        }

        private async Task<bool> CheckAndHandleSchedulerJobExpiryAsync(EScheduleEventName scheduleEventName)
        {
            var schedulerUtility = ServiceProvider.GetRequiredService<ISchedulerUtility>();
            var dataAccess = ServiceProvider.GetRequiredService<ISanitizationDataAccess>();
            var terminateUtility = ServiceProvider.GetRequiredService<IDdacTerminateUtility>();

            // Expiry is judged against the latest saved command time, so any scheduled job is
            // measured against the newest command.
            var commandTime = dataAccess.GetLatestCommandTime();
            _logger.Info($"Sanitization command triggered at : {commandTime}");

            var isExpired = await schedulerUtility.IsSchedulerJobExpiredAsync(scheduleEventName, commandTime);
            if (!isExpired)
            {
                _logger.Info($"{scheduleEventName} is not expired.");
                return false;
            }

            // Cancel the expired job's schedule.
            _logger.Info($"{scheduleEventName} job has been expired");
            // For an event name with no case here, no schedule is canceled, but the sub-agent is
            // still terminated and true is returned.
            switch (scheduleEventName)
            {
                case EScheduleEventName.SanitizationRetryEvent:
                    await schedulerUtility.CancelSanitizationRetryScheduleAsync();
                    break;

                case EScheduleEventName.SixtyEightHourNotificationEvent:
                    await schedulerUtility.CancelSixtyEightHourNotificationScheduleAsync();
                    break;

                case EScheduleEventName.SeventyTwoHourNotificationEvent:
                    await schedulerUtility.CancelSeventyTwoHourNotificationScheduleAsync();
                    break;
            }
            //Terminate DDAC subagent
            terminateUtility.TerminateDdacSubAgent();
            return true;
        }

    }

}
