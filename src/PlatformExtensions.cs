using System.Runtime.InteropServices;

namespace System.Windows.Forms;

/// <summary>
/// net48 has no HighDpiMode; only the modes the launcher asks for are named.
/// </summary>
internal enum HighDpiMode
{
    DpiUnaware,
    SystemAware,
}

/// <summary>
/// Windows Forms members of newer .NET that net48 and Mono lack, so the launcher's code keeps its
/// newer form.
/// </summary>
internal static class PlatformExtensions
{
    extension(Application)
    {
        /// <summary>
        /// net48 can only make the process system DPI aware, and only on Windows; anything else
        /// returns false, as the newer API does when the mode cannot be set.
        /// </summary>
        public static bool SetHighDpiMode(HighDpiMode mode) =>
            mode == HighDpiMode.SystemAware && Environment.OSVersion.Platform == PlatformID.Win32NT && SetProcessDPIAware();
    }

    extension(TextBox box)
    {
        /// <summary>
        /// Mono's TextBox draws no hint, so the text is kept where assistive tools read it.
        /// </summary>
        public string PlaceholderText { get => box.AccessibleDescription; set => box.AccessibleDescription = value; }
    }

    extension(FolderBrowserDialog dialog)
    {
        /// <summary>
        /// net48 opens the dialog on SelectedPath.
        /// </summary>
        public string InitialDirectory { get => dialog.SelectedPath; set => dialog.SelectedPath = value; }
    }

    [DllImport("user32.dll")]
    private static extern bool SetProcessDPIAware();
}
