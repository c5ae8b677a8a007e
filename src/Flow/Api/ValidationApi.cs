using System;
using System.Text.Json;
using Torritix.SupportAssist.Client.Diagnostics;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.MessageRouter;
using Torritix.SupportAssist.Client.MessageRouter.Handler;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Common;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.DataStore;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Utility;
using Torritix.SupportAssist.Client.Utilities;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Flow.Api
{
    /// <summary>
    /// Class that handles the Silent/Non-silent(Notification prompt) validation call for DDAC.
    /// </summary>
    internal class ValidationApi : BaseHandler
    {
        /// <summary>
        /// Flow manager that manages publishing the event o caller futher in the flow.
        /// </summary>
        private readonly IFlowManager _flowManager;

        /// <summary>
        /// For calling the DB related task and overcome the DB lock exception
        /// </summary>
        private readonly ISanitizationDataAccess _dataAccess;

        /// <summary>
        /// To access the system related utilities.
        /// </summary>
        private readonly IDdacSystemUtility _systemUtility;

        /// <summary>
        /// To perform the scheduler related task.
        /// </summary>
        private readonly ISchedulerUtility _schedulerUtility;

        /// <summary>
        /// To terminate the DDAC sub agent.
        /// </summary>
        private readonly IDdacTerminateUtility _terminateUtility;

        /// <summary>
        /// To display the notification to the user.
        /// </summary>
        private readonly IDdacNotificationUtility _notificationUtility;

        /// <summary>
        /// Logger for logging the file activities
        /// </summary>
        private readonly ILogger _logger = LogManager.GetLogger(typeof(ValidationApi));

        /// <summary>
        /// Constructor to initialize the dependencies.
        /// </summary>
        public ValidationApi(IFlowManager flowManager, IDdacUtilityManager utilityManager, ISanitizationDataAccess dataAccess, IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {
            // All utilities are fetched once at construction, so the utility manager must already
            // have them registered.
            _flowManager = flowManager;
            _systemUtility = utilityManager.GetUtility<IDdacSystemUtility>();
            _schedulerUtility = utilityManager.GetUtility<ISchedulerUtility>();
            _terminateUtility = utilityManager.GetUtility<IDdacTerminateUtility>();
            _notificationUtility = utilityManager.GetUtility<IDdacNotificationUtility>();
            _dataAccess = dataAccess;
        }

        /// <summary>
        /// Invoke the validation api based on the command sent by the message router.
        /// </summary>
        /// <param name="message">Carries the command details.</param>
        public override void Invoke(BaseCommand message)
        {
            _logger.Debug($"Received command: {JsonSerializer.Serialize(message)}");
            // Commands other than ValidateCommandTime are ignored without signalling a status.
            if (!Enum.TryParse(message.Command, out EPipelineStep pipeLineStep))
            {
                _logger.Warning($"Invalid Command.");
                return;
            }

            //We are taking only the valid command
            if (pipeLineStep == EPipelineStep.ValidateCommandTime)
            {
                DoValidate();
            }
        }

        /// <summary>
        /// Method that performs the check for ddac validation call based on the condition.
        /// </summary>
        private void DoValidate()
        {
            bool isUserLoggedIn = _systemUtility.IsUserLoggedIn();
            // A missing or unparsable setting is converted by GetBoolValueFromString; the result
            // decides whether the prompt path applies.
            bool isXsilentNotification = _dataAccess.GetAppSettingValue(EDataSanitizationAppSetting.SilentNotificationEnabled).GetBoolValueFromString();
            _logger.Info($"Validate | isUserLoggedIn : {isUserLoggedIn} | isXsilentNotification : {isXsilentNotification}");
            // The time check only applies when a user is logged in or silent mode is off; a silent
            // run with no user skips it.
            if (isUserLoggedIn || !isXsilentNotification)
            {
                // Once the user has seen the notification, an older command is still accepted, so
                // the time limit does not cut off a session in progress.
                if (_notificationUtility.IsNotificationShownToUserAsync().GetAsyncResult())
                {
                    _logger.Info($"Notifications are already shown to user. Time validation skipped.");
                    _flowManager.SignalStepStatusChaged(FlowStateSignalStatus.Success.ToString());
                    return;
                }
                if (IsCommandValid())
                {
                    _logger.Info($"Command Time is valid.");
                    _flowManager.SignalStepStatusChaged(FlowStateSignalStatus.Success.ToString());
                }
                else
                {
                    _logger.Info($"Command is expired. Rejecting it.");
                    // Scheduled work is cancelled before aborting so an expired command is not
                    // re-run later.
                    _schedulerUtility.CancelAllAsync().GetAsyncResult();
                    // Abort rather than Failure marks the command as rejected, not as a step that
                    // may be retried.
                    _flowManager.SignalStepStatusChaged(FlowStateSignalStatus.Abort.ToString());
                    _terminateUtility.TerminateDdacSubAgent();
                }
            }
            else
            {
                _logger.Info($"Notification Validation not required.");
                _flowManager.SignalStepStatusChaged(FlowStateSignalStatus.Success.ToString());
            }
        }

        /// <summary>
        /// Check whether the command is valid or not by comparing the current date with the latest DDAC command time.
        /// </summary>
        /// <returns>True of false based on the command validation</returns>
        private bool IsCommandValid()
        {
            //Epoch time need to be converted to DateTime for calculating the TimeSpan.
            DateTime latestCommandDateTime = DateTimeOffset.FromUnixTimeSeconds(_dataAccess.GetLatestCommandTime()).UtcDateTime;
            // Both sides are in UTC; a stored time of zero means 1970, which is always older than
            // 48 hours and is rejected.
            TimeSpan timeDifferenceForCommand = (DateTime.Now.ToUniversalTime()) - latestCommandDateTime;
            // For example, a command stored 49 hours ago gives 49 TotalHours and is rejected,
            // while 47.5 hours passes.
            if (timeDifferenceForCommand.TotalHours > DataSanitizationConstants.Misc.SanitizationDisplayWindowTimeoutHours)
            {
                _logger.Warning($"Data Sanitization command was not received within 48 hours of triggering the command.");
                return false;
            }
            return true;
        }
    }
}
