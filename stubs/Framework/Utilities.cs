// Stand-in for the agent's utility library: task, string and time helpers, folder paths, hashing,
// zip and cab extraction, proxies, the network checker and timers.
using System.Diagnostics;
using System.IO.Compression;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Host;
using Torritix.SupportAssist.Client.Logger;

namespace Torritix.SupportAssist.Client.Utilities
{
    /// <summary>
    /// Task, string and serialization helpers.
    /// </summary>
    public static class ExtensionUtility
    {
        /// <summary>Waits for a task and returns its result.</summary>
        public static T GetAsyncResult<T>(this Task<T> task) => task.GetAwaiter().GetResult();

        /// <summary>Waits for a task.</summary>
        public static void GetAsyncResult(this Task task) => task.GetAwaiter().GetResult();

        /// <summary>Reads a boolean, or the default when the text is not one.</summary>
        public static bool GetBoolValueFromString(this string value, bool defaultValue = false)
        {
            return bool.TryParse(value, out bool result) ? result : defaultValue;
        }

        /// <summary>Reads a boolean, or null when the text is not one.</summary>
        public static bool? ToNullableBool(this string value)
        {
            return bool.TryParse(value, out bool result) ? result : null;
        }

        /// <summary>Reads a boolean, false when the text is not one.</summary>
        public static bool ToBoolean(this string value) => value.GetBoolValueFromString();

        /// <summary>Serializes an object to XML.</summary>
        public static string ToSerializedXml<T>(this T value, bool prettyPrint = false)
        {
            using var stream = new MemoryStream();
            using (var xmlWriter = System.Xml.XmlWriter.Create(stream, new System.Xml.XmlWriterSettings { Indent = prettyPrint, Encoding = new UTF8Encoding(false) }))
            {
                new XmlSerializer(typeof(T)).Serialize(xmlWriter, value);
            }

            return Encoding.UTF8.GetString(stream.ToArray());
        }
    }

    /// <summary>
    /// Unix time helpers.
    /// </summary>
    public static class Extension
    {
        /// <summary>Converts Unix seconds to local time.</summary>
        public static DateTime ConvertToSystemDateTimeFromUnixTimeStamp(this long unixSeconds)
        {
            return DateTimeOffset.FromUnixTimeSeconds(unixSeconds).LocalDateTime;
        }

        /// <summary>Converts a time to Unix seconds.</summary>
        public static long ToUnixTimeStamp(this DateTime dateTime)
        {
            return new DateTimeOffset(dateTime).ToUnixTimeSeconds();
        }
    }

    /// <summary>
    /// Folders of the installed client.
    /// </summary>
    public static class FolderPath
    {
        /// <summary>
        /// Gets a folder under the program data folder, the host's when none is given. All sanitization
        /// folders are one folder here.
        /// </summary>
        public static string GetFolderPath(EFeaurePath feature, string programDataDir)
        {
            return Path.Combine(programDataDir ?? Path.Combine(AppContext.BaseDirectory, HostSettings.Current.ProgramDataDir), "DataSanitization");
        }
    }

    /// <summary>
    /// File hashes.
    /// </summary>
    public static class HashUtility
    {
        /// <summary>SHA-256 of a file in hex, empty for a missing file.</summary>
        public static string GetHashFromFile(string path)
        {
            if (!File.Exists(path))
            {
                return string.Empty;
            }

            using var stream = File.OpenRead(path);
            return Convert.ToHexString(SHA256.HashData(stream));
        }
    }

    /// <summary>
    /// Zip files.
    /// </summary>
    public static class ZipUtility
    {
        /// <summary>Extracts a zip file into a folder.</summary>
        public static void ExtractToDirectory(string zipPath, string targetDirectory)
        {
            ZipFile.ExtractToDirectory(zipPath, targetDirectory, overwriteFiles: true);
        }
    }

