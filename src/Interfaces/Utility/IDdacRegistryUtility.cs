using Microsoft.Win32;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Utility;

///<summary>
/// Handle all registry related activity.
///</summary>
public interface IDdacRegistryUtility : IDdacUtility
{
    /// <summary>
    /// Returns Registry key for the specified hKey.
    /// </summary>
    /// <param name="hKey"> Registry root hive.</param>
    /// <param name="view">Registry View RegistryView.Registry32 OR RegistryView.Registry64.</param>
    /// <returns>Base registry key.</returns>
    RegistryKey OpenBaseKey(RegistryHive hKey, RegistryView view);

    /// <summary>
    /// Opens the required sub key.
    /// </summary>
    /// <param name="baseKey">Key of the base node i.e tree node.</param>
    /// <param name="keyName">Node Name. Child of base key node.</param>
    /// <returns>Sub registry key.</returns>
    RegistryKey OpenSubKey(RegistryKey baseKey, string keyName);
}
