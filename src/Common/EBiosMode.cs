namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Common;

/// <summary>
/// Bios Mode Values Enumerations
/// </summary>
public enum EBiosMode
{
    /// <summary>
    /// Bios Mode value could not be fetched.
    /// </summary>
    None,

    /// <summary>
    /// AHCI Bios Mode.
    /// </summary>
    Ahci,

    /// <summary>
    /// ATA Bios Mode.
    /// </summary>
    /// <remarks>
    /// This mode will have restricted access to send SSD Sanitize Command.
    /// To call and execute request, this bios mode must be converted to RAID.
    /// </remarks>
    Ata,

    /// <summary>
    /// Combined Bios Mode.
    /// </summary>
    /// <remarks>This mode is only applicable for CCTK Tool to Fetch Bios Mode.</remarks>
    Combined,

    /// <summary>
    /// Disabled Bios Mode.
    /// </summary>
    Disabled,

    /// <summary>
    /// RAID Bios Mode.
    /// </summary>
    Raid,

    /// <summary>
    /// Smart Response Bios Mode.
    /// </summary>
    SmartResponse
}