    /// <summary>
    /// Folders.
    /// </summary>
    public static class DirectoryUtility
    {
        /// <summary>Creates a folder when missing.</summary>
        public static void CreateDirectory(string path) => Directory.CreateDirectory(path);
    }

    /// <summary>
    /// Proxies.
    /// </summary>
    public static class ProxyUtility
    {
        /// <summary>Converts the client's proxy settings, null for none.</summary>
        public static IWebProxy ConvertProxyToWebProxy(Proxy proxy)
        {
            if (proxy == null || proxy.ProxyOption == EProxyOption.None)
            {
                return null;
            }

            var webProxy = new WebProxy(proxy.ProxyAddress, proxy.ProxyPort);
            if (!string.IsNullOrEmpty(proxy.ProxyUserName))
            {
                webProxy.Credentials = new NetworkCredential(proxy.ProxyUserName, proxy.ProxySecretCode);
            }

            return webProxy;
        }
    }

    /// <summary>
    /// Network states.
    /// </summary>
    public enum NetworkStatus
    {
        /// <summary>No network.</summary>
        Offline,

        /// <summary>A network is available.</summary>
        Online
    }

    /// <summary>
    /// Checks the network.
    /// </summary>
    public interface INetworkConnectionChecker
    {
        /// <summary>Whether a network is available.</summary>
        NetworkStatus IsNetworkAvailable();
    }

    /// <summary>
    /// Checks the network through the machine's interfaces.
    /// </summary>
    public class NetworkConnectionChecker : INetworkConnectionChecker
    {
        /// <inheritdoc/>
        public NetworkStatus IsNetworkAvailable()
        {
            return NetworkInterface.GetIsNetworkAvailable() ? NetworkStatus.Online : NetworkStatus.Offline;
        }
    }

    /// <summary>
    /// A timer.
    /// </summary>
    public interface ITimer : IDisposable
    {
        /// <summary>Raised when the interval elapses.</summary>
        event System.Timers.ElapsedEventHandler Elapsed;

        /// <summary>Interval in milliseconds.</summary>
        double Interval { get; set; }

        /// <summary>Starts the timer.</summary>
        void Start();

        /// <summary>Stops the timer.</summary>
        void Stop();
    }

    /// <summary>
    /// Creates timers.
    /// </summary>
    public interface ITimerUtility
    {
        /// <summary>Creates a stopped timer.</summary>
        ITimer CreateTimer();
    }

    /// <summary>
    /// Creates timers over <see cref="System.Timers.Timer"/>.
    /// </summary>
    public class TimerUtility : ITimerUtility
    {
        /// <inheritdoc/>
        public ITimer CreateTimer() => new SystemTimer();

        private sealed class SystemTimer : System.Timers.Timer, ITimer
        {
        }
    }
}

namespace Torritix.SupportAssist.Client.Utilities.CabLib
{
    /// <summary>
    /// Extracts cabinet files through gcab.
    /// </summary>
    public class CabExtractor(string cabFilePath)
    {
        private static readonly ILogger _logger = LogManager.GetLogger(typeof(CabExtractor));

        /// <summary>
        /// Extracts the cabinet with its paths into a folder.
        /// </summary>
        /// <param name="targetLocation">Folder.</param>
        /// <returns>Whether gcab succeeded.</returns>
        public bool ExtractCabFilesWithPath(string targetLocation)
        {
            var startInfo = new ProcessStartInfo("gcab") { RedirectStandardError = true };
            startInfo.ArgumentList.Add("-x");
            startInfo.ArgumentList.Add("-C");
            startInfo.ArgumentList.Add(targetLocation);
            startInfo.ArgumentList.Add(cabFilePath);
            using var process = Process.Start(startInfo);
            string error = process.StandardError.ReadToEnd();
            process.WaitForExit();
            if (process.ExitCode != 0)
            {
                _logger.Error($"gcab failed: {error}");
            }

            return process.ExitCode == 0;
        }
    }
}
