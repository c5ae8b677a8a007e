using Torritix.Client.Framework.Interfaces;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Common;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Utility;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.Utilities;
using Microsoft.Win32;
using System;
using System.Threading.Tasks;
namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Utility
{
    /// <summary>
    /// This class implements the interface <see cref="IVcInstallationUtility"/> and <see cref="IDdacUtility"/>
    /// </summary>
    public class Vc2022InstallationUtility : IVcInstallationUtility, IDdacUtility
    {
        #region Private Variables
        /// <summary>
        /// Agent
        /// </summary>
        private readonly IAgent _agent;

        /// <summary>
        /// Manages the execution of processes required for the DDAC installation
        /// </summary>
        private readonly IDdacProcessUtility _ddacProcessUtility;

        /// <summary>
        /// Certificate utility
        /// </summary>
        private readonly ICertificateUtility _certificateUtility;

        /// <summary>
        /// Plugin resolver
        /// </summary>
        private readonly IPluginResolver _pluginResolver;

        /// <summary>
        /// Ddac file utility
        /// </summary>
        private readonly IDdacFileUtility _ddacFileUtility;

        /// <summary>
        /// Ddac registry utility
        /// </summary>
        private readonly IDdacRegistryUtility _registryUtility;

        /// <summary>
        /// Logger object
        /// </summary>
        private static readonly ILogger _logger = LogManager.GetLogger(typeof(Vc2022InstallationUtility));

        /// <summary>
        /// Program data directory
        /// </summary>
        private string? _programDataDir;

        /// <summary>
        /// DDAC Diagnostic utility direcotry
        /// </summary>
        private string? _dccDirectory;

        /// <summary>
        /// Vc2022 Install exe
        /// </summary>
        private string? _vcExecutableFile;
        #endregion

        #region private properties
        /// <summary>
        /// Program data directory
        /// </summary>
        private string ProgramDataDir
        {
            get
            {
                // The value is cached only once it is non-empty, so a null or empty result from
                // the data store is fetched again on the next read.
                if (string.IsNullOrEmpty(_programDataDir))
                {
                    _programDataDir = CentralDataStore.GetInstallDetailsAsync().GetAsyncResult()?.ProgramDataDir;
                }
                return _programDataDir;
            }
        }

        /// <summary>
        /// DDAC Diagnostic utility directory
        /// </summary>
        private string DccDirectory
        {
            get
            {
                if (string.IsNullOrEmpty(_dccDirectory))
                {
                    // Resolves to the common app data feature folder under the program data
                    // directory, with "Dcc" appended; the runtime installer is expected inside it.
                    _dccDirectory = Path.Combine(FolderPath.GetFolderPath(EFeaurePath.SAAppDataCommon, ProgramDataDir), DataSanitizationConstants.Dcc.DccDirectoryName);
                }
                return _dccDirectory;
            }
        }

        /// <summary>
        /// Gets Vc2022 installation executable file path
        /// </summary>
        private string VcExecutableFile
        {
            get
            {
                if (string.IsNullOrEmpty(_vcExecutableFile))
                {
                    // Built once from DccDirectory, so it always points at VC_redist.x64.exe
                    // inside the Dcc folder.
                    _vcExecutableFile = Path.Combine(DccDirectory, DataSanitizationConstants.Dcc.VcRedistributableFileName);
                }
                return _vcExecutableFile;
            }
        }

        /// <summary>
        /// Gets required Agent contract for making project dependent calls.
        /// </summary>
        private ICentralDataStore CentralDataStore => _pluginResolver.GetExternalPlugin(_agent, typeof(ICentralDataStore), EServiceType.DCF) as ICentralDataStore;

        #endregion

        #region Constructor
        /// <summary>
        /// Constructor for <see cref="Vc2022InstallationUtility"/>
        /// </summary>
        /// <param name="pluginResolver">Instance of <see cref="IPluginResolver"/></param>
        /// <param name="ddacFileUtility">Instance of <see cref="IDdacFileUtility"/></param>
        /// <param name="ddacRegistryUtility">Instance of <see cref="IDdacRegistryUtility"/></param>
        /// <param name="certificateUtility">Instance of <see cref="ICertificateUtility"/></param>
        /// <param name="ddacProcessUtility">Instance of <see cref="IDdacProcessUtility"/></param>
        public Vc2022InstallationUtility(IPluginResolver pluginResolver, IDdacFileUtility ddacFileUtility, IDdacRegistryUtility ddacRegistryUtility, ICertificateUtility certificateUtility, IDdacProcessUtility ddacProcessUtility)
        {
            // The agent is taken from the static manager at construction, so
            // DataSanitizationManager.Agent must be set before this class is resolved.
            _agent = DataSanitizationManager.Agent;
            _pluginResolver = pluginResolver;
            _ddacFileUtility = ddacFileUtility;
            _registryUtility = ddacRegistryUtility;
            _certificateUtility = certificateUtility;
            _ddacProcessUtility = ddacProcessUtility;
        }
        #endregion

        #region Public Members
        /// <inheritdoc/>
        public async Task<bool> InstallAsync()
        {
            _logger.Info(">> Install VC++ Redistributable.");
            // validate vc2022 installation file
            if (!_certificateUtility.ValidateFileCertificate(VcExecutableFile, null))
            {
                _logger.Error("Invalid File Signature.");
                return false;
            }
            // Quiet install without restart, so the device is not rebooted in the middle of the
            // workflow.
            string arguments = "/q /norestart";

            // The process gets 60000 ms, one minute; exit code 0, or 3010 when the installer needs
            // the restart that /norestart held back, counts as success at this point.
            bool isVcInstallationSuccess = _ddacProcessUtility.StartProcessAndReadOutput(VcExecutableFile, arguments, null, 60000).ExitCode is 0 or 3010;
            if (isVcInstallationSuccess)
            {
                // A zero exit code alone is not trusted: the registry check must also confirm that
                // the required version is present.
                isVcInstallationSuccess = await IsInstalledAsync();
            }
            _logger.Info($"VC++ Redistributable Install Success : {isVcInstallationSuccess}.");
            return isVcInstallationSuccess;
        }

        /// <inheritdoc />
        public async Task<bool> IsInstalledAsync()
        {
            _logger.Debug(">> IsInstalledAsync.");
            try
            {
                // The 64-bit registry view is opened explicitly so the lookup does not depend on
                // whether this process runs as 32-bit or 64-bit.
                using var vcKey = _registryUtility.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                if (vcKey == null)
                {
                    _logger.Warning("VC++ is not installed. BaseKey not found.");
                    return false;
                }
                // The x64 runtime's values are read from the Wow6432Node path below the 64-bit
                // base key.
                using var vcSubKey = _registryUtility.OpenSubKey(vcKey, DataSanitizationConstants.Dcc.VcRedistRegistryKey);
                if (vcSubKey == null)
                {
                    _logger.Warning("VC++ is not installed. SubKey not found.");
                    return false;
                }

                object? installedBuild = vcSubKey.GetValue("Bld", null);
                object? isInstalled = vcSubKey.GetValue("Installed", null);
                object? installedVersion = vcSubKey.GetValue("Version", null);
                _logger.Debug($"Bld : {installedBuild} | Installed : {isInstalled} | Installed VC Version : {installedVersion}");
                // All three values must exist; if any one is missing, the runtime counts as not
                // installed.
                if (installedBuild == null || isInstalled == null || installedVersion == null)
                {
                    _logger.Warning("VC++ details installation details missing in registry.");
                    return await Task.FromResult(false);
                }

                // get expected version
                string? expectedVcVersion = _ddacFileUtility.GetProductVersion(VcExecutableFile);

                // use default value if version empty
                if (string.IsNullOrEmpty(expectedVcVersion))
                {
                    // Fallback minimum used when the installer file's version cannot be read.
                    expectedVcVersion = DataSanitizationConstants.Dcc.VCppMinInstallationVersion;
                }
                Version expectedVersion = new Version(expectedVcVersion);
                // The registry version carries a leading "v", which is trimmed before parsing,
                // e.g. "v14.38.33130.00" becomes 14.38.33130.0. A non-string or malformed value
                // throws, and the catch turns that into false.
                Version installedVcVersion = new((installedVersion as string).Trim('v'));
                // DDAC required VC++ installed
                bool isDdacVc2022Installed = isInstalled.ToString() == "1" && installedVcVersion >= expectedVersion;
                _logger.Info($"IsVc2022Installed: {isDdacVc2022Installed}");
                return isDdacVc2022Installed;

            }
            catch (Exception ex)
            {
                // Any failure, including a version parse error, is logged and reported as not
                // installed.
                _logger.Error("Exception occurred while validating VC++ Installation: " + ex.Message);
            }
            return false;
        }
        #endregion
    }
}
