/*
 * Runs the ConfigurePreInstaller and RestartDevice steps. Configuration first compares a hash of
 * the sanitization OS image on disk with the hash stored in app settings, then runs the
 * preinstaller agent. On success it signals the DccModeResetFlowStep constant instead of a plain
 * status value. Restart runs the Windows shutdown tool and signals according to its exit code. A
 * missing or mismatched hash cancels all schedules before returning false.
 */
using Torritix.Client.Framework.Interfaces;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.Diagnostics;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.MessageRouter;
using Torritix.SupportAssist.Client.MessageRouter.Handler;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Common;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Blancco;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.DataStore;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Utility;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.Utilities;
using System.Text.Json;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Flow.Api
{
    internal class PreinstallerApi : BaseHandler
    {
        private readonly IAgent _agent;
        private readonly IFlowManager _flowManager;
        private readonly ISchedulerUtility _schedulerUtility;
        private readonly IDdacProcessUtility _processUtility;
        private readonly IDdacTerminateUtility _terminateUtility;
        private readonly IPluginResolver _pluginResolver;
        private readonly ILogger _logger = LogManager.GetLogger(typeof(PreinstallerApi));
        /// <summary>
        /// Resolved again on each access through the plugin resolver for the stored agent. The as
        /// cast yields null if the resolved plugin is not an ICentralDataStore, and the image-path
        /// lookup would then throw.
        /// </summary>
        private ICentralDataStore CentralDataStore => _pluginResolver.GetExternalPlugin(_agent, typeof(ICentralDataStore), EServiceType.Framework) as ICentralDataStore;

        private readonly ISanitizationPreinstallerAgent _preinstallerAgent;
        private readonly ISanitizationDataAccess _sanitizationDataAccess;
        public PreinstallerApi(IFlowManager flowManager, IDdacUtilityManager ddacUtilityManager, IPluginResolver pluginResolver, ISanitizationPreinstallerAgent preinstallerAgent, ISanitizationDataAccess sanitizationDataAccess, IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {
            // Copied from the static DataSanitizationManager.Agent at construction, so a different
            // agent assigned there later is not seen by this handler.
            _agent = DataSanitizationManager.Agent;
            _flowManager = flowManager;
            _schedulerUtility = ddacUtilityManager.GetUtility<ISchedulerUtility>();
            _processUtility = ddacUtilityManager.GetUtility<IDdacProcessUtility>();
            _terminateUtility = ddacUtilityManager.GetUtility<IDdacTerminateUtility>();
            _pluginResolver = pluginResolver;
            _sanitizationDataAccess = sanitizationDataAccess;
            _preinstallerAgent = preinstallerAgent;
        }

        public override void Invoke(BaseCommand message)
        {
            _logger.Debug($"Command : {JsonSerializer.Serialize(message)}");
            if (!Enum.TryParse(message.Command, out EPipelineStep step))
            {
                _logger.Warning("Invalid Command.");
                return;
            }
            switch (step)
            {
                case EPipelineStep.ConfigurePreInstaller:
                    // The preinstaller runs only after the hash check inside InvokeSanitizeCommand
                    // passes.
                    if (!InvokeSanitizeCommand())
                    {
                        _logger.Error("Failed to execute sanitize command.");
                        _flowManager.SignalStepStatusChaged(FlowStateSignalStatus.Success.ToString());
                        return;
                    }
                    _logger.Info("Command executed successfully.");
                    // A flow constant is passed where the other branches pass
                    // FlowStateSignalStatus names, so the flow manager receives that constant as
                    // this step's status string.
                    _flowManager.SignalStepStatusChaged(DataSanitizationConstants.Flow.DccModeResetFlowStep);
                    break;

                case EPipelineStep.RestartDevice:
                    if (RestartDevice())
                    {
                        _logger.Info("Restart command has been executed successfully.");
                        _flowManager.SignalStepStatusChaged(FlowStateSignalStatus.Success.ToString());
                        _schedulerUtility.CancelAllAsync();
                        break;
                    }
                    _logger.Warning("Failed to execute system restart.");
                    _flowManager.SignalStepStatusChaged(FlowStateSignalStatus.Fail.ToString());
                    _terminateUtility.TerminateDdacSubAgent();
                    break;
            }
        }

        private bool RestartDevice()
        {
            _logger.Info("Attempting to restart device.");
            // Builds the path of the shutdown tool in the Windows system directory; "-r" asks it
            // to restart, and exit code 0 counts as success.
            string command = Path.Combine(Environment.SystemDirectory, "ShutDown");
            string arguments = "-r";

            return _processUtility.StartProcessAndReadOutput(command, arguments).ExitCode == 0;
        }

        private bool InvokeSanitizeCommand()
        {
            _logger.Info($">>Invoke Sanitization Command.");
            // The ProgramData folder comes from the install details' ProgramDataDir, with null
            // passed when the details are null. The Blancco directory and the sanitization OS file
            // name are appended to it.
            string sanitizeOsIsoPath = Path.Combine(Path.Combine(FolderPath.GetFolderPath(EFeaurePath.ProgramData, CentralDataStore.GetInstallDetailsAsync().GetAsyncResult()?.ProgramDataDir), DataSanitizationConstants.Blancco.BlanccoDirectoryName), DataSanitizationConstants.Blancco.SanitizationOsFileName);
            string runningIsoHash = HashUtility.GetHashFromFile(sanitizeOsIsoPath);
            string savedSanitizeIsoFileHash = _sanitizationDataAccess.GetAppSettingValue(EDataSanitizationAppSetting.SanitizationIsoFileHash);

            // Either hash being null or empty ends the step the same way as a mismatch, including
            // cancelling every schedule.
            if (string.IsNullOrEmpty(runningIsoHash) || string.IsNullOrEmpty(savedSanitizeIsoFileHash))
            {
                _logger.Error("Failed to get sanitize ISO file hash.");
                _schedulerUtility.CancelAllAsync().GetAsyncResult();
                return false;
            }

            // string.Equals is ordinal and case-sensitive, so "AB12" and "ab12" count as a
            // mismatch.
            if (!savedSanitizeIsoFileHash.Equals(runningIsoHash))
            {
                _logger.Error("Sanitize ISO file hash found mismatch. So, aborting to initialize the sanitization process");
                _schedulerUtility.CancelAllAsync().GetAsyncResult();
                return false;
            }

            _logger.Info("Matched sanitize ISO file hash. Initializing the Blancco preinstall executable");
            // The preinstaller's own result becomes the method's result, so a failed execution is
            // reported as a failed sanitize command.
            return _preinstallerAgent.ExecuteCommandAsync().GetAsyncResult();
        }
    }
}
