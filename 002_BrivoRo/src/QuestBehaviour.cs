using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Tools;
using BrivoRo.Animo.Unity;
using UnityEngine;

/// <summary>
/// Base for one quest on an island: keeps one character slot per quest marker, moves State between
/// Locked, Active, WaitingForPartner and InProgress, and records Result as Failed, Reset or
/// Complete.
/// </summary>
public abstract class QuestBehaviour : MonoBehaviour
{
    public QuestAsset QuestAsset { get; set; } = null;
    public List<QuestMarkerBehaviour> Markers = new();
    public Level Level = null;
    public List<CharacterBehaviour> Characters = new();
    public IslandController IslandController;
    public IslandAsset Island => IslandController.IslandAsset;
    public string QuestId => QuestAsset.QuestId;
    public QuestOptions Options => QuestAsset.Options;

    private bool _eligibleForReset;

    public bool FailedQuietly;
    public QuestResults Result;

    public float Progress => State == QuestStates.InProgress ? CalculateProgress() : 0;
    
    public QuestStates State;

    protected abstract float CalculateProgress();

    public int MarkerCount => QuestAsset.QuestMarkers.List.Count;

    public int? NeedsIslandResetFrame;

    protected BrivoRo.Animo.VoxelGrid Grid => Level.Grid;

    public void Initialize(IslandController islandController, Level level)
    {
        _eligibleForReset = false;
        Characters.Clear();
        // Characters is indexed by marker position, so it is sized to the marker count with empty
        // slots rather than left empty.
        Characters.SetSize(QuestAsset.QuestMarkers.List.Count);
        Markers.Clear();
        QuestAsset.QuestMarkers.GetBehaviours(level, Markers);

        // A marker already owned by another quest is left with that quest; only unowned markers or
        // markers already ours are claimed.
        foreach (var marker in Markers) {
            if (marker == null) {
                Debug.LogWarning("Unset Marker on Quest", QuestAsset);
            } else if (marker.QuestBehaviour != null && marker.QuestBehaviour != this) {
                Debug.LogError("QuestMarker assigned to 2 quests at a time", QuestAsset);
            } else {
                marker.QuestBehaviour = this;
            }
        }

        Level = level;
        IslandController = islandController;
        OnInitialize();
    }

    public abstract void OnReset();

    public abstract bool RequiresQuestReset();

    public virtual void Update()
    {
        // Both lists are resized every frame so index i always matches QuestMarkers.List[i], even
        // if the marker list changed after Initialize.
        Characters.SetSize(MarkerCount);
        Markers.SetSize(MarkerCount);

        for (var i = 0; i < MarkerCount; i++) {
            var marker = Markers[i];
            var markerId = QuestAsset.QuestMarkers.List[i].InstanceId;
            // Markers whose behaviour is missing or was destroyed (markers put back are new objects)
            // are looked up again each frame until found.
            if (marker == null) {
                marker = Level.Controller.GetObjectBehaviour(markerId, false) as QuestMarkerBehaviour;
                if (marker != null) {
                    var otherQuest = marker.QuestBehaviour;
                    if (otherQuest != null && otherQuest != this) {
                        Debug.LogError("QuestMarker assigned to 2 quests at a time");
                    } else {
                        marker.QuestBehaviour = this;
                        Markers[i] = marker;
                    }
                }
            }
        }

        // A quest stays locked during the island's discovery phase even when its unlock condition
        // is met.
        var isUnlocked = Options.UnlockCondition.IsMet(QuestAsset.QuestId) && !IslandController.IsInDiscoveryPhase;
        if (!isUnlocked) {
            State = QuestStates.Locked;
        } else if (State == QuestStates.Locked) {
            State = QuestStates.Active;
        }

        if (State == QuestStates.InProgress) {
            var shouldReset = RequiresQuestReset();
            // A sleeping character on any marker ends the attempt the same way a required reset
            // does.
            shouldReset |= Characters.Exists(it => it != null && it.IsAsleep);

            if (shouldReset) {
                FailQuest(true);
            }
        }

        if (CheatCodes.CompleteQuest && State == QuestStates.InProgress) {
            Complete();
        }
    }

