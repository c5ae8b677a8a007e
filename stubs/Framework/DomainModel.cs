// Stand-in for the client agent's domain model: commands, names, settings keys and constants that the
// plug-in exchanges with the agent and its other plug-ins.
namespace Torritix.SupportAssist.Client.DomainModel
{
    /// <summary>
    /// A command sent through the message router.
    /// </summary>
    public class BaseCommand
    {
        /// <summary>Name of the handler, less its trailing "Api".</summary>
        public string MessageId { get; set; }

        /// <summary>Command for the handler.</summary>
        public string Command { get; set; }
    }

    /// <summary>
    /// A response message of the agent.
    /// </summary>
    public class MessageResponse
    {
        /// <summary>Name of the message.</summary>
        public string MessageId { get; set; }
    }

    /// <summary>
    /// Kinds of service a plug-in provides.
    /// </summary>
    public enum EServiceType
    {
        /// <summary>Unknown.</summary>
        Unknown,

        /// <summary>The framework.</summary>
        Framework,

        /// <summary>The data collection framework.</summary>
        DCF,

        /// <summary>Data sanitization.</summary>
        DataSanitization
    }

    /// <summary>
    /// Names of notifications and of notification sources.
    /// </summary>
    public enum ENotificationName
    {
        /// <summary>Notification before sanitization.</summary>
        PRE_SANITIZATION_NOTIFICATION,

        /// <summary>Sanitization retry notification.</summary>
        SANITIZATION_RETRY_NOTIFICATION,

        /// <summary>The user's confirmation notification.</summary>
        USER_CONFIRM_NOTIFICATION,

        /// <summary>Sanitize now.</summary>
        DdacSanitizeNow,

        /// <summary>Confirm the data erase.</summary>
        DdacConfirmDataErase,

        /// <summary>68-hour reminder.</summary>
        DdacSixtyEightHourReminder,

        /// <summary>Final notice.</summary>
        DdacSeventyHourReminder,

        /// <summary>Grace period expired.</summary>
        DdacGracePeriodExpired
    }

    /// <summary>
    /// Names of the scheduled jobs. Each event name has the value of the schedule it is registered
    /// under.
    /// </summary>
    public enum EScheduleEventName
    {
        /// <summary>Download retry job.</summary>
        DerDownload_RetrySchedule,

        /// <summary>Sanitization retry job.</summary>
        SanitizationInProgress_RetrySchedule,

        /// <summary>68-hour notification job.</summary>
        SanitizationInProgress_SixtyEightHoursNotification,

        /// <summary>72-hour notification job.</summary>
        SanitizationInProgress_SeventyTwoHoursNotification,

        /// <summary>The sanitization retry job's event.</summary>
        SanitizationRetryEvent = SanitizationInProgress_RetrySchedule,

        /// <summary>The 68-hour notification job's event.</summary>
        SixtyEightHourNotificationEvent = SanitizationInProgress_SixtyEightHoursNotification,

        /// <summary>The 72-hour notification job's event.</summary>
        SeventyTwoHourNotificationEvent = SanitizationInProgress_SeventyTwoHoursNotification
    }

    /// <summary>
    /// DDAC job constants, in hours from the command time.
    /// </summary>
    public static class DdacConstants
    {
        /// <summary>Retry jobs expire 67 hours after the command.</summary>
        public const int DdacSixtySevenHoursExpirationTime = 67;

        /// <summary>The 68-hour job expires 71 hours after the command.</summary>
        public const int DdacSeventyOneHoursExpirationTime = 71;

        /// <summary>The 72-hour job expires 73 hours after the command.</summary>
        public const int DdacSeventyThreeHoursExpirationTime = 73;

        /// <summary>The 68-hour notification is due 68 hours after the command.</summary>
        public const int Ddac68HourNotifcationExpirationTime = 68;

        /// <summary>The 72-hour notification is due 72 hours after the command.</summary>
        public const int Ddac72HourNotifcationExpirationTime = 72;
    }

    /// <summary>
    /// Application settings of the central data store.
    /// </summary>
    public enum EAppSetting
    {
        /// <summary>User interface language.</summary>
        Locale,

        /// <summary>The device's RSA key pair.</summary>
        DeviceKeyPair
    }

    /// <summary>
    /// Site configuration settings.
    /// </summary>
    public enum ESiteConfigSettings
    {
        /// <summary>Where the erase package is downloaded from.</summary>
        BaseUpdateUrl,

        /// <summary>Proactive support subscription URL.</summary>
        ProactiveSupportSubscriptionUrl
    }

    /// <summary>
    /// Kinds of upload.
    /// </summary>
    public enum EUploadType
    {
        /// <summary>Data sanitization logs.</summary>
        Ddac
    }

