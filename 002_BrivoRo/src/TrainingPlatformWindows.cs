/*
 * Builds the three script start infos for Windows, running each .cmd script through cmd.exe with
 * /c so the shell exits when the script ends. Output and error streams are redirected, which
 * requires shell execution to be off.
 */
using System.Diagnostics;
using System.IO;

internal class TrainingPlatformWindows : TrainingPlatform
{
    public override ProcessStartInfo CheckInstalledStartInfo() =>
        new()
        {
            FileName = "cmd.exe",
            Arguments = $"/c \"{Path.Combine(PlatformUtility.ScriptsDirectory, "check-installed.cmd")}\"",
            WorkingDirectory = PlatformUtility.ApplicationDirectory,

            // Make a Windows command prompt window invisible
            CreateNoWindow = true,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };

    public override ProcessStartInfo InstallStartInfo() =>
        new()
        {
            FileName = "cmd.exe",
            Arguments = $"/c \"{Path.Combine(PlatformUtility.ScriptsDirectory, "install.cmd")}\"",
            WorkingDirectory = PlatformUtility.ApplicationDirectory,

            // Make a Windows command prompt window invisible
            CreateNoWindow = true,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };

    /// <summary>
    /// When the text after /c starts with a quote, cmd strips the outermost pair, so the extra pair
    /// wraps the whole command and the quoted script path, initializer path and pid survive intact.
    /// </summary>
    public override ProcessStartInfo TrainStartInfo(string initializerPath, int pid) =>
        new()
        {
            FileName = "cmd.exe",
            Arguments = $"/c \"\"{Path.Combine(PlatformUtility.ScriptsDirectory, "train.cmd")}\" \"{initializerPath}\" \"{pid}\"\"",
            WorkingDirectory = PlatformUtility.ApplicationDirectory,

            // Make a Windows command prompt window invisible
            CreateNoWindow = true,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
}
