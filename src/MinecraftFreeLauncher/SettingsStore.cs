using System.Text.Json;

namespace MinecraftFreeLauncher;

/// <summary>
/// Settings are kept as indented JSON in the user's ApplicationData folder.
/// </summary>
internal sealed class SettingsStore
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };
    private readonly string _path = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "MinecraftFreeLauncher",
        "settings.json");

    /// <summary>
    /// A missing or unreadable file gives the defaults, so a broken file never stops the launcher.
    /// </summary>
    public LauncherSettings Load()
    {
        try
        {
            // A file holding the JSON literal null also gives the defaults.
            return JsonSerializer.Deserialize<LauncherSettings>(File.ReadAllText(_path), Options) ?? new LauncherSettings();
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException)
        {
            // A missing file or folder raises an IOException and lands here. Any other exception
            // still propagates.
            return new LauncherSettings();
        }
    }

    public void Save(LauncherSettings settings)
    {
        // WriteAllText does not create folders, so the folder is made first.
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        File.WriteAllText(_path, JsonSerializer.Serialize(settings, Options));
    }
}
