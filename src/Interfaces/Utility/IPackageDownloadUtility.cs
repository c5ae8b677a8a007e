using Torritix.SupportAssist.Client.DownloadManager;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Utility;

///<summary>
///Defines to hold the Download and Extraction of files.
///</summary>
public interface IPackageDownloadUtility : IDdacUtility
{
    /// <summary>
    /// Checks if the Package is Already Downloaded and valid.
    /// </summary>
    /// <returns>True if valid (available), False if not valid (available).</returns>
    bool IsPackageAlreadyDownloaded();

    /// <summary>
    /// Download's the package
    /// </summary>
    /// <returns>Download's execution status.</returns>
    EDownloadStatus DownloadPackage();

    /// <summary>
    /// Extracts the downloaded package.
    /// </summary>
    /// <returns>True if the package is correct and extracted successfully.</returns>
    bool ExtractPackage();

    /// <summary>
    /// Cancels active file download.
    /// </summary>
    void CancelDownload();
}
