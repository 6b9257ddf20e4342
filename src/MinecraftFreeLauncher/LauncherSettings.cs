/*
 * Holds launcher preferences with their defaults: a game folder under roaming application data, a
 * 4096 MB maximum RAM, a 1280x720 window, every version channel, and the launcher kept open.
 */
namespace MinecraftFreeLauncher;

internal sealed class LauncherSettings
{
    public string GameDirectory { get; set; } =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "MinecraftFreeLauncher", "game");

    public int MaximumRamMb { get; set; } = 4096;

    public string DisplayName { get; set; } = "CommunityPlayer";

    public string VersionChannel { get; set; } = "All versions";

    public string SelectedVersion { get; set; } = string.Empty;

    public string CustomJavaPath { get; set; } = string.Empty;

    public int ScreenWidth { get; set; } = 1280;

    public int ScreenHeight { get; set; } = 720;

    public bool FullScreen { get; set; }

    public bool KeepLauncherOpen { get; set; } = true;

    public bool SyncManagedServers { get; set; } = true;

    /// <summary>
    /// Each new instance gets a fresh GUID unless a loaded value replaces it.
    /// </summary>
    public string InstallationId { get; set; } = Guid.NewGuid().ToString();

    public List<string> LastManagedServerAddresses { get; set; } = new();

    /// <summary>
    /// Null means no choice has been recorded yet.
    /// </summary>
    public bool? AnonymousTelemetry { get; set; }
}
