using System.Xml.Serialization;
namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Model
{
    /// <summary>
    /// POCO class for ProxyConfiguration
    /// </summary>
    public class ProxyConfiguration
    {
        /// <summary>
        /// Proxy
        /// </summary>
        [XmlElement("proxy")]
        public ProxyDetails Proxy { get; set; }
    }
}
