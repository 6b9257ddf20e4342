/*
 * Names and versions the launcher; SemanticVersion, a plain major.minor.patch, drives the
 * updater's version check and User-Agent.
 */
namespace MinecraftFreeLauncher;

internal static class AppIdentity
{
    public const string ProductName = "Minecraft Free Launcher";
    public const string SemanticVersion = "0.2.0";
    public const string Version = "0.2.0 beta";
    public const string Website = "https://launcher.example";
    public const string LauncherMode = "Community demo";
}
