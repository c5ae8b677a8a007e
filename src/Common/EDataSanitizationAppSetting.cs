namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Common;

/// <summary>
/// Enum for Data sanitization AppSetting
/// </summary>
public enum EDataSanitizationAppSetting
{
    /// <summary>
    /// Local key to encrypt and decrypt password.
    /// </summary>
    EncryptDecryptKey,

    /// <summary>
    /// The unzipped Ddac.cab file path.
    /// </summary>
    DdacCabFilePath,

    /// <summary>
    /// Bios Mode after the command has completed.
    /// </summary>
    CurrentBiosMode,

    /// <summary>
    /// True or False to signal if Dcc is supported.
    /// </summary>
    IsDccSupported,

    /// <summary>
    /// Last Sync Time.
    /// </summary>
    LastSyncTime,

    /// <summary>
    /// Sanitization Parameters Response Xml to be sent to pre-installer.
    /// </summary>
    SanitizationParametersXml,

    /// <summary>
    /// Silent NotificationEnabled Flag.
    /// 0: Isn't silent
    /// 1: Silent
    /// </summary>
    SilentNotificationEnabled,

    /// <summary>
    /// IsNotificationShown Flag.
    /// 0: Unflagged
    /// 1: Flagged
    /// </summary>
    IsNotificationShown,

    /// <summary>
    /// FailedNotificationQueueID.
    /// </summary>
    FailedNotificationQueueId,

    /// <summary>
    /// SanitizationIso File Hash
    /// </summary>
    SanitizationIsoFileHash
}
