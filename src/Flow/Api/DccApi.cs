/*
 * Runs the DCC-related steps of the sanitization pipeline. A routed command's text is parsed into
 * an EPipelineStep and sent to one handler. Each handler reads or changes BIOS state through the
 * DCC manager and reports the outcome to the flow manager as a status string. Every handler makes
 * exactly one SignalStepStatusChaged call; commands that fail to parse or match no case return
 * without any signal. The BIOS mode read during validation and mode change is stored as the
 * CurrentBiosMode app setting in the sanitization data store.
 */
using Torritix.SupportAssist.Client.Diagnostics;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.MessageRouter;
using Torritix.SupportAssist.Client.MessageRouter.Handler;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Common;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.DataStore;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.DCC;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Utility;
using Torritix.SupportAssist.Client.Utilities;
using System.Text.Json;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Flow.Api
{
    public class DccApi : BaseHandler
    {
        private readonly IFlowManager _flowManager;
        private readonly IDccManager _dccManager;
        private readonly ISanitizationDataAccess _sanitizationDataAccess;
        private readonly ISchedulerUtility _schedulerUtility;
        private readonly ILogger _logger = LogManager.GetLogger(typeof(DccApi));
        private readonly IDdacTerminateUtility _terminateUtility;

        public DccApi(IFlowManager flowManager, IDccManager dccManager, IDdacUtilityManager utilityManager, ISanitizationDataAccess sanitizationDataAccess, IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {
            _flowManager = flowManager;
            _dccManager = dccManager;
            _sanitizationDataAccess = sanitizationDataAccess;
            // Utilities are resolved once from the utility manager, which is not kept afterwards.
            _schedulerUtility = utilityManager.GetUtility<ISchedulerUtility>();
            _terminateUtility = utilityManager.GetUtility<IDdacTerminateUtility>();
        }

        public override void Invoke(BaseCommand message)
        {
            // Enum.TryParse also accepts numeric text, so "99" parses even if no member has that
            // value; such a step then matches no case and gets no signal.
            if (!Enum.TryParse(message.Command, out EPipelineStep step))
            {
                _logger.Warning("Invalid Command.");
                return;
            }
            // Serialization happens only after a successful parse, so unparsable commands are
            // logged only as a warning.
            _logger.Debug($"Command : {JsonSerializer.Serialize(message)}");
            switch (step)
            {
                case EPipelineStep.DccModeValidation:
                    HandleDccModeValidation();
                    break;

                case EPipelineStep.DccModeChange:
                    HandleDccModeChange();
                    break;

                case EPipelineStep.DisableOsRecovery:
                    HandleDisableOsRecovery();
                    break;

                case EPipelineStep.ResetBiosMode:
                    HandleResetBiosMode();
                    break;

                case EPipelineStep.MicrosoftUefiCACheck:
                    HandleMicrosoftUefiCACheck();
                    break;
            }
        }

        private void HandleMicrosoftUefiCACheck()
        {
            _logger.Info($"Step : {EPipelineStep.MicrosoftUefiCACheck}");
            // A None state counts the same as Disabled, so any state other than those two lets the
            // flow continue.
            if (IsMicrosoftUefiCAStateDisabled())
            {
                _logger.Info("Microsoft UEFI CA is disabled. Aborting the data sanitization process.");
                _flowManager.SignalStepStatusChaged(FlowStateSignalStatus.Fail.ToString());
            }
            else
            {
                _flowManager.SignalStepStatusChaged(FlowStateSignalStatus.Success.ToString());
            }
        }

        private void HandleDccModeValidation()
        {
            _logger.Info($"Step : {EPipelineStep.DccModeValidation}");
            // Validation does a trial switch to AHCI followed by a reset, so Success here means
            // both calls succeeded, unless the device was already in AHCI.
            if (ValidateDccModeChange())
            {
                _logger.Info("Mode Validation Success.");
                _flowManager.SignalStepStatusChaged(FlowStateSignalStatus.Success.ToString());
            }
            else
            {
                _logger.Error("Mode Validation Failed.");
                _flowManager.SignalStepStatusChaged(FlowStateSignalStatus.Fail.ToString());
            }
        }

        private void HandleDccModeChange()
        {
            _logger.Info($"Step : {EPipelineStep.DccModeChange}");
            // If the device already reports AHCI this counts as success, so repeating the step on
            // a switched device still passes.
            if (IsDccModeChangeSuccess())
            {
                _logger.Info("Mode Change Success.");
                _flowManager.SignalStepStatusChaged(FlowStateSignalStatus.Success.ToString());
            }
            else
            {
                _logger.Error("Mode Change Failed.");
                _flowManager.SignalStepStatusChaged(FlowStateSignalStatus.Fail.ToString());
            }
        }

        private void HandleDisableOsRecovery()
        {
            _logger.Info($"Step : {EPipelineStep.DisableOsRecovery}");
            if (_dccManager.DisableOsRecoveryAsync().GetAsyncResult())
            {
                _logger.Info("SupportAssist OS recovery has been disabled.");
                _flowManager.SignalStepStatusChaged(FlowStateSignalStatus.Success.ToString());
            }
            else
            {
                _logger.Error("Failed to disable SupportAssist OS recovery.");
                _flowManager.SignalStepStatusChaged(FlowStateSignalStatus.Success.ToString());
            }
        }

        private void HandleResetBiosMode()
        {
            _logger.Info($"Step : {EPipelineStep.ResetBiosMode}");

            bool isBiosModeResetSuccessful = _dccManager.ResetBiosModeAsync().GetAsyncResult();
            // A successful reset reports Reboot rather than Success; a failed one reports Fail.
            string resetBiosModeStepState = isBiosModeResetSuccessful ? FlowStateSignalStatus.Reboot.ToString() : FlowStateSignalStatus.Fail.ToString();

            _flowManager.SignalStepStatusChaged(resetBiosModeStepState);
            // Termination follows the signal in both outcomes, so the status is handed to the flow
            // manager before the sub-agent is ended.
            _terminateUtility.TerminateDdacSubAgent();
        }

        /// <summary>
        /// Reads the current mode, stores it, and sets AHCI only when needed. If the read returns
        /// Ahci, the setting is saved as "Ahci" and true is returned without any set call.
        /// </summary>
        private bool IsDccModeChangeSuccess()
        {
            EBiosMode biosMode = _dccManager.GetBiosModeAsync().GetAsyncResult();
            // The mode is saved before any change, so the stored value is the pre-switch mode,
            // written as the enum member name.
            _sanitizationDataAccess.SaveAppSettingValue(EDataSanitizationAppSetting.CurrentBiosMode, biosMode.ToString());

            if (biosMode == EBiosMode.Ahci)
            {
                _logger.Error("Device is already in AHCI Mode.");
                return true;
            }

            if (!_dccManager.SetBiosModeAsync(EBiosMode.Ahci).GetAsyncResult())
            {
                _logger.Error("Could not change the BIOS mode to AHCI.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Decides in order: None fails, Ahci passes, and any other mode is switched to AHCI and
        /// then reset. The reset result is returned, so a successful switch followed by a failed
        /// reset still fails validation.
        /// </summary>
        private bool ValidateDccModeChange()
        {
            _logger.Info($"Validating DCC support.");
            EBiosMode biosMode = _dccManager.GetBiosModeAsync().GetAsyncResult();

            if (biosMode == EBiosMode.None)
            {
                _logger.Error("Device does not support DCC.");

                // Only this failure path cancels all schedules. A refused AHCI switch further down
                // returns false and leaves them in place.
                _schedulerUtility.CancelAllAsync().GetAsyncResult();
                return false;
            }

            // Saved only after the None check, so an unsupported device leaves the stored mode
            // unchanged.
            _sanitizationDataAccess.SaveAppSettingValue(EDataSanitizationAppSetting.CurrentBiosMode, biosMode.ToString());

            if (biosMode == EBiosMode.Ahci)
            {
                _logger.Info("System BIOS mode is already in AHCI. No need to check DCC Compatibility.");
                return true;
            }

            // Next, check if current mode is compatible enough to switch to AHCI
            _logger.Info($"Trying to change system BIOS mode to AHCI using DCC.");
            if (!_dccManager.SetBiosModeAsync(EBiosMode.Ahci).GetAsyncResult())
            {
                _logger.Error("Could not change the BIOS mode to AHCI.");
                return false;
            }

            _logger.Info($"System BIOS Mode has been changed successfully.");
            return _dccManager.ResetBiosModeAsync().GetAsyncResult();
        }

        private bool IsMicrosoftUefiCAStateDisabled()
        {
            EMicrosoftUefiCAState microsoftUefiCAState = _dccManager.GetMicrosoftUefiCAStateAsync().GetAsyncResult();
            _logger.Info($"Microsoft UEFI CA State : {microsoftUefiCAState}");
            // Treats None like Disabled, so an unreported state also aborts the flow.
            return microsoftUefiCAState == EMicrosoftUefiCAState.Disabled || microsoftUefiCAState == EMicrosoftUefiCAState.None;
        }
    }
}
