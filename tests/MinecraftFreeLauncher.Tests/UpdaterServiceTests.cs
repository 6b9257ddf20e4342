/*
 * Tests UpdaterService's download of an installer from LocalServer, which checks the installer
 * against its expected SHA-256 hash and size, reports progress, and leaves the file under the data
 * folder's updates directory. It also tests which version strings count as an update.
 */
using System.Security.Cryptography;

namespace MinecraftFreeLauncher.Tests;

public sealed class UpdaterServiceTests
{
    /// <summary>
    /// 200,000 bytes counting 0 to 255 over and over, large enough for several progress reports.
    /// </summary>
    private static readonly byte[] Installer = Enumerable.Range(0, 200_000).Select(index => (byte)index).ToArray();

    /// <summary>
    /// Records each reported percentage synchronously and in order, so the last value can be read
    /// right after the download.
    /// </summary>
    private sealed class Recorder : IProgress<int>
    {
        public List<int> Values { get; } = [];

        public void Report(int value) => Values.Add(value);
    }

    /// <summary>
    /// The hash and size match Installer unless a test overrides one of them.
    /// </summary>
    private static RemoteUpdate Update(LocalServer server, string latestVersion = "0.3.0", long? size = null, string? sha256 = null)
    {
        server.Files["/setup.exe"] = Installer;
        using var hash = SHA256.Create();
        return new RemoteUpdate(latestVersion, "Launcher", "Notes", false, server.Url + "/setup.exe",
            sha256 ?? Convert.ToHexString(hash.ComputeHash(Installer)).ToLowerInvariant(), size ?? Installer.Length);
    }

    [Fact]
    public async Task A_matching_installer_is_accepted_at_its_final_path_with_progress_to_100()
    {
        using var server = new LocalServer();
        var progress = new Recorder();

        var path = await new UpdaterService().DownloadAsync(Update(server), progress, CancellationToken.None);

        Assert.Equal(Installer, File.ReadAllBytes(path));
        // The final name is built from latestVersion.
        Assert.EndsWith("MinecraftFreeLauncher-Setup-0.3.0.exe", path);
        Assert.Equal(100, progress.Values.Last());
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task A_wrong_hash_or_size_throws_and_leaves_no_file(bool wrongSize)
    {
        using var server = new LocalServer();
        // Either the size is one byte short or the hash differs from the installer's.
        var update = wrongSize ? Update(server, size: Installer.Length - 1) : Update(server, sha256: new string('a', 64));

        await Assert.ThrowsAsync<InvalidDataException>(() => new UpdaterService().DownloadAsync(update, null, CancellationToken.None));

        // GetFiles throws on a missing folder, so the updates folder must exist and be empty after
        // the failure.
        Assert.Empty(Directory.GetFiles(Path.Combine(server.Directory, "data", "MinecraftFreeLauncher", "updates")));
    }

    [Fact]
    public void Only_a_newer_version_is_available()
    {
        using var server = new LocalServer();
        // 0.2.0, the version the telemetry test expects in its posts, is not newer, while the
        // pre-release 0.3.0-beta is.
        Assert.False(new UpdaterService().IsUpdateAvailable(Update(server, latestVersion: "0.2.0")));
        Assert.True(new UpdaterService().IsUpdateAvailable(Update(server, latestVersion: "0.3.0-beta")));
    }
}
