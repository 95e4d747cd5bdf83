/*
 * Builds the start info for the install, check and training scripts on Linux, each started
 * directly as the executable from the scripts folder, with the application directory as working
 * directory. Shell execution is off so both output streams can be redirected and read line by
 * line.
 */
using System.Diagnostics;
using System.IO;

internal class TrainingPlatformLinux : TrainingPlatform
{
    /// <summary>
    /// The script is started directly, so it must be executable on its own; the macOS variant goes
    /// through bash instead.
    /// </summary>
    public override ProcessStartInfo CheckInstalledStartInfo() =>
        new()
        {
            FileName = Path.Combine(PlatformUtility.ScriptsDirectory, "check-installed.sh"),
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
            FileName = Path.Combine(PlatformUtility.ScriptsDirectory, "install.sh"),
            WorkingDirectory = PlatformUtility.ApplicationDirectory,

            // Make a Windows command prompt window invisible
            CreateNoWindow = true,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };

    /// <summary>
    /// The initializer path is quoted so spaces survive; the pid follows unquoted as the second
    /// argument.
    /// </summary>
    public override ProcessStartInfo TrainStartInfo(string initializerPath, int pid) =>
        new()
        {
            FileName = Path.Combine(PlatformUtility.ScriptsDirectory, "train.sh"),
            Arguments = $"\"{initializerPath}\" {pid}",
            WorkingDirectory = PlatformUtility.ApplicationDirectory,

            // Make a Windows command prompt window invisible
            CreateNoWindow = true,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
}
