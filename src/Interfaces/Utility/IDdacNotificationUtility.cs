using System.Threading.Tasks;
using Torritix.SupportAssist.Client.DomainModel;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Utility;

///<summary>
///To handle all the notification activity.
///</summary>
public interface IDdacNotificationUtility : IDdacUtility
{
    /// <summary>
    /// Displays Sanitize Now! Notification to the user.
    /// </summary>
    /// <returns>True, when the user clicks on the button else false.</returns>
    Task<bool> DisplaySanitizeNowNotificationAsync();

    /// <summary>
    /// Displays Confirm Data Erase Notification to the user.
    /// </summary>
    /// <returns>True, when the user clicks on the button else false.</returns>
    Task<bool> DisplayConfirmDataEraseNotificationAsync();

    /// <summary>
    /// Displays 68 Hour Notification to the user.
    /// </summary>
    /// <returns>True, when the user clicks on the button else false.</returns>
    Task<bool> DisplaySixtyEightHourNotificationAsync();

    /// <summary>
    /// Displays Final 72 Hour Notification to the user.
    /// </summary>
    /// <returns>True, when the user clicks on the button else false.</returns>
    Task<bool> DisplaySeventyHourNotificationAsync();

    /// <summary>
    /// Deletes all notification item which are targeted to close on restart.
    /// </summary>
    Task DeleteAllNotificationAsync();

    /// <summary>
    /// Delete the notification by its name.
    /// </summary>
    /// <param name="notificationName"> Name of the notification.</param>
    Task DeleteNotificationAsync(ENotificationName notificationName);

    /// <summary>
    /// Check if at least one notification has been shown to the user
    /// </summary>
    /// <returns>True or False.</returns>
    Task<bool> IsNotificationShownToUserAsync();
}
