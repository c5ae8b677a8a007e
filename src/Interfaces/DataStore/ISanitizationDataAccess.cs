using Torritix.SupportAssist.Client.Plugin.DataSanitization.Common;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.DataStore.Entities;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.DataStore;

/// <summary>
/// Interface for data access methods related to SDA
/// </summary>
public interface ISanitizationDataAccess
{
    /// <summary>
    /// To save a app setting value.
    /// </summary>
    /// <param name="appSetting">Required App-Setting.</param>
    /// <param name="value">Value to be saved.</param>
    /// <param name="isEncrypted">Flag, which indicates whether it to be encrypted or not.</param>
    /// <returns>Flag, which indicates whether the operation has succeeded or not.</returns>
    public bool SaveAppSettingValue(EDataSanitizationAppSetting appSetting, string value, bool isEncrypted = false);

    /// <summary>
    /// Get's the value based on the request.
    /// </summary>
    /// <param name="appSetting">Required app setting.</param>
    /// <returns>Value of the app setting key.</returns>
    public string GetAppSettingValue(EDataSanitizationAppSetting appSetting);

    /// <summary>
    /// Deletes App Setting value in the database. 
    /// </summary>
    /// <param name="appSetting">Required App-Setting.</param>
    /// <returns>Flag, which indicates whether the operation has succeeded or not.</returns>
    public bool DeleteAppSettingValue(EDataSanitizationAppSetting appSetting);

    /// <summary>
    /// Get Command by its Execution time.
    /// </summary>
    /// <param name="commandTime">scheduled Time.</param>
    /// <returns>Sanitization command.</returns>
    SanitizationCommand GetCommandByTime(long commandTime);

    /// <summary>
    /// Save the Command as executed.
    /// </summary>
    /// <param name="commandTime">Execution Time.</param>
    /// <returns>True or False.</returns>
    bool SaveCommand(long commandTime);

    /// <summary>
    /// Returns Latest Command Execution time.
    /// </summary>
    /// <returns>Command Execution Time.</returns>
    long GetLatestCommandTime();
}
