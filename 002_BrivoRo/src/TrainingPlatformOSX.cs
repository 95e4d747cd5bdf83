/*
 * Builds the same three script start infos for macOS, launching each .sh script through /bin/bash
 * with the script path as the first, quoted argument. Shell execution is off and both streams are
 * redirected so the installer can parse the script's output.
 */
using System.Diagnostics;
using System.IO;

internal class TrainingPlatformOSX : TrainingPlatform
{
    /// <summary>
    /// Handing the script to bash means it runs without needing its own execute permission.
    /// </summary>
    public override ProcessStartInfo CheckInstalledStartInfo() =>
        new()
        {
            FileName = "/bin/bash",
            Arguments = "\"" + Path.Combine(PlatformUtility.ScriptsDirectory, "check-installed.sh") + "\"",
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
            FileName = "/bin/bash",
            Arguments = "\"" + Path.Combine(PlatformUtility.ScriptsDirectory, "install.sh") + "\"",
            WorkingDirectory = PlatformUtility.ApplicationDirectory,

            // Make a Windows command prompt window invisible
            CreateNoWindow = true,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };

    /// <summary>
    /// Training gets the quoted script path, then the quoted initializer path and the unquoted pid,
    /// e.g. "…/train.sh" "init path" 123.
    /// </summary>
    public override ProcessStartInfo TrainStartInfo(string initializerPath, int pid) =>
        new()
        {
            FileName = "/bin/bash",
            Arguments = $"\"{Path.Combine(PlatformUtility.ScriptsDirectory, "train.sh")}\" \"{initializerPath}\" {pid}",
            WorkingDirectory = PlatformUtility.ApplicationDirectory,

            // Make a Windows command prompt window invisible
            CreateNoWindow = true,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
}
