/*
 * Creates communication pipe servers on request, handing each one the shared certificate utility
 * together with the caller's pipe name and required certificate list.
 */
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Common;
using Torritix.SupportAssist.Client.PipeCommunication;
using Torritix.SupportAssist.Client.SecurityHelper;

namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Common
{
    public class PipeServerFactory : IPipeServerFactory
    {
        private readonly ICertificateUtilityExtn _certificateUtilityExtn;

        public PipeServerFactory(ICertificateUtilityExtn certificateUtilityExtn)
        {
            _certificateUtilityExtn = certificateUtilityExtn;
        }

        public ICommunicationPipeServer CreatePipeServer(string pipeName, List<string> requiredCertList)
        {
            // A new server is built on every call and the factory keeps no reference to it.
            return new CommunicationPipeServer(_certificateUtilityExtn, pipeName, requiredCertList);
        }
    }
}