    public void FailQuest(bool quietly)
    {
        // Guard against failing twice, so OnQuestFail and the characters' fail callbacks run once
        // per attempt until a restart sets Result to Reset.
        if (Result == QuestResults.Failed) return;

        OnQuestFail();

        foreach (var character in Characters) {
            if (character != null) {
                character.OnQuestFail();
            }
        }

        // Slots are emptied and resized back to the marker count, so every marker must be filled
        // again before the next attempt.
        Characters.Clear();
        Characters.SetSize(MarkerCount);

        FailedQuietly = quietly;
        Result = QuestResults.Failed;
        State = QuestStates.Active;
    }

    public void Unlock()
    {
        if (Options.UnlockCondition.ManuallyLocked) {
            Options.UnlockCondition.ClearManualLock(QuestAsset.QuestId);
        }
        
        Analytics.QuestUnlocked(QuestId);
    }

    public void Complete(CharacterBehaviour responsibleChar=null)
    {
        foreach (var character in Characters) {
            if (character != null) {
                character.OnQuestComplete();
            }
        }
        
        // Falls back to the character on marker 0; this must be read before Characters is cleared
        // below.
        var firstChar = responsibleChar != null ? responsibleChar : Characters[0];
        
        Result = QuestResults.Complete;
        Analytics.QuestCompleted(QuestId);
        // Saved before the clear so the characters that completed the quest are stored with it.
        CommonSaveData.SetQuestCompleted(QuestId, Characters, true);
        CommonSaveData.SetCosmeticUnlocked(Options.UnlockedCosmetic.CosmeticId, true);
        Characters.Clear();
        State = QuestStates.Active;

        if (firstChar != null) LevelEditor.Instance?.CameraController.Focus(firstChar);

        if (Options.CompletionDialogue && DialogueManager.Instance)
            DialogueManager.Instance.TriggerDialogue(Options.CompletionDialogue);

        OnComplete();
    }

    public void OnAnimoPickup(CharacterBehaviour charBehaviour, bool isUserSource)
    {
        // While waiting for a partner, picking up a placed character only frees its slot; nothing
        // is failed.
        if (State == QuestStates.WaitingForPartner) {
            for (var i = 0; i < Characters.Count; i++) {
                if (Characters[i] == charBehaviour)
                    Characters[i] = null;
            }
            charBehaviour.RemoveFromQuest();
        }

        if (State != QuestStates.InProgress)
            return;

        // A pickup not made by the user fails quietly; a user pickup fails visibly.
        FailQuest(!isUserSource);
    }

    void RestartQuest()
    {
        // The island is rebuilt only after at least one step has run since Initialize, and
        // Initialize clears that flag again.
        if (QuestAsset.ResetIslandOnRestart && _eligibleForReset) RestartIsland();
        Result = QuestResults.Reset;
        NeedsIslandResetFrame = null;
        
        OnReset();
        
        // Checked after OnReset because OnReset places the quest objects; if they still cannot be
        // placed, the attempt fails at once.
        if (RequiresQuestReset()) {
            // Frame stamp that QuestBubble compares against to fire its reset trigger once per
            // failure.
            NeedsIslandResetFrame = Time.frameCount; //break down when the failure animation is over
            Debug.LogWarning("Could not start quest as character is blocking placement of an item required for quest");
            FailQuest(true);
        } else {
            // Read before incrementing so the first attempt plays the attempt dialogue and later
            // ones the reattempt dialogue.
            var wasNeverAttempted = CommonSaveData.GetQuestAttempts(QuestId) == 0;
            CommonSaveData.IncrementQuestAttempts(QuestId, 1);
            foreach(var character in Characters) {
                if (character != null)
                    character.OnQuestStart();
            }
            State = QuestStates.InProgress;

            if (wasNeverAttempted && Options.OnAttemptDialogue)
                DialogueManager.Instance.TriggerDialogue(Options.OnAttemptDialogue, true);
            else if (!wasNeverAttempted && Options.OnReattemptDialogue)
                DialogueManager.Instance.TriggerDialogue(Options.OnReattemptDialogue);
        }
    }
    
