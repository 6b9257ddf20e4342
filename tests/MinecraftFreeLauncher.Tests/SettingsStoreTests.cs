/*
 * Checks that SettingsStore round-trips every LauncherSettings property and falls back to defaults
 * on a broken file. LocalServer points XDG_CONFIG_HOME at the test's own folder, so the store
 * reads and writes there.
 */
namespace MinecraftFreeLauncher.Tests;

public sealed class SettingsStoreTests
{
    [Fact]
    public void Every_field_survives_a_save_and_load()
    {
        using var server = new LocalServer();
        // Each property gets a non-empty value, so the reflection loop below compares all of them,
        // the address list included.
        var saved = new LauncherSettings
        {
            GameDirectory = Path.Combine(server.Directory, "game"), MaximumRamMb = 6144, DisplayName = "Steve_42", VersionChannel = "Snapshots",
            SelectedVersion = "1.20.4", CustomJavaPath = "/usr/bin/java", ScreenWidth = 1024, ScreenHeight = 600, FullScreen = true,
            KeepLauncherOpen = false, SyncManagedServers = false, LastManagedServerAddresses = ["play.blockhub.example"], AnonymousTelemetry = false,
        };
        new SettingsStore().Save(saved);

        var loaded = new SettingsStore().Load();

        foreach (var property in typeof(LauncherSettings).GetProperties())
        {
            Assert.Equal(property.GetValue(saved), property.GetValue(loaded));
        }
    }

    [Fact]
    public void A_broken_file_gives_the_defaults()
    {
        using var server = new LocalServer();
        // The location the store reads under the config folder.
        var path = Path.Combine(server.Directory, "config", "MinecraftFreeLauncher", "settings.json");
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // Truncated JSON: Load returns the defaults instead of throwing, with AnonymousTelemetry
        // left null.
        File.WriteAllText(path, "{ \"DisplayName\": ");

        var loaded = new SettingsStore().Load();

        Assert.Equal("CommunityPlayer", loaded.DisplayName);
        Assert.Null(loaded.AnonymousTelemetry);
    }
}
