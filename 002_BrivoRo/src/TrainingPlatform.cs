/*
 * Abstract base for the per-OS process start settings used to install training, check the install
 * and run training. The static constructor picks the Windows, OSX or Linux subclass once from
 * PlatformUtility.Platform, leaving Current null on any other platform.
 */
using System.Diagnostics;
using BrivoRo.Animo;

abstract class TrainingPlatform
{
    public static readonly TrainingPlatform Current;

    public abstract ProcessStartInfo InstallStartInfo();
    public abstract ProcessStartInfo CheckInstalledStartInfo();
    public abstract ProcessStartInfo TrainStartInfo(string initializerPath, int pid);

    static TrainingPlatform()
    {
        Current = PlatformUtility.Platform switch
        {
            AnimoPlatform.Windows => new TrainingPlatformWindows(),
            AnimoPlatform.OSX => new TrainingPlatformOSX(),
            AnimoPlatform.Linux => new TrainingPlatformLinux(),
            _ => null
        };
    }
}
