/*
 * Shows and removes the sanitization notifications through the notification manager plugin,
 * filling the date text from the latest command time plus a fixed number of hours.
 * DisplaySanitizeNowNotificationAsync records whether its notification reached the user, and the
 * queue id if it did not, in app settings. IsNotificationShownToUserAsync reads those settings
 * back and asks the manager whether the queued notification has been shown since. The other
 * display methods only report success and persist nothing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Torritix.Client.Framework.Interfaces;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.Notification;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Common;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.DataStore;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Utility;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.Utilities;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Utility
{
    public class DdacNotificationUtility : IDdacNotificationUtility
    {
        /// <summary>
        /// Fetches the instance of INotificationManager.
        /// </summary>
        private INotificationManager NotificationManager => _pluginResolver.GetExternalPlugin(_agent, typeof(INotificationManager)) as INotificationManager;

        private readonly IAgent _agent;
        private readonly ILogger _logger = LogManager.GetLogger(typeof(DdacNotificationUtility));
        private readonly IPluginResolver _pluginResolver;
        private readonly ISanitizationDataAccess _sanitizationDataAccess;

        /// <summary>
        /// Initialize a new instance of DdacNotificationUtility
        /// </summary>
        /// <param name="pluginResolver">Plugin Resolver instance.</param>
        /// <param name="sanitizationDataAccess">ISanitization data access instance.</param>
        public DdacNotificationUtility(IPluginResolver pluginResolver,
            ISanitizationDataAccess sanitizationDataAccess)
        {
            // Read from the static property at construction and kept for this instance.
            _agent = DataSanitizationManager.Agent;
            _pluginResolver = pluginResolver;
            _sanitizationDataAccess = sanitizationDataAccess;
        }

        /// <summary>
        /// Display SanitizeNow Notification.
        /// </summary>
        /// <returns>A task representing the asynchronous operation.</returns>
        public async Task<bool> DisplaySanitizeNowNotificationAsync()
        {
            // The deadline is the latest command time plus the fixed maximum command age; see
            // GetSanitizationDateTime.
            DateTime sanitizeDateTime = GetSanitizationDateTime();
            // Example: 5 March 14:30 becomes "05:Mar,02:30 pm". The invariant culture keeps the
            // month name in English, and the time is lowercased.
            string customData = $"{sanitizeDateTime.ToString("dd:MMM", CultureInfo.InvariantCulture) + "," + sanitizeDateTime.ToString("hh:mm tt", CultureInfo.InvariantCulture).ToLower()}";
            NotificationBehavior notificationResult =
                await NotificationManager.ProcessNotificationAsync(ENotificationName.DdacSanitizeNow, customData);

            // A null result is a failure, and neither setting is written in this case.
            if (notificationResult is null)
            {
                _logger.Info("Error occurred while displaying : DdacSanitizeNowNotification.");
                return false;
            }

            // When not shown, false and the queue id are stored so that
            // IsNotificationShownToUserAsync can later check whether that queued item got shown.
            if (!notificationResult.IsShownToUser)
            {
                _logger.Info($"DdacSanitizeNowNotification  notification could not be shown to user.");
                _sanitizationDataAccess.SaveAppSettingValue(EDataSanitizationAppSetting.IsNotificationShown, false.ToString());
                _sanitizationDataAccess.SaveAppSettingValue(EDataSanitizationAppSetting.FailedNotificationQueueId, notificationResult.QueueId.ToString());
                return false;
            }

            // Success stores true and drops any queue id left by an earlier failed attempt.
            _sanitizationDataAccess.SaveAppSettingValue(EDataSanitizationAppSetting.IsNotificationShown, true.ToString());
            _sanitizationDataAccess.DeleteAppSettingValue(EDataSanitizationAppSetting.FailedNotificationQueueId);
            _logger.Info($"SanitizeNow Notification displayed successfully.");
            return true;
        }

        /// <summary>
        /// Display Confirm Data Erase Notification.
        /// </summary>
        /// <returns>A task representing the asynchronous operation.</returns>
        public async Task<bool> DisplayConfirmDataEraseNotificationAsync()
        {
            NotificationBehavior notificationResult =
                await NotificationManager.ProcessNotificationAsync(ENotificationName.DdacConfirmDataErase, "");

            // A null result and a result not shown to the user are handled the same way, and
            // nothing is persisted.
            if (notificationResult is null || !notificationResult.IsShownToUser)
            {
                _logger.Info($"ConfirmDataErase notification could not be shown to user.");
                return false;
            }

            _logger.Info($"ConfirmDataErase notification displayed successfully.");
            return true;
        }

        /// <summary>
        /// Display 68 hour remaining Notification.
        /// </summary>
        /// <returns>A task representing the asynchronous operation.</returns>
        public async Task<bool> DisplaySixtyEightHourNotificationAsync()
        {
            DateTime sanitizeDateTime = GetSanitizationDateTime();
            // Same deadline and date format as the SanitizeNow text, e.g. 05:Mar,02:30 pm.
            string customData = $"{sanitizeDateTime.ToString("dd:MMM", CultureInfo.InvariantCulture) + "," + sanitizeDateTime.ToString("hh:mm tt", CultureInfo.InvariantCulture).ToLower()}";
            NotificationBehavior notificationResult =
              await NotificationManager.ProcessNotificationAsync(ENotificationName.DdacSixtyEightHourReminder, customData);

            if (notificationResult is null || !notificationResult.IsShownToUser)
            {
                _logger.Info($"Final Sanitization Reminder notification could not be shown to user.");
                return false;
            }

            _logger.Info($"Final Sanitization Reminder Notification displayed successfully.");
            return true;
        }

        /// <summary>
        /// Display 70 hour Notification.
        /// </summary>
        /// <returns>A task representing the asynchronous operation.</returns>
        public async Task<bool> DisplaySeventyHourNotificationAsync()
        {
            NotificationBehavior notificationResult =
              await NotificationManager.ProcessNotificationAsync(ENotificationName.DdacSeventyHourReminder,"");

            if (notificationResult is null || !notificationResult.IsShownToUser)
            {
                _logger.Info($"SanitizingNow notification could not be shown to user.");
                return false;
            }

            _logger.Info($"SanitizingNow Notification displayed successfully.");
            return true;
        }

        /// <summary>
        /// Delete all the Ddac notifications.
        /// </summary>
        /// <returns>A task representing the asynchronous operation.</returns>
        public async Task DeleteAllNotificationAsync()
        {
            // The list names all four notifications these display methods can raise.
            var notifications = new List<ENotificationName>
            {
                ENotificationName.DdacSanitizeNow,
                ENotificationName.DdacConfirmDataErase,
                ENotificationName.DdacSixtyEightHourReminder,
                ENotificationName.DdacSeventyHourReminder
            };

            _logger.Info("Deleting all Ddac notifications.");

            // Deletions run one after another; an exception from any of them stops the loop and
            // reaches the caller, because this method has no catch.
            foreach (var notificationName in notifications)
            {
                await NotificationManager.DeleteNotificationAsync(notificationName, "");
            }
        }

        /// <summary>
        /// Delete the notification.
        /// </summary>
        /// <returns>A task representing the asynchronous operation.</returns>
        public async Task DeleteNotificationAsync(ENotificationName notificationName)
        {
            // Exceptions are logged and swallowed, so callers cannot tell whether the deletion
            // succeeded.
            try
            {
                _logger.Info($">> Attempting to remove the {notificationName} details");

                await NotificationManager.DeleteNotificationAsync(notificationName, "");

                _logger.Info($"<< {notificationName} details have been removed");
            }
            catch (Exception ex)
            {
                _logger.Error($"Error occurred while deleting notification - {notificationName}: {ex.Message}");
            }
        }

        /// <summary>
        /// Check whether the notification has been shown to the user.
        /// </summary>
        /// <returns>Whether the notification has been shown to the user</returns>
        public async Task<bool> IsNotificationShownToUserAsync()
        {
            bool? isNotificationShown = _sanitizationDataAccess.GetAppSettingValue(EDataSanitizationAppSetting.IsNotificationShown).ToNullableBool();

            // No stored value means the SanitizeNow notification was never attempted, so the
            // answer is false.
            if (!isNotificationShown.HasValue)
            {
                _logger.Info(
                    $"Notification is never shown.");
                return false;
            }

            if (isNotificationShown.GetValueOrDefault())
            {
                _logger.Info(
                    $"Notification already shown.");
                return true;
            }

            // Reached only when false is stored, i.e. the last attempt was not shown and may have
            // left a queue id.
            string queueId = _sanitizationDataAccess.GetAppSettingValue(EDataSanitizationAppSetting.FailedNotificationQueueId);

            // With no queue id there is nothing left to check, and the method returns true.
            if (string.IsNullOrEmpty(queueId))
            {
                _logger.Info($"No failed notifications to show.");
                return true;
            }

            WacNotificationModel wacNotificationModel = await NotificationManager.GetWacNotificationModelAsync(queueId);

            // A null model leaves isShownToUser null, and GetValueOrDefault turns that into false.
            bool? isShownToUser = wacNotificationModel?.IsShownToUser.ToBoolean();

            if (isShownToUser.GetValueOrDefault())
            {
                _logger.Info($"Failed Notification has already been shown to user.");
                // The stored state is promoted to shown and the queue id removed, so later calls
                // return true at the early branch without asking the manager.
                _sanitizationDataAccess.SaveAppSettingValue(EDataSanitizationAppSetting.IsNotificationShown, true.ToString());
                _sanitizationDataAccess.DeleteAppSettingValue(EDataSanitizationAppSetting.FailedNotificationQueueId);
                return true;
            }
            else
            {
                _logger.Warning("Notification is not displayed to user.");
                return false;
            }
        }

        /// <summary>
        /// Get SanitizationDateTime.
        /// </summary>
        /// <returns>SanitizationDateTime</returns>
        private DateTime GetSanitizationDateTime()
        {
            // The latest command time is read as a Unix timestamp, converted to system time, and
            // the fixed maximum command age in hours is added to it.
            return Extension.ConvertToSystemDateTimeFromUnixTimeStamp(_sanitizationDataAccess.GetLatestCommandTime()).
                AddHours(DataSanitizationConstants.Misc.MaxCommandAgeInHours);
        }
    }
}