    /// <summary>
    /// Folders of the installed client.
    /// </summary>
    public enum EFeaurePath
    {
        /// <summary>Program data.</summary>
        ProgramData,

        /// <summary>The DDAC package folder.</summary>
        DdacDir,

        /// <summary>Data sanitization folder of the client.</summary>
        SADataSanitization,

        /// <summary>Common application data of the client.</summary>
        SAAppDataCommon,

        /// <summary>Data sanitization folder.</summary>
        DataSanitization
    }

    /// <summary>
    /// Proxy options.
    /// </summary>
    public enum EProxyOption
    {
        /// <summary>No proxy.</summary>
        None,

        /// <summary>A proxy set by hand.</summary>
        Manual
    }

    /// <summary>
    /// Proxy settings of the client.
    /// </summary>
    public class Proxy
    {
        /// <summary>Option.</summary>
        public EProxyOption ProxyOption { get; set; }

        /// <summary>Address.</summary>
        public string ProxyAddress { get; set; }

        /// <summary>Port.</summary>
        public int ProxyPort { get; set; }

        /// <summary>User name.</summary>
        public string ProxyUserName { get; set; }

        /// <summary>Password.</summary>
        public string ProxySecretCode { get; set; }
    }

    /// <summary>
    /// Details of the installed client.
    /// </summary>
    public class InstallDetails
    {
        /// <summary>Program data folder.</summary>
        public string ProgramDataDir { get; set; }

        /// <summary>Build of the client.</summary>
        public string Build { get; set; }
    }
}

namespace Torritix.SupportAssist.Client.DomainModel.Notification
{
    /// <summary>
    /// What became of a notification request.
    /// </summary>
    public class NotificationBehavior
    {
        /// <summary>Whether it was shown to the user; otherwise it was queued.</summary>
        public bool IsShownToUser { get; set; }

        /// <summary>Queue id of a queued notification.</summary>
        public Guid QueueId { get; set; }
    }

    /// <summary>
    /// State of a queued notification.
    /// </summary>
    public class WacNotificationModel
    {
        /// <summary>"True" once shown to the user.</summary>
        public string IsShownToUser { get; set; }
    }
}

namespace Torritix.SupportAssist.Client.DomainModel.Sanitization
{
    /// <summary>
    /// Parameters of an erase command.
    /// </summary>
    public class SanitizationParameters
    {
        /// <summary>Command time, in Unix seconds.</summary>
        public long CommandTime { get; set; }
    }

    /// <summary>
    /// Actions of scheduled events.
    /// </summary>
    public enum ESanitizationAction
    {
        /// <summary>Download the package.</summary>
        DOWNLOAD,

        /// <summary>Confirm the data erase.</summary>
        CONFIRM_DATA_ERASE,

        /// <summary>Show the 68-hour notification.</summary>
        SHOW_SIXTY_EIGHT_HOUR_NOTIFICATION,

        /// <summary>Show the 72-hour notification.</summary>
        SHOW_SEVENTYTWO_HOURS_NOTIFICATION
    }

    /// <summary>
    /// Buttons of the notifications.
    /// </summary>
    public enum ESanitizationNotificationAction
    {
        /// <summary>Remind me later.</summary>
        REMIND_ME_LATER,

        /// <summary>Start now.</summary>
        START_NOW,

        /// <summary>Erase the data.</summary>
        CONFIRM_ERASE_DATA,

        /// <summary>Cancel the erase.</summary>
        CANCEL_ERASE_DATA
    }

    /// <summary>
    /// Operations that report status.
    /// </summary>
    public enum ESanitizationOperation
    {
        /// <summary>Switching the controller mode.</summary>
        SetDccBios
    }

    /// <summary>
    /// Status codes of the operations.
    /// </summary>
    public enum ESanitizationStatusCode
    {
        /// <summary>A tool's signature is invalid.</summary>
        InvalidFileSignature,

        /// <summary>The mode switch started.</summary>
        SetDccBiosInitiated,

        /// <summary>The mode switch completed.</summary>
        SetDccBiosCompleted,

        /// <summary>The mode switch failed.</summary>
        SetDccBiosFailed,

        /// <summary>The runtime installer's signature is invalid.</summary>
        VCRedistributableInvalidSignature
    }

    /// <summary>
    /// A sanitization status change.
    /// </summary>
    public class SanitizationStatusChangedEventArgs : EventArgs
    {
        /// <summary>Operation.</summary>
        public ESanitizationOperation Operation { get; set; }

        /// <summary>Status code.</summary>
        public ESanitizationStatusCode StatusCode { get; set; }

        /// <summary>Status message.</summary>
        public string StatusMessage { get; set; }

        /// <inheritdoc/>
        public override string ToString()
        {
            return $"{Operation} | {StatusCode} | {StatusMessage}";
        }
    }
}
