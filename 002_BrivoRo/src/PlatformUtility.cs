using System;
using System.IO;
using BrivoRo.Animo;
using UnityEngine;

public static class PlatformUtility
{
    public static AnimoPlatform Platform => Application.platform switch
    {
        RuntimePlatform.WindowsPlayer or RuntimePlatform.WindowsEditor => AnimoPlatform.Windows,
        RuntimePlatform.OSXPlayer or RuntimePlatform.OSXEditor => AnimoPlatform.OSX,
        RuntimePlatform.LinuxPlayer => AnimoPlatform.Linux,
        _ => AnimoPlatform.Unknown
    };

    /// <summary>
    /// The folder the game runs from; the trainer's scripts run in it.
    /// </summary>
    public static string ApplicationDirectory => Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory);

    /// <summary>
    /// The trainer's install, check and train scripts, which the build places beside the game.
    /// </summary>
    public static string ScriptsDirectory => Path.Combine(ApplicationDirectory, "Scripts");
}
