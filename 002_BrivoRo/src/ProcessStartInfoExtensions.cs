using System;
using System.Diagnostics;
using System.Threading;

public static class ProcessStartInfoExtensions
{
    /// <summary>
    /// Starts the process and reports each line of its output and error streams (a null line when a
    /// stream ends), then its exit, on the SynchronizationContext of the caller (the frame loop), in
    /// the order they happened; without a context they are reported on the thread that sees them.
    /// </summary>
    public static Process StartAndGetUpdatesOnSyncContext(this ProcessStartInfo startInfo,
        Action<ProcessOutput> onOutput, Action<Process> onExit)
    {
        var context = SynchronizationContext.Current;
        void Report(Action action)
        {
            if (context is null) action();
            else context.Post(_ => action(), null);
        }

        var process = new Process { StartInfo = startInfo, EnableRaisingEvents = true };
        process.OutputDataReceived += (_, e) => Report(() => onOutput(new ProcessOutput(e.Data, false)));
        process.ErrorDataReceived += (_, e) => Report(() => onOutput(new ProcessOutput(e.Data, true)));
        process.Exited += (_, _) => Report(() => onExit(process));
        process.Start();
        if (startInfo.RedirectStandardOutput) process.BeginOutputReadLine();
        if (startInfo.RedirectStandardError) process.BeginErrorReadLine();
        return process;
    }
}
