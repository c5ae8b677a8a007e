namespace Torritix.SupportAssist.Client.Plugin.DataSanitization.Common
{
    /// <summary>
    /// Holds the parameter response as received: the symmetric key and the parameters XML both
    /// arrive encrypted and are not decrypted here.
    /// </summary>
    public class SanitizationParametersResponse
    {
        /// <summary>
        /// Gets or sets the encrypted symmetric key
        /// </summary>
        public string SymmetricKeyCipher { get; set; }

        /// <summary>
        /// Gets or Sets the encrypted sanitization parameters
        /// </summary>

        public string ParametersXmlCipher { get; set; }

        /// <summary>
        /// Gets or sets the silentnotification header
        /// </summary>
        public string SilentNotificationHeader { get; set; }

    }
}
