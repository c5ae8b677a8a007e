using Torritix.SupportAssist.Client.RestFramework;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Rest;

/// <summary>
/// Registry for all rest endpoint urls to hit for data sanitization.
/// </summary>
public interface IDdacUrlRegistry 
{
    /// <summary>
    /// URL to hit to get sanitization parameters.
    /// </summary>
    string SanitizationParametersUrl { get; }
}
