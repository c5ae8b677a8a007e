using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Utility;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.Utilities;
using System.Threading.Tasks;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Utility
{
    internal class NetworkUtility : INetworkUtility
    {
        #region Members

        private static readonly ILogger logger = LogManager.GetLogger(typeof(NetworkUtility));

        private readonly Torritix.Client.Framework.Interfaces.IAgent _agent;
        private readonly INetworkConnectionChecker _networkConnectionChecker;
        private readonly IPluginResolver _pluginResolver;
        private IIotPlugin IotPlugin => _pluginResolver.GetExternalPlugin(_agent, typeof(IIotPlugin)) as IIotPlugin;

        #endregion

        #region Constructor

        public NetworkUtility(INetworkConnectionChecker networkConnectionChecker, IPluginResolver pluginResolver)
        {
            _agent = DataSanitizationManager.Agent;
            _networkConnectionChecker = networkConnectionChecker;
            _pluginResolver = pluginResolver;
        }

        #endregion

        /// <summary>
        /// Verifies the availability of the network and IoT connection.
        /// This method will return 'true' if a network is available and IoT connection is established.
        ///  Otherwise, will return 'false'.
        /// </summary>
        /// <returns>'true' if network is available and IoT connection is established; Otherwise, 'false'.</returns>
        public async Task<bool> IsNetworkAvailableAsync()
        {
            // Both checks must pass. A missing IoT plugin counts as not connected, even when the
            // network is online.
            bool isNetworkAvailable = _networkConnectionChecker.IsNetworkAvailable() == NetworkStatus.Online;
            var iotPlugin = IotPlugin;
            bool isIoTConnectionEstablished = iotPlugin != null && await iotPlugin.GetIotConnectionStatusAsync();
            logger.Info($"Is Network Available: {isNetworkAvailable} | Is IoT connection established: {isIoTConnectionEstablished}");
            return isNetworkAvailable && isIoTConnectionEstablished;
        }
    }
}
