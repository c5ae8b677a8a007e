using System.Threading.Tasks;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Common;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.DCC;

/// <summary>
/// Interface for DCC operations.
/// </summary>
public interface IDccManager
{
    /// <summary>
    /// To pull the Bios Mode.
    /// </summary>
    /// <returns>Enum containing the bios mode.</returns>
    Task<EBiosMode> GetBiosModeAsync();

    /// <summary>
    /// To Update the Bios Mode.
    /// </summary>
    /// <param name="biosMode">Required Bios Mode.</param>
    /// <returns>Bool depending on whether the operation successful or not.</returns>
    Task<bool> SetBiosModeAsync(EBiosMode biosMode);

    /// <summary>
    /// To Reset the Bios Mode.
    /// </summary>
    /// <returns>Bool depending on whether the operation successful or not.</returns>
    Task<bool> ResetBiosModeAsync();

    /// <summary>
    /// To Disable OS Recovery.
    /// </summary>
    /// <returns>Bool depending on whether the operation successful or not.</returns>
    Task<bool> DisableOsRecoveryAsync();

    /// <summary>
    /// To Get Microsoft UEFI CA state.
    /// </summary>
    /// <returns>Microsoft UEFI CA State.</returns>
    Task<EMicrosoftUefiCAState> GetMicrosoftUefiCAStateAsync();
}
