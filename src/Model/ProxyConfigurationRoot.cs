/*
 * Maps the XML root element and its configuration child onto ProxyConfiguration.
 */
using System.Xml.Serialization;
namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Model
{
    [XmlRoot("root")]
    public class ProxyConfigurationRoot
    {
        [XmlElement("configuration")]
        public ProxyConfiguration Configuration { get; set; }
    }
}
