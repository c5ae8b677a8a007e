using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.Sanitization;
using Torritix.SupportAssist.Client.Host;
using Torritix.SupportAssist.Client.Plugin.DataSanitization;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Interfaces.DataStore;
using Torritix.SupportAssist.Client.Utilities;

namespace DataSanitization.Tests;

/// <summary>
/// The plug-in keeps static state (its services, its data store and the agent), so all tests share one
/// stand-in host and run one at a time.
/// </summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public class PluginCollection : ICollectionFixture<PluginHost>
{
    public const string Name = "Plugin";
}

/// <summary>
/// The stand-in host, as the example joins it, with a fresh data store.
/// </summary>
public sealed class PluginHost : IDisposable
{
    public PluginHost()
    {
        Host = StandInHost.Start();
        File.Delete("SantizationDataStore.db");
    }

    public StandInHost Host { get; }

    public ConcurrentQueue<SanitizationStatusChangedEventArgs> StatusEvents { get; } = new();

    public string PackageDir => FolderPath.GetFolderPath(EFeaurePath.DdacDir, Host.ProgramDataDir);

    public ISanitizationDataAccess DataAccess => DataSanitizationDependencyResolver.GetInstance().ServiceProvider.GetRequiredService<ISanitizationDataAccess>();

    public IEnumerable<ENotificationName> Shown => Host.Notifications.Shown.Select(n => n.Name);

    public bool SubAgentEnded => Host.Agent.RaisedEvents.Contains("DisposeDataSanitizationAgent");

    public int RestartRequests => File.Exists("shutdown-requests.log") ? File.ReadAllLines("shutdown-requests.log").Length : 0;

    /// <summary>
    /// Resets the host's settings and records, then loads and starts the plug-in.
    /// </summary>
    public DataSanitizationManager StartPlugin()
    {
        Host.Settings.LoggedInUser = "user";
        Host.Settings.IotConnected = true;
        Host.Settings.SilentNotification = "false";
        Host.Settings.AccessToken = Host.Gateway.AcceptedToken;
        Host.Settings.SiteConfiguration["BaseUpdateUrl"] = "http://localhost:5089/ddac/Ddac.cab";
        Environment.SetEnvironmentVariable("CCTK_MSUEFICA", null);
        Host.Agent.RaisedEvents.Clear();
        Host.Notifications.Shown.Clear();
        Host.Uploads.Uploads.Clear();
        StatusEvents.Clear();

        var manager = new DataSanitizationManager(Host.Agent);
        manager.OnStatusChanged += (sender, args) => StatusEvents.Enqueue(args);
        manager.OnStartPlugin();
        return manager;
    }

    /// <summary>
    /// Sends an erase command issued some hours ago and waits until its flows end.
    /// </summary>
    public async Task<long> SanitizeAsync(DataSanitizationManager manager, double hoursAgo)
    {
        long commandTime = DateTimeOffset.UtcNow.AddHours(-hoursAgo).ToUnixTimeSeconds();
        await manager.SanitizeAsync(new SanitizationParameters { CommandTime = commandTime });
        StandInHost.WaitUntilIdle();
        return commandTime;
    }

    /// <summary>
    /// Controller mode switches as the status events tell them, e.g. "Ahci:SetDccBiosCompleted".
    /// </summary>
    public string[] ModeSwitches => StatusEvents.Select(e => $"{e.StatusMessage.Split(' ').Last().TrimEnd('.')}:{e.StatusCode}").ToArray();

    public void Dispose() => Host.Dispose();
}
