namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Common;

/// <summary>
/// Values to signal the Current Flow execution.
/// </summary>
public enum EPipelineStep
{
    /// <summary>
    /// Marks the completion of the process.
    /// </summary>
    None,

    /// <summary>
    /// Siteconfiguration Flow Step.
    /// </summary>
    SiteConfiguration,

    /// <summary>
    /// Ddac Configuration Flow Step.
    /// </summary>
    DdacConfiguration,

    /// <summary>
    /// DCC Mode Validation Validation Flow Step.
    /// </summary>
    DccModeValidation,

    /// <summary>
    /// DCC Mode Change Flow Step.
    /// </summary>
    DccModeChange,

    /// <summary>
    /// Reset Flow Step.
    /// </summary>
    ResetBiosMode,

    /// <summary>
    /// Pre-Installer Flow Step.
    /// </summary>
    ConfigurePreInstaller,

    /// <summary>
    /// Device Restart Flow Step.
    /// </summary>
    RestartDevice,

    /// <summary>
    /// File Download Flow Step.
    /// </summary>
    CabDownload,

    /// <summary>
    /// Validate Command Time Flow Step.
    /// </summary>
    ValidateCommandTime,

    /// <summary>
    /// Sanitize Now! Flow Step.
    /// </summary>
    SanitizeNowNotification,

    /// <summary>
    /// OS Recovery disable Flow Step.
    /// </summary>
    DisableOsRecovery,

    /// <summary>
    /// Network Connectivity check Flow Step.
    /// </summary>
    NetworkConnectivityCheck,

    /// <summary>
    /// File and Click regulation feed upload Flow Step.
    /// </summary>
    FileAndClickFeedUpload,

    /// <summary>
    /// To read Microsoft UEFI CA ON/OFF state.
    /// </summary>
    MicrosoftUefiCACheck,
}
