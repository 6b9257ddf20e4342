namespace MinecraftFreeLauncher;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        ApplicationConfiguration.Initialize();
        var settingsStore = new SettingsStore();
        var settings = settingsStore.Load();
        // The launcher service works over the saved game folder; SaveSettings moves it later.
        Application.Run(new MainForm(settings, settingsStore, new LauncherService(settings.GameDirectory), new RemoteContentService(), new TelemetryService(settings), new UpdaterService(), new ManagedServerService()));
    }
}
