using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

namespace BrivoRo.Tests
{
    /// <summary>
    /// Shared start for tests that run the game: one data folder for the test process (set before any static
    /// constructor reads it), a clean engine, save data and database per test, the loading scene's objects as
    /// the game makes them, and the frame loop run until a condition holds.
    /// </summary>
    public static class GameFixture
    {
        public static readonly string DataPath = Directory.CreateTempSubdirectory("brivoro-tests").FullName;

        /// <summary>Exceptions the engine logged (Debug.LogException) since the last Reset.</summary>
        public static readonly List<string> Exceptions = new List<string>();

        [ModuleInitializer]
        internal static void SetDataPath()
        {
            Environment.SetEnvironmentVariable("BRIVORO_DATA_PATH", DataPath);
            // The scripts' output is read on pool threads; on a small, busy machine a pool grown one thread at a time
            // delivered the installer's steps only after it ended.
            ThreadPool.SetMinThreads(16, 16);
            Console.SetError(new ExceptionRecorder(Console.Error));
        }

        public static string TrainerMark => Path.Combine(DataPath, "Trainer", "installed");

        /// <summary>
        /// As after a process restart: the engine is emptied and the game's process-wide state forgotten. With
        /// <paramref name="clearData"/> the data folder is emptied too (save data, preferences, database;
        /// the trainer's installation stays unless <paramref name="uninstallTrainer"/>).
        /// </summary>
        public static void Reset(bool clearData = true, bool uninstallTrainer = false)
        {
            TrainingSessionManager.KillAll();
            if (AnimoSystem.ModelManager != null)
            {
                AnimoSystem.ModelManager.Dispose();
                SetStatic(typeof(AnimoSystem), "ModelManager", null);
            }
            EngineHost.Reset();
            Exceptions.Clear();
            IslandController.VisitedIslandSet.Clear();
            if (clearData)
            {
                foreach (var entry in new DirectoryInfo(DataPath).EnumerateFileSystemInfos())
                {
                    if (entry.Name == "Trainer" && !uninstallTrainer)
                    {
                        continue;
                    }
                    if (entry is DirectoryInfo dir)
                    {
                        dir.Delete(true);
                    }
                    else
                    {
                        entry.Delete();
                    }
                }
                Directory.CreateDirectory(Path.Combine(DataPath, "TrainingSessions"));
            }
            SetStatic(typeof(PrefabLibrary), "_Instance", null); // reloaded with the assets that it names, as the engine's cache is emptied
            SetStatic(typeof(CommonSaveData), "_Instance", null);
            CommonSaveData.LastUnlockedItem = null;
            SetStatic(typeof(CommonSaveData), "CharacterResetTimes", new System.Collections.Generic.Dictionary<int, float>());
            CommonSaveData.LastUnlockedCosmetic = null;
            SetStatic(typeof(AnalyticsManager), "_DidInitialize", false);
            SetStatic(typeof(TrainingSessionManager), "_Instance", null);
            if (uninstallTrainer || RuntimeTrainerInstaller.Phase != SetupPhase.Done)
            {
                SetStatic(typeof(RuntimeTrainerInstaller), "Phase", SetupPhase.None);
            }
        }

        /// <summary>Makes the loading scene's AnimoSystem and runs frames until it has started; returns its state.</summary>
        public static AnimoSystemStates StartSystem()
        {
            new GameObject("AnimoSystem").AddComponent<AnimoSystem>();
            RunUntil(() => AnimoSystem.SystemState is AnimoSystemStates.Complete or AnimoSystemStates.Uninstalled
                or AnimoSystemStates.BadDatabase or AnimoSystemStates.FailedInitialization);
            return AnimoSystem.SystemState;
        }

        /// <summary>Reset, start and, where the trainer is not installed, install it: the system ends Complete.</summary>
        public static void StartGame(bool clearData = true)
        {
            Reset(clearData);
            if (StartSystem() == AnimoSystemStates.Uninstalled)
            {
                AnimoSystem.Instance.Install();
                RunUntil(() => AnimoSystem.SystemState != AnimoSystemStates.Installing);
            }
            if (AnimoSystem.SystemState != AnimoSystemStates.Complete)
            {
                throw new InvalidOperationException($"The game did not start: {AnimoSystem.SystemState}");
            }
        }

        /// <summary>Runs frames of <paramref name="deltaTime"/> until <paramref name="done"/> holds; throws after the time limit (wall clock: scripts run outside).</summary>
        public static void RunUntil(Func<bool> done, float deltaTime = 0.02f, double seconds = 60)
        {
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                if (clock.Elapsed.TotalSeconds > seconds)
                {
                    throw new TimeoutException("The condition did not hold in time.");
                }
                EngineHost.RunFrame(deltaTime);
                Thread.Sleep(1);
            }
        }

        public static void RunFrames(int count, float deltaTime = 0.02f)
        {
            for (var i = 0; i < count; i++)
            {
                EngineHost.RunFrame(deltaTime);
            }
        }

        private static void SetStatic(Type type, string name, object value)
        {
            const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            var field = type.GetField(name, flags);
            if (field != null)
            {
                field.SetValue(null, value);
            }
            else
            {
                type.GetProperty(name, flags)!.SetValue(null, value);
            }
        }

        private sealed class ExceptionRecorder : TextWriter
        {
            private readonly TextWriter _inner;

            public ExceptionRecorder(TextWriter inner) => _inner = inner;

            public override System.Text.Encoding Encoding => _inner.Encoding;

            public override void Write(char value) => _inner.Write(value);

            public override void WriteLine(string value)
            {
                if (value != null && value.StartsWith("[Exception]"))
                {
                    lock (Exceptions)
                    {
                        Exceptions.Add(value);
                    }
                }
                _inner.WriteLine(value);
            }
        }
    }
}
