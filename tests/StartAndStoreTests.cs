/*
 * Tests the started plug-in's identity and enable state, and its SQLite-backed store: app
 * settings, command times, and reopening the store while another connection locks it. Each test
 * shares the one host in the serial plug-in collection, and raw reads through the same database
 * file check what the data access actually writes to disk.
 */
using Microsoft.Data.Sqlite;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Plugin.DataSanitization;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.Common;
using Torritix.SupportAssist.Client.Plugin.DataSanitization.DataStore;
using Torritix.SupportAssist.Client.SecurityHelper;

namespace DataSanitization.Tests;

[Collection(PluginCollection.Name)]
public class StartAndStoreTests(PluginHost host)
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts its own manager after the
    /// host's settings and records are reset.
    /// </summary>
    private readonly DataSanitizationManager _manager = host.StartPlugin();

    [Fact]
    public async Task StartEnablesThePluginAndStopDisablesIt()
    {
        var info = _manager.GetAgentPluginInfo();
        Assert.True(info.PluginEnabled);
        Assert.Equal("Data Sanitization Plugin", info.PluginName);
        Assert.Equal(new Guid("2b5e9703-eaec-44de-8625-0ff6438ffb66"), info.PluginGuid);
        Assert.Equal("1.0", info.PluginVersion);
        Assert.Equal(EServiceType.DataSanitization, await _manager.GetServiceTypeAsync());

        // Stopping must flip the enabled flag that the same manager reported as true above.
        _manager.OnStopPlugin();

        Assert.False(_manager.GetAgentPluginInfo().PluginEnabled);
    }

    [Fact]
    public void SettingsAreStoredEncryptedUpdatedAndDeleted()
    {
        var dataAccess = host.DataAccess;

        Assert.True(dataAccess.SaveAppSettingValue(EDataSanitizationAppSetting.LastSyncTime, "first", isEncrypted: true));
        Assert.Equal("first", dataAccess.GetAppSettingValue(EDataSanitizationAppSetting.LastSyncTime));
        // Reading the raw column bypasses the data access, so these assertions see the stored form
        // rather than the decrypted value.
        string stored = StoredValue(EDataSanitizationAppSetting.LastSyncTime);
        Assert.NotEqual("first", stored);
        Assert.DoesNotContain("first", stored);

        // Saved without encryption, the same key's row now holds plain text, so the raw column
        // matches exactly.
        Assert.True(dataAccess.SaveAppSettingValue(EDataSanitizationAppSetting.LastSyncTime, "second"));
        Assert.Equal("second", dataAccess.GetAppSettingValue(EDataSanitizationAppSetting.LastSyncTime));
        Assert.Equal("second", StoredValue(EDataSanitizationAppSetting.LastSyncTime));

        // After deletion the data access returns an empty string, while the raw query finds no row
        // and yields null.
        Assert.True(dataAccess.DeleteAppSettingValue(EDataSanitizationAppSetting.LastSyncTime));
        Assert.Equal(string.Empty, dataAccess.GetAppSettingValue(EDataSanitizationAppSetting.LastSyncTime));
        Assert.Null(StoredValue(EDataSanitizationAppSetting.LastSyncTime));
    }

    [Fact]
    public void CommandTimesAreKeptOnceAndTheLastSavedIsTheLatest()
    {
        var dataAccess = host.DataAccess;
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        Assert.True(dataAccess.SaveCommand(now + 1000));
        // Saving an already stored command time returns false instead of adding a second row.
        Assert.False(dataAccess.SaveCommand(now + 1000));
        Assert.NotNull(dataAccess.GetCommandByTime(now + 1000));
        Assert.Null(dataAccess.GetCommandByTime(now + 1001));

        // The latest is the one saved last (by save time, in seconds), not the largest.
        Thread.Sleep(1100);
        // The first save (now + 1000) happened over a second earlier, so this smaller value (now +
        // 500) has the later save time and is returned.
        Assert.True(dataAccess.SaveCommand(now + 500));
        Assert.Equal(now + 500, dataAccess.GetLatestCommandTime());
    }

    [Fact]
    public void KeyRowUnreadableWhenTheStoreOpensIsNotReplaced()
    {
        Assert.True(host.DataAccess.SaveAppSettingValue(EDataSanitizationAppSetting.LastSyncTime, "kept", isEncrypted: true));

        // Another process holds the store locked while a data access opens, so the key row cannot be read.
        SanitizationDataAccess reopened;
        using (var connection = new SqliteConnection("Data Source=SantizationDataStore.db"))
        {
            connection.Open();
            // The exclusive transaction keeps other connections from reading until the rollback,
            // so the constructor below runs against a locked store.
            using var command = new SqliteCommand("BEGIN EXCLUSIVE", connection);
            command.ExecuteNonQuery();
            reopened = new SanitizationDataAccess(new EncryptionDecryption());
            command.CommandText = "ROLLBACK";
            command.ExecuteNonQuery();
        }

        // Both the reopened and the original data access still decrypt the value saved before the
        // lock.
        Assert.Equal("kept", reopened.GetAppSettingValue(EDataSanitizationAppSetting.LastSyncTime));
        Assert.Equal("kept", host.DataAccess.GetAppSettingValue(EDataSanitizationAppSetting.LastSyncTime));
    }

    private static string StoredValue(EDataSanitizationAppSetting setting)
    {
        using var connection = new SqliteConnection("Data Source=SantizationDataStore.db");
        connection.Open();
        using var command = new SqliteCommand("SELECT Value FROM AppSettings WHERE Key = @key", connection);
        command.Parameters.AddWithValue("@key", setting.ToString());
        // The cast yields null when no row matches the key.
        return command.ExecuteScalar() as string;
    }
}
