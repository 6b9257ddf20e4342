/*
 * Immutable version row; Label joins name, type and date, adding "Installed" when installed.
 */
namespace MinecraftFreeLauncher;

internal sealed record LauncherVersion(
    string Name,
    string Type,
    DateTimeOffset ReleaseTime,
    bool IsInstalled)
{
    public string Label =>
        $"{Name}  |  {Type}  |  {ReleaseTime:yyyy-MM-dd}{(IsInstalled ? "  |  Installed" : string.Empty)}";
}
