// Stand-in host settings: what the agent and its other plug-ins would know about this machine, read
// from host-settings.json beside the program.
using System.Text.Json;
using Torritix.SupportAssist.Client.DomainModel;

namespace Torritix.SupportAssist.Client.Host
{
    /// <summary>
    /// Settings of the stand-in host.
    /// </summary>
    public class HostSettings
    {
        /// <summary>Settings of the running host.</summary>
        public static HostSettings Current { get; set; }

        /// <summary>Program data folder, relative to the program's folder.</summary>
        public string ProgramDataDir { get; set; }

        /// <summary>Build of the client.</summary>
        public string Build { get; set; }

        /// <summary>User interface language.</summary>
        public string Locale { get; set; }

        /// <summary>The account's access token.</summary>
        public string AccessToken { get; set; }

        /// <summary>The key the endpoints file is encrypted with.</summary>
        public string AccessProviderKey { get; set; }

        /// <summary>Gateway API keys by build.</summary>
        public Dictionary<string, string> GatewayApiKeys { get; set; } = [];

        /// <summary>Domains the client may call.</summary>
        public List<string> AllowedDomains { get; set; } = [];

        /// <summary>The logged-in user; none when empty.</summary>
        public string LoggedInUser { get; set; }

        /// <summary>Whether the IoT link is up.</summary>
        public bool IotConnected { get; set; }

        /// <summary>The gateway's silent-notification header.</summary>
        public string SilentNotification { get; set; }

        /// <summary>The client's proxy; none when absent.</summary>
        public Proxy Proxy { get; set; }

        /// <summary>Site configuration values by name.</summary>
        public Dictionary<string, string> SiteConfiguration { get; set; } = [];

        /// <summary>Reads the settings from a JSON file.</summary>
        public static HostSettings Load(string path)
        {
            return JsonSerializer.Deserialize<HostSettings>(File.ReadAllText(path), new JsonSerializerOptions { ReadCommentHandling = JsonCommentHandling.Skip });
        }
    }
}
