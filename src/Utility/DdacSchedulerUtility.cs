using System;
using Torritix.Client.Framework.Common;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Utility;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.Utilities;
using System.Threading.Tasks;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Utility
{
    /// <summary>
    /// Utility class for scheduling.
    /// </summary>
    internal class DdacSchedulerUtility : ISchedulerUtility
    {
        #region Members

        private readonly ILogger _logger = LogManager.GetLogger(typeof(DdacSchedulerUtility));

        #endregion

        #region Properties

        private readonly Torritix.Client.Framework.Interfaces.IAgent _agent;
        private readonly IPluginResolver _pluginResolver;

        /// <summary>
        /// The scheduler is resolved again on every access; a null result would throw at the call
        /// sites, which do not check it.
        /// </summary>
        private IScheduler Scheduler => _pluginResolver.GetExternalPlugin(_agent, typeof(IScheduler)) as IScheduler;

        #endregion

        #region Constructor

        /// <summary>
        /// The agent is captured at construction, so DataSanitizationManager.Agent must already be
        /// set when this utility is resolved.
        /// </summary>
        public DdacSchedulerUtility(IPluginResolver pluginResolver)
        {
            _agent = DataSanitizationManager.Agent;
            _pluginResolver = pluginResolver;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates the DDAC retry job.
        /// This job is meant to run after the scheduled expiration time of sanitization process.
        /// This job is meant to notify the status of sanitization progress to the UI through toast.
        /// If the user cancels the retry job, the node associated with the progress will be updated with the ChangeSystemTypeCode to DDAC_InProgress.
        /// If the user retries, the retry will be initiated.
        /// </summary>
        public async Task CreateSanitizationRetryScheduleAsync(long commandTime)
        {
            _logger.Debug($"Attempting to create job : {EScheduleEventName.SanitizationInProgress_RetrySchedule}");

            // A job already registered under this name is left as it is, so repeat calls do not
            // reset its interval or expiry.
            if (await Scheduler.IsScheduledCriteriaAvailableAsync(EScheduleEventName.SanitizationInProgress_RetrySchedule.ToString()))
            {
                _logger.Debug($"Job {EScheduleEventName.SanitizationInProgress_RetrySchedule} is already available.");
                return;
            }

            //Note: ensure that the expiration time, expiry hours and schedule interval are proper
            const int jobExpiryHours = DdacConstants.DdacSixtySevenHoursExpirationTime;
            // The job fires every 4 hours until its expiry.
            const int timeIntervalInMinutes = 240;

            //Calculate hours from command time to current time and substract it from total expiry hours
            var totalScheduleExpiryHours = GetExpiryHoursFromCommandTime(jobExpiryHours, commandTime);

            var schedulerConfig = new SchedulerConfiguration()
            {
                PrimaryTriggerCondition = PrimaryTriggerCondition.Interval,
                TimeIntervalInMinutes = timeIntervalInMinutes,
            };
            // The expiry passed is relative to now, so the job ends at the same absolute moment
            // however late it is registered.
            await Scheduler.RegisterOrUpdateAsync(schedulerConfig, EScheduleEventName.SanitizationInProgress_RetrySchedule.ToString(), totalScheduleExpiryHours);
        }

        /// <summary>
        /// Creates the DDAC retry job.
        /// This job is meant to run after the scheduled time of download process.
        /// This job is meant to notify the status of download to the UI through toast.
        /// If the user cancels the retry job, the retry will be cancelled.
        /// If the user retries, the retry will be initiated.
        /// Created DdacDownload_RetrySchedule schedule with interval as 30 to check download completion and retry.
        /// </summary>
        public async Task CreateDownloadRetryScheduleAsync(long commandTime)
        {
            _logger.Debug($"Attempting to create job : {EScheduleEventName.DerDownload_RetrySchedule}");

            // The existing job is kept, as for the sanitization retry job.
            if (await Scheduler.IsScheduledCriteriaAvailableAsync(EScheduleEventName.DerDownload_RetrySchedule.ToString()))
            {
                _logger.Debug($"Job {EScheduleEventName.DerDownload_RetrySchedule} is already available.");
                return;
            }

            //Note: ensure that the expiration time, expiry hours and schedule interval are proper
            const int timeIntervalInMinutes = 30;
            const int jobExpiryHours = DdacConstants.DdacSixtySevenHoursExpirationTime;

            //Calculate hours from command time to current time and substract it from total expiry hours
            decimal totalScheduleExpiryHours = GetExpiryHoursFromCommandTime(jobExpiryHours, commandTime);

            var schedulerConfig = new SchedulerConfiguration()
            {
                PrimaryTriggerCondition = PrimaryTriggerCondition.Interval,
                SecondaryTriggerConditions = [SecondaryTriggerCondition.InternetConnectionAvailable],
                TimeIntervalInMinutes = timeIntervalInMinutes
            };
            // The extra InternetConnectionAvailable condition means retries fire only while
            // online, every 30 minutes.
            await Scheduler.RegisterOrUpdateAsync(schedulerConfig, EScheduleEventName.DerDownload_RetrySchedule.ToString(), totalScheduleExpiryHours);
        }

        /// <summary>
        /// Creates the DDAC notification job to notify sanitization is about to expire.
        /// This job will be scheduled for expiration after 68 hours from the command time.
        /// </summary>
        public async Task CreateSixtyEightHourNotificationScheduleAsync(long commandTime)
        {
            _logger.Info($"Attempting to create job : {EScheduleEventName.SanitizationInProgress_SixtyEightHoursNotification}.");

            if (await Scheduler.IsScheduledCriteriaAvailableAsync(EScheduleEventName.SanitizationInProgress_SixtyEightHoursNotification.ToString()))
            {
                _logger.Debug($"Job {EScheduleEventName.SanitizationInProgress_SixtyEightHoursNotification} is already available.");
                return;
            }

            //Note: ensure that the expiration time and expiry hours are proper
            DateTime notificationScheduleExpirationTime = Extension.ConvertToSystemDateTimeFromUnixTimeStamp(commandTime).AddHours(DdacConstants.Ddac68HourNotifcationExpirationTime);
            // Minutes from now until command time plus the 68-hour constant. Example: if the
            // command was issued 10 hours ago and the constant is 68, this is 58 * 60 = 3480. It
            // is zero or negative once that moment has passed.
            var timeIntervalInMinutes = Convert.ToInt32(notificationScheduleExpirationTime.Subtract(DateTime.Now).TotalMinutes);

            // The job expires at the 71-hour mark from command time, after its trigger time.
            decimal jobExpiryHours = GetExpiryHoursFromCommandTime(DdacConstants.DdacSeventyOneHoursExpirationTime, commandTime);

            var schedulerConfig = new SchedulerConfiguration()
            {
                PrimaryTriggerCondition = PrimaryTriggerCondition.Time,
                TimeIntervalInMinutes = timeIntervalInMinutes,
            };
            await Scheduler.RegisterOrUpdateAsync(schedulerConfig, EScheduleEventName.SanitizationInProgress_SixtyEightHoursNotification.ToString(), jobExpiryHours);
        }

        /// <summary>
        /// Creates the DDAC notification job to notify sanitization has been expired.
        /// This job will be scheduled for expiration after 72 hours from the command time.
        /// </summary>
        public async Task CreateSeventyTwoHourNotificationScheduleAsync(long commandTime)
        {
            _logger.Info($"Attempting to create job : {EScheduleEventName.SanitizationInProgress_SeventyTwoHoursNotification}.");

            if (await Scheduler.IsScheduledCriteriaAvailableAsync(EScheduleEventName.SanitizationInProgress_SeventyTwoHoursNotification.ToString()))
            {
                _logger.Debug($"Job {EScheduleEventName.SanitizationInProgress_SeventyTwoHoursNotification} is already available.");
                return;
            }

            //Note: ensure that the expiration time and expiry hours are proper
            DateTime notificationScheduleExpirationTime = Extension.ConvertToSystemDateTimeFromUnixTimeStamp(commandTime).AddHours(DdacConstants.Ddac72HourNotifcationExpirationTime);
            // The value is computed the same way as for the 68-hour job, but from the 72-hour
            // constant.
            var timeIntervalInMinutes = Convert.ToInt32(notificationScheduleExpirationTime.Subtract(DateTime.Now).TotalMinutes);

            var schedulerConfig = new SchedulerConfiguration()
            {
                PrimaryTriggerCondition = PrimaryTriggerCondition.Time,
                TimeIntervalInMinutes = timeIntervalInMinutes,
            };
            // No expiry is passed here, unlike the other jobs, so the scheduler's default applies.
            await Scheduler.RegisterOrUpdateAsync(schedulerConfig, EScheduleEventName.SanitizationInProgress_SeventyTwoHoursNotification.ToString());
        }

        /// <summary>
        /// Cancels the sanitization retry job if available.
        /// </summary>
        public async Task CancelSanitizationRetryScheduleAsync()
        {
            await CancelJobAsync(EScheduleEventName.SanitizationInProgress_RetrySchedule);
        }

        /// <summary>
        /// Cancels the download retry job if available.
        /// </summary>
        public async Task CancelDownloadRetryScheduleAsync()
        {
            await CancelJobAsync(EScheduleEventName.DerDownload_RetrySchedule);
        }

        /// <summary>
        /// Cancels all DDAC jobs if available.
        /// </summary>
        /// <returns></returns>
        public async Task CancelAllAsync()
        {
            // Each cancel step checks that its job exists first, so this can be called when none
            // or only some jobs are registered.
            _logger.Info("Attempting to cancel all jobs.");

            //Cancel Download, Sanitization Retry Job if any
            await CancelDownloadRetryScheduleAsync();
            await CancelSanitizationRetryScheduleAsync();

            //Cancel the notification job if any.
            await CancelSeventyTwoHourNotificationScheduleAsync();
            await CancelSixtyEightHourNotificationScheduleAsync();
        }

        /// <summary>
        /// Cancels the 68 hour notification DDAC job if exists.
        /// </summary>
        public async Task CancelSixtyEightHourNotificationScheduleAsync()
        {
            await CancelJobAsync(EScheduleEventName.SanitizationInProgress_SixtyEightHoursNotification);
        }

        /// <summary>
        /// Cancels the 72 hour notification DDAC job if exists.
        /// </summary>
        public async Task CancelSeventyTwoHourNotificationScheduleAsync()
        {
            await CancelJobAsync(EScheduleEventName.SanitizationInProgress_SeventyTwoHoursNotification);
        }

        /// <summary>
        /// Determines whether the scheduler event has expired based on the provided event name and command time.
        /// </summary>
        /// <param name="scheduleEventName">The name of the scheduled event.</param>
        /// <param name="commandTime">The Unix timestamp, in seconds., at which the command was issued.</param>
        /// <returns>True if the job has expired; otherwise false.</returns>
        public async Task<bool> IsSchedulerJobExpiredAsync(EScheduleEventName scheduleEventName, long commandTime)
        {
            // commandTime is in Unix seconds. Both sides of the subtraction are UTC, so a local
            // time-zone offset does not skew elapsedHours.
            var commandDateTime = DateTimeOffset.FromUnixTimeSeconds(commandTime).UtcDateTime;
            var elapsedHours = (DateTime.Now.ToUniversalTime() - commandDateTime).TotalHours;
            var isExpired = false;
            switch (scheduleEventName)
            {
                case EScheduleEventName.SanitizationInProgress_RetrySchedule:
                    isExpired = elapsedHours > DdacConstants.DdacSixtySevenHoursExpirationTime;
                    break;
                case EScheduleEventName.SanitizationInProgress_SixtyEightHoursNotification:
                    isExpired = elapsedHours > DdacConstants.DdacSeventyOneHoursExpirationTime;
                    break;
                case EScheduleEventName.SanitizationInProgress_SeventyTwoHoursNotification:
                    isExpired = elapsedHours > DdacConstants.DdacSeventyThreeHoursExpirationTime;
                    break;
                // Event names not listed here are never reported as expired.
                default:
                    break;
            }
            _logger.Info($"Is the DDAC scheduler job {scheduleEventName} is expired: {isExpired}");
            // The work is synchronous; the Task wrapper only fits the async interface.
            return await Task.FromResult(isExpired);
        }

        /// <summary>
        /// Cancels the DDAC job by name if exists.
        /// </summary>
        /// <param name="scheduleName">Name of the DDAC job.</param>
        private async Task CancelJobAsync(EScheduleEventName scheduleName)
        {
            _logger.Info($"Canceling {scheduleName} Notification job.");

            // Unregistering is skipped when the job is absent, so cancelling twice is harmless.
            if (!await Scheduler.IsScheduledCriteriaAvailableAsync(scheduleName.ToString()))
            {
                _logger.Debug($"Job {scheduleName} is not available.");
                return;
            }
            await Scheduler.UnRegisterAsync(scheduleName.ToString());
        }

        /// <summary>
        /// This method is used to reduce the delta in hours from command time to current time with the total expiry hours of scheduler job.
        /// The expiry time is always from the command time.
        /// Hence our deltaHours will be elapsed time from command time to current time.
        /// We will minus that with the total expiry hours so that the job gets expired after the total expiry hours from the command time.
        /// </summary>
        /// <param name="jobExpiryHours">Expiry hours of the scheduler job.</param>
        /// <param name="commandTime">Command time</param>
        /// <returns></returns>
        private decimal GetExpiryHoursFromCommandTime(int jobExpiryHours, long commandTime)
        {
            var jobScheduledOnDateTime = DateTimeOffset.FromUnixTimeSeconds(commandTime).UtcDateTime;
            // Elapsed time is taken in UTC so that it matches the UTC command time.
            var deltaHoursFromCommandTimeToCurrentTime = (DateTime.Now.ToUniversalTime() - jobScheduledOnDateTime).TotalHours;
            // Example: a 67-hour expiry with a command issued 5.5 hours ago gives 61.5. Once the
            // window has passed, the result is zero or negative, and the scheduler receives that
            // value unchanged.
            var expiryHours = (decimal)(jobExpiryHours - deltaHoursFromCommandTimeToCurrentTime);
            _logger.Debug($"Setting expiry hours to {jobExpiryHours} hours from the command time. Expiry hours : {expiryHours}");
            return expiryHours;
        }
        #endregion
    }
}
