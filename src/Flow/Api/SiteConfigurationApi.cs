using System.Text.Json;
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
    /// This class is responsible for the site configuration check in the DDAC
    /// </summary>
    public class SiteConfigurationApi : BaseHandler
    {
        #region private members

        /// <summary>
        /// For getting the agent related tasks.
        /// </summary>
        private readonly IAgent _agent;

        /// <summary>
        /// For handling the agent service and provide the required detail
        /// </summary>
        private readonly IPluginResolver _pluginResolver;

        /// <summary>
        /// Flow manager that manages publishing the event o caller futher in the flow.
        /// </summary>
        private readonly IFlowManager _flowManager;

        /// <summary>
        /// To terminate the DDAC sub agent.
        /// </summary>
        private readonly IDdacTerminateUtility _terminateUtility;

        /// <summary>
        /// Central data store access to save the information in the database.
        /// </summary>
        private ICentralDataStore CentralDataStore => _pluginResolver.GetExternalPlugin(_agent, typeof(ICentralDataStore)) as ICentralDataStore;

        /// <summary>
        /// For the site related plugin to sync the information.
        /// </summary>
        private ISiteConfigurationManager SiteConfiguration => _pluginResolver.GetExternalPlugin(_agent, typeof(ISiteConfigurationManager)) as ISiteConfigurationManager;

        /// <summary>
        /// Logger for logging the file activities
        /// </summary>
        private readonly ILogger _logger = LogManager.GetLogger(typeof(SiteConfigurationApi));

        #endregion

        /// <summary>
        /// Initialize the dependencies for flow handler.
        /// </summary>
        public SiteConfigurationApi(IDdacUtilityManager ddacUtilityManager, IPluginResolver pluginResolver, IFlowManager flowManager, IMessageRouterManager messageRouterManager) : base(messageRouterManager)
        {
            // The agent is read from the static manager, so it must already be assigned when this
            // handler is constructed.
            _agent = DataSanitizationManager.Agent;
            _pluginResolver = pluginResolver;
            _flowManager = flowManager;
            _terminateUtility = ddacUtilityManager.GetUtility<IDdacTerminateUtility>();
        }

        /// <summary>
        /// Sync the site configuration and check that the DDAC URLs are present.
        /// </summary>
        /// <param name="message">Carries the command details.</param>
        public override void Invoke(BaseCommand message)
        {
            _logger.Debug($"Command : {JsonSerializer.Serialize(message)}");
            // An unknown command returns without signalling a status for this step.
            if (!Enum.TryParse(message.Command, out EPipelineStep pipeLineStep))
            {
                _logger.Warning($"Invalid Command.");
                return;
            }

            // Commands for other steps are ignored so that only the site configuration step is
            // handled here.
            if (pipeLineStep != EPipelineStep.SiteConfiguration)
            {
                _logger.Warning($"Invalid Step : {pipeLineStep}");
                return;
            }

            // The sync result is only logged; the URL check below decides success, so a failed
            // sync can still pass if URLs were stored before.
            SyncSiteConfiguration();

            // post any attempt to sync the site configuration, we have to do check else where if the SatdURL getting constructed or not.
            if (string.IsNullOrEmpty(CentralDataStore.GetSiteConfigSettingValueAsync(ESiteConfigSettings.ProactiveSupportSubscriptionUrl).GetAsyncResult()))
            {
                _logger.Error($"DDAC URLs are empty even after attempting to sync site configuration. Retry will be made later.");
                // Failure plus termination lets the whole flow be retried from the start on a
                // later run.
                _flowManager.SignalStepStatusChaged(FlowStateSignalStatus.Failure.ToString());
                _terminateUtility.TerminateDdacSubAgent();
            }
            else
            {
                _logger.Info($"Site configuration sync attempt is made and DDAC URLs are present.");
                _flowManager.SignalStepStatusChaged(FlowStateSignalStatus.Success.ToString());
            }
        }

        /// <summary>
        /// Responsible for syncing the site configuration.
        /// </summary>
        private void SyncSiteConfiguration()
        {
            // The async sync is waited on synchronously so the URL check below sees its result.
            bool isSiteConfigPresent = SiteConfiguration.SyncSiteConfigurationAsync().GetAsyncResult();
            if (isSiteConfigPresent)
            {
                _logger.Info($"SiteConfiguration sync success.");
            }
        }
    }
}
