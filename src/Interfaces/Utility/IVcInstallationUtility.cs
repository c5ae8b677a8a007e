using System.Threading.Tasks;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Utility;

///<summary>
///To handle PreRequisite, VC_Redist installation.
///</summary>
public interface IVcInstallationUtility : IDdacUtility
{
    /// <summary>
    /// Is Vc++ Redist installed on the Machine.
    /// </summary>
    /// <returns>True or False.</returns>
    Task<bool> IsInstalledAsync();

    /// <summary>
    /// Command supportassist agent to install VC Redist.
    /// </summary>
    /// <returns>Result True or False.</returns>
    Task<bool> InstallAsync();
}
