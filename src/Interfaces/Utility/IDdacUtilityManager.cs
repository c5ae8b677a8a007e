namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Utility;

///<summary>
/// It will hold all remaining utilities together..
///</summary>
public interface IDdacUtilityManager
{
    /// <summary>
    /// Gets the required utility 
    /// </summary>
    /// <typeparam name="T">Required Type.</typeparam>
    /// <returns>Utility instance.</returns>
    T GetUtility<T>() where T : IDdacUtility;
}
