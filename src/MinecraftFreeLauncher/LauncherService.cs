/*
 * Wraps a CmlLib MinecraftLauncher bound to one game directory to list versions, install them and
 * start a demo-mode offline game. Listing takes the library's full version list, filters it by a
 * channel label and an optional name search, maps type strings to display labels, and marks
 * versions whose folder already exists. Install and launch both run inside WithProgressAsync,
 * which passes the library's file and byte progress on through this class's own events only while
 * that operation runs. Changing the directory builds a new launcher, so later calls use the new
 * folder.
 */
using CmlLib.Core;
using CmlLib.Core.Auth;
using CmlLib.Core.ProcessBuilder;

namespace MinecraftFreeLauncher;

internal sealed class LauncherService
{
    private MinecraftLauncher _launcher;
    private string _gameDirectory;

    public LauncherService(string gameDirectory)
    {
        // The game directory here is the one used later for the installed check.
        _gameDirectory = gameDirectory;
        _launcher = CreateLauncher(gameDirectory);
    }

    /// <summary>
    /// Raised with completed tasks, total tasks and the current file name, which is empty when the
    /// library gives none.
    /// </summary>
    public event Action<int, int, string>? FileProgress;

    /// <summary>
    /// Raised with bytes done and total bytes, during the same operations as FileProgress.
    /// </summary>
    public event Action<long, long>? ByteProgress;

    public void ChangeGameDirectory(string gameDirectory)
    {
        // The old launcher is replaced, and its progress handlers go with it.
        _gameDirectory = gameDirectory;
        _launcher = CreateLauncher(gameDirectory);
    }

    public async Task<IReadOnlyList<LauncherVersion>> GetVersionsAsync(string channel, string? query = null)
    {
        // Fetches every known version; filtering and sorting happen locally.
        var allVersions = await _launcher.GetAllVersionsAsync();
        // A null or blank query keeps every version, otherwise the name must contain it ignoring
        // case, so "1.20" matches "1.20.4"; installed means <gameDirectory>/versions/<name>
        // exists, and the newest release time comes first.
        return allVersions
            .Where(version => MatchesChannel(version.Type, channel))
            .Where(version => string.IsNullOrWhiteSpace(query) ||
                              version.Name.Contains(query, StringComparison.OrdinalIgnoreCase))
            .Select(version => new LauncherVersion(
                version.Name,
                NormalizeType(version.Type),
                version.ReleaseTime,
                Directory.Exists(Path.Combine(_gameDirectory, "versions", version.Name))))
            .OrderByDescending(version => version.ReleaseTime)
            .ToList();
    }

    public async Task InstallAsync(string version, Action<string> log, CancellationToken cancellationToken)
    {
        await WithProgressAsync(async () =>
        {
            log($"Preparing official Minecraft files for {version}.");
            log("Checking game libraries, assets and the matching Java runtime.");
            await _launcher.InstallAsync(version, cancellationToken);
            log($"Minecraft {version} is installed and ready.");
        });
    }

    public async Task<int> InstallAndLaunchDemoAsync(
        string version,
        string displayName,
        int maximumRamMb,
        string customJavaPath,
        int screenWidth,
        int screenHeight,
        bool fullScreen,
        Action<string> log,
        CancellationToken cancellationToken)
    {
        // Set inside the lambda because the wrapped operation returns no value; stays 0 if
        // anything throws before the game starts.
        var processId = 0;

        await WithProgressAsync(async () =>
        {
            log($"Preparing official Minecraft files for {version}.");
            log("Checking game libraries, assets and the matching Java runtime.");

            await _launcher.InstallAsync(version, cancellationToken);

            // The minimum RAM is 1024 or the maximum, whichever is lower, so a 512 MB maximum also
            // gives a 512 MB minimum; a blank Java path is passed as null, not as an empty string.
            var process = await _launcher.BuildProcessAsync(version, new MLaunchOption
            {
                Session = MSession.CreateOfflineSession(displayName),
                IsDemo = true,
                MaximumRamMb = maximumRamMb,
                MinimumRamMb = Math.Min(1024, maximumRamMb),
                JavaPath = string.IsNullOrWhiteSpace(customJavaPath) ? null : customJavaPath,
                ScreenWidth = screenWidth,
                ScreenHeight = screenHeight,
                FullScreen = fullScreen,
                GameLauncherName = "MinecraftFreeLauncher",
                GameLauncherVersion = AppIdentity.Version
            });

            var wrapper = new ProcessWrapper(process);
            // The handler is attached before StartWithEvents, so it is in place when output
            // begins.
            wrapper.OutputReceived += (_, line) => log(line);
            wrapper.StartWithEvents();
            log($"Minecraft started. Process ID: {process.Id}.");
            processId = process.Id;
        });

        // Nothing here waits for the game to exit.
        return processId;
    }

    /// <summary>
    /// Removes the relay handlers in finally, so a failed or cancelled operation leaves none
    /// attached.
    /// </summary>
    private async Task WithProgressAsync(Func<Task> operation)
    {
        EventHandler<CmlLib.Core.Installers.InstallerProgressChangedEventArgs> fileHandler = (_, args) =>
            FileProgress?.Invoke(args.ProgressedTasks, args.TotalTasks, args.Name ?? string.Empty);
        EventHandler<ByteProgress> byteHandler = (_, args) =>
            ByteProgress?.Invoke(args.ProgressedBytes, args.TotalBytes);

        _launcher.FileProgressChanged += fileHandler;
        _launcher.ByteProgressChanged += byteHandler;
        try
        {
            await operation();
        }
        finally
        {
            _launcher.FileProgressChanged -= fileHandler;
            _launcher.ByteProgressChanged -= byteHandler;
        }
    }

    /// <summary>
    /// Only "All versions" ignores case; other labels must match exactly, and any unknown label
    /// matches everything, while "Classic &amp; alpha" takes both old_alpha and old_beta.
    /// </summary>
    private static bool MatchesChannel(string type, string channel)
    {
        if (channel.Equals("All versions", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        var normalized = NormalizeType(type);
        return channel switch
        {
            "Releases" => normalized == "Release",
            "Snapshots" => normalized == "Snapshot",
            "Classic & alpha" => normalized is "Old alpha" or "Old beta",
            _ => true
        };
    }

    /// <summary>
    /// Any other non-blank type is returned unchanged, and a null or blank type becomes "Custom".
    /// </summary>
    private static string NormalizeType(string? type) => type?.ToLowerInvariant() switch
    {
        "release" => "Release",
        "snapshot" => "Snapshot",
        "old_alpha" => "Old alpha",
        "old_beta" => "Old beta",
        _ when !string.IsNullOrWhiteSpace(type) => type,
        _ => "Custom"
    };

    private static MinecraftLauncher CreateLauncher(string gameDirectory)
    {
        // Does nothing if the folder already exists.
        Directory.CreateDirectory(gameDirectory);
        return new MinecraftLauncher(new MinecraftPath(gameDirectory));
    }
}
