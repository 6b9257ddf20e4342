/*
 * Checks a remote update description against this build, downloads the installer it points to and
 * starts it. DownloadAsync repeats IsUpdateAvailable before touching disk. It then streams into a
 * .download file under the per-user local application data folder, checks its size and SHA-256,
 * and only then renames it. StartInstaller runs the path DownloadAsync returned.
 */
using System.Diagnostics;
using System.Net.Http;
using System.Security.Cryptography;

namespace MinecraftFreeLauncher;

internal sealed class UpdaterService
{
    /// <summary>
    /// 500 MiB cap, applied to the manifest size, the Content-Length header and the bytes actually
    /// streamed.
    /// </summary>
    private const long MaximumInstallerBytes = 500L * 1024 * 1024;
    private readonly string _updateDirectory;
    private readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromMinutes(10) };

    public UpdaterService()
    {
        _httpClient.DefaultRequestHeaders.UserAgent.ParseAdd("MinecraftFreeLauncher/" + AppIdentity.SemanticVersion);
        _updateDirectory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "MinecraftFreeLauncher",
            "updates");
    }

    public bool IsUpdateAvailable(RemoteUpdate update)
    {
        // Both sides compare as System.Version after suffixes are cut: "0.3.0-beta" becomes 0.3.0,
        // which beats the current 0.2.0. The hash must be 64 characters, the hex length of a
        // SHA-256 digest.
        return Version.TryParse(NormalizeVersion(update.LatestVersion), out var latest) &&
            Version.TryParse(AppIdentity.SemanticVersion, out var current) &&
            latest > current &&
            RemoteContentService.TrustedUrl(update.DownloadUrl) &&
            update.Sha256 is { Length: 64 };
    }

    public async Task<string> DownloadAsync(RemoteUpdate update, IProgress<int>? progress, CancellationToken cancellationToken)
    {
        if (!IsUpdateAvailable(update))
        {
            throw new InvalidOperationException("The update manifest is incomplete or not newer than this launcher.");
        }
        if (update.SizeBytes <= 0 || update.SizeBytes > MaximumInstallerBytes)
        {
            throw new InvalidDataException("The update size is outside the allowed range.");
        }

        Directory.CreateDirectory(_updateDirectory);
        var finalPath = Path.Combine(_updateDirectory, $"MinecraftFreeLauncher-Setup-{NormalizeVersion(update.LatestVersion)}.exe");
        var temporaryPath = finalPath + ".download";
        // ResponseHeadersRead returns once headers arrive, so the body is streamed rather than
        // buffered and Content-Length can be checked first.
        using var response = await _httpClient.GetAsync(update.DownloadUrl, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        response.EnsureSuccessStatusCode();
        if (response.Content.Headers.ContentLength is { } contentLength && contentLength > MaximumInstallerBytes)
        {
            throw new InvalidDataException("The update is too large.");
        }

        using (var source = await response.Content.ReadAsStreamAsync(cancellationToken))
        using (var target = new FileStream(temporaryPath, FileMode.Create, FileAccess.Write, FileShare.None, 81920, useAsync: true))
        {
            var buffer = new byte[81920];
            var total = 0L;
            while (true)
            {
                var count = await source.ReadAsync(buffer, cancellationToken);
                if (count == 0)
                {
                    break;
                }
                total += count;
                // The running total catches bodies that lack or understate Content-Length.
                if (total > MaximumInstallerBytes)
                {
                    throw new InvalidDataException("The update is too large.");
                }
                await target.WriteAsync(buffer.AsMemory(0, count), cancellationToken);
                // Percent of the manifest size, e.g. 20 MB of 80 MB reports 25; clamping keeps it
                // in 0..100 if more bytes arrive than announced.
                progress?.Report((int)Math.Clamp(total * 100 / update.SizeBytes, 0, 100));
            }
        }

        // Runs after both streams are disposed, so the length reflects everything written.
        if (new FileInfo(temporaryPath).Length != update.SizeBytes)
        {
            File.Delete(temporaryPath);
            throw new InvalidDataException("The downloaded update size does not match the manifest.");
        }
        string actual;
        using (var checkedStream = File.OpenRead(temporaryPath))
        {
            actual = Convert.ToHexString(await SHA256.HashDataAsync(checkedStream, cancellationToken)).ToLowerInvariant();
        }
        // Compares the raw 32-byte digests; FixedTimeEquals also returns false when the lengths
        // differ.
        if (!CryptographicOperations.FixedTimeEquals(Convert.FromHexString(actual), Convert.FromHexString(update.Sha256)))
        {
            File.Delete(temporaryPath);
            throw new InvalidDataException("The downloaded update failed SHA-256 verification.");
        }
        // The final name appears only after both checks pass, replacing any earlier download of
        // the same version.
        File.Move(temporaryPath, finalPath, overwrite: true);
        progress?.Report(100);
        return finalPath;
    }

    public static void StartInstaller(string path)
    {
        // The switches are passed to the installer unchanged, and the call returns without waiting
        // for it to finish.
        Process.Start(new ProcessStartInfo(path, "/SP- /SILENT /CLOSEAPPLICATIONS /RESTARTAPPLICATIONS")
        {
            UseShellExecute = true,
        });
    }

    private static string NormalizeVersion(string version)
    {
        var separator = version.IndexOfAny(['-', '+', ' ']);
        // A separator at index 0 counts as none, so the whole string is returned; "0.2.0 beta"
        // gives "0.2.0".
        return separator <= 0 ? version : version[..separator];
    }
}
