/*
 * Drives the game from start to an Animo acting from a trained model: Main runs Run and turns its
 * outcome into an exit code. Run goes through the loading scene via Start, plays turns on the
 * island, moves to a training cloud, places and selects an Animo, adds a reward rule if it has
 * none, presses Play, waits until a new checkpoint's model drives it, then stops. Every wait goes
 * through RunUntil, which steps frames with RunFrame under a wall-clock limit and throws
 * TimeoutException, so any stall ends Main with exit code 1. Player input is simulated by invoking
 * button handlers and by Click.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Rewards.Categories;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace BrivoRo.Example
{
    /// <summary>The engine's part of starting the game: the scenes' objects (their files are not written), frames, and the
    /// player's clicks delivered to the game's own handlers; what happens is printed.</summary>
    public static class Program
    {
        /// <summary>
        /// Seconds of game time per frame, 50 frames a second; PlayTurns uses its own frame length.
        /// </summary>
        private const float Frame = 0.02f;
        /// <summary>
        /// Set once the main scene is loaded; before that RunFrame checks no clouds.
        /// </summary>
        private static TrainingCloud _clouds;

        public static int Main()
        {
            Console.WriteLine($"[Example] Data folder: {Application.persistentDataPath}");
            try
            {
                Run();
                Console.WriteLine("[Example] Done.");
                return 0;
            }
            catch (Exception e)
            {
                // Only the message is printed; any exception ends the run with exit code 1.
                Console.Error.WriteLine($"[Example] Failed: {e.Message}");
                return 1;
            }
            finally
            {
                // The window closes: the engine sends OnApplicationQuit, which kills the training sessions.
                Application.Quit();
            }
        }

        private static void Run()
        {
            Start();
            var manager = MainScene.Load();
            _clouds = manager.TrainingCloud;
            RunFrame(Frame);
            var island = manager.Level;
            Console.WriteLine($"[Example] Island {manager.Overworld.CurrentIslandAsset.name}: {island.Grid.Objects.Count} objects, Animo "
                + string.Join(", ", island.Grid.Characters.Select(c => $"{Name(c.CharacterId)} ({c.CharacterId})")));
            PlayTurns(island, 5, "Island");

            Console.WriteLine("[Example] The player goes to training cloud 0");
            var arrived = false;
            // Subscribed before the cloud opens, so a blend that completes in the first frames is
            // not missed.
            manager.Editor.CameraController.BlendCompleted += () => arrived = true;
            manager.OpenCloud(0);
            manager.Anim_OnCloudEnter();
            // The view blends to the cloud, carrying the camera, and the game takes no clicks until it is there.
            RunUntil("the view to reach the cloud", () => arrived, 10);
            var cloud = manager.TrainingCloud.CurrentCloud;
            // An empty cloud needs an Animo: the Character tool places CharacterIdToPlace at the
            // clicked cell, the grid's middle, e.g. (5, 5) for a 10 × 10 or 11 × 11 grid.
            if (cloud.Grid.Characters.Count == 0)
            {
                manager.Editor.SetTool(LevelEditorTools.Character);
                var id = manager.Editor.CharacterTool.CharacterIdToPlace ?? throw new InvalidOperationException("No Animo to place");
                var cell = new Vec2Int(cloud.Grid.Size.X / 2, cloud.Grid.Size.Z / 2);
                Console.WriteLine($"[Example] The player places {Name(id)} on the cloud at {cell}");
                Click(cloud.Level, cell);
                RunFrame(Frame);
            }
            var animo = cloud.Grid.Characters.FirstOrDefault()?.CharacterId ?? throw new InvalidOperationException("No Animo on the cloud");
            // A timestamp of 0 means no checkpoint yet; the value is kept to notice when training
            // saves a new one.
            var checkpoint = AnimoSystem.Database.Agents.Get(animo).SelectedCheckpointTimestamp;
            Console.WriteLine($"[Example] {Name(animo)} is on the cloud; its checkpoint in the database: "
                + (checkpoint != 0 ? $"{checkpoint}, model loaded: {HasModel(animo)}" : "none"));

            var rules = AnimoSystem.Database.Agents.Get(animo).CurrentRewards;
            Console.WriteLine($"[Example] The player selects {Name(animo)}");
            manager.Editor.SetTool(LevelEditorTools.Select);
            // Selecting the Animo's cell comes before the reward steps, which use the session
            // panel's reward list.
            Click(cloud.Level, cloud.Grid.GetCharacter(animo).Cell);
            RunFrame(Frame);
            // Rules are added only when every slot is empty: the first element gets the first
            // positive amount, the first StateRewards source and the first interaction and target
            // options.
            if (rules.All(r => r == null))
            {
                var rule = AnimoUI.Instance.AgentSessionPanel.RewardList.RewardElements[0];
                rule.AddButton.Button.onClick.Invoke();
                RunFrame(Frame);
                Choose(rule.AmountButton, PrefabLibrary.Instance.RewardUIOptions.AmountInfos.FindIndex(a => (int)a.Amount > 0));
                Choose(rule.SourceButton, AnimoUI.Instance.AvailableRewardSources.FindIndex(c => c is StateRewards));
                Choose(rule.InteractionButton, 0);
                Choose(rule.TargetButton, 0);
            }
            Console.WriteLine($"[Example] {Name(animo)}'s reward rules: " + string.Join("; ", rules.Where(r => r != null)));
            Console.WriteLine("[Example] The player presses Play on the cloud");
            AnimoUI.Instance.TrainingSettingsBar.PlayPauseButton.Button.onClick.Invoke();
            // Up to 5000 turns until the checkpoint differs from the starting one and its model is
            // loaded; reaching 5000 first throws TimeoutException.
            PlayTurns(cloud.Level, 5000, "Cloud", () => AnimoSystem.Database.Agents.Get(animo).SelectedCheckpointTimestamp != checkpoint && HasModel(animo));
            Console.WriteLine($"[Example] Checkpoint {AnimoSystem.Database.Agents.Get(animo).SelectedCheckpointTimestamp} loaded; {Name(animo)} now acts from its model");
            var fromModel = 0;
            // Ends after three turns where the agent has actions and the character's next action
            // equals the agent's; the && chain increments fromModel only on such turns, and 100
            // turns without three throw.
            PlayTurns(cloud.Level, 100, "Cloud", () => cloud.Level.Controller.GetCharacterBehaviour(animo)?.AnimoAgent is { } agent
                && agent.ActionBuffer.DiscreteActions != null && cloud.Grid.GetCharacter(animo)?.NextAction == agent.CharacterAction && ++fromModel >= 3);
            Console.WriteLine("[Example] The player presses Stop");
            cloud.Stop();
            // Waits up to 20 s for this cloud's training session to be gone.
            RunUntil("the session to stop", () => TrainingSessionManager.Instance.GetSessionOnCloud(cloud.CloudIndex) == null, 20);
        }

        /// <summary>The loading scene: the system starts, the title screen installs the trainer where needed, and the player begins.</summary>
        private static void Start()
        {
            // Adding the component starts the system; the wait ends on any of four final states,
            // not only Complete.
            new GameObject("AnimoSystem").AddComponent<AnimoSystem>();
            RunUntil("the system to start", () => AnimoSystem.SystemState is AnimoSystemStates.Complete or AnimoSystemStates.Uninstalled
                or AnimoSystemStates.BadDatabase or AnimoSystemStates.FailedInitialization, 60);
            Console.WriteLine($"[Example] System state: {AnimoSystem.SystemState}");
            var title = LoadingScene.Load();
            // Found with inactive objects included, before the frame that may show the consent
            // panel.
            var consent = title.InstallConsent.GetComponentInChildren<Button>(true);
            RunFrame(Frame);
            // The consent panel being shown is what marks the trainer as needing installation.
            var installing = title.InstallConsent.activeSelf;
            if (installing)
            {
                Console.WriteLine("[Example] The trainer is not installed: the player gives consent on the title screen");
                consent.onClick.Invoke();
                // Ends once the state leaves Installing, whatever it becomes; the check below then
                // requires Complete.
                RunUntil("the trainer to install", () => AnimoSystem.SystemState != AnimoSystemStates.Installing, 120);
            }
            if (AnimoSystem.SystemState != AnimoSystemStates.Complete)
            {
                // Any state but Complete ends the run here, and Main returns 1.
                throw new InvalidOperationException($"The game did not start: {AnimoSystem.SystemState}");
            }
            RunFrame(Frame);
            Console.WriteLine(installing ? $"[Example] The trainer is installed now (install bar {title.InstallationBar.value:P0})"
                : "[Example] The trainer was installed already");
            // The first active of the three, in this order, is clicked; First throws if none is
            // active.
            var button = new[] { title.ContinuegameButton, title.SkipTutorialButton, title.BeginGameButton }.First(b => b.gameObject.activeSelf);
            Console.WriteLine($"[Example] Demo notice shown: {title.DemoDisclaimer.activeSelf}; the player clicks {button.name}");
            button.onClick.Invoke();
            // The click should load the scene named Main, checked by name for up to 10 s.
            RunUntil("the main scene", () => SceneManager.GetActiveScene().name == "Main", 10);
        }

        /// <summary>
        /// True once ModelManager holds a model for the Animo; the turn log calls such moves model,
        /// others random.
        /// </summary>
        private static bool HasModel(int id) => AnimoSystem.ModelManager.GetAgentModel(id) != null;

        private static string Name(int id) => CommonSaveData.GetCharacterName(id);

        /// <summary>Runs frames until <paramref name="turns"/> turns are played, or <paramref name="done"/> holds after a turn, printing each turn.</summary>
        private static void PlayTurns(Level level, int turns, string where, Func<bool> done = null)
        {
            // last starts at the current step count, so only turns played after the call count.
            var (last, played) = (level.StepCount, 0);
            // At most 120 s of wall time, each frame a quarter of level.StepDelay long.
            RunUntil($"{turns} turns on the {where}", () =>
            {
                // An unchanged step count means no new turn; otherwise last takes the new count,
                // and a negative count is treated as no turn.
                if (level.StepCount == last || (last = level.StepCount) < 0)
                {
                    return false;
                }
                Console.WriteLine($"[Example] {where} turn {level.StepCount}: " + string.Join(", ", level.Grid.Characters.Select(c =>
                    $"{Name(c.CharacterId)} {c.ActionTaken} -> {c.Cell}, next {c.NextAction} ({(HasModel(c.CharacterId) ? "model" : "random")}"
                    + (level.Controller.GetCharacterBehaviour(c)?.IsAsleep == true ? ", asleep: training on a cloud)" : ")"))));
                // done is checked before counting; once played reaches turns the wait ends if
                // there is no done, else TimeoutException. E.g. turns 5, no done: it ends on the
                // fifth new turn.
                return done?.Invoke() == true || (++played >= turns && (done == null ? true : throw new TimeoutException($"{turns} turns on the {where} and still waiting")));
            }, 120, level.StepDelay / 4);
        }

        /// <summary>The player's left click on a cell: the camera rig looks down at it and the pointer presses at the screen's middle.</summary>
        private static void Click(Level level, Vec2Int cell)
        {
            // The cell's floor position is the point the camera aims at.
            var target = level.View.CellToWorldGroundPosition(cell, GroundCoordinateTypes.Floor);
            var camera = Camera.main.transform;
            // Ten units above the target, offset slightly in x and z.
            camera.position = target + new Vector3(0.01f, 10, 0.02f);
            // Looking at the target puts it at the screen's middle, where the pointer presses;
            // Vector3.forward as up keeps world +Z at the screen's top.
            camera.rotation = Quaternion.LookRotation(target - camera.position, Vector3.forward);
            var screen = new Vector2(Screen.width / 2f, Screen.height / 2f);
            Mouse.current.position.SetValue(screen);
            // A press and release at one position make a left click, handled in the frame the
            // caller runs next.
            Mouse.current.press.Press();
            Mouse.current.press.Release();
        }

        /// <summary>The player opens a selector of the reward editor and picks its option <paramref name="index"/>.</summary>
        private static void Choose(AnimoButtonElement button, int index)
        {
            // A frame runs after opening and after picking, so each click is handled before the
            // next step reads the pop-up.
            button.Button.onClick.Invoke();
            RunFrame(Frame);
            AnimoUI.Instance.SelectorPopUp.Buttons[index].Button.onClick.Invoke();
            RunFrame(Frame);
        }

        /// <summary>A frame, then the animation events of the frame: a cloud's reset animation ends in its PerformReset.</summary>
        private static void RunFrame(float dt)
        {
            EngineHost.RunFrame(dt);
            // Unity's bool check skips this while _clouds is unset or destroyed; each cloud whose
            // animator has Anim_ShouldReset set is reset in the same frame.
            foreach (var cloud in _clouds ? _clouds.CloudLevels.Where(c => c.Animator.GetBool(c.Anim_ShouldReset)) : Enumerable.Empty<CloudLevel>())
            {
                cloud.PerformReset();
            }
        }

        /// <summary>Runs frames of <paramref name="dt"/> until <paramref name="done"/> holds, for at most <paramref name="seconds"/> of wall time.</summary>
        private static void RunUntil(string what, Func<bool> done, double seconds, float dt = Frame)
        {
            // The limit is wall time, not game time, so slow frames use it up sooner.
            var clock = Stopwatch.StartNew();
            // done is tested before the first frame, so an already true condition runs no frame.
            while (!done())
            {
                if (clock.Elapsed.TotalSeconds > seconds)
                {
                    throw new TimeoutException($"Waited {seconds} s for {what}.");
                }
                RunFrame(dt);
                // Yields the thread for at least a millisecond between frames.
                Thread.Sleep(1);
            }
        }
    }
}
