/*
 * Runs the SanitizeNowNotification step, deciding whether to show the sanitize-now notification or
 * continue silently. Silent mode comes from the SilentNotificationEnabled app setting, which is
 * forced to false and saved whenever the notification was already shown or a user is logged in. On
 * the silent path the step signals Success, swaps the retry schedule and starts a fresh
 * sanitization flow through the same flow manager. If showing the notification fails, the
 * grace-period-expired notification is deleted, Fail is signalled and the sub-agent is terminated.
 */
using Torritix.SupportAssist.Client.Diagnostics;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.MessageRouter;
using Torritix.SupportAssist.Client.MessageRouter.Handler;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Common;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.DataStore;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Flow;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Utility;
using Torritix.SupportAssist.Client.Utilities;
using System.Text.Json;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Flow.Api
{
    public class DdacNotificationApi : BaseHandler
    {
        private readonly IDdacNotificationUtility _notificationUtility;
        private readonly IFlowManager _flowManager;
        private readonly ILogger _logger = LogManager.GetLogger(typeof(DdacNotificationApi));
        private readonly ISanitizationDataAccess _sanitizationDataAccess;
        private readonly IFlowFactory _flowFactory;
        private readonly IMessageRouterManager _messageRouterManager;
        private readonly IDdacSystemUtility _ddacSystemUtility;
        private readonly ISchedulerUtility _schedulerUtility;
        private readonly IDdacTerminateUtility _ddacTerminateUtility;

        public DdacNotificationApi(IFlowManager flowManager, IDdacUtilityManager ddacUtilityManager, ISanitizationDataAccess sanitizationDataAccess, IFlowFactory flowFactory, IMessageRouterManager messageRouterManager, IDdacTerminateUtility ddacTerminateUtility) : base(messageRouterManager)
        {
            _flowManager = flowManager;
            _sanitizationDataAccess = sanitizationDataAccess;
            _flowFactory = flowFactory;
            _messageRouterManager = messageRouterManager;
            _ddacTerminateUtility = ddacTerminateUtility;
            _notificationUtility = ddacUtilityManager.GetUtility<IDdacNotificationUtility>();
            _ddacSystemUtility = ddacUtilityManager.GetUtility<IDdacSystemUtility>();
            _schedulerUtility = ddacUtilityManager.GetUtility<ISchedulerUtility>();
        }

        public override void Invoke(BaseCommand message)
        {
            // Logged before parsing, so invalid commands are recorded too.
            _logger.Debug($"Command : {JsonSerializer.Serialize(message)}");
            if (!Enum.TryParse(message.Command, out EPipelineStep step))
            {
                _logger.Warning("Invalid Command.");
                return;
            }
            // Any other step is ignored without a signal.
            if (step != EPipelineStep.SanitizeNowNotification)
            {
                _logger.Warning($"Invalid Step : {step}");
                return;
            }

            bool isNotificationAlreadyShown = _notificationUtility.IsNotificationShownToUserAsync().GetAsyncResult();
            bool userLoggedIn = _ddacSystemUtility.IsUserLoggedIn();
            // Example: not yet shown but a user is logged in gives true. The setting is then
            // overwritten with "False", so later invocations read False too unless something
            // writes the setting again.
            bool shouldNotifyUserToKnowStatus = isNotificationAlreadyShown || userLoggedIn;

            if (shouldNotifyUserToKnowStatus)
            {
                _sanitizationDataAccess.SaveAppSettingValue(EDataSanitizationAppSetting.SilentNotificationEnabled, false.ToString());
            }

            bool isSilentNotificationEnabled = ExtensionUtility.GetBoolValueFromString(_sanitizationDataAccess.GetAppSettingValue(EDataSanitizationAppSetting.SilentNotificationEnabled), false);
            _logger.Info($"X-Silent-Notification : {isSilentNotificationEnabled} | IsUserLogged In : {userLoggedIn} | IsNotificationAlreadyShown : {isNotificationAlreadyShown}.");

            // After the write above, this branch runs only when the stored setting is true and no
            // user is logged in and the notification was never shown.
            if (isSilentNotificationEnabled && !shouldNotifyUserToKnowStatus)
            {
                _logger.Info("No need to display notification. Proceed silently.");
                // Success is signalled for this step before the new flow's steps are created and
                // started.
                _flowManager.SignalStepStatusChaged(FlowStateSignalStatus.Success.ToString());
                SwitchFourHourRetrySchedule();
                _logger.Info("Sanitizing the device silently without displaying notification.");
                var steps = _flowFactory.CreateSanitizationFlowSteps(false);
                _flowManager.Start(steps, _messageRouterManager, false);
                return;
            }

            _logger.Info("Display Sanitize Now Notification.");
            // A displayed notification switches the schedules and then falls through to the
            // Success signal at the end; only a failed display returns early.
            if (_notificationUtility.DisplaySanitizeNowNotificationAsync().GetAsyncResult())
            {
                SwitchFourHourRetrySchedule();
            }
            else
            {
                _logger.Error("DDAC Sanitize Now Notification could not be shown to user.");
                _notificationUtility.DeleteNotificationAsync(ENotificationName.DdacGracePeriodExpired).GetAsyncResult();
                _flowManager.SignalStepStatusChaged(FlowStateSignalStatus.Fail.ToString());
                // The Fail signal comes before termination, matching the order used by the other
                // step handlers.
                _ddacTerminateUtility.TerminateDdacSubAgent();
                return;
            }
            _flowManager.SignalStepStatusChaged(FlowStateSignalStatus.Success.ToString());
        }

        /// <summary>
        /// Uses the latest command time as the base for the new sanitization retry schedule. The
        /// download retry schedule is cancelled first, so both retry schedules are not registered
        /// at the same time.
        /// </summary>
        private void SwitchFourHourRetrySchedule()
        {
            long sanitizationScheduleTime = _sanitizationDataAccess.GetLatestCommandTime();
            _logger.Debug($"Download schedule completed successfully. Creating Sanitization four hourly retry schedule");
            _schedulerUtility.CancelDownloadRetryScheduleAsync().GetAsyncResult();
            _schedulerUtility.CreateSanitizationRetryScheduleAsync(sanitizationScheduleTime).GetAsyncResult();
        }
    }
}
