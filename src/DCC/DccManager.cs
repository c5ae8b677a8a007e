/*
 * Runs the cctk tool from the data-sanitization DCC folder under ProgramData to read and change
 * the BIOS mode, turn off OS recovery and read the Microsoft UEFI CA state. Each public call that
 * launches cctk first validates the executable's file signature and returns false or None without
 * running it when the check fails. The folder and file paths are built lazily from the central
 * data store's install details and then cached in fields. Results come from parsing cctk's
 * standard output as Name=Value text. ResetBiosModeAsync reads a stored mode from the
 * CurrentBiosMode app setting, compares it with GetBiosModeAsync and restores it through
 * SetBiosModeAsync, clearing the setting when that succeeds.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Torritix.Client.Framework.Interfaces;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Common;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Common;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.DataStore;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Utility;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.DCC;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Model;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.Utilities;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.Sanitization;
using ILogger = Torritix.SupportAssist.Client.Logger.ILogger;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.DCC
{
    /// <summary>
    /// Implements methods for DCC managed operation
    /// </summary>
    public class DccManager : IDccManager
    {
        /// <summary>
        /// Passed with the plugin resolver to look up external plugins such as the central data
        /// store.
        /// </summary>
        private readonly IAgent _agent;
        private readonly IDdacProcessUtility _processLaunchUtility;
        private readonly ICertificateUtility _certificateUtility;
        private readonly IVcInstallationUtility _vcRedistInstallationManager;

        private readonly ISanitizationDataAccess _sanitizationDataAccess;
        private readonly IPluginResolver _pluginResolver;
        private readonly ISanitizationStatusNotifier _sanitizationStatusNotifier;
        /// <summary>
        /// Static so that the static ParseOutputAndGetBiosMode can log through the same logger.
        /// </summary>
        private static readonly ILogger _logger = LogManager.GetLogger(typeof(DccManager));
        

        /// <summary>
        /// Program Data Directory, populated from ICentralDataStore
        /// </summary>
        private string _programDataDir;
        /// <summary>
        /// Dcc Directory, populated on first use
        /// </summary>
        private string _dccDirectory;
        /// <summary>
        /// Cctk.exe File Path
        /// </summary>
        private string _cctkExecutableFile;

        /// <summary>
        /// Program Data Directory
        /// </summary>
        private string ProgramDataDir
        {
            get
            {
                // The ??= operator assigns only while the field is null, so a null result is not
                // cached and the lookup runs again on the next access, while the first non-null
                // path stays fixed for this instance.
                _programDataDir ??= CentralDataStore.GetInstallDetailsAsync().GetAsyncResult()?.ProgramDataDir;
                return _programDataDir;
            }
        }

        /// <summary>
        /// DCC utility folder in ProgramData directory
        /// </summary>
        private string DccDirectory
        {
            get
            {
                // Built from ProgramDataDir on first use and reused afterwards, so the install
                // details are looked up once at most after a successful read.
                _dccDirectory ??= Path.Combine(FolderPath.GetFolderPath(EFeaurePath.SADataSanitization, ProgramDataDir), DataSanitizationConstants.Dcc.DccDirectoryName);
                return _dccDirectory;
            }
        }
        
        /// <summary>
        /// Represents Cctk file path
        /// </summary>
        private string CctkExecutableFile
        {
            get
            {
                // The first access here resolves all three cached paths in turn: data directory,
                // DCC folder, then the cctk file.
                _cctkExecutableFile ??= Path.Combine(DccDirectory, DataSanitizationConstants.Dcc.CctkFileName);
                return _cctkExecutableFile;
            }
        }

        /// <summary>
        /// Fetches the instance of ICentralDataStore, which provides install location.
        /// </summary>
        private ICentralDataStore CentralDataStore => _pluginResolver.GetExternalPlugin(_agent, typeof(ICentralDataStore)) as ICentralDataStore;

        /// <summary>
        /// Initializes a new instance of DccManager
        /// </summary>
        /// <param name="pluginResolver">Plugin Resolver instance.</param>
        /// <param name="utilityManager">Utility Manager instance.</param>
        /// <param name="certificateUtility">CertificateUtility instance.</param>
        /// <param name="sanitizationDataAccess">Sanitization data access instance.</param>
        public DccManager(IPluginResolver pluginResolver,
            IDdacUtilityManager utilityManager,
            ICertificateUtility certificateUtility,
            ISanitizationDataAccess sanitizationDataAccess,
            ISanitizationStatusNotifier sanitizationStatusNotifier)
        {
            // Both helpers are taken from the utility manager once and kept for the life of the
            // instance.
            _processLaunchUtility = utilityManager.GetUtility<IDdacProcessUtility>();
            _vcRedistInstallationManager = utilityManager.GetUtility<IVcInstallationUtility>();
            _certificateUtility = certificateUtility;
            _sanitizationDataAccess = sanitizationDataAccess;
            // Read from the static property at construction, so a later change to
            // DataSanitizationManager.Agent is not seen by this instance.
            _agent = DataSanitizationManager.Agent;
            _pluginResolver = pluginResolver;
            _sanitizationStatusNotifier = sanitizationStatusNotifier;
        }

        /// <summary>
        /// Gets the current mode of DCC BIOS
        /// </summary>
        /// <returns>EBiosMode</returns>
        public async Task<EBiosMode> GetBiosModeAsync()
        {
            _logger.Info(">> GetBiosModeAsync");
            // The signature is checked before cctk is launched; a failure is reported to listeners
            // under the SetDccBios operation and yields None.
            if (!_certificateUtility.ValidateFileCertificate(CctkExecutableFile))
            {
                _logger.Error($"Invalid File Signature.");
                _sanitizationStatusNotifier.Notify(new SanitizationStatusChangedEventArgs()
                {
                    Operation = ESanitizationOperation.SetDccBios,
                    StatusCode = ESanitizationStatusCode.InvalidFileSignature,
                    StatusMessage = $"Invalid File Signature"
                });
                return EBiosMode.None;
            }

            // Makes sure the VC++ runtime is present before cctk runs; the query below runs
            // whatever this returns.
            await InstallVCRedistributableAsync();

            // Passing the BIOS mode argument with no value asks cctk for the current mode rather
            // than setting it.
            EBiosMode biosMode = ParseOutputAndGetBiosMode(_processLaunchUtility.StartProcessAndReadOutput(CctkExecutableFile, DataSanitizationConstants.Dcc.BiosModeArgument));
            _logger.Info($"Current BIOS Mode : {biosMode}");
            return biosMode;
        }

        /// <summary>
        /// Sets the mode of DCC BIOS as specified by the parameter
        /// </summary>
        /// <param name="biosMode">Mode of BIOS</param>
        /// <returns>Whether BIOS mode is successfully changed</returns>
        public async Task<bool> SetBiosModeAsync(EBiosMode biosMode)
        { 
            _logger.Info(">> SetBiosModeAsync");
            // None is rejected before the signature check, and no status notification is sent for
            // it.
            if (biosMode == EBiosMode.None)
            {
                _logger.Warning($"Invalid BIOS Mode : {biosMode}");
                return false;
            }

            if (!_certificateUtility.ValidateFileCertificate(CctkExecutableFile))
            {
                _logger.Error($"Invalid File Signature.");
                _sanitizationStatusNotifier.Notify(new SanitizationStatusChangedEventArgs()
                {
                    Operation = ESanitizationOperation.SetDccBios,
                    StatusCode = ESanitizationStatusCode.InvalidFileSignature,
                    StatusMessage = $"Invalid File Signature"
                });
                return await ValueTask.FromResult(false);
            }

            // The enum name is interpolated after an equals sign, giving the form
            // BiosModeArgument=ModeName that cctk reads as a set request.
            string arguments = $"{DataSanitizationConstants.Dcc.BiosModeArgument}={biosMode}";

            // The initiated notice goes out only after the mode and the signature have both passed
            // their checks.
            _sanitizationStatusNotifier.Notify(new SanitizationStatusChangedEventArgs()
            {
                Operation = ESanitizationOperation.SetDccBios,
                StatusCode = ESanitizationStatusCode.SetDccBiosInitiated,
                StatusMessage = $"DCC Mode Switch : {biosMode}"
            });

            // Success means cctk's reply to the set command parses to the requested mode; empty
            // output, a non-zero exit or unparsable text gives None, which can never match because
            // None was rejected above.
            bool isBiosModeChanged = ParseOutputAndGetBiosMode(_processLaunchUtility.StartProcessAndReadOutput(CctkExecutableFile, arguments)) == biosMode;
            _logger.Info($"Is BIOS mode is set to {biosMode} : {isBiosModeChanged}");
            // Listeners always get a closing completed or failed notice to pair with the initiated
            // one.
            _sanitizationStatusNotifier.Notify(new SanitizationStatusChangedEventArgs()
            {
                Operation = ESanitizationOperation.SetDccBios,
                StatusCode = isBiosModeChanged? ESanitizationStatusCode.SetDccBiosCompleted:ESanitizationStatusCode.SetDccBiosFailed,
                StatusMessage = isBiosModeChanged ? $"BIOS mode set to {biosMode}." : $"Failed to set BIOS mode to {biosMode}"
            });
            return await ValueTask.FromResult(isBiosModeChanged);
        }


        /// <summary>
        /// Resets the mode of DCC BIOS to previously set state.
        /// </summary>
        /// <returns>Whether BIOS mode is successfully reset</returns>
        public async Task<bool> ResetBiosModeAsync()
        {
            _logger.Info("Attempting to reset mode.");
            // TryParse fails on null, empty or unrecognised text; empty is what a successful reset
            // writes below, so later calls return true at once.
            if (!Enum.TryParse(
                _sanitizationDataAccess.GetAppSettingValue(EDataSanitizationAppSetting.CurrentBiosMode),
                out EBiosMode ePreviousBiosMode))
            {
                _logger.Warning($"Invalid BIOS mode in database. BIOS does not need reset.");
                return true;
            }

            // If the signature check fails this returns None, which differs from the stored mode,
            // and the set attempt below then fails the same check and the method returns false.
            EBiosMode eCurrentBiosMode = await GetBiosModeAsync();
            if (ePreviousBiosMode == eCurrentBiosMode)
            {
                _logger.Warning($"BIOS mode is already set to {eCurrentBiosMode}. BIOS does not need reset.");
                return true;
            }

            if (await SetBiosModeAsync(ePreviousBiosMode))
            {
                _logger.Info($"Mode has been reset successfully to : {ePreviousBiosMode}");
                // Clearing the stored mode keeps later reset calls from switching the BIOS again.
                _sanitizationDataAccess.SaveAppSettingValue(EDataSanitizationAppSetting.CurrentBiosMode, string.Empty);
                return true;
            }

            // The stored mode is left in place, so a later call can try the reset again.
            _logger.Fatal($"DCC mode could not be reset from {ePreviousBiosMode} to {eCurrentBiosMode}");
            return false;
        }

        /// <summary>
        /// Disables the OS Recovery.
        /// </summary>
        /// <returns>Boolean</returns>
        public async Task<bool> DisableOsRecoveryAsync()
        {
            _logger.Info(">> Executing DisableOsRecoveryAsync");
            if (!_certificateUtility.ValidateFileCertificate(CctkExecutableFile))
            {
                _logger.Error("Invalid File Signature of the Cctk.exe");
                return await ValueTask.FromResult(false);
            }
            string arguments = "--supportAssistOSRecovery=Disabled";
            ProcessOutput processOutput = _processLaunchUtility.StartProcessAndReadOutput(CctkExecutableFile, arguments);
            // A non-zero exit or empty output counts as not disabled.
            if (processOutput.ExitCode != 0 || string.IsNullOrEmpty(processOutput.StdOutput))
            {
                return await ValueTask.FromResult(false);
            }
            string output = processOutput.StdOutput.Trim();
            // For output such as Name=Disabled, the text after the first equals sign is parsed
            // case-insensitively; a missing equals sign or any other value returns false.
            return output.Contains('=') 
                && Enum.TryParse(output.Split('=')[1], ignoreCase: true, out EOsRecoveryMode curOsRecoveryState) 
                && curOsRecoveryState == EOsRecoveryMode.Disabled 
                ? await ValueTask.FromResult(true) : await ValueTask.FromResult(false);
        }

        /// <summary>
        /// Gets the Microsoft UEFI CA state for the system.
        /// </summary>
        /// <returns> Microsoft UEFI CA EFuse state for the system. </returns>
        public async Task<EMicrosoftUefiCAState> GetMicrosoftUefiCAStateAsync()
        {
            _logger.Info(">> GetMicrosoftUefiCAStateAsync");
            // Exceptions from the signature check, the process launch or the parsing all end in
            // the catch below and yield None.
            try
            {
                if (!_certificateUtility.ValidateFileCertificate(CctkExecutableFile))
                {
                    _logger.Error("Invalid File Signature of the Cctk.exe");
                    return await ValueTask.FromResult(EMicrosoftUefiCAState.None);
                }
                string attribute = "--MSUefiCA";
                ProcessOutput processOutput = _processLaunchUtility.StartProcessAndReadOutput(CctkExecutableFile,
                    attribute);
                // Only empty output is treated as None here; the exit code is not consulted.
                if (string.IsNullOrEmpty(processOutput.StdOutput))
                {
                    return await ValueTask.FromResult(EMicrosoftUefiCAState.None);
                }
                string output = processOutput.StdOutput.Trim();
                _logger.Info("Microsoft UEFI CA command output : " + output);
                // Dropping empty entries means output of the form Name= splits into one part and
                // falls through to NotAvailable.
                string[] stdOutputSplit = output.Split(separator, StringSplitOptions.RemoveEmptyEntries);
                // Exactly two parts are required: Name=Value parses Value case-insensitively,
                // while A=B=C gives three parts and ends as NotAvailable.
                if (stdOutputSplit.Length == 2 && Enum.TryParse(stdOutputSplit[1], ignoreCase: true, out EMicrosoftUefiCAState curMicrosoftState))
                {
                    return await ValueTask.FromResult(curMicrosoftState);
                }
                _logger.Info("Microsoft UEFI CA settings not available");
                return await ValueTask.FromResult(EMicrosoftUefiCAState.NotAvailable);
            }
            catch (Exception ex)
            {
                _logger.Error("Exception occurred while getting Microsoft UEFI CA status : " + ex.Message);
                return await ValueTask.FromResult(EMicrosoftUefiCAState.None);
            }
        }

        /// <summary>
        /// Processes outptut received from launching Cctk and parses BIOS mode from it.
        /// </summary>
        /// <param name="output">Received cctk output</param>
        /// <returns>BIOS mode if output is processed successfully, else returns EBiosMode.None</returns>
        private static EBiosMode ParseOutputAndGetBiosMode(ProcessOutput output)
        {
            _logger.Debug($"Process Output : {output}");
            EBiosMode biosMode = EBiosMode.None;
            // Null or empty output gives None before Trim is called.
            if (string.IsNullOrEmpty(output.StdOutput))
            {
                return EBiosMode.None;
            }

            string outputData = output.StdOutput.Trim();

            // The trimmed check also turns whitespace-only output into None, as does any non-zero
            // exit code.
            if (output.ExitCode != 0 || string.IsNullOrEmpty(outputData))
            {
                return EBiosMode.None;
            }

            // Output without an equals sign leaves biosMode at None.
            if (outputData.Contains('='))
            {
                // The text between the first and second equals sign is parsed; if parsing fails,
                // TryParse writes the enum's default zero value into biosMode, and that is what is
                // returned.
                Enum.TryParse(outputData.Split(separator[0])[1], ignoreCase: true, out biosMode);
            }

            return biosMode;
        }

        /// <summary>
        /// Installs Visual C++ Redistributable if not already installed
        /// </summary>
        /// <returns>whether VC++ is installed successfully</returns>
        private async Task<bool> InstallVCRedistributableAsync()
        {
            
            _logger.Info(">> InstallVCRedistributableAsync");
            // The redistributable installer is expected in the same DCC folder as cctk.
            string vcExecutableFile = Path.Combine(DccDirectory, DataSanitizationConstants.Dcc.VcRedistributableFileName);
            // The installer's signature is checked on every call, before asking whether the
            // runtime is already installed.
            if (!_certificateUtility.ValidateFileCertificate(vcExecutableFile))
            {
                _logger.Error($"Invalid File Signature.");
                _sanitizationStatusNotifier.Notify(new SanitizationStatusChangedEventArgs()
                {
                    Operation = ESanitizationOperation.SetDccBios,
                    StatusCode = ESanitizationStatusCode.VCRedistributableInvalidSignature,
                    StatusMessage = $"Invalid File Signature"
                });
                return false;
            }
            // Check if the VC++ Redistributable is installed, else install it
            if (await _vcRedistInstallationManager.IsInstalledAsync())
                return true;

            // Reached only when the runtime is not installed; the installer's result becomes this
            // method's result.
            return await _vcRedistInstallationManager.InstallAsync();
        }
        /// <summary>
        /// Shared by both parsers; ParseOutputAndGetBiosMode uses its single character and the UEFI
        /// CA parser uses the array.
        /// </summary>
        private static readonly char[] separator = new[] { '=' };
    }
}
