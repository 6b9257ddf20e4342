/*
 * Tests LauncherService against a LocalServer that ServeVersions fills with a three-entry version
 * manifest, two version documents and the two jars. Each test builds a fresh server, which also
 * redirects the manifest address and data folders through environment variables, and then points a
 * LauncherService at a game folder under the server's directory. The tests check catalog
 * filtering, installing with progress and SHA-1 checks, and launching a shell script in place of
 * java whose echoed arguments must reach the log callback.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;

namespace MinecraftFreeLauncher.Tests;

public sealed class LauncherServiceTests
{
    /// <summary>
    /// Internal so MainFormTests can build the same server; its length is also written as the
    /// client's size and reappears in the expected final byte-progress pair.
    /// </summary>
    internal static readonly byte[] Client = Encoding.UTF8.GetBytes("stand-in client jar");
    private static readonly byte[] Library = Encoding.UTF8.GetBytes("stand-in library jar");

    /// <summary>
    /// clientSha1 is written only as the client jar's hash, so a wrong value fails the client check
    /// while the library's hash stays correct. 23w45a is listed in the manifest but gets no version
    /// document, so only catalog tests may use it.
    /// </summary>
    internal static LocalServer ServeVersions(string clientSha1)
    {
        var server = new LocalServer();
        // The urls embed server.Url, so the server must exist before the text is built; in these
        // $$ raw strings only {{...}} is interpolated, which leaves single braces as JSON.
        server.Put("/manifest.json", $$"""
            { "versions": [
              { "id": "1.20.4", "type": "release", "url": "{{server.Url}}/v/1.20.4.json", "releaseTime": "2023-12-07T12:56:20+00:00" },
              { "id": "23w45a", "type": "snapshot", "url": "{{server.Url}}/v/23w45a.json", "releaseTime": "2023-11-08T12:56:20+00:00" },
              { "id": "b1.7.3", "type": "old_beta", "url": "{{server.Url}}/v/b1.7.3.json", "releaseTime": "2011-07-07T22:00:00+00:00" } ] }
            """);
        // Fragment shared by both version documents; the library's path decides where under
        // libraries the jar is written.
        var downloads = $$"""
            "mainClass": "StandInGame",
            "downloads": { "client": { "url": "{{server.Url}}/client.jar", "sha1": "{{clientSha1}}", "size": {{Client.Length}} } },
            "libraries": [ { "downloads": { "artifact": { "path": "org/example/lib/1.0/lib-1.0.jar", "url": "{{server.Url}}/lib.jar",
              "sha1": "{{Sha1(Library)}}", "size": {{Library.Length}} } } } ]
            """;
        // Newer argument form: --demo and the width/height pair are guarded by the is_demo_user
        // and has_custom_resolution features, so the launch test's asserts show the launcher
        // enables both.
        server.Put("/v/1.20.4.json", $$"""
            { "id": "1.20.4", "type": "release", {{downloads}}, "arguments": { "game": [ "--username", "${auth_player_name}", "--version", "${version_name}",
              { "rules": [ { "action": "allow", "features": { "is_demo_user": true } } ], "value": "--demo" },
              { "rules": [ { "action": "allow", "features": { "has_custom_resolution": true } } ], "value": [ "--width", "${resolution_width}", "--height", "${resolution_height}" ] } ] } }
            """);
        // Older single-string form with no demo or resolution entries, yet the launch test still
        // expects --demo and --width for it, so those come from the launcher and not from this
        // document.
        server.Put("/v/b1.7.3.json", $$"""{ "id": "b1.7.3", "type": "old_beta", {{downloads}}, "minecraftArguments": "--username ${auth_player_name} --version ${version_name}" }""");
        server.Files["/client.jar"] = Client;
        server.Files["/lib.jar"] = Library;
        return server;
    }

    /// <summary>
    /// Lowercase hex, the form written into the documents; Convert.ToHexString alone gives
    /// uppercase.
    /// </summary>
    internal static string Sha1(byte[] data)
    {
        using var sha1 = SHA1.Create();
        return Convert.ToHexString(sha1.ComputeHash(data)).ToLowerInvariant();
    }

    [Fact]
    public async Task Catalog_is_narrowed_by_channel_and_search()
    {
        using var server = ServeVersions(Sha1(Client));
        var launcher = new LauncherService(Path.Combine(server.Directory, "game"));

        // "Releases" keeps only the release type and "Classic & alpha" only the old_beta entry.
        Assert.Equal(["1.20.4"], (await launcher.GetVersionsAsync("Releases")).Select(version => version.Name));
        Assert.Equal(["b1.7.3"], (await launcher.GetVersionsAsync("Classic & alpha")).Select(version => version.Name));
        // "W45" finds "23w45a", so the search ignores case.
        Assert.Equal(["23w45a"], (await launcher.GetVersionsAsync("All versions", "W45")).Select(version => version.Name));
    }

    [Fact]
    public async Task Install_writes_the_files_with_progress_and_the_version_shows_installed()
    {
        using var server = ServeVersions(Sha1(Client));
        var game = Path.Combine(server.Directory, "game");
        var launcher = new LauncherService(game);
        var files = new List<string>();
        var bytes = new List<(long, long)>();
        launcher.FileProgress += (_, _, name) => files.Add(name);
        launcher.ByteProgress += (progressed, total) => bytes.Add((progressed, total));

        await launcher.InstallAsync("1.20.4", _ => { }, CancellationToken.None);

        Assert.Equal(Client, File.ReadAllBytes(Path.Combine(game, "versions", "1.20.4", "1.20.4.jar")));
        Assert.Equal(Library, File.ReadAllBytes(Path.Combine(game, "libraries", "org", "example", "lib", "1.0", "lib-1.0.jar")));
        Assert.True(File.Exists(Path.Combine(game, "versions", "1.20.4", "1.20.4.json")));
        Assert.Contains("1.20.4.jar", files);
        // A byte-progress pair of (size, size) for the client shows its download reported
        // completion.
        Assert.Contains((Client.Length, Client.Length), bytes);
        Assert.True((await launcher.GetVersionsAsync("All versions")).Single(version => version.Name == "1.20.4").IsInstalled);
    }

    [Fact]
    public async Task A_download_that_fails_its_sha1_throws_and_the_version_stays_not_installed()
    {
        using var server = ServeVersions(new string('0', 40));
        var launcher = new LauncherService(Path.Combine(server.Directory, "game"));

        // On the hash mismatch the install throws, and the catalog afterwards still reports 1.20.4
        // as not installed.
        await Assert.ThrowsAsync<InvalidDataException>(() => launcher.InstallAsync("1.20.4", _ => { }, CancellationToken.None));

        Assert.False((await launcher.GetVersionsAsync("All versions")).Single(version => version.Name == "1.20.4").IsInstalled);
    }

    [Theory]
    [InlineData("1.20.4")]
    [InlineData("b1.7.3")]
    public async Task The_game_starts_as_a_demo_with_the_player_and_window_and_its_output_is_logged(string version)
    {
        using var server = ServeVersions(Sha1(Client));
        var java = Path.Combine(server.Directory, "java");
        // LocalServer only names its directory, so it must be created before the script is
        // written.
        Directory.CreateDirectory(server.Directory);
        File.WriteAllText(java, "#!/bin/sh\necho \"game got: $*\"\n");
        // The script needs the execute bit and /bin/sh, so this test runs only on a Unix-like
        // system.
        Process.Start("chmod", $"+x \"{java}\"")!.WaitForExit();
        var log = new List<string>();
        var launcher = new LauncherService(Path.Combine(server.Directory, "game"));

        // The log callback can run on other threads while the test reads the list, hence the lock
        // around every access.
        var processId = await launcher.InstallAndLaunchDemoAsync(version, "Steve_42", 2048, java, 1024, 600, false, line => { lock (log) log.Add(line); }, CancellationToken.None);

        Assert.NotEqual(0, processId);
        string? output = null;
        // Output arrives after the method returns, so poll up to 100 times at 100 ms, about ten
        // seconds, for the echoed line.
        for (var wait = 0; wait < 100 && output is null; wait++)
        {
            await Task.Delay(100);
            lock (log) output = log.FirstOrDefault(line => line.StartsWith("game got: "));
        }
        Assert.NotNull(output);
        Assert.Contains("--username Steve_42", output);
        Assert.Contains($"--version {version}", output);
        Assert.Contains("--demo", output);
        Assert.Contains("--width 1024 --height 600", output);
    }
}
