namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Common;

/// <summary>
/// Enum for Microsoft UEFI CA state
/// </summary>
public enum EMicrosoftUefiCAState
{
    /// <summary>
    /// No value. 
    /// </summary>
    None,

    /// <summary>
    /// Microsoft UEFI CA not found in the device.
    /// </summary>
    NotAvailable,

    /// <summary>
    /// Microsoft UEFI CA  is enabled.
    /// </summary>
    Enabled,

    /// <summary>
    /// Microsoft UEFI CA  is disabled.
    /// </summary>
    Disabled
}
