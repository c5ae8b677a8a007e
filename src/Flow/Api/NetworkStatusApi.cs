/*
 * Runs the network connectivity step. Only an available network signals Success and leaves the
 * sub-agent running. A wrong or unparsable command, an unavailable network, or any exception
 * signals Fail and then terminates the sub-agent.
 */
using Torritix.SupportAssist.Client.Diagnostics;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.MessageRouter;
using Torritix.SupportAssist.Client.MessageRouter.Handler;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Common;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Utility;
using Torritix.SupportAssist.Client.Utilities;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Flow.Api
{
    internal class NetworkStatusApi : BaseHandler
    {
        private readonly INetworkUtility _networkUtility;
        private readonly ILogger logger = LogManager.GetLogger(typeof(NetworkStatusApi));
        private readonly IDdacTerminateUtility _terminateUtility;
        private readonly IFlowManager _flowManager;

        public NetworkStatusApi(IFlowManager flowManager, IMessageRouterManager messageRouter, IDdacUtilityManager ddacUtilityManager) : base(messageRouter)
        {
            _flowManager = flowManager;
            _networkUtility = ddacUtilityManager.GetUtility<INetworkUtility>();
            _terminateUtility = ddacUtilityManager.GetUtility<IDdacTerminateUtility>();
        }

        public override void Invoke(BaseCommand message)
        {
            try
            {
                // Unlike the other handlers, an unexpected command here is treated as a failed
                // step instead of being silently ignored.
                if (!Enum.TryParse(message.Command, out EPipelineStep step) || step != EPipelineStep.NetworkConnectivityCheck)
                {
                    logger.Warning("Invalid Command received.");
                    _flowManager.SignalStepStatusChaged(FlowStateSignalStatus.Fail.ToString());
                    _terminateUtility.TerminateDdacSubAgent();
                    return;
                }

                if (_networkUtility.IsNetworkAvailableAsync().GetAsyncResult())
                {
                    _flowManager.SignalStepStatusChaged(FlowStateSignalStatus.Success.ToString());
                }
                else
                {
                    logger.Error("Network is not available. So, aborting the sanitization process");
                    _flowManager.SignalStepStatusChaged(FlowStateSignalStatus.Fail.ToString());
                    _terminateUtility.TerminateDdacSubAgent();
                }
            }
            catch (Exception ex)
            {
                logger.Error($"Exception occurred while checking network status. Error: " + ex.Message);
                _flowManager.SignalStepStatusChaged(FlowStateSignalStatus.Fail.ToString());
                _terminateUtility.TerminateDdacSubAgent();
            }
        }
    }
}
