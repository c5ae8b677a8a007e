using Torritix.Client.Framework.Common;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Utility;
using System;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Utility
{
    internal class DdacTerminateUtility : IDdacTerminateUtility
    {
        #region Members

        private readonly ILogger _logger = LogManager.GetLogger(typeof(IDdacTerminateUtility));

        #endregion

        #region Properties

        private readonly Torritix.Client.Framework.Interfaces.IAgent _agent;

        #endregion

        #region Constructor

        public DdacTerminateUtility()
        {
            // The agent is captured at construction, so it must be set before this utility is
            // resolved.
            _agent = DataSanitizationManager.Agent;
        }

        #endregion

        #region Method

        /// <summary>
        /// Disposes all the DDAC preview sub agent instances(<see cref="IAgent"/> instance and <see cref="DataSanitizationManager" /> instance).
        /// Emits the "DisposeDataSanitizationAgent" event that in turn disposes the <see cref="IAgent"/> instance and triggers
        /// the disposal of <see cref="DataSanitizationManager" /> instance(it's been set to listen for the same event).
        /// </summary>
        public void TerminateDdacSubAgent()
        {
            try
            {
                _logger.Info("Emitting an event to terminate the data sanitization sub-agent...");

                EventManagerArgs args = new(null)
                {
                    EventName = "DisposeDataSanitizationAgent",  //Set the name and tag of the event to raise.
                    Tag = "DisposeSanitizationAgent"
                };

                //Raise our custom event(synchronously).
                _agent.RaiseEvent("DisposeDataSanitizationAgent", this, args);
            }
            catch (Exception ex)
            {
                _logger.Error($"Error Occured while Terminate Ddac SubAgent {ex.Message}");
            }
        }
        #endregion
    }
}
