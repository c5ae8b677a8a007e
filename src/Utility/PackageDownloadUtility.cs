/*
 * Downloads a signed package into a feature folder under the install's program-data directory,
 * checks its signature, and unpacks it. DownloadPackage starts an asynchronous download and blocks
 * the calling thread on an AutoResetEvent. DownloadManager_DownloadCompleted stores the reported
 * status in a shared field and then signals the event. ExtractPackage expects the .cab file to be
 * in place already, so it runs after a successful DownloadPackage, or after
 * IsPackageAlreadyDownloaded returns true. It turns the cab into a zip, extracts the zip into the
 * same folder, and saves a hash of one extracted file.
 */
using System;
using System.IO;
using System.Threading;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Common;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.DataStore;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Utility;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.DownloadManager;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.Utilities;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Utility
{
    /// <summary>
    /// Downloads the sanitization package.
    /// </summary>
    internal class PackageDownloadUtility : IPackageDownloadUtility
    {
        #region Members

        private readonly ICabUtility _cabUtility;
        private readonly ICertificateUtility _certificateUtility;
        private readonly IDdacFileUtility _fileUtility;
        private readonly IDownloadManager _downloadManager;
        /// <summary>
        /// Caches the feature folder path; a null or empty value makes DdacDirectory compute it
        /// again.
        /// </summary>
        private string _ddacDirectory;
        private string _programDataDir;
        private readonly ILogger _logger = LogManager.GetLogger(typeof(IPackageDownloadUtility));

        // It is used to block further execution until the response of the download request is received.
        private readonly AutoResetEvent _autoResetEventForDownload = new AutoResetEvent(false);
        /// <summary>
        /// Failed is the starting value of each download, so any exception before the completion
        /// event arrives reports Failed.
        /// </summary>
        private EDownloadStatus downloadStatus = EDownloadStatus.Failed;

        #endregion

        #region Properties

        private readonly IPluginResolver _pluginResolver;
        private readonly ISanitizationDataAccess _sanitizationDataAccess;

        /// <summary>
        /// The central data store is looked up through the plugin resolver on every access; it is
        /// not cached.
        /// </summary>
        private ICentralDataStore CentralDataStore => _pluginResolver.GetExternalPlugin(DataSanitizationManager.Agent, typeof(ICentralDataStore)) as ICentralDataStore;

        /// <summary>
        /// Blocks on the install-details query. Because of ??=, only a non-null directory is
        /// cached, so a null result is fetched again on the next access.
        /// </summary>
        private string ProgramDataDir => _programDataDir ??= CentralDataStore.GetInstallDetailsAsync().GetAsyncResult()?.ProgramDataDir;

        /// <summary>
        /// The folder is derived from ProgramDataDir, so the first access can trigger both lookups.
        /// </summary>
        private string DdacDirectory => String.IsNullOrEmpty(_ddacDirectory) ? _ddacDirectory = FolderPath.GetFolderPath(EFeaurePath.DdacDir, ProgramDataDir) : _ddacDirectory;

        #endregion

        #region Constructor

        public PackageDownloadUtility(ICertificateUtility certificateUtility,
                                      IDdacUtilityManager ddacUtilityManager,
                                      IDownloadManager downloadManager,
                                      IPluginResolver pluginResolver,
                                      ISanitizationDataAccess sanitizationDataAccess)
        {
            // The cab and file utilities come from the utility manager rather than being injected
            // directly.
            _cabUtility = ddacUtilityManager.GetUtility<ICabUtility>();
            _certificateUtility = certificateUtility;
            _fileUtility = ddacUtilityManager.GetUtility<IDdacFileUtility>();
            _downloadManager = downloadManager;
            _pluginResolver = pluginResolver;
            _sanitizationDataAccess = sanitizationDataAccess;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Verifies whether the DDAC package is already downloaded in the target location.
        /// </summary>
        /// <returns>Returns <b>true</b> if the DDAC .cab file exists in the target location; Otherwise returns <b>false</b>.</returns>
        public bool IsPackageAlreadyDownloaded()
        {
            _logger.Info("Verifying whether the DDAC .cab file exists in the target location...");
            var ddacCabFilePath = Path.Combine(DdacDirectory, DataSanitizationConstants.FileNames.DdacCabFile);

            // A missing cab returns false so that the caller goes on to download it.
            if (!_fileUtility.FileExists(ddacCabFilePath))
            {
                _logger.Info("Package does not exist in the target location.");
                return false;
            }

            // Verify if the existing package is in proper format
            if (!_certificateUtility.ValidateFileCertificate(ddacCabFilePath))
            {
                _logger.Warning(@"The existing package does not contains a valid signature");
                // An unsigned or invalid cab is deleted before returning false, so a later
                // download writes a fresh file at the same path.
                _fileUtility.DeleteFile(ddacCabFilePath);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Download the DDAC package from the download path.
        /// </summary>
        /// <returns>Returns the <see cref="EDownloadStatus"/> of the download.</returns>
        public EDownloadStatus DownloadPackage()
        {
            try
            {
                _logger.Info(">> Download DDAC Package.");
                // Resetting to Failed on each call stops a Success from an earlier download being
                // returned if this call exits before the completion event.
                downloadStatus = EDownloadStatus.Failed;

                // The target folder must exist before the download manager writes the cab into it.
                DirectoryUtility.CreateDirectory(DdacDirectory);

                var downloadedPackageFilePath = Path.Combine(DdacDirectory, DataSanitizationConstants.FileNames.DdacCabFile);
                var downloadFolderPath = CentralDataStore.GetSiteConfigSettingValueAsync(ESiteConfigSettings.BaseUpdateUrl).GetAsyncResult();

                // When the base URL is missing, the method returns before subscribing or waiting,
                // so no completion event is involved.
                if (String.IsNullOrEmpty(downloadFolderPath))
                {
                    _logger.Error("Invalid Download Path.");
                    return EDownloadStatus.Failed;
                }

                // Removing the handler before adding it keeps exactly one subscription across
                // repeated calls. A doubled handler would Set the event twice, and the extra
                // signal would release the next download's wait at once with a stale status.
                _downloadManager.DownloadCompleted -= DownloadManager_DownloadCompleted;
                _downloadManager.DownloadCompleted += DownloadManager_DownloadCompleted;

                // The stored proxy is converted and passed to the download, which then runs while
                // this thread waits for the completion handler's signal.
                var proxy = CentralDataStore.GetProxyAsync().GetAsyncResult();

                //Downloading file from the download location
                _downloadManager.DownLoad(downloadFolderPath, EBaseLocation.None, downloadedPackageFilePath,
                       ProxyUtility.ConvertProxyToWebProxy(proxy), true);

                // Wait until the download status is notified through the event.
                _autoResetEventForDownload.WaitOne();
            }
            catch (Exception exception)
            {
                // Exceptions during setup are only logged; the method then returns the Failed
                // value set at the start.
                _logger.Info($"Failed to initiate the download of package due to an error: {exception.Message}");
            }

            // After the wait, this is the status written by DownloadManager_DownloadCompleted.
            return downloadStatus;
        }

        /// <summary>
        /// Extract the package.
        /// </summary>
        /// <returns><b>true</b> if the package extracted; Otherwise <b>false</b>.</returns>
        public bool ExtractPackage()
        {
            try
            {
                _logger.Info("Extracting Ddac.cab");
                // This is the same cab path that IsPackageAlreadyDownloaded checks and
                // DownloadPackage writes.
                var downloadedPackagePath = Path.Combine(DdacDirectory, DataSanitizationConstants.FileNames.DdacCabFile);

                // Verify if the existing package is in proper format
                if (!_certificateUtility.ValidateFileCertificate(downloadedPackagePath))
                {
                    _logger.Error("Invalid file certificate.");
                    return false;
                }

                //Decompress cab file to zip file.
                string decompressedFilePath = Path.Combine(DdacDirectory, DataSanitizationConstants.FileNames.DdacZipFile);
                // Because && short-circuits, the zip's existence is checked only after
                // decompression reports success. Both must hold before extraction starts.
                var success = _cabUtility.DecompressCabFile(downloadedPackagePath, DdacDirectory) && File.Exists(decompressedFilePath);

                if (success)
                {
                    // Files are extracted next to the cab, and the hash file path below is
                    // resolved inside this folder.
                    ZipUtility.ExtractToDirectory(decompressedFilePath, DdacDirectory);

                    //Delete the decompressed zip file after extracting
                    _fileUtility.DeleteFile(decompressedFilePath);

                    //Save the hash of the file downloaded                    
                    var isoHash = HashUtility.GetHashFromFile(Path.Combine(DdacDirectory, DataSanitizationConstants.Blancco.BlanccoDirectoryName, DataSanitizationConstants.Blancco.SanitizationOsFileName));
                    //_sanitizationDataAccess should not be null at this time
                    _sanitizationDataAccess.SaveAppSettingValue(EDataSanitizationAppSetting.SanitizationIsoFileHash, isoHash, true);
                }

                // A failure while extracting, deleting or hashing throws into the catch block and
                // returns false, so true means every step completed.
                _logger.Info($"Is the Ddac.cab successfully extracted: {success}");
                return success;
            }
            catch (Exception exception)
            {
                _logger.Error($"Failed to extract cab. Error : {exception.Message}");
                return false;
            }
        }

        /// <summary>
        /// Cancellation goes through the download manager. A thread blocked in DownloadPackage
        /// resumes only when the completion handler sets the event.
        /// </summary>
        public void CancelDownload()
        {
            _logger.Info("Canceling in progress DDAC downloads");
            _downloadManager.CancelDownload();
        }

        #endregion

        #region Private Methods

        private void DownloadManager_DownloadCompleted(object sender, ProgressEventArgs args)
        {
            // The status is stored before Set, so the released thread reads this download's result
            // rather than the Failed default.
            downloadStatus = args.Status;

            if (args.Status == EDownloadStatus.Success)
            {
                _logger.Info("DCC downloaded success.");
            }
            else if (args.Status == EDownloadStatus.Canceled)
            {
                _logger.Error($"Download was canceled : {args.Message}");
            }
            else
            {
                _logger.Error($"Download failed due to {args.Message}");
            }

            // Signals the single waiting DownloadPackage call; the auto-reset event then returns
            // to unsignaled for the next download.
            _autoResetEventForDownload.Set();
        }
        #endregion
    }
}
