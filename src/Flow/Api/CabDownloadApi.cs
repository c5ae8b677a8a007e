/*
 * Handles the cab download pipeline command: it gets the package, either finding it already
 * present or downloading it, then extracts it and reports the outcome to the flow manager as a
 * success or failure signal. Invoke parses the command, calls DownloadDdacCab, and maps the
 * returned download status to a signal. On an extraction failure or an Unknown status it also
 * stops the DDAC sub-agent. DownloadDdacCab holds the shared
 * DataSanitizationManager.IsCabDownloadInProgress flag true for the length of each attempt.
 */
using Torritix.SupportAssist.Client.Diagnostics;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.MessageRouter;
using Torritix.SupportAssist.Client.MessageRouter.Handler;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Common;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Utility;
using System.Text.Json;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Flow.Api
{
    /// <summary>
    /// Flow API for package download
    /// </summary>
    internal class CabDownloadApi : BaseHandler
    {
        /// <summary>
        /// Flow Manager
        /// </summary>
        private readonly IFlowManager _flowManager;

        /// <summary>
        /// Package download utility
        /// </summary>
        private readonly IPackageDownloadUtility _downloadUtility;

        /// <summary>
        /// Ddac termination utility
        /// </summary>
        private readonly IDdacTerminateUtility _terminateUtility;

        /// <summary>
        /// Logger object
        /// </summary>
        private readonly ILogger _logger = LogManager.GetLogger(typeof(CabDownloadApi));

        /// <summary>
        /// Constructor for <see cref="CabDownloadApi"/>
        /// </summary>
        /// <param name="flowManager">Instance of <see cref="IFlowManager"/></param>
        /// <param name="ddacUtilityManager">Instance of <see cref="IDdacUtilityManager"/></param>
        /// <param name="messageRouterManager">Instance of <see cref="IMessageRouterManager"/></param>
        public CabDownloadApi(IFlowManager flowManager, IDdacUtilityManager ddacUtilityManager, IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {
            // Both utilities are resolved once from the utility manager here, so every Invoke
            // reuses the same instances.
            _downloadUtility = ddacUtilityManager.GetUtility<IPackageDownloadUtility>();
            _terminateUtility = ddacUtilityManager.GetUtility<IDdacTerminateUtility>();
            _flowManager = flowManager;
        }

        /// <inheritdoc/>
        public override void Invoke(BaseCommand message)
        {
            _logger.Debug("Received command: " + JsonSerializer.Serialize(message));
            // A command that does not name an EPipelineStep member is logged and dropped, and the
            // flow manager gets no step status for it.
            if (!Enum.TryParse(message.Command, out EPipelineStep pipelineStep))
            {
                _logger.Warning("Invalid Command.");
                return;
            }
            // Any parsed step other than CabDownload falls through, and nothing is signalled.
            if (pipelineStep == EPipelineStep.CabDownload)
            {
                var downloadStatus = DownloadDdacCab();
                _logger.Debug($"DownloadStatus : {downloadStatus}");
                switch (downloadStatus)
                {
                    case DownloadManager.EDownloadStatus.Success:
                        // Extraction also runs when DownloadDdacCab reported Success because the
                        // package was already present, not only after a fresh download.
                        bool isExtractionSucceed = _downloadUtility.ExtractPackage();
                        if (isExtractionSucceed)
                        {
                            _flowManager.SignalStepStatusChaged(FlowStateSignalStatus.Success.ToString());
                            return;
                        }
                        _logger.Error("Failed to complete the download steps due to unsuccessful DDAC package extraction");
                        _flowManager.SignalStepStatusChaged(FlowStateSignalStatus.Failure.ToString());
                        _terminateUtility.TerminateDdacSubAgent();
                        break;
                    // A plain Failure status only signals. Unlike the extraction failure and
                    // Unknown paths, the sub-agent is left running.
                    case DownloadManager.EDownloadStatus.Failure:
                        _flowManager.SignalStepStatusChaged(FlowStateSignalStatus.Failure.ToString());
                        break;
                    // Unknown is what DownloadDdacCab returns when the download threw, so this
                    // path both signals failure and stops the sub-agent.
                    case DownloadManager.EDownloadStatus.Unknown:
                        _flowManager.SignalStepStatusChaged(FlowStateSignalStatus.Failure.ToString());
                        _terminateUtility.TerminateDdacSubAgent();
                        break;
                    // Any other status value leaves the step with no signal.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Downloads the Ddac Cabinet package
        /// </summary>
        /// <returns>Status of the package download</returns>
        private DownloadManager.EDownloadStatus DownloadDdacCab()
        {
            try
            {
                // The flag is raised before the already-downloaded check, and the finally block
                // clears it on every exit, including the early return and an exception.
                DataSanitizationManager.IsCabDownloadInProgress = true;

                if (_downloadUtility.IsPackageAlreadyDownloaded())
                {
                    _logger.Info("Package is already downloaded.");
                    return DownloadManager.EDownloadStatus.Success;
                }
                _logger.Info("Attempting to download the DDAC cab file.");

                var downloadStatus = _downloadUtility.DownloadPackage();

                bool isDownloadSucceed = downloadStatus == DownloadManager.EDownloadStatus.Success;

                _logger.Info($"Is DDAC cab file downloaded successfully: {isDownloadSucceed}");

                // The utility's status is passed through unchanged; the boolean above only feeds
                // the log.
                return downloadStatus;
            }
            catch (Exception ex)
            {
                _logger.Error("An internal error occurred while downloading DDAC cab file: " + ex.Message);
            }
            finally
            {
                DataSanitizationManager.IsCabDownloadInProgress = false;
            }
            // Reached only after the catch block, so a thrown exception becomes Unknown rather
            // than Failure.
            return DownloadManager.EDownloadStatus.Unknown;
        }
    }
}
