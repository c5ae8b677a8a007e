namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Rest;

/// <summary>
/// Provides the keys used to read the endpoints and to call the SATD gateway.
/// </summary>
public interface IDdacKeyProvider
{
    /// <summary>
    /// Gets the access provider key that the endpoints are encrypted with.
    /// </summary>
    /// <returns>Access provider key.</returns>
    string GetAccessProviderKey();

    /// <summary>
    /// Gets the SATD gateway API key of a build.
    /// </summary>
    /// <param name="build">Build of the installed client.</param>
    /// <returns>API key, or empty when the build has none.</returns>
    string GetSatdGatewayApiKey(string build);
}
