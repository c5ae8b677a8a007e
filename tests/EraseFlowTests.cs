using System.Diagnostics;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.Sanitization;
using Torritix.SupportAssist.Client.Plugin.DataSanitization;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Utility;

namespace DataSanitization.Tests;

/// <summary>
/// Notification buttons, scheduled events and the erase flow.
/// </summary>
[Collection(PluginCollection.Name)]
public class EraseFlowTests(PluginHost host)
{
    private readonly DataSanitizationManager _manager = host.StartPlugin();

    /// <summary>
    /// The ISO and the files written beside it for the erase sit in the package's SanitizationOs
    /// folder.
    /// </summary>
    private string PreinstallerFile(string name) => Path.Combine(host.PackageDir, "SanitizationOs", name);

    [Fact]
    public async Task ConfirmEraseRunsThePreinstallerUploadsAndRestarts()
    {
        await host.SanitizeAsync(_manager, 1);
        // The restart count is read first; AssertErased expects exactly one more.
        int restarts = host.RestartRequests;
        host.StatusEvents.Clear();

        await _manager.HandleNotificationActionAsync(ENotificationName.USER_CONFIRM_NOTIFICATION, ESanitizationNotificationAction.CONFIRM_ERASE_DATA);

        AssertErased(restarts);
    }

    [Fact]
    public async Task StartNowShowsTheConfirmEraseNotification()
    {
        // No command is sent first: START_NOW alone shows the confirm notification and keeps the
        // sub-agent running.
        await _manager.HandleNotificationActionAsync(ENotificationName.PRE_SANITIZATION_NOTIFICATION, ESanitizationNotificationAction.START_NOW);

        Assert.Equal([ENotificationName.DdacConfirmDataErase], host.Shown);
        Assert.False(host.SubAgentEnded);
    }

    [Theory]
    [InlineData(ENotificationName.PRE_SANITIZATION_NOTIFICATION, ESanitizationNotificationAction.REMIND_ME_LATER)]
    [InlineData(ENotificationName.USER_CONFIRM_NOTIFICATION, ESanitizationNotificationAction.CANCEL_ERASE_DATA)]
    public async Task RemindLaterAndCancelEndTheSubAgent(ENotificationName notification, ESanitizationNotificationAction action)
    {
        await _manager.HandleNotificationActionAsync(notification, action);

        Assert.True(host.SubAgentEnded);
        Assert.Empty(host.Host.Notifications.Shown);
    }

    [Fact]
    public async Task ScheduledEventsNotifyAndTheSeventyTwoHourOneErases()
    {
        await host.SanitizeAsync(_manager, 1);
        int restarts = host.RestartRequests;
        host.Host.Notifications.Shown.Clear();

        // Confirm shows the sanitize-now notification and the 68-hour action shows its reminder;
        // neither requests a restart.
        await _manager.HandleSanitizationActionAsync(ESanitizationAction.CONFIRM_DATA_ERASE);
        await _manager.HandleSanitizationActionAsync(ESanitizationAction.SHOW_SIXTY_EIGHT_HOUR_NOTIFICATION);
        Assert.Equal([ENotificationName.DdacSanitizeNow, ENotificationName.DdacSixtyEightHourReminder], host.Shown);
        Assert.Equal(restarts, host.RestartRequests);

        host.StatusEvents.Clear();
        // The 72-hour action shows its reminder and then erases, the same as a confirmed erase.
        await _manager.HandleSanitizationActionAsync(ESanitizationAction.SHOW_SEVENTYTWO_HOURS_NOTIFICATION);

        Assert.Equal(ENotificationName.DdacSeventyHourReminder, host.Shown.Last());
        AssertErased(restarts);
    }

    [Fact]
    public async Task SilentCommandWithNoUserErasesWithoutNotification()
    {
        host.Host.Settings.SilentNotification = "true";
        host.Host.Settings.LoggedInUser = null;
        int restarts = host.RestartRequests;

        await host.SanitizeAsync(_manager, 1);

        Assert.Empty(host.Host.Notifications.Shown);
        Assert.Empty(host.Host.Notifications.Queued);
        AssertErased(restarts);
    }

