using System.Threading.Tasks;
using Torritix.SupportAssist.Client.DomainModel;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Utility;

///<summary>
/// Handles the scheduling of data sanitization events.
///</summary>
public interface ISchedulerUtility  : IDdacUtility
{
    /// <summary>
    /// Created Download retry task.
    /// </summary>
    /// <param name="commandTime">CommandTime.</param>
    Task CreateDownloadRetryScheduleAsync(long commandTime);
    
    /// <summary>
    /// Created sanitization retry task.
    /// </summary>
    /// <param name="commandTime">CommandTime.</param>
    Task CreateSanitizationRetryScheduleAsync(long commandTime);

    /// <summary>
    /// Create 68 Hour Notification Event
    /// </summary>
    /// <param name="commandTime">Command Time</param>
    Task CreateSixtyEightHourNotificationScheduleAsync(long commandTime);

    /// <summary>
    /// Creates 72 Hour Notification Event
    /// </summary>
    /// <param name="commandTime">Command Time.</param>
    Task CreateSeventyTwoHourNotificationScheduleAsync(long commandTime);

    /// <summary>
    /// Cancel All Schedule Events wrap up method.
    /// </summary>
    Task CancelAllAsync();

    /// <summary>
    /// Cancel Download retry task.
    /// </summary>
    Task CancelDownloadRetryScheduleAsync();

    /// <summary>
    /// Cancel sanitization retry task.
    /// </summary>
    Task CancelSanitizationRetryScheduleAsync();

    /// <summary>
    /// Cancel Sixty Eight Hour Notification Event.
    /// </summary>
    Task CancelSixtyEightHourNotificationScheduleAsync();

    /// <summary>
    /// Cancel Seventy Two Hour Notifiaction Event.
    /// </summary>
    Task CancelSeventyTwoHourNotificationScheduleAsync();

    /// <summary>
    /// Checks if the scheduled event job is expired.
    /// </summary>
    /// <param name="scheduleEventName">Schedule Name.</param>
    /// <param name="commandTime">Command Time.</param>
    /// <returns>True, If the commandTime has expired.</returns>
    Task<bool> IsSchedulerJobExpiredAsync(EScheduleEventName scheduleEventName, long commandTime);
}
