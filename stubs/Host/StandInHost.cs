// Stand-in host: builds the agent and its plug-ins from host-settings.json, makes the device key pair,
// builds the erase package from package/ and starts the gateway stand-in, as the client agent would
// around the plug-in. It runs from the program's folder and puts tools/ first on PATH.
using System.Diagnostics;
using System.IO.Compression;
using System.Security.Cryptography;
using Microsoft.Extensions.Configuration;
using Torritix.SupportAssist.Client.Diagnostics;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.WebServiceInfrastructure;

namespace Torritix.SupportAssist.Client.Host
{
    /// <summary>
    /// The stand-in host around the plug-in.
    /// </summary>
    public sealed class StandInHost : IDisposable
    {
        private StandInHost(HostSettings settings, string baseDirectory)
        {
            Settings = settings;
            ProgramDataDir = Path.Combine(baseDirectory, settings.ProgramDataDir);
            using var rsa = RSA.Create(2048);
            Services = new AgentServices(settings, ProgramDataDir, rsa.ToXmlString(true));
            Notifications = new StandInNotificationManager(settings);
            Agent = new StandInAgent([Services, Scheduler, Notifications, Uploads]);

            var endPoints = new ConfigurationBuilder().AddJsonFile(Path.Combine(baseDirectory, "endPoints.json")).Build();
            string parametersUrl = new EncryptionDecryption().DecryptString(endPoints["DdacParametersUrl"], new EApiKeyProvider().GetAccessProviderKey());
            string parametersXml = File.ReadAllText(Path.Combine(baseDirectory, "gateway", "SanitizationParameters.xml"));
            Gateway = new GatewayStandIn(settings, parametersUrl, BuildPackage(baseDirectory), parametersXml, rsa.ToXmlString(false));
        }

        /// <summary>Settings of the host.</summary>
        public HostSettings Settings { get; }

        /// <summary>The agent handed to the plug-in.</summary>
        public StandInAgent Agent { get; }

        /// <summary>Central data store, site configuration, account and IoT link.</summary>
        public AgentServices Services { get; }

        /// <summary>The scheduler.</summary>
        public StandInScheduler Scheduler { get; } = new();

        /// <summary>The notification manager.</summary>
        public StandInNotificationManager Notifications { get; }

        /// <summary>The file upload plug-in.</summary>
        public StandInFileUpload Uploads { get; } = new();

        /// <summary>The gateway stand-in.</summary>
        public GatewayStandIn Gateway { get; }

        /// <summary>The program data folder.</summary>
        public string ProgramDataDir { get; }

        /// <summary>
        /// Starts the host in the program's folder.
        /// </summary>
        /// <returns>The running host.</returns>
        public static StandInHost Start()
        {
            string baseDirectory = AppContext.BaseDirectory;
            Directory.SetCurrentDirectory(baseDirectory);
            Environment.SetEnvironmentVariable("PATH", Path.Combine(baseDirectory, "tools") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            HostSettings.Current = HostSettings.Load(Path.Combine(baseDirectory, "host-settings.json"));
            return new StandInHost(HostSettings.Current, baseDirectory);
        }

        /// <summary>
        /// Waits until no flow runs.
        /// </summary>
        public static void WaitUntilIdle() => FlowManager.WaitUntilIdle();

        /// <inheritdoc/>
        public void Dispose() => Gateway.Dispose();

        private static string BuildPackage(string baseDirectory)
        {
            string workDirectory = Path.Combine(baseDirectory, "gateway");
            File.Delete(Path.Combine(workDirectory, "Ddac.zip"));
            ZipFile.CreateFromDirectory(Path.Combine(baseDirectory, "package"), Path.Combine(workDirectory, "Ddac.zip"));
            using var gcab = Process.Start(new ProcessStartInfo("gcab", "-c Ddac.cab Ddac.zip") { WorkingDirectory = workDirectory });
            gcab.WaitForExit();
            if (gcab.ExitCode != 0)
            {
                throw new InvalidOperationException("gcab could not build Ddac.cab.");
            }

            return Path.Combine(workDirectory, "Ddac.cab");
        }
    }
}