    void RestartIsland()
    {
        // Character ids are collected before Characters is cleared, since Initialize replaces the
        // marker and character lists.
        using var pooledList = PooledList<int>.Acquire(out var characterIds);

        foreach (var character in Characters) {
            if (character != null)
                characterIds.Add(character.Character.CharacterId);
        }

        Characters.Clear();

        var copy = Island.OriginalGrid.Copy();
       
        using var copiedCharacters = copy.Characters.GetPooledCopy();
        foreach (var copiedSourceChar in copiedCharacters.List){
            if (!CommonSaveData.IsCharacterUnlocked(copiedSourceChar.CharacterId)) continue; 
            // Unlocked characters from the original grid are removed so the player's own
            // characters can be placed back on the markers; locked ones and those with forced
            // heuristic behaviour stay.
            if (copiedSourceChar.ForceHeuristicBehaviour) continue;
            
            copiedSourceChar.DestroyImmediate();
        }

        Level.SetGrid(copy);
        this.Initialize(IslandController, Level);

        // Characters are put back on markers in the order their ids were collected, stopping when
        // slots run out.
        for(var i=0; i < characterIds.Count; i++) {
            if (i >= characterIds.Count || i >= Characters.Count) break;
            var characterId = characterIds[i];
            var marker = Markers[i];
            Level.Controller.TryAddCharacterToGridAndLevel(characterId, marker.GridObject.Transform);
        }
    }

    /// <summary>
    /// Called when a character enters this quest. Restarts the quest if all characters are present.
    /// </summary>
    /// <returns>The index of the marker</returns>
    public int AddCharacter(QuestMarkerBehaviour questMarker, CharacterBehaviour character)
    {
        // The marker's position in the quest's marker list gives the character slot.
        var markerIndex = QuestAsset.QuestMarkers.IndexOf(questMarker.GridObject.InstanceId);
        Characters[markerIndex] = character;

        // The quest starts only once every marker has a character; until then it waits for a
        // partner.
        if (Characters.TrueForAll(it => it != null))
            RestartQuest();
        else
            State = QuestStates.WaitingForPartner;
        return markerIndex;
    }
    
    public void AfterStep()
    {
        // Marks that the level has stepped, which RestartQuest requires before it rebuilds the
        // island.
        _eligibleForReset = true;
        OnAfterStep();
    }

    public void BeforeStep()
    {
        OnBeforeStep();
    }

    public virtual void OnBeforeStep()
    {
    }

    public virtual void OnAfterStep()
    {
    }

    /// <summary>
    /// Called when any animo that has interacted with the quest leaves the quest (fail quietly)
    /// </summary>
    public virtual void OnQuestFail()
    {
    }

    /// <summary>
    /// Called when the quest is complete
    /// </summary>
    public virtual void OnComplete()
    {
    }

    /// <summary>
    /// Called when (/if) the quest is assigned to an island/
    /// </summary>
    public virtual void OnInitialize()
    {
    }

    /// <returns>The animo behaviour that belongs to the marker at the specified index if there is one. Else null.</returns>
    public CharacterBehaviour GetCharacterAtMarkerIndex(int markerIndex) => Characters.TryGetClass(markerIndex);

    /// <returns>The QuestMarkerBehaviour that is at the specified index if there is one. Else null.</returns>
    public QuestMarkerBehaviour GetMarkerBehaviour(int markerIndex) => Markers.TryGetClass(markerIndex);

    /// <summary>
    /// This method is used on restart when placing back a character/snowball quest placeholder.
    /// If any object on the same cell is not compatible with the placing of the character/snowball quest placeholder, we will kill it.
    /// Special exception for Autonimo, as placing Autonimo can kill surrounding grass -> Autonimo can overlap op top of them.
    /// </summary>
    /// <param name="gridObject">The quest character/snowball placholder we have or will place.</param>
    /// <param name="cell">The position at which we have/will place it.></param>
    /// <returns>True when the object can be placed at the cell, false when a character blocks it</returns>
    protected bool TryFixOverlaps(GridObject gridObject, Vec2Int cell){
        if (Grid.CanPlace(gridObject, cell))
            return true;
        
        // A character on the cell blocks placement unless this object may overlap an Autonimo.
        if (Grid.GetObjectAt<CharacterObject>(cell) is not null  && !Grid.CanOverlap(gridObject.TypeId, TypeIds.Autonimo))
            return false;
        
        // Iterates a copy because destroying objects changes the cell's object list.
        using var objectsAtCellCopy = Grid.GetObjectsAt(cell).GetPooledCopy();
        foreach (var objectAtCell in objectsAtCellCopy.List){
            if (!Grid.CanOverlap(objectAtCell.TypeId, gridObject.TypeId))
                objectAtCell.DestroyImmediate();
        }
        
        return true;
    }
}
