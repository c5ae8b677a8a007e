using Torritix.SupportAssist.Client.Plugin.DataSanitization.Common;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Rest;

/// <summary>
/// Interface to hold all rest methods of Pre-Installer software.
/// </summary>
public interface IDdacSatdRestInterface
{   
    /// <summary>
    /// Gets the sanitization parameters.
    /// </summary>
    /// <returns>Response</returns>
    SanitizationParametersResponse GetSanitizationParameters();
}
