using System.Collections.Generic;
using Torritix.SupportAssist.Client.PipeCommunication;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Common;

/// <summary>
/// Provides methods to create pipe instance.
/// </summary>
public interface IPipeServerFactory
{
    /// <summary>
    /// Creates ICommunicationPipeServer instance.
    /// </summary>
    /// <param name="pipeName">pipe name.</param>
    /// <param name="requiredCertList">list of certificates subjects that are permitted to send messages.</param>
    /// <returns>Pipe instance.</returns>
    ICommunicationPipeServer CreatePipeServer(string pipeName, List<string> requiredCertList);
}
