/*
 * Maps the proxy element's username, port, address and password children, with the password's
 * encrypted attribute kept beside its text. Password starts as an empty instance, so it is
 * non-null even when the XML has no proxy_password element.
 */
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Model
{
    /// <summary>
    /// POCO class for ProxyDetails
    /// </summary>
    [ExcludeFromCodeCoverage(Justification = "POCO class for Proxy Details. Requires getter setter both for serialization.")]
    public class ProxyDetails
    {
        /// <summary>
        /// User Name
        /// </summary>
        [XmlElement("proxy_username")]
        public string UserName { get; set; }

        /// <summary>
        /// Port
        /// </summary>
        [XmlElement("proxy_port")]
        public string Port { get; set; }

        /// <summary>
        /// Address
        /// </summary>
        [XmlElement("proxy_address")]
        public string Address { get; set; }

        /// <summary>
        /// Proxy Password
        /// </summary>
        [XmlElement("proxy_password")]
        public ProxyPassword Password { get; set; } = new ProxyPassword();
    }

    /// <summary>
    /// The password carries both its text content and a flag telling whether that text is stored
    /// encrypted.
    /// </summary>
    [ExcludeFromCodeCoverage(Justification = "POCO class for Proxy Password. Requires getter setter both for serialization.")]
    [XmlRoot("proxy_password")]
    public class ProxyPassword
    {
        /// <summary>
        /// XmlSerializer reads this as xs:boolean, so true, false, 1 or 0 are accepted.
        /// </summary>
        [XmlAttribute(AttributeName = "encrypted")]
        public bool Encrypted { get; set; }

        [XmlText]
        public string Text { get; set; }
    }
}
