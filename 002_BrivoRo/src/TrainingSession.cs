using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Serialization;
using Debug = UnityEngine.Debug;

/// <summary>
/// One run of the trainer on a cloud's level. Start writes the initializer (session id, level, agents
/// and where checkpoints go) into the session folder and starts the trainer with the game's pid; each
/// checkpoint the trainer completes (&lt;base&gt;.pt and &lt;base&gt;.onnx, then &lt;base&gt;.json) is
/// reported once by its base path through OnCheckpointDetected, on the frame loop.
/// </summary>
public class TrainingSession
{
    public enum States
    {
        Created,
        Training,
        Stopping,
        Stopped
    }

    public const string InitializerFileName = "initializer.json";
    public const string CheckpointsFolderName = "Checkpoints";

    private readonly LevelData _level;
    private readonly HashSet<string> _reportedCheckpoints = new HashSet<string>();
    private readonly TaskCompletionSource<bool> _exited = new TaskCompletionSource<bool>();
    private Process _process;
    private FileSystemWatcher _watcher;

    public TrainingSession(LevelData level, List<AgentData> agents)
    {
        _level = level;
        Agents = agents;
        Timestamp = (DateTime.UtcNow - DateTime.UnixEpoch).Ticks / 10;
        Id = $"{DateTime.UtcNow:yyyyMMdd-HHmmss}-{Guid.NewGuid().ToString("N")[..8]}";
    }

    public string Id { get; }

    /// <summary>
    /// When the session was created, in the unit of checkpoint timestamps (microseconds since 1970, UTC).
    /// </summary>
    public long Timestamp { get; }

    public IReadOnlyList<AgentData> Agents { get; }
    public States State { get; private set; } = States.Created;

    public event Action<string> OnCheckpointDetected;

    private string SessionDirectory => RuntimeTrainerInstaller.GetSessionDirectory(Id);
    private string CheckpointsDirectory => Path.Combine(SessionDirectory, CheckpointsFolderName);

    public async Task Start()
    {
        if (State != States.Created) throw new InvalidOperationException($"Session {Id} already started");
        try
        {
            var platform = TrainingPlatform.Current ?? throw new PlatformNotSupportedException("No trainer for this platform");
            Directory.CreateDirectory(CheckpointsDirectory);
            var initializerPath = Path.Combine(SessionDirectory, InitializerFileName);
            var initializer = new { SessionId = Id, Level = _level, Agents, CheckpointDirectory = CheckpointsDirectory };
            await File.WriteAllTextAsync(initializerPath, AnimoSerializer.ToJson(initializer));
            if (State != States.Created) return;

            WatchCheckpoints(SynchronizationContext.Current);
            _process = platform.TrainStartInfo(initializerPath, Environment.ProcessId)
                .StartAndGetUpdatesOnSyncContext(OnOutput, OnExit);
            State = States.Training;
            Debug.Log($"Training session {Id} started (trainer pid {_process.Id})");
        }
        catch
        {
            EndSession();
            throw;
        }
    }

    /// <summary>
    /// Ends the trainer; completes when it has exited.
    /// </summary>
    public Task Stop()
    {
        switch (State)
        {
            case States.Created:
                EndSession();
                break;
            case States.Training:
                State = States.Stopping;
                try
                {
                    _process.Kill(true);
                }
                catch (InvalidOperationException)
                {
                    // Exited already; OnExit follows.
                }
                break;
        }
        return WaitForExit();
    }

    public Task WaitForExit() => _exited.Task;

    /// <summary>
    /// Looks for new checkpoints when a file appears there; each line of the trainer's output and its
    /// exit look too, so none is missed where the folder cannot be watched.
    /// </summary>
    private void WatchCheckpoints(SynchronizationContext context)
    {
        try
        {
            _watcher = new FileSystemWatcher(CheckpointsDirectory) { IncludeSubdirectories = true };
            FileSystemEventHandler onChange = (_, _) =>
            {
                if (context is null) ReportNewCheckpoints();
                else context.Post(_ => ReportNewCheckpoints(), null);
            };
            _watcher.Created += onChange;
            _watcher.Renamed += (sender, e) => onChange(sender, e);
            _watcher.EnableRaisingEvents = true;
        }
        catch (IOException e)
        {
            Debug.LogWarning($"Training session {Id}: cannot watch {CheckpointsDirectory} ({e.Message})");
            _watcher?.Dispose();
            _watcher = null;
        }
    }

    private void OnOutput(ProcessOutput output)
    {
        output.Log($"Trainer {Id}:", true);
        ReportNewCheckpoints();
    }

    private void OnExit(Process process)
    {
        Debug.Log($"Training session {Id} ended, exit code {process.ExitCode}");
        ReportNewCheckpoints();
        process.Dispose();
        EndSession();
    }

    private void EndSession()
    {
        _watcher?.Dispose();
        _watcher = null;
        State = States.Stopped;
        _exited.TrySetResult(true);
    }

    private void ReportNewCheckpoints()
    {
        if (!Directory.Exists(CheckpointsDirectory)) return;
        var jsonPaths = Directory.EnumerateFiles(CheckpointsDirectory, "*", SearchOption.AllDirectories)
            .Where(it => Path.GetExtension(it) == ".json").OrderBy(it => it, StringComparer.Ordinal);
        foreach (var jsonPath in jsonPaths)
        {
            var basePath = Path.ChangeExtension(jsonPath, null);
            if (_reportedCheckpoints.Contains(basePath) || !File.Exists(basePath + ".onnx") || !File.Exists(basePath + ".pt"))
                continue;
            _reportedCheckpoints.Add(basePath);
            OnCheckpointDetected?.Invoke(basePath);
        }
    }
}
