// Stand-in for the launcher's Windows setup program, which is not rebuilt here: it writes the
// switches it got to minecraft-free-launcher-setup.txt in the temporary folder, and does nothing else.
using System;
using System.IO;

internal static class Setup
{
    private static void Main(string[] args) =>
        File.WriteAllText(Path.Combine(Path.GetTempPath(), "minecraft-free-launcher-setup.txt"), string.Join(" ", args) + Environment.NewLine);
}