    [Fact]
    public async Task JobPastItsExpiryIsCancelledAndEndsTheSubAgent()
    {
        await host.SanitizeAsync(_manager, 68);
        // The agent fires the retry job it still holds.
        await host.Host.Scheduler.RegisterOrUpdateAsync(new(), "SanitizationInProgress_RetrySchedule", 1);
        // Cleared so the sub-agent check sees only what this action raises.
        host.Host.Agent.RaisedEvents.Clear();

        await _manager.HandleSanitizationActionAsync(ESanitizationAction.CONFIRM_DATA_ERASE);

        Assert.True(host.SubAgentEnded);
        Assert.False(host.Host.Scheduler.Jobs.ContainsKey("SanitizationInProgress_RetrySchedule"));
        Assert.Empty(host.Host.Notifications.Shown);
    }

    [Fact]
    public async Task ScheduledEventWithNoPackageIsSkipped()
    {
        await host.SanitizeAsync(_manager, 1);
        // Deleting the package leaves the 68-hour action nothing to act on.
        File.Delete(Path.Combine(host.PackageDir, "Ddac.cab"));
        host.Host.Notifications.Shown.Clear();

        await _manager.HandleSanitizationActionAsync(ESanitizationAction.SHOW_SIXTY_EIGHT_HOUR_NOTIFICATION);

        Assert.Empty(host.Host.Notifications.Shown);
        Assert.False(host.SubAgentEnded);
        // The skipped event leaves its job in place.
        Assert.True(host.Host.Scheduler.Jobs.ContainsKey("SanitizationInProgress_SixtyEightHoursNotification"));
    }

    [Fact]
    public async Task IsoHashMismatchSkipsThePreinstallerAndGoesOnToTheModeReset()
    {
        await host.SanitizeAsync(_manager, 1);
        // Appending text changes the ISO's hash, so it no longer matches the stored
        // SanitizationIsoFileHash.
        File.AppendAllText(PreinstallerFile("SanitizationOs.iso"), "changed");
        host.StatusEvents.Clear();

        await _manager.HandleNotificationActionAsync(ENotificationName.USER_CONFIRM_NOTIFICATION, ESanitizationNotificationAction.CONFIRM_ERASE_DATA);

        // No preferences.xml means the preinstaller step was skipped, yet the schedules are
        // cancelled and the mode still goes back to Raid.
        Assert.False(File.Exists(PreinstallerFile("preferences.xml")));
        Assert.Empty(host.Host.Scheduler.Jobs);
        Assert.Equal(["Ahci:SetDccBiosInitiated", "Ahci:SetDccBiosCompleted", "Raid:SetDccBiosInitiated", "Raid:SetDccBiosCompleted"], host.ModeSwitches);
    }

    [Fact]
    public void ProcessPastItsTimeoutIsStoppedAndCountsAsNotRun()
    {
        // File.Delete does not throw when the file is absent; the relative path resolves against
        // the current directory.
        File.Delete("late.txt");
        var watch = Stopwatch.StartNew();

        // The shell would create late.txt after three seconds, but the helper is given only one
        // second.
        var output = new DdacProcessUtility().StartProcessAndReadOutput("sh", "-c \"sleep 3; touch late.txt\"", timeout: 1000);

        // An exit code of -1 marks a process stopped at its timeout.
        Assert.Equal(-1, output.ExitCode);
        Assert.True(watch.Elapsed < TimeSpan.FromSeconds(3));
        // Waiting past the three seconds shows the process was killed: had it kept running,
        // late.txt would exist.
        Thread.Sleep(3000);
        Assert.False(File.Exists("late.txt"));
    }

    /// <summary>
    /// The pre-installer got the gateway's parameters and the proxy, the mode is back to Raid, both
    /// uploads are made, a restart is requested and the schedules are cancelled.
    /// </summary>
    private void AssertErased(int restartsBefore)
    {
        // Trimmed because preferences.xml must equal the gateway's parameters without surrounding
        // whitespace.
        string parameters = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "gateway", "SanitizationParameters.xml")).Trim();
        Assert.Equal(parameters, File.ReadAllText(PreinstallerFile("preferences.xml")));
        Assert.Contains("<proxy>", File.ReadAllText(PreinstallerFile("proxy.xml")));
        // TakeLast(4) because earlier steps in the same test may have recorded mode switches too.
        Assert.Equal(["Ahci:SetDccBiosInitiated", "Ahci:SetDccBiosCompleted", "Raid:SetDccBiosInitiated", "Raid:SetDccBiosCompleted"], host.ModeSwitches.TakeLast(4));
        // Exactly two uploads, collections before click feed.
        Assert.Equal(["Collections:Ddac", "ClickFeed:Ddac"], host.Host.Uploads.Uploads);
        Assert.Equal(restartsBefore + 1, host.RestartRequests);
        Assert.Empty(host.Host.Scheduler.Jobs);
        Assert.True(host.SubAgentEnded);
    }
}
