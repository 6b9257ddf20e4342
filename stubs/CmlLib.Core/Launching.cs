// Stand-in for the CmlLib.Core library, which no package registry here serves: the session, launch
// options, progress and process types that the launcher calls, and nothing more.
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;

namespace CmlLib.Core.Installers
{
    public sealed class InstallerProgressChangedEventArgs(int progressedTasks, int totalTasks, string? name) : EventArgs
    {
        public int ProgressedTasks { get; } = progressedTasks;

        public int TotalTasks { get; } = totalTasks;

        public string? Name { get; } = name;
    }
}

namespace CmlLib.Core.Auth
{
    public sealed class MSession
    {
        public string Username { get; init; } = string.Empty;

        public string UUID { get; init; } = string.Empty;

        public string AccessToken { get; init; } = string.Empty;

        public string UserType { get; init; } = string.Empty;

        /// <summary>
        /// An offline player: the UUID is the name-based (version 3) one that the game itself
        /// derives from "OfflinePlayer:" and the name; the access token is only a placeholder.
        /// </summary>
        public static MSession CreateOfflineSession(string username)
        {
            using var md5 = MD5.Create();
            var hash = md5.ComputeHash(Encoding.UTF8.GetBytes("OfflinePlayer:" + username));
            hash[6] = (byte)((hash[6] & 0x0f) | 0x30);
            hash[8] = (byte)((hash[8] & 0x3f) | 0x80);
            return new MSession { Username = username, UUID = Convert.ToHexString(hash).ToLowerInvariant(), AccessToken = "access_token", UserType = "legacy" };
        }
    }
}

namespace CmlLib.Core.ProcessBuilder
{
    public sealed class MLaunchOption
    {
        public Auth.MSession? Session { get; set; }

        public bool IsDemo { get; set; }

        public int MaximumRamMb { get; set; }

        public int MinimumRamMb { get; set; }

        public string? JavaPath { get; set; }

        public int ScreenWidth { get; set; }

        public int ScreenHeight { get; set; }

        public bool FullScreen { get; set; }

        public string? GameLauncherName { get; set; }

        public string? GameLauncherVersion { get; set; }
    }
}

namespace CmlLib.Core
{
    /// <summary>
    /// Starts the game's process with one OutputReceived event for each line it writes to standard
    /// output or standard error.
    /// </summary>
    public sealed class ProcessWrapper(Process process)
    {
        public event EventHandler<string>? OutputReceived;

        public void StartWithEvents()
        {
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.OutputDataReceived += (_, args) => { if (args.Data is not null) OutputReceived?.Invoke(this, args.Data); };
            process.ErrorDataReceived += (_, args) => { if (args.Data is not null) OutputReceived?.Invoke(this, args.Data); };
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }
    }
}
