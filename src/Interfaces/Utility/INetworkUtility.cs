using System.Threading.Tasks;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Utility;

/// <summary>
/// Handles the network connectivity.
/// </summary>
public interface INetworkUtility : IDdacUtility
{
    /// <summary>
    /// Checks if the network is available.
    /// </summary>
    /// <returns>True if the network is available, else false.</returns>
    Task<bool> IsNetworkAvailableAsync();
}
