/*
 * Builds the ordered step lists the flow runs for the two data sanitization phases. Each step
 * pairs a flow step name with a BaseCommand whose MessageId is the API name from
 * Common.Extensions.GetApiName and whose Command is an EPipelineStep name; CabDownloadApi, for
 * example, parses that Command back with Enum.TryParse. The download phase always yields the same
 * nine steps. The sanitization phase yields either a two-step notification list or a seven-step
 * run list, depending on its flag. Every step gets the same execution time limit.
 */
using Torritix.SupportAssist.Client.Diagnostics;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Common;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Flow;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Flow
{
    internal class FlowFactory : IFlowFactory
    {
        /// <summary>
        /// Shared limit passed as the third FlowStep argument for every step in both lists.
        /// </summary>
        private const int DdacFlowStepExecutionMaxTime = 2147483;

        /// <summary>
        /// The order of the returned list is the run order: site configuration, sanitization
        /// parameters, command time check, cab download, a second command time check, Microsoft
        /// UEFI CA check, DCC mode validation, network check, then the sanitize-now notification.
        /// </summary>
        public List<IFlowStep> CreateDownloadFlowSteps()
        {
            List<IFlowStep> flowSteps = [];

            // Each step gets its own new BaseCommand, so no command object is shared between steps
            // or lists.
            FlowStep siteConfigurationStep = new(DataSanitizationConstants.Flow.SiteConfigurationFlowStep, new BaseCommand() { MessageId = Common.Extensions.GetApiName("SiteConfigurationApi"), Command = EPipelineStep.SiteConfiguration.ToString() }, DdacFlowStepExecutionMaxTime);
            FlowStep ddacConfigEventStep = new(DataSanitizationConstants.Flow.SanitizationParametersFlowStep, new BaseCommand() { MessageId = Common.Extensions.GetApiName("SanitizationParametersApi"), Command = EPipelineStep.DdacConfiguration.ToString() }, DdacFlowStepExecutionMaxTime);
            FlowStep validateCommandTimeStep = new(DataSanitizationConstants.Flow.ValidateCommandTimeFlowStep, new BaseCommand() { MessageId = Common.Extensions.GetApiName("ValidationApi"), Command = EPipelineStep.ValidateCommandTime.ToString() }, DdacFlowStepExecutionMaxTime);
            FlowStep cabDownloadStep = new(DataSanitizationConstants.Flow.CabDownloadFlowStep, new BaseCommand() { MessageId = Common.Extensions.GetApiName("CabDownloadApi"), Command = EPipelineStep.CabDownload.ToString() }, DdacFlowStepExecutionMaxTime);
            // Same name, API and command as validateCommandTimeStep but a separate instance, so
            // the command time is checked again after the download.
            FlowStep validateTimeOnResultStep = new(DataSanitizationConstants.Flow.ValidateCommandTimeFlowStep, new BaseCommand() { MessageId = Common.Extensions.GetApiName("ValidationApi"), Command = EPipelineStep.ValidateCommandTime.ToString() }, DdacFlowStepExecutionMaxTime);
            // Uses the DccModeValidationFlowStep name like the next step; the two differ only in
            // the EPipelineStep sent to DccApi.
            FlowStep microsoftUefiCACheckStep = new(DataSanitizationConstants.Flow.DccModeValidationFlowStep, new BaseCommand() { MessageId = Common.Extensions.GetApiName("DccApi"), Command = EPipelineStep.MicrosoftUefiCACheck.ToString() }, DdacFlowStepExecutionMaxTime);
            FlowStep validateDccModeStep = new(DataSanitizationConstants.Flow.DccModeValidationFlowStep, new BaseCommand() { MessageId = Common.Extensions.GetApiName("DccApi"), Command = EPipelineStep.DccModeValidation.ToString() }, DdacFlowStepExecutionMaxTime);
            FlowStep networkConnectivityCheckStep = new(DataSanitizationConstants.Flow.NetworkStatusCheckFlowStep, new BaseCommand() { MessageId = Common.Extensions.GetApiName("NetworkStatusApi"), Command = EPipelineStep.NetworkConnectivityCheck.ToString() }, DdacFlowStepExecutionMaxTime);
            FlowStep showDdacUiStep = new(DataSanitizationConstants.Flow.SanitizeNotificationFlowStep, new BaseCommand() { MessageId = Common.Extensions.GetApiName("DdacNotificationApi"), Command = EPipelineStep.SanitizeNowNotification.ToString() }, DdacFlowStepExecutionMaxTime);

            flowSteps.Add(siteConfigurationStep);
            flowSteps.Add(ddacConfigEventStep);
            flowSteps.Add(validateCommandTimeStep);
            flowSteps.Add(cabDownloadStep);
            flowSteps.Add(validateTimeOnResultStep);
            flowSteps.Add(microsoftUefiCACheckStep);
            flowSteps.Add(validateDccModeStep);
            flowSteps.Add(networkConnectivityCheckStep);
            flowSteps.Add(showDdacUiStep);
            return flowSteps;
        }


        /// <summary>
        /// With validateNotification true the list is the network check followed by the
        /// notification step, two entries. With false it is network check, command time check, DCC
        /// mode change, preinstaller configuration, BIOS mode reset, upload and device restart,
        /// seven entries.
        /// </summary>
        public List<IFlowStep> CreateSanitizationFlowSteps(bool validateNotification)
        {
            List<IFlowStep> flowSteps = [];
         
            FlowStep networkConnectivityCheckStep = new(DataSanitizationConstants.Flow.NetworkStatusCheckFlowStep, new BaseCommand() { MessageId = Common.Extensions.GetApiName("NetworkStatusApi"), Command = EPipelineStep.NetworkConnectivityCheck.ToString() }, DdacFlowStepExecutionMaxTime);
            FlowStep showDdacUiStep = new(DataSanitizationConstants.Flow.SanitizeNotificationFlowStep, new BaseCommand() { MessageId = Common.Extensions.GetApiName("DdacNotificationApi"), Command = EPipelineStep.SanitizeNowNotification.ToString() }, DdacFlowStepExecutionMaxTime);
            FlowStep validateCommandTimeStep = new(DataSanitizationConstants.Flow.ValidateCommandTimeFlowStep, new BaseCommand() { MessageId = Common.Extensions.GetApiName("ValidationApi"), Command = EPipelineStep.ValidateCommandTime.ToString() }, DdacFlowStepExecutionMaxTime);
            FlowStep dccModeChangeStep = new(DataSanitizationConstants.Flow.DccModeChangeFlowStep, new BaseCommand() { MessageId = Common.Extensions.GetApiName("DccApi"), Command = EPipelineStep.DccModeChange.ToString() }, DdacFlowStepExecutionMaxTime);
            FlowStep configurePreinstallerStep = new(DataSanitizationConstants.Flow.PreInstallerFlowStep, new BaseCommand() { MessageId = Common.Extensions.GetApiName("PreinstallerApi"), Command = EPipelineStep.ConfigurePreInstaller.ToString() }, DdacFlowStepExecutionMaxTime);
            FlowStep resetBiosModeStep = new(DataSanitizationConstants.Flow.DccModeResetFlowStep, new BaseCommand() { MessageId = Common.Extensions.GetApiName("DccApi"), Command = EPipelineStep.ResetBiosMode.ToString() }, DdacFlowStepExecutionMaxTime);
            FlowStep fileAndClickFeedUploadStep = new(DataSanitizationConstants.Flow.FileAndClickFeedUploadFlowStep, new BaseCommand() { MessageId = Common.Extensions.GetApiName("UploadApi"), Command = EPipelineStep.FileAndClickFeedUpload.ToString() }, DdacFlowStepExecutionMaxTime);
            // Restart is routed to the same PreinstallerApi as the preinstaller configuration
            // step, with a different command.
            FlowStep restartDeviceStep = new(DataSanitizationConstants.Flow.DeviceRestartFlowStep, new BaseCommand() { MessageId = Common.Extensions.GetApiName("PreinstallerApi"), Command = EPipelineStep.RestartDevice.ToString() }, DdacFlowStepExecutionMaxTime);

            // The network check leads both variants, so it runs whether or not only the
            // notification is wanted.
            flowSteps.Add(networkConnectivityCheckStep);
            if (validateNotification)
            {
                flowSteps.Add(showDdacUiStep);
                // The early return keeps the notification variant from picking up any of the
                // sanitization steps below.
                return flowSteps;
            }
            flowSteps.Add(validateCommandTimeStep);
            flowSteps.Add(dccModeChangeStep);
            flowSteps.Add(configurePreinstallerStep);
            flowSteps.Add(resetBiosModeStep);
            flowSteps.Add(fileAndClickFeedUploadStep);
            flowSteps.Add(restartDeviceStep);

            return flowSteps;
        }
    }
}
