/*
 * Holds the sanitization parameters URL, settable only within this assembly and read by the REST
 * interface.
 */
namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Rest
{
    using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.Rest;
    public class DdacUrlRegistry : IDdacUrlRegistry
    {
        /// <summary>
        /// Sanitization parameters API Url
        /// </summary>
        public string SanitizationParametersUrl { get; internal set; }
    }
}
