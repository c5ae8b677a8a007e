using System.Diagnostics;
using System.Globalization;
using Microsoft.Extensions.DependencyInjection;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.Sanitization;
using Torritix.SupportAssist.Client.Host;
using Torritix.SupportAssist.Client.MessageRouter.Handler;
using Torritix.SupportAssist.Client.Plugin.DataSanitization;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Common;
using Torritix.SupportAssist.Client.Utilities;

namespace DataSanitization.Tests;

/// <summary>
/// Receiving an erase command and the download flow.
/// </summary>
[Collection(PluginCollection.Name)]
public class EraseCommandTests(PluginHost host)
{
    /// <summary>
    /// Expected mode switches, Ahci then Raid, each initiated then completed; Assert.Equal compares
    /// element by element, so order matters.
    /// </summary>
    private static readonly string[] ModeValidated = ["Ahci:SetDccBiosInitiated", "Ahci:SetDccBiosCompleted", "Raid:SetDccBiosInitiated", "Raid:SetDccBiosCompleted"];
    /// <summary>
    /// xUnit makes a new instance per test, so each test gets its own manager from StartPlugin.
    /// </summary>
    private readonly DataSanitizationManager _manager = host.StartPlugin();

    [Fact]
    public async Task ValidCommandDownloadsThePackageChecksTheModeAndShowsSanitizeNow()
    {
        long commandTime = await host.SanitizeAsync(_manager, 1);

        var (name, customData) = Assert.Single(host.Host.Notifications.Shown);
        Assert.Equal(ENotificationName.DdacSanitizeNow, name);
        // The custom data carries the erase time: 72 hours after the command's Unix-seconds time,
        // in local time.
        DateTime eraseTime = DateTimeOffset.FromUnixTimeSeconds(commandTime).LocalDateTime.AddHours(72);
        // Two-digit day, colon, short month, comma, then 12-hour time with am/pm lowercased, so
        // 14:30 gives 02:30 pm.
        Assert.Equal(eraseTime.ToString("dd:MMM,", CultureInfo.InvariantCulture) + eraseTime.ToString("hh:mm tt", CultureInfo.InvariantCulture).ToLower(), customData);
        // Order() sorts the keys since a ConcurrentDictionary has no fixed enumeration order;
        // exactly these three jobs must exist.
        Assert.Equal(
            ["SanitizationInProgress_RetrySchedule", "SanitizationInProgress_SeventyTwoHoursNotification", "SanitizationInProgress_SixtyEightHoursNotification"],
            host.Host.Scheduler.Jobs.Keys.Order());
        Assert.True(File.Exists(Path.Combine(host.PackageDir, "Dcc", "cctk.exe")));
        // The ISO's hash must be non-empty and equal the hash the plug-in stored for it.
        string isoHash = HashUtility.GetHashFromFile(Path.Combine(host.PackageDir, "SanitizationOs", "SanitizationOs.iso"));
        Assert.NotEmpty(isoHash);
        Assert.Equal(isoHash, host.DataAccess.GetAppSettingValue(EDataSanitizationAppSetting.SanitizationIsoFileHash));
        Assert.Equal(ModeValidated, host.ModeSwitches);
        // The flow now waits for the user or a scheduled job, so the sub-agent keeps running.
        Assert.False(host.SubAgentEnded);
    }

    [Fact]
    public async Task ExpiredDuplicateAndEmptyCommandsAreDropped()
    {
        long commandTime = await host.SanitizeAsync(_manager, 73);
        Assert.True(host.SubAgentEnded);
        Assert.Empty(host.Host.Scheduler.Jobs);
        Assert.Empty(host.Host.Notifications.Shown);

        // The expired command was recorded, so it is dropped at once as a duplicate.
        host.Host.Agent.RaisedEvents.Clear();
        // A repeat must return within five seconds and, with the event queue cleared, must not end
        // the sub-agent again.
        var watch = Stopwatch.StartNew();
        await _manager.SanitizeAsync(new SanitizationParameters { CommandTime = commandTime });
        Assert.True(watch.Elapsed < TimeSpan.FromSeconds(5));
        Assert.False(host.SubAgentEnded);

        await _manager.SanitizeAsync(null);
        Assert.True(host.SubAgentEnded);
    }

