/*
 * Runs a platform-specific install or check script as a child process and turns its output lines
 * into a setup phase, a progress fraction and a last message. Initialize and IsInstalledAsync both
 * go through RunLLMScript, which hands each output line to ParseOutput and resolves a task once
 * the output stream has ended and the process has exited. The static Phase, LastScriptStep and
 * LastInstallerOutput are shared by every run, so a check and an install update the same progress
 * and message. Initialize lets concurrent callers share one running install task.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using JetBrains.Annotations;
using UnityEngine;
using Debug = UnityEngine.Debug;

public static class RuntimeTrainerInstaller
{
    private enum EndSignal
    {
        Fail,
        Success,
        EOF
    }

    /// <summary>
    /// Denominator for GetProgress: a reported step of 7 reads as full progress, and step 3 as
    /// about 0.43.
    /// </summary>
    private const int TotalStepCount = 7;
    /// <summary>
    /// Held so that later callers of Initialize can await the install already under way instead of
    /// starting another.
    /// </summary>
    private static Task _InitializeTask;
    public static bool IsReady => Phase == SetupPhase.Done;

    public static string LastInstallerOutput { get; private set; }
    private static int LastScriptStep { get; set; }

    private static TrainingPlatform Platform => TrainingPlatform.Current;

    private static string SessionsDirectory { get; }

    public static SetupPhase Phase { get; private set; } = SetupPhase.None;

    static RuntimeTrainerInstaller()
    {
        SessionsDirectory = Path.Combine(Application.persistentDataPath, "TrainingSessions");
        Directory.CreateDirectory(SessionsDirectory);
    }

    [PublicAPI]
    public static async Task<SetupPhase> Initialize()
    {
        // Is setup complete?
        if (IsReady) return SetupPhase.Done;

        // Are we in-process of trying (wait and recheck, avoid multiple attempts)
        if (Phase == SetupPhase.Installing)
        {
            // Concurrent callers wait on the same install task and then read whatever phase it
            // left, Done or Failed.
            await _InitializeTask;
            return Phase;
        }

        // Begin setup
        Phase = SetupPhase.Installing;
        try
        {
            // Phase is set to Installing before the task starts, so a second caller arriving
            // during the first await sees Installing and joins this task.
            _InitializeTask = InitializeInternal();
            await _InitializeTask;
        }
        catch (Exception e)
        {
            // An exception marks setup Failed and is rethrown to this caller; callers waiting at
            // the await above get it from the same faulted task.
            Debug.LogError($"Trainer Install failed due to exception: {e.Message}");
            Phase = SetupPhase.Failed;
            throw;
        }

        return Phase;
    }

    private static async Task InitializeInternal()
    {
        Debug.Log("Trainer Install");
        var startTime = DateTime.UtcNow; // track that time!
        Analytics.InstallStart();

        Debug.Log("Start installation.");
        Phase = SetupPhase.Installing;

        var installStartInfo = Platform.InstallStartInfo();
        // A false result covers both an explicit LLMFAIL line and a script that ended without any
        // final statement.
        var didSucceed = await RunLLMScript(installStartInfo, "Install");

        if (!didSucceed)
        {
            Debug.Log("Trainer Install: Post-Install Check Failed.");
            Phase = SetupPhase.Failed;
            Analytics.InstallFail(DateTime.UtcNow - startTime);
            return;
        }

        Debug.Log("Installation successful");
        Phase = SetupPhase.Done;
        Analytics.InstallDone(DateTime.UtcNow - startTime);
    }

    [PublicAPI]
    public static async Task<bool> IsInstalledAsync()
    {
        // After a failed install no check script runs and the answer stays false until Initialize
        // is tried again.
        if (Phase == SetupPhase.Failed) return false;
        Debug.Log("Start check installed.");

        var startInfo = Platform.CheckInstalledStartInfo();

        try
        {
            // Allows the check 10 seconds; WhenAny returns whichever of the delay or the script
            // task finishes first.
            var timeout = Task.Delay(10000);
            var checkInstall = RunLLMScript(startInfo, $"IsInstalledAsync: ");

            var successTask = await Task.WhenAny(timeout, checkInstall);

            // Task.Delay yields a plain Task, so only the script task matches Task<bool>; a
            // timeout falls through to the log below.
            if (successTask is Task<bool> resultTask)
            {
                var didSucceed = resultTask.Result;

                // Not installed or error.
                if (didSucceed)
                {
                    Phase = SetupPhase.Done;
                    Debug.Log("Already Installed, Setting Phase to Done");
                }

                return didSucceed;
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }

        Debug.LogError("Check Install Timeout");
        return false;
    }

    private static Task<bool> RunLLMScript(ProcessStartInfo startInfo, string prefix)
    {
        // didSucceed keeps the last final statement seen, since later lines overwrite it; the two
        // flags record which of stream end and process exit has happened, so the task completes
        // once both have, in either order.
        var tcs = new TaskCompletionSource<bool>();
        bool? didSucceed = null;
        var hasStreamEnded = false;
        var processEnded = false;

        startInfo.StartAndGetUpdatesOnSyncContext(
            o =>
            {
                o.Log(prefix, true);

                // Progress lines only update the step; final statements set the result, and a null
                // line marks the end of a stream.
                var (step, endSignal) = ParseOutput(o);
                if (step != null) LastScriptStep = step.Value;

                switch (endSignal)
                {
                    case EndSignal.Fail:
                        didSucceed = false;
                        break;
                    case EndSignal.Success:
                        didSucceed = true;
                        break;
                    case EndSignal.EOF:
                        if (o.IsError) //reached end of the error stream, process is probably exiting.
                        {
                            break;
                        }

                        //May or may not have seen the end of the process.
                        hasStreamEnded = true;
                        if (processEnded)
                            CompleteScript(tcs, didSucceed);
                        break;
                }
            },
            e =>
            {
                processEnded = true;
                Debug.Log($"{prefix} Exit Code: {e.ExitCode}");
                // If the exit comes after the output stream ended, this callback completes the
                // task instead of the stream handler.
                if (hasStreamEnded)
                    CompleteScript(tcs, didSucceed);
            }
        );
        return tcs.Task;
    }

    /// <summary>
    /// Lines take the form prefix::step::message, e.g. "LLM::3::Copying" gives step 3 and message
    /// "Copying"; text after a further "::" is dropped. Fewer than three parts logs an error and
    /// keeps the whole line as the message with no step. int.Parse throws if the step field is not
    /// an integer.
    /// </summary>
    private static (int? step, EndSignal? endSignal) ParseOutput(ProcessOutput pOut)
    {
        var line = pOut.Data;
        if (line is null) return (null, EndSignal.EOF); //https://docs.microsoft.com/en-us/dotnet/api/system.diagnostics.process.outputdatareceived

        int? step = null;
        if (line.StartsWith("LLMFAIL::"))
        {
            var splitLine = line.Split("::");
            if (splitLine.Length < 3)
            {
                Debug.LogError("Bad Output Format");
                LastInstallerOutput = line;
            }
            else
            {
                step = int.Parse(splitLine[1]);
                LastInstallerOutput = splitLine[2];
            }

            return (step, EndSignal.Fail);
        }

        if (line.StartsWith("LLMSUCCESS::"))
        {
            var splitLine = line.Split("::");
            if (splitLine.Length < 3)
            {
                Debug.LogError("Bad Output Format");
                LastInstallerOutput = line;
            }
            else
            {
                step = int.Parse(splitLine[1]);
                LastInstallerOutput = splitLine[2];
            }

            return (step, EndSignal.Success);
        }

        if (line.StartsWith("LLM::"))
        {
            var splitLine = line.Split("::");
            if (splitLine.Length < 3)
            {
                Debug.LogError("Bad Output Format");
                LastInstallerOutput = line;
            }
            else
            {
                step = int.Parse(splitLine[1]);
                LastInstallerOutput = splitLine[2];
            }
        }

        return (step, null);
    }

    /// <summary>
    /// Failed and None both show 0, so a failed install leaves no partial bar; while installing,
    /// step 3 gives 3/7 ≈ 0.43.
    /// </summary>
    [PublicAPI]
    public static float GetProgress() =>
        Phase switch
        {
            SetupPhase.Failed => 0,
            SetupPhase.None => 0,
            SetupPhase.Installing => (float)LastScriptStep / TotalStepCount,
            SetupPhase.Done => 1,
            _ => throw new ArgumentOutOfRangeException()
        };

    /// <summary>
    /// Orchestration specific to the Unity side of managing training sessions. Provides the path where sessions store their data.
    /// </summary>
    public static string GetSessionDirectory(string sessionId) => Path.Combine(SessionsDirectory, sessionId);

    /// <summary>
    /// Completes the script task once both the output stream and the process have ended,
    /// reporting whether the script's final statement was a success.
    /// </summary>
    internal static void CompleteScript(TaskCompletionSource<bool> taskCompletionSource, bool? didSucceed)
    {
        // A missing final statement counts as failure; TrySetResult ignores a second completion
        // instead of throwing.
        if (didSucceed == null)
            Debug.LogError(
                "Missing final statement (LLMFAIL/LLMSUCCESS) from install script.");

        taskCompletionSource.TrySetResult(didSucceed == true);
    }
}
