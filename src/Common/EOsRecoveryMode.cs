namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Common;

/// <summary>
/// Enum for OS Recovery Mode
/// </summary>
public enum EOsRecoveryMode
{
    /// <summary>
    /// OS Recovery is enabled.
    /// </summary>
    Enabled,

    /// <summary>
    /// OS Recovery is disabled.
    /// </summary>
    Disabled
}