    [Fact]
    public async Task CommandWhileTheDataStorePluginIsMissingStillMakesItsSchedules()
    {
        // The plug-in's services were made with the full agent; then the agent hands it one without the store.
        _ = DataSanitizationDependencyResolver.GetInstance().ServiceProvider.GetServices<IBaseHandler>().ToList();
        // Services is left out; it is the only object here implementing ICentralDataStore,
        // ISiteConfigurationManager, IMyAccount and IIotPlugin.
        var manager = new DataSanitizationManager(new StandInAgent([host.Host.Scheduler, host.Host.Notifications, host.Host.Uploads]));

        await host.SanitizeAsync(manager, 1);

        Assert.Contains("SanitizationInProgress_SixtyEightHoursNotification", host.Host.Scheduler.Jobs.Keys);
        Assert.Contains("SanitizationInProgress_SeventyTwoHoursNotification", host.Host.Scheduler.Jobs.Keys);
    }

    [Fact]
    public async Task DownloadActionRunsTheFlowAgainOnThePackageAlreadyDownloaded()
    {
        await host.SanitizeAsync(_manager, 1);
        string cab = Path.Combine(host.PackageDir, "Ddac.cab");
        // An unchanged write time afterwards shows that the DOWNLOAD action reuses this file.
        DateTime downloadedAt = File.GetLastWriteTimeUtc(cab);
        host.Host.Notifications.Shown.Clear();
        // With these cleared, ModeSwitches and Shown hold only the second run, so one set of four
        // switches is expected.
        host.StatusEvents.Clear();

        await _manager.HandleSanitizationActionAsync(ESanitizationAction.DOWNLOAD);

        Assert.Equal(downloadedAt, File.GetLastWriteTimeUtc(cab));
        Assert.Equal(ModeValidated, host.ModeSwitches);
        Assert.Equal([ENotificationName.DdacSanitizeNow], host.Shown);
    }

    [Fact]
    public async Task GatewayRefusingTheTokenFailsTheParametersStep()
    {
        // AgentServices reads settings.AccessToken on each call, so this change applies without
        // rebuilding the host.
        host.Host.Settings.AccessToken = "refused-token";

        await host.SanitizeAsync(_manager, 1);

        Assert.True(host.SubAgentEnded);
        Assert.Equal(string.Empty, host.DataAccess.GetAppSettingValue(EDataSanitizationAppSetting.SanitizationParametersXml));
        Assert.False(File.Exists(Path.Combine(host.PackageDir, "Ddac.cab")));
        Assert.Empty(host.Host.Notifications.Shown);
    }

    [Fact]
    public async Task CommandOlderThan48HoursAbortsAtTheTimeCheck()
    {
        await host.SanitizeAsync(_manager, 50);

        Assert.True(host.SubAgentEnded);
        Assert.Empty(host.Host.Scheduler.Jobs);
        Assert.False(File.Exists(Path.Combine(host.PackageDir, "Ddac.cab")));
        Assert.Empty(host.Host.Notifications.Shown);
    }

    [Fact(Timeout = 120000)]
    public async Task FailedDownloadEndsTheFlowAndKeepsTheRetryJob()
    {
        host.Host.Settings.SiteConfiguration["BaseUpdateUrl"] = "http://localhost:5089/ddac/Missing.cab";

        await host.SanitizeAsync(_manager, 1);

        Assert.False(File.Exists(Path.Combine(host.PackageDir, "Ddac.cab")));
        // The download retry job remains and the sub-agent stays up, so a later retry can run.
        Assert.True(host.Host.Scheduler.Jobs.ContainsKey("DerDownload_RetrySchedule"));
        Assert.False(host.SubAgentEnded);
        Assert.Empty(host.Host.Notifications.Shown);
    }

    [Fact]
    public async Task FirmwareCADisabledEndsTheFlowBeforeTheModeCheck()
    {
        // The variable is set for this process, so processes the plug-in starts inherit it.
        Environment.SetEnvironmentVariable("CCTK_MSUEFICA", "Disabled");

        await host.SanitizeAsync(_manager, 1);

        Assert.True(File.Exists(Path.Combine(host.PackageDir, "Ddac.cab")));
        // No status event was raised, so the flow ended before the mode check.
        Assert.Empty(host.StatusEvents);
        Assert.Empty(host.Host.Notifications.Shown);
    }

    [Fact]
    public async Task IotLinkDownEndsTheFlowAtTheNetworkCheck()
    {
        host.Host.Settings.IotConnected = false;

        await host.SanitizeAsync(_manager, 1);

        // The mode check still ran, so the network check comes after it.
        Assert.Equal(ModeValidated, host.ModeSwitches);
        Assert.True(host.SubAgentEnded);
        Assert.Empty(host.Host.Notifications.Shown);
    }
}
