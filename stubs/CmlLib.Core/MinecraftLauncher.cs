// Stand-in for the CmlLib.Core library, which no package registry here serves: only the members
// that the launcher calls, written from those calls. It lists versions from the version manifest
// (MINECRAFT_VERSION_MANIFEST points it at another server), installs a version's JSON, client jar
// and libraries with their SHA-1 and size checked, and builds the game's process. Assets and Java
// runtimes are not fetched: java comes from the PATH unless a path is given.
using System.Diagnostics;
using System.Globalization;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using CmlLib.Core.Installers;
using CmlLib.Core.ProcessBuilder;

namespace CmlLib.Core;

public sealed class MinecraftPath(string basePath)
{
    public string BasePath { get; } = Path.GetFullPath(basePath);
}

public readonly record struct ByteProgress(long ProgressedBytes, long TotalBytes);

public sealed record VersionMetadata(string Name, string Type, DateTimeOffset ReleaseTime);

public sealed class MinecraftLauncher(MinecraftPath path)
{
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromMinutes(10) };

    public event EventHandler<InstallerProgressChangedEventArgs>? FileProgressChanged;

    public event EventHandler<ByteProgress>? ByteProgressChanged;

    private static string ManifestUrl =>
        Environment.GetEnvironmentVariable("MINECRAFT_VERSION_MANIFEST") is { Length: > 0 } url ? url : "https://piston-meta.mojang.com/mc/game/version_manifest_v2.json";

    /// <summary>
    /// The manifest's versions, then those installed here that it does not name. A failed request
    /// throws.
    /// </summary>
    public async Task<IReadOnlyList<VersionMetadata>> GetAllVersionsAsync()
    {
        var versions = (await GetManifestAsync(CancellationToken.None)).Select(Metadata).ToList();
        var versionsDirectory = Path.Combine(path.BasePath, "versions");
        var local = Directory.Exists(versionsDirectory) ? Directory.GetDirectories(versionsDirectory) : [];
        foreach (var directory in local)
        {
            var jsonPath = Path.Combine(directory, Path.GetFileName(directory) + ".json");
            if (File.Exists(jsonPath) && versions.All(version => version.Name != Path.GetFileName(directory)))
            {
                versions.Add(Metadata(JsonNode.Parse(File.ReadAllText(jsonPath))!));
            }
        }
        return versions;
    }

    /// <summary>
    /// A failed download or check removes the version's folder again, so the version never
    /// counts as installed half-way.
    /// </summary>
    public async Task InstallAsync(string version, CancellationToken cancellationToken)
    {
        var directory = Path.Combine(path.BasePath, "versions", version);
        var existed = Directory.Exists(directory);
        try
        {
            var entry = (await GetManifestAsync(cancellationToken)).FirstOrDefault(item => (string?)item?["id"] == version)
                ?? throw new InvalidOperationException($"Version {version} is not in the version manifest.");
            var json = await Http.GetStringAsync((string)entry["url"]!, cancellationToken);
            var files = Files(JsonNode.Parse(json)!, version).ToList();
            for (var index = 0; index < files.Count; index++)
            {
                FileProgressChanged?.Invoke(this, new InstallerProgressChangedEventArgs(index, files.Count, Path.GetFileName(files[index].Path)));
                await DownloadAsync(files[index], cancellationToken);
            }
            File.WriteAllText(Path.Combine(directory, version + ".json"), json);
            FileProgressChanged?.Invoke(this, new InstallerProgressChangedEventArgs(files.Count, files.Count, null));
        }
        catch when (!existed)
        {
            if (Directory.Exists(directory)) Directory.Delete(directory, recursive: true);
            throw;
        }
    }

    /// <summary>
    /// The game's process, not yet started, for a version installed here.
    /// </summary>
    public Task<Process> BuildProcessAsync(string version, MLaunchOption option)
    {
        var json = JsonNode.Parse(File.ReadAllText(Path.Combine(path.BasePath, "versions", version, version + ".json")))!;
        var session = option.Session ?? throw new ArgumentException("A session is required.", nameof(option));
        var features = new Dictionary<string, bool> { ["is_demo_user"] = option.IsDemo, ["has_custom_resolution"] = option.ScreenWidth > 0 && option.ScreenHeight > 0 };
        var assets = Path.Combine(path.BasePath, "assets");
        var values = new Dictionary<string, string?>
        {
            ["auth_player_name"] = session.Username, ["version_name"] = version, ["game_directory"] = path.BasePath, ["assets_root"] = assets, ["game_assets"] = assets,
            ["assets_index_name"] = (string?)json["assets"] ?? version, ["auth_uuid"] = session.UUID, ["auth_access_token"] = session.AccessToken, ["auth_session"] = session.AccessToken,
            ["user_type"] = session.UserType, ["version_type"] = (string?)json["type"], ["resolution_width"] = option.ScreenWidth.ToString(CultureInfo.InvariantCulture),
            ["resolution_height"] = option.ScreenHeight.ToString(CultureInfo.InvariantCulture), ["user_properties"] = "{}", ["clientid"] = string.Empty, ["auth_xuid"] = string.Empty,
        };
        // A version before 1.13 gives one string with no rules, so the demo and the window size
        // are added to it here.
        var gameArguments = json["arguments"]?["game"] is JsonArray arguments
            ? Arguments(arguments, features)
            : [
                .. ((string?)json["minecraftArguments"] ?? string.Empty).Split([' '], StringSplitOptions.RemoveEmptyEntries),
                .. option.IsDemo ? ["--demo"] : Array.Empty<string>(),
                .. features["has_custom_resolution"] ? ["--width", "${resolution_width}", "--height", "${resolution_height}"] : Array.Empty<string>(),
            ];
        var classPath = string.Join(Path.PathSeparator.ToString(), Files(json, version).Select(file => file.Path));
        IEnumerable<string> commandLine =
        [
            $"-Xmx{option.MaximumRamMb}m", $"-Xms{option.MinimumRamMb}m", $"-Dminecraft.launcher.brand={option.GameLauncherName}", $"-Dminecraft.launcher.version={option.GameLauncherVersion}",
            "-cp", classPath, (string)json["mainClass"]!,
            .. gameArguments.Select(argument => Regex.Replace(argument, @"\$\{(\w+)\}", match => values.TryGetValue(match.Groups[1].Value, out var value) ? value ?? string.Empty : match.Value)),
            .. option.FullScreen ? ["--fullscreen"] : Array.Empty<string>(),
        ];
        return Task.FromResult(new Process
        {
            StartInfo = new ProcessStartInfo(option.JavaPath ?? "java", string.Join(" ", commandLine.Select(Quote))) { UseShellExecute = false, WorkingDirectory = path.BasePath },
        });
    }

    private static async Task<JsonArray> GetManifestAsync(CancellationToken cancellationToken) =>
        JsonNode.Parse(await Http.GetStringAsync(ManifestUrl, cancellationToken))!["versions"]!.AsArray();

    private static VersionMetadata Metadata(JsonNode? version) =>
        new((string)version!["id"]!, (string?)version["type"] ?? string.Empty, DateTimeOffset.Parse((string)version["releaseTime"]!, CultureInfo.InvariantCulture));

    /// <summary>
    /// The libraries' artifacts, then the client jar: the class path in its order.
    /// </summary>
    private IEnumerable<GameFile> Files(JsonNode json, string version)
    {
        foreach (var artifact in (json["libraries"]?.AsArray() ?? []).Select(library => library?["downloads"]?["artifact"]).OfType<JsonNode>())
        {
            yield return new GameFile((string)artifact["url"]!, Path.Combine(path.BasePath, "libraries", (string)artifact["path"]!), (string?)artifact["sha1"], (long?)artifact["size"]);
        }
        var client = json["downloads"]!["client"]!;
        yield return new GameFile((string)client["url"]!, Path.Combine(path.BasePath, "versions", version, version + ".jar"), (string?)client["sha1"], (long?)client["size"]);
    }

    /// <summary>
    /// A file already in place with the right hash is kept. A new one arrives beside its place
    /// and moves there only when its size and SHA-1 match.
    /// </summary>
    private async Task DownloadAsync(GameFile file, CancellationToken cancellationToken)
    {
        if (File.Exists(file.Path) && file.Sha1 is not null && Sha1(file.Path) == file.Sha1) return;
        Directory.CreateDirectory(Path.GetDirectoryName(file.Path)!);
        var partPath = file.Path + ".part";
        using (var response = await Http.GetAsync(file.Url, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
        {
            response.EnsureSuccessStatusCode();
            var total = response.Content.Headers.ContentLength ?? file.Size ?? 0;
            using var source = await response.Content.ReadAsStreamAsync(cancellationToken);
            using var target = File.Create(partPath);
            var buffer = new byte[81920];
            var received = 0L;
            for (int count; (count = await source.ReadAsync(buffer, cancellationToken)) > 0;)
            {
                await target.WriteAsync(buffer, 0, count, cancellationToken);
                received += count;
                ByteProgressChanged?.Invoke(this, new ByteProgress(received, total));
            }
        }
        if ((file.Size is { } size && new FileInfo(partPath).Length != size) || (file.Sha1 is not null && Sha1(partPath) != file.Sha1))
        {
            File.Delete(partPath);
            throw new InvalidDataException($"{Path.GetFileName(file.Path)} does not match its size or SHA-1.");
        }
        File.Move(partPath, file.Path, overwrite: true);
    }

    private static string Sha1(string filePath)
    {
        using var stream = File.OpenRead(filePath);
        using var sha1 = SHA1.Create();
        return Convert.ToHexString(sha1.ComputeHash(stream)).ToLowerInvariant();
    }

    /// <summary>
    /// Strings go in as they are; an object's value counts when its rules allow it for the
    /// launch's features.
    /// </summary>
    private static IEnumerable<string> Arguments(JsonArray arguments, Dictionary<string, bool> features)
    {
        foreach (var argument in arguments)
        {
            if (argument is JsonValue) yield return (string)argument!;
            else if (argument is JsonObject rule && Allowed(rule["rules"]?.AsArray(), features))
            {
                foreach (var value in rule["value"] is JsonArray values ? values.Select(item => (string)item!) : [(string)rule["value"]!]) yield return value;
            }
        }
    }

    private static bool Allowed(JsonArray? rules, Dictionary<string, bool> features)
    {
        var allowed = rules is null;
        foreach (var rule in rules ?? [])
        {
            var applies = rule?["features"] is not JsonObject wanted || wanted.All(feature => features.TryGetValue(feature.Key, out var on) && on == (bool)feature.Value!);
            if (applies) allowed = (string?)rule!["action"] == "allow";
        }
        return allowed;
    }

    private static string Quote(string argument) =>
        argument.Length > 0 && !argument.Any(character => char.IsWhiteSpace(character) || character == '"') ? argument : "\"" + argument.Replace("\"", "\\\"") + "\"";

    private sealed record GameFile(string Url, string Path, string? Sha1, long? Size);
}
