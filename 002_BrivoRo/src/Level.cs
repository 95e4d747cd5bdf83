/*
 * Runs a timed step loop. Update adds frame time, and once StepDelay has elapsed while playing it
 * raises StepCount and runs one step. Each step notifies the observer, lets the controller
 * prepare, runs the grid simulation, chooses every character's next action, then lets controller
 * and observer finish. SetGrid swaps in a new grid, rebuilds the scene objects and resets the
 * counter so the observer sees a fresh level.
 */
using UnityEngine;

using BrivoRo.Animo;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Tools;
using Debug = UnityEngine.Debug;

public class Level : MonoBehaviour
{
    [Header("Level Components")]
    public GridView View = null;
    public LevelController Controller = null;
    public LevelObserver LevelObserver;
    
    public float StepDelay = 1f;
    /// <summary>
    /// -1 means no step has run yet; Update raises it before each TakeStep, so the first step sees
    /// 0.
    /// </summary>
    public int StepCount = -1;

    [Header("State")]
    [ReadOnly]
    [SerializeField] private float StepTimer;
    public bool IsPlaying { get; private set; }

    /// <summary>
    /// Fraction of the current delay already waited, e.g. StepDelay 2 and StepTimer 0.5 give 0.25;
    /// while paused the timer is held at StepDelay, so this reads 1.
    /// </summary>
    public float TurnProgress => StepTimer / StepDelay;

    /// <summary>
    /// A flat grid is used until SetGrid replaces it.
    /// </summary>
    public BrivoRo.Animo.VoxelGrid Grid { get; private set; } 
        = BrivoRo.Animo.VoxelGrid.CreateFlat((5, 5), 2);

    public BrivoRo.Animo.SimulationRunner SimulationRunner => Grid.SimulationRunner;

    public bool IsOpen => this.gameObject.activeSelf;

    public PrefabLibrary PrefabLibrary => PrefabLibrary.Instance;

    public LevelTypes LevelType => LevelObserver.LevelType;

    public void Open(bool doTransition = true)
    {
        if (IsOpen)
            return;

        // With doTransition false the object stays inactive, so IsOpen stays false.
        if (doTransition)
            this.gameObject.SetActive(true);
    }

    public void Close(bool doTransition = true)
    {
        if (!IsOpen)
            return;

        if (doTransition)
            this.gameObject.SetActive(false);
    }

    public void SetGrid(BrivoRo.Animo.VoxelGrid grid)
    {
        // If the grid is the same, skip this function
        if (Grid == grid)
            return;
        
        Grid = grid;
        // Old behaviours are destroyed first so SynchronizeObjects below spawns fresh ones for
        // every object of the new grid.
        Controller.ClearObjects();
        
        // Clear all characters that are not part of the simulation
        using PooledList<BrivoRo.Animo.Objects.Character.CharacterObject> pooledCharactersToDelete = PooledList<BrivoRo.Animo.Objects.Character.CharacterObject>.Acquire();
        {
            // Off-grid characters are gathered first and destroyed in a second loop, so
            // grid.Characters is never changed while it is being enumerated.
            foreach (var character in grid.Characters)
            {
                if (!character.IsOnGrid)
                {
                    pooledCharactersToDelete.List.Add(character);
                }
            }

            foreach (var character in pooledCharactersToDelete.List)
            {
                character.DestroyImmediate();
            }

            // The next Step will call "BeforeStep", transitioning -1 to 0.
            StepCount = -1;

            Controller.SynchronizeObjects();
            LevelObserver.OnReset(this);
        }
    }

    public void Play()
    {
        if (IsPlaying) return;
        IsPlaying = true;
        // Resetting the timer makes the first step come a full StepDelay after Play.
        StepTimer = 0f;
    }

    public void Pause()
    {
        if (!IsPlaying) return;
        IsPlaying = false;
    }

    void EvaluateNetworks()
    {
        // It should eventually get ready
        var agentModelManager = AnimoSystem.ModelManager;
        // Without a model manager the whole pass is skipped and characters keep their previous
        // NextAction.
        if (agentModelManager == null)
        {
            Debug.Log("Waiting For Model Manager to initialize");
            return;
        }

        // For each character..
        foreach (var characterBehaviour in Controller.Characters)
        {
            if (characterBehaviour.Character.ForceHeuristicBehaviour)
                continue;
            var agent = characterBehaviour.AnimoAgent;
            var modelRunner = agentModelManager.GetAgentModel(agent?.Character.CharacterId);
            // With no agent or no model for its id, the character gets an action from Pick over
            // all Actions values.
            if (modelRunner == null || agent == null)
            {
                characterBehaviour.Character.NextAction = EnumUtils<CharacterObject.Actions>.Values.Pick();
            }
            else
            {
                modelRunner.Decide(agent);
                characterBehaviour.Character.NextAction = agent.CharacterAction;
            }
        }
    }

    void Update()
    {
        StepTimer += Time.deltaTime;

        if (StepTimer >= StepDelay)
        {
            if (!IsPlaying) {
                // Holding the timer at StepDelay keeps it from growing without bound while paused.
                StepTimer = StepDelay; // Don't overflow
            }
            else {
                // Subtracting keeps the remainder: StepDelay 1 and StepTimer 1.3 leave 0.3 toward
                // the next step. At most one step runs per frame, however large the timer.
                StepTimer -= StepDelay;
                StepCount++;
                TakeStep();
            }
        }

        GlobalVisionShader.SetBounds(View.CellToWorldPosition(Vec2Int.Zero));
    }

    private void TakeStep()
    {
        LevelObserver.BeforeStep(this);
        if (Controller)
            Controller.BeforeStep();
        // Actions are chosen after the simulation runs, so the simulation uses the NextAction
        // values set at the end of the previous step.
        SimulationRunner.Simulate();
        EvaluateNetworks();
        Controller.AfterStep();
        LevelObserver.AfterStep(this);
    }


} // Level
