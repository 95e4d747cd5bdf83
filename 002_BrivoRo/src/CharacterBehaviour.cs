/*
 * Drives a grid character's Unity-side behaviour around each simulation step. BeforeStep may
 * replace the character's next action with an idle turn for a special wait, a reset, a quest
 * waiting for a partner, sleep, husk mode or a forward move into air, and then steps the learning
 * agent unless the character is autonimo. AfterStep advances the animation and, on training cloud
 * levels, emits reward particles. Defeat takes three steps: Defeat sets a flag, the next
 * BeforeStep starts a timer, and Update finishes it once DefeatAnimDuration has passed. Quest
 * callbacks leave a one-shot wait that the next step uses.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Learning.Sensors.Grid;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.QuestMarker;
using UnityEngine;
using UnityEngine.Serialization;
using Vector3 = UnityEngine.Vector3;

public class CharacterBehaviour : ActorBehaviour
{
    /// <summary>
    /// When true, CheckActionOverrides turns a forward move into a cell whose ground is Air into an
    /// idle turn. The attribute lets values saved under the older field name still load.
    /// </summary>
    [FormerlySerializedAs("ThoughtBubble")] 
    public bool WillOverrideActionToPreventDeath;
    /// <summary>
    /// Set when a pending defeat starts. While it is true, every step's action is forced to an idle
    /// turn, and nothing in this class clears it.
    /// </summary>
    public bool IsInHuskMode = false;

    public bool CanBeUnlocked = false;
    
    public CharacterAnimation Animation;
    public RewardParticleHandler ParticleHandler;

    // We store a link to the quest that holds us because character behaviour writes
    // FSM actions and character object reads them.
    public (QuestBehaviour quest, int markerIndex)? CurrentQuest;

    /// <summary>
    /// One-shot wait set by the quest callbacks. The next CheckActionOverrides copies it into
    /// LastSpecialWait and clears it, so it affects exactly one step.
    /// </summary>
    private SpecialWaits? _nextSpecialWait;
    public SpecialWaits? LastSpecialWait;
        
    /// <summary>
    /// Time.time at which the defeat started. A non-null value is what IsInDefeat reports, and
    /// UpdateDefeat clears it.
    /// </summary>
    private float? _defeatTime;
    /// <summary>
    /// Seconds, because UpdateDefeat compares it against Time.time.
    /// </summary>
    public float DefeatAnimDuration = 2.83f;
    public bool PendingDefeat = false;
    public bool DestroyOnDefeat = false;


    public override Type SimulationType => typeof(CharacterObject);
    public override Transform ItemAnchor => Animation.ItemAnchor;
    public override bool ReadyToSwapHeldItem => Animation.CanDrop;

    /// <summary>
    /// The cast throws if GridObject is not a CharacterObject.
    /// </summary>
    public CharacterObject Character => (CharacterObject)GridObject;
    public AgentData AgentData => AnimoAgent?.AgentData;
    public Training.AnimoAgent AnimoAgent { get; private set; }
    public override ActorAnimation ActorAnimation => Animation;
    public bool IsHelpless => Character.IsInDeepWater;

    /// <summary>
    /// False for autonimo characters. If this behaviour's level has a type, that type must be
    /// QuestIsland or MainIsland. Finally it is false only when the active level is a training
    /// cloud.
    /// </summary>
    public bool CanFallAsleep
    {
        get
        {
            if (IsAutonimo) return false;
            var levelType = Level?.LevelType;
            if (levelType.HasValue && levelType is not (LevelTypes.QuestIsland or LevelTypes.MainIsland)) return false;
            var activeLevel = LevelManager.Instance.Level;
            return activeLevel == null || activeLevel.LevelType != LevelTypes.TrainingCloud;
        }
    }
    public bool IsAsleep
    {
        get
        {
            // Sleep also needs the level manager to report a non-null second element in this
            // character's agent location.
            return CanFallAsleep && LevelManager.Instance.GetAgentLocation(Character.CharacterId).Item2 != null;
        }
    }
    /// <summary>
    /// A null Character counts as not autonimo.
    /// </summary>
    public bool IsAutonimo => Character?.ForceHeuristicBehaviour ?? false;
    public override Transform DragAnchor => Animation.transform;
    public bool IsInDefeat => _defeatTime.HasValue;
    public bool IsEligibleForQuest => !IsAsleep && !IsAutonimo && !IsInDefeat;
    /// <summary>
    /// Stays -1 until the first AfterStep has run.
    /// </summary>
    public int LastStepFrame { get; private set; } = -1;
    
    /// <summary>
    /// The pending defeat becomes husk mode before CheckActionOverrides runs, so the character
    /// already idles on this step. Autonimo characters return early because OnAddedToLevel never
    /// creates an agent for them.
    /// </summary>
    public override void BeforeStep()
    {
        base.BeforeStep();

        if (PendingDefeat)
        {
            PendingDefeat = false;
            IsInHuskMode = true;
            _defeatTime = Time.time;
        }

        CheckActionOverrides();

        if (IsAutonimo)
            return;
            
        AnimoAgent.BeforeStep();
    }

    /// <summary>
    /// Example: a defeat starting at Time.time 10 with a duration of 2.83 waits until 12.83. After
    /// that it destroys the character if asked to and clears the timer. Husk mode stays on.
    /// </summary>
    private void UpdateDefeat()
    {
        if(_defeatTime == null)
            return;
        
        if(_defeatTime + DefeatAnimDuration > Time.time)
            return;

        if(DestroyOnDefeat) Character.DestroyImmediate();
        _defeatTime = null;
    }

    /// <summary>
    /// Particles are emitted only when an agent exists and the level is a training cloud. For each
    /// non-null reward, one particle is emitted per execution counted this step, and the reward's
    /// list index is passed as the particle's reward index.
    /// </summary>
    public override void AfterStep()
    {
        base.AfterStep();

        LastStepFrame = Time.frameCount;
        
        Animation.AfterStep(this);

        // Roll out rewards
        if (AnimoAgent == null)
            return;
        if(Level == null || Level.LevelType != LevelTypes.TrainingCloud)
            return;

        for(var i = 0; i < AnimoAgent.RewardEvaluator.Rewards.Count; i++)
        {
            var reward = AnimoAgent.RewardEvaluator.Rewards[i];
            if(reward == null) continue;
            
            var count = AnimoAgent.RewardEvaluator.GetExecutionCount(i);
            for (int j = 0; j < count; j++)
                ParticleHandler.Emit(reward.RewardAmount, i);
        }
    }
    
    
    /// <summary>
    /// This only raises the flag, which BeforeStep picks up. A non-autonimo character logs an error
    /// but is still marked for defeat.
    /// </summary>
    public void Defeat()
    {
        if(!IsAutonimo)
            Debug.LogError("Defeated non-autonimo");

        PendingDefeat = true;
    }

    /// <summary>
    /// When a user places a quest-eligible character, the quest marker in its cell is looked up,
    /// and that marker's returned quest and index become CurrentQuest. The agent is created at most
    /// once and reused on later adds. Its evaluator is subscribed to this level's simulation
    /// runner, which OnRemovedFromLevel reverses.
    /// </summary>
    public override void OnAddedToLevel(bool isUserSource)
    {
        base.OnAddedToLevel(isUserSource);
        gameObject.SetActive(true);

        if (isUserSource && IsEligibleForQuest)
        {
            var questMarker = Grid.GetObjectAt<QuestMarkerObject>(GridObject.Cell);
            if (Level.Controller.GetItemBehaviour(questMarker, false) is QuestMarkerBehaviour questMarkerBehaviour)
                CurrentQuest = questMarkerBehaviour.OnCharacterPlaced(this);
        }

        if (IsAutonimo) return;
        AnimoAgent ??= new Training.AnimoAgent(Character);
            
        AnimoAgent.SubscribeEvaluatorToSimulationRunner(Level.SimulationRunner);
    }
    
    /// <summary>
    /// Unsubscribes from the runner of the level passed in, which mirrors OnAddedToLevel. Then it
    /// tells any held quest about the pickup and drops the link.
    /// </summary>
    public override void OnRemovedFromLevel(Level level, bool isUserSource)
    {
        base.OnRemovedFromLevel(level, isUserSource);
        if (!IsAutonimo)
        {
            AnimoAgent.UnsubscribeEvaluatorFromSimulationRunner(level.SimulationRunner);
        }
            
        if (CurrentQuest != null)
        {
            CurrentQuest.Value.quest.OnAnimoPickup(this, isUserSource);
            CurrentQuest = null;
        }
    }
    
    public override void OnPickedUp(Transform pickupTransform)
    {
        base.OnPickedUp(pickupTransform);
        // A stunned character is unstunned as soon as it is picked up.
        if (Character.IsStunned)
        {
            Character.UnstunImmediate();
        }
    }

    public override void OnDroppedOff()
    {
        base.OnDroppedOff();
        // Leaves the animation's offset state-machine behaviour when the character is set down.
        Animation.ExitSMB(Animation.OffsetSMB);
    }

    /// <summary>
    /// Selection has no effect on characters.
    /// </summary>
    public override void SetIsSelected(bool isSelected) { }

    /// <summary>
    /// The checks run in priority order and the first match sets IdleTurn. During a cinematic, an
    /// awake, non-husk, non-autonimo character gets a CinematicWait, which lasts for this one step
    /// because it is consumed below.
    /// </summary>
    public void CheckActionOverrides()
    {
        if (!IsAutonimo && !IsAsleep && !IsInHuskMode && Cinematic.IsInCinematic)
            _nextSpecialWait = SpecialWaits.CinematicWait;

        LastSpecialWait = _nextSpecialWait;
        _nextSpecialWait = null;

        if (LastSpecialWait != null)
            Character.NextAction = CharacterObject.Actions.IdleTurn;
        else if (CommonSaveData.IsCharacterResetting(Character.CharacterId))
            Character.NextAction = CharacterObject.Actions.IdleTurn;
        else if (CurrentQuest != null && CurrentQuest.Value.quest.State == QuestStates.WaitingForPartner)
            Character.NextAction = CharacterObject.Actions.IdleTurn;
        else if (IsAsleep)
            Character.NextAction = CharacterObject.Actions.IdleTurn;
        else if (IsInHuskMode)
            Character.NextAction = CharacterObject.Actions.IdleTurn;
        else if (WillOverrideActionToPreventDeath && Character.NextAction is CharacterObject.Actions.MoveForward or CharacterObject.Actions.Up)
        {
            // Only forward moves (MoveForward, and the agent's Up) are checked: one cell ahead with an
            // Air ground material is treated as a fall and replaced by an idle turn.
            var potentialCell = Character.Cell + Character.Transform.Forward;
            bool isFacingVoid = Grid.GetGroundMaterialAt(potentialCell) == GroundMaterials.Air;
            if (isFacingVoid)
                Character.NextAction = CharacterObject.Actions.IdleTurn;
        }
    }
    
    /// <summary>
    /// UpdateDefeat runs every frame, regardless of the step rate. Perception is drawn only in the
    /// level editor, for the selected awake character that has an agent, and not while the editor
    /// is unlocking.
    /// </summary>
    protected override void Update()
    {
        base.Update();
        
        UpdateDefeat();
        AnimoAgent?.Update();

        if(Level == null || AnimoAgent == null)
            return;

        var editor = LevelEditor.Instance;
        if (editor == null)
            return;
        var selected = editor.GridSelection.CurrentBehaviour as CharacterBehaviour;

        if (selected != this || IsAsleep || editor.IsUnlockingAnimo)
            return;
        
        VisualizePerception();
    }

    /// <summary>
    /// Marks world points for the compass and attention objects, then for every grid sensor's
    /// footprint. A flattened sensor is unwrapped to its inner grid sensor, and any other sensor
    /// type is skipped.
    /// </summary>
    private void VisualizePerception()
    {
        List<GridObject> objs = Character.GetOrGenerateSensorData().PerceivedCompassObjects;
        
        for(var i = 0; i < objs.Count; i++)
        {
            var obj = objs[i];
            Vector3 point = Level.View.GridToWorldPosition(obj.Position);
            GlobalVisionShader.SetPoint(point);
        }
        
        objs = Character.GetOrGenerateSensorData().PerceivedAttentionObjects;
        
        for(var i = 0; i < objs.Count; i++)
        {
            var obj = objs[i];
            Vector3 point = Level.View.GridToWorldPosition(obj.Position);
            GlobalVisionShader.SetPoint(point);
        }
        
        foreach (var sensor in AnimoAgent.Sensors)
        {
            GridSensor gridSensor;
            if (sensor is GridSensor regularGridSensor)
            {
                gridSensor = regularGridSensor;
            }
            else if (sensor is FlattenedGridSensor flattenedGridSensor)
            {
                gridSensor = flattenedGridSensor.GridSensor;
            }
            else
            {
                continue;
            }
                
            VisualizeGridSensor(gridSensor);
        }
    }

    private void VisualizeGridSensor(GridSensor gridSensor)
    {
        // Integer halving centres the grid on the character. A length of 5 gives offsets -2 to 2,
        // and a length of 4 gives -2 to 1.
        Vec3Int offset = new Vec3Int(gridSensor.SensorSpec.GridShape.XLength / 2, 0, gridSensor.SensorSpec.GridShape.ZLength / 2);
        
        for (int x = 0; x < gridSensor.SensorSpec.GridShape.XLength; x++)
        {
            for (int z = 0; z < gridSensor.SensorSpec.GridShape.ZLength; z++)
            {
                var offsetPosition = new Vec2Int(x - offset.X, z - offset.Z);
                // Passing each cell through the character's transform makes the drawn footprint
                // turn with the character's facing.
                Vec2Int absolute = Character.Transform.GetAbsolutePosition(offsetPosition.X0Z).XZ;
                
                Vector3 point = Level.View.GridToWorldPosition(absolute.X0Z);
                
                GlobalVisionShader.SetPoint(point);
            }
        }
    }

    /// <summary>
    /// Starting a quest only queues a wait and keeps CurrentQuest. Failing or completing a quest
    /// also drops it.
    /// </summary>
    public void OnQuestStart() => _nextSpecialWait = SpecialWaits.QuestStart;
    public void OnQuestFail()
    {
        _nextSpecialWait = SpecialWaits.QuestFailed;
        CurrentQuest = null;
            
    }

    public void OnQuestComplete()
    {
        _nextSpecialWait = SpecialWaits.QuestComplete;
        CurrentQuest = null;
    }

    public void RemoveFromQuest()
    {
        CurrentQuest = null;
    }

    /// <summary>
    /// The new animation is initialized with this behaviour so its grid is set up.
    /// </summary>
    public void SetAnimation(CharacterAnimation animation)
    {
        Animation = animation;
        animation.InitializeGrid(this);
    }
}
