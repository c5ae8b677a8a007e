using Torritix.Client.Framework.Interfaces;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.Diagnostics;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.MessageRouter;
using Torritix.SupportAssist.Client.MessageRouter.Handler;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Common;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Utility;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.Utilities;
using System;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Flow.Api
{
    /// <summary>
    /// Class that handles the command to perform the file and clickfeed upload.
    /// </summary>
    public class UploadApi : BaseHandler
    {
        /// <summary>
        /// For getting the agent related tasks.
        /// </summary>
        private readonly IAgent _agent;

        /// <summary>
        /// Flow manager.
        /// </summary>
        private readonly IFlowManager _flowManager;

        /// <summary>
        /// For handling the agent service and provide the required detail
        /// </summary>
        private readonly IPluginResolver _pluginResolver;

        /// <summary>
        /// To terminate the DDAC sub agent.
        /// </summary>
        private readonly IDdacTerminateUtility _terminateUtility;

        /// <summary>
        /// to get the file upload options
        /// </summary>
        private IFileUpload FileUpload => _pluginResolver.GetExternalPlugin(_agent, typeof(IFileUpload)) as IFileUpload;

        /// <summary>
        /// Logger for logging the file activities
        /// </summary>
        private readonly ILogger logger = LogManager.GetLogger(typeof(UploadApi));

        /// <summary>
        /// For handling the file and clickfeed uploads.
        /// </summary>
        /// <param name="pluginResolver">Plugin Resolver</param>
        /// <param name="messageRouterManager">Manager handles the messages sent by agent</param>
        public UploadApi(IDdacUtilityManager ddacUtilityManager, IFlowManager flowManager, IPluginResolver pluginResolver, IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {
            // The agent comes from the static manager, so it must be set before this handler is
            // created.
            _agent = DataSanitizationManager.Agent;
            _flowManager = flowManager;
            _pluginResolver = pluginResolver;
            _terminateUtility = ddacUtilityManager.GetUtility<IDdacTerminateUtility>();
        }

        /// <summary>
        /// To perform the file and clickfeed upload operation on receiving the command from the message router
        /// </summary>
        /// <param name="message"></param>
        public override void Invoke(BaseCommand message)
        {
            // Any exception from either upload is caught below and turned into a failure signal
            // and sub-agent termination.
            try
            {
                // this call is going to get both collection and click feed upload. if you want to get these two things separately we'll need to make sure we're creating the fusDetails.xml
                if (!Enum.TryParse(message.Command, out EPipelineStep pipeLineStep) || pipeLineStep != EPipelineStep.FileAndClickFeedUpload)
                {
                    // Unlike the other handlers, a wrong command here is signalled as a failure
                    // and ends the sub-agent.
                    logger.Warning($"Invalid Command received.");
                    _flowManager.SignalStepStatusChaged(FlowStateSignalStatus.Failure.ToString());
                    _terminateUtility.TerminateDdacSubAgent();
                    return;
                }

                logger.Info("Performing the file upload");
                // Collections upload first; if it throws, the clickfeed upload is never attempted.
                FileUpload.UploadCollectionsAsync(EUploadType.Ddac).GetAsyncResult();

                logger.Info("Performing the clickfeed upload");
                FileUpload.UploadClickFeedAsync(EUploadType.Ddac).GetAsyncResult();
                // Success is only signalled after both uploads have completed without throwing.
                _flowManager.SignalStepStatusChaged(FlowStateSignalStatus.Success.ToString());
            }
            catch (Exception exception)
            {
                logger.Error($"Exception occurred while performing file and clickfeed upload. Error: {exception.Message}");
                _flowManager.SignalStepStatusChaged(FlowStateSignalStatus.Failure.ToString());
                _terminateUtility.TerminateDdacSubAgent();
            }
        }
    }
}
