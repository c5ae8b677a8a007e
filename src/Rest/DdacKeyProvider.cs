/*
 * Exposes EApiKeyProvider's behaviour through IDdacKeyProvider without adding members.
 */
namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Rest
{
    using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Rest;
    using Torritix.SupportAssist.Client.WebServiceInfrastructure;
    internal class DdacKeyProvider : EApiKeyProvider, IDdacKeyProvider
    {
    }
}
