using System.Threading.Tasks;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Blancco;

/// <summary>
/// Handles the Presinstaller Agents actions.
/// </summary>
public interface ISanitizationPreinstallerAgent
{
    /// <summary>
    /// Executes the command by spawning the pre-installer.
    /// </summary>
    /// <returns>True if preinstaller has started successfully, else false.</returns>
    Task<bool> ExecuteCommandAsync();
}
