/*
 * Runs one island while the player is on it. Initialize activates the island and uses session and
 * save data to decide whether the intro animation and the discovery phase apply. It then either
 * places unlocked characters on the main island, or builds quest behaviours for a quest island and
 * hands them to a QuestIslandController. On quest islands, Update sets animator flags, applies
 * husk states to locked characters, mirrors quest completion, and runs discovery, which highlights
 * items whose key unlocks are still locked and now and then points the camera at one with a hint
 * dialogue. EnableInteraction ends the intro; BeforeStep and AfterStep forward simulation steps;
 * OnExiting fails every quest and hides the island.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Tools;
using BrivoRo.Animo.Unity;
using UnityEngine;

public class IslandController : MonoBehaviour
{
    /// <summary>
    /// True while the island has no visit record in the save; UpdateDiscovery clears it once no key
    /// item is left to highlight.
    /// </summary>
    public bool IsInDiscoveryPhase;
    public QuestIslandController QuestController;
    public TextMeshProUGUI IslandNameText;
    
    public List<QuestBehaviour> QuestBehaviours = new List<QuestBehaviour>();
    
    public List<QuestAnimationParameter> CompletionAnimationParameters = new();
    [Serializable]
    public class QuestAnimationParameter
    {
        [ReadOnly] public QuestBehaviour QuestPrefab;
        [AnimatorParameter] public int Bool;
    }
    
    public Animator Animator;
    [AnimatorParameter] public int Anim_IsFirstTime;
    [AnimatorParameter] public int Anim_IsInDiscoveryMode;

    /// <summary>
    /// Set on a first visit and cleared only by EnableInteraction; while it is true, discovery does
    /// not advance and the discovery graphics stay hidden.
    /// </summary>
    public bool IsDoingIntroAnim;
    public Level Level;
    public IslandAsset IslandAsset { get; set; }
    /// <summary>
    /// Discovery graphics show only during the discovery phase, after the intro animation, and
    /// while the island's intro dialogue is not the current dialogue.
    /// </summary>
    public bool ShowDiscoveryGraphics => IsInDiscoveryPhase && !IsDoingIntroAnim && DialogueManager.Instance.CurrentDialogue != IslandAsset.IntroDialogue;
    
    /// <summary>
    /// Static, so every island controller shares it; it records, by save id, which islands were
    /// entered during this run of the application.
    /// </summary>
    public static HashSet<string> VisitedIslandSet = new HashSet<string>();
    /// <summary>
    /// Objects currently marked for the player during discovery, at most one per locked key item
    /// id; the list is kept between frames so a highlight stays on the same object.
    /// </summary>
    public List<GridObjectBehaviour> HighlightedItems = new List<GridObjectBehaviour>();

    /// <summary>
    /// Seconds since the last hint or unlock. It is nullable, and += leaves a null value null,
    /// which is why Initialize sets it to zero.
    /// </summary>
    public float? DiscoveryTimer = 0;

    public void Initialize(Level level, IslandAsset islandAsset)
    {
        gameObject.SetActive(true);
        IslandAsset = islandAsset;
        // In the editor the short-circuit skips the set, so an editor session never counts as a
        // first visit and never records one; elsewhere Add returns true only the first time this
        // save id is seen.
        var firstTimeVisit = !Application.isEditor && VisitedIslandSet.Add(islandAsset.SaveId);
        var loadedSave = CommonSaveData.HasVisitedIsland(islandAsset.SaveId);
        // The intro plays when this is the first visit this session or when the save has no visit
        // record.
        IsDoingIntroAnim = firstTimeVisit || !loadedSave;
        Animator.TrySetBool(Anim_IsFirstTime, IsDoingIntroAnim);
        IsInDiscoveryPhase = !loadedSave;
        DiscoveryTimer = 0;

        // Level must be assigned before SpawnMainIslandCharacters, which reads the grid through
        // this field.
        Level = level;
        if(IslandNameText )IslandNameText.text = islandAsset.DisplayName;
        // A true result means characters ran out of cells, and Initialize then returns before the
        // quest-island setup.
        if (IslandAsset == PrefabLibrary.Instance.MainIsland)
            if (SpawnMainIslandCharacters(level))
                return;

        if (islandAsset.IslandType == IslandTypes.QuestIsland)
        {
            // Prefers the serialized reference, then a component already on this GameObject, and
            // adds a new component only if neither exists.
            if(QuestController == null)
                QuestController = GetComponent<QuestIslandController>();
            
            if(QuestController == null)
                QuestController = gameObject.AddComponent<QuestIslandController>();
            
            QuestBehaviours = PopulateQuestBehaviours(islandAsset.QuestAssets);
            QuestController.Initialize(this, QuestBehaviours);
        }

    }
    
    /// <summary>
    /// Sorts every cell where a character can be placed into three pools: clear land, land holding
    /// an object, and water. It shuffles each pool, then goes through every unlocked character. An
    /// existing character is turned to face the grid centre; a new one is placed on the next cell
    /// of the first non-empty pool in that order. Returns true as soon as a character needs a cell
    /// and all pools are empty, so the characters after it are not placed; returns false otherwise.
    /// </summary>
    private bool SpawnMainIslandCharacters(Level level)
    {
        using (PooledList<Vec2Int>.Acquire(out var spawnCellsClear))
        using (PooledList<Vec2Int>.Acquire(out var spawnCellsOccupied))
        using (PooledList<Vec2Int>.Acquire(out var spawnCellsWater))
        {
            for (var x = 0; x < Level.Grid.Size.X; ++x)
            for (var z = 0; z < Level.Grid.Size.Z; ++z)
            {
                var cell = new Vec2Int(x, z);
                if (!level.Grid.CanPlace(TypeIds.Character, cell)) // cell is occupied
                    continue;
                
                // Water is checked first, so a water cell goes to the water pool even if it holds
                // an object.
                if (level.Grid.GetGroundMaterialAt(cell) == GroundMaterials.Water)
                    spawnCellsWater.Add(cell);
                else if (level.Grid.GetObjectAt(cell) == null)
                    spawnCellsClear.Add(cell);
                else 
                    spawnCellsOccupied.Add(cell);
            }


            // Shuffling randomizes which cell each character gets, while the clear, occupied,
            // water priority still holds.
            spawnCellsClear.Shuffle();
            spawnCellsOccupied.Shuffle();
            spawnCellsWater.Shuffle();

            foreach (var character in PrefabLibrary.Instance.Characters)
            {
                if(!CommonSaveData.IsCharacterUnlocked(character.Id))
                    continue;

                var existingCharacter = level.Grid.GetCharacter(character.Id);
                if (existingCharacter != null)
                {
                    // For example, centre (5,5) and a character at (2,5) give (3,5), which
                    // ToUnitDirection turns into the direction passed to TryRotateImmediate.
                    var toCenter = Level.Grid.CentreCell - existingCharacter.Cell;
                    toCenter = toCenter.ToUnitDirection();
                    existingCharacter.TryRotateImmediate(toCenter);
                    continue;
                }

                Vec2Int charCell;
                
                if (spawnCellsClear.Count > 0)
                {
                    // Taking index 0 of a shuffled list and removing it gives a random cell that
                    // no later character can reuse.
                    charCell = spawnCellsClear[0];
                    spawnCellsClear.RemoveAt(0);
                }
                else if (spawnCellsOccupied.Count > 0)
                {
                    charCell = spawnCellsOccupied[0];
                    spawnCellsOccupied.RemoveAt(0);
                }
                else if (spawnCellsWater.Count > 0)
                {
                    charCell = spawnCellsWater[0];
                    spawnCellsWater.RemoveAt(0);
                }
                else
                {
                    return true;
                }
                
                Level.Controller.TryAddCharacterToGridAndLevel(character.Id, charCell.ToSurfaceTransform(level.Grid), true);
            }

            return false;
        }
    }

    protected void Update()
    {
        // ShowHide Hackable Layer
        if(IslandAsset.IslandType == IslandTypes.QuestIsland)
        {
            Animator.TrySetBool(Anim_IsInDiscoveryMode, ShowDiscoveryGraphics);
            UpdateDiscovery();
            
            // Each locked character listed in the island's husk states takes that state every
            // frame; unlocked characters and characters not found in the level are skipped.
            foreach (var state in IslandAsset.HuskStates)
            {
                if(CommonSaveData.IsCharacterUnlocked(state.Id))
                    continue;
                
                var character = Level.Controller.GetCharacterBehaviour(state.Id);
                if (!character)
                {
                    continue;
                }
                
                character.IsInHuskMode = state.IsInHuskMode;
                // Because of |=, a true CanBeUnlocked stays set on the character even if the state
                // later turns false.
                character.CanBeUnlocked |= state.CanBeUnlocked;
            }
            
            
            if (Animator)
            {
                // Each entry copies whether its quest's asset has been completed onto its own
                // animator bool, finding the quest by id.
                foreach (var param in CompletionAnimationParameters)
                {
                    var quest = GetQuestBehaviour(param.QuestPrefab.QuestId);
                    Animator.TrySetBool(param.Bool, quest.QuestAsset.HasBeenCompleted);
                }
            }
        }
    }

    /// <summary>
    /// Advances discovery once per frame. It waits while the intro plays or any dialogue is open.
    /// It then rebuilds HighlightedItems from the key variants still locked: a highlight is kept
    /// while its unlock id is still locked, other highlights are dropped, and PopulateKeyItemCache
    /// finds objects for the ids that are left. With nothing highlighted, the phase ends, the visit
    /// is saved and the end dialogue plays. Otherwise, once DiscoveryTimeSecs pass without an
    /// unlock, the camera focuses on a random highlight and a random hint dialogue starts.
    /// </summary>
    void UpdateDiscovery()
    {
        if(!IsInDiscoveryPhase)
            return;
        
        if(IsDoingIntroAnim)
            return;
        
        if (DialogueManager.Instance.CurrentDialogue != null)
            return;
        
        
        DiscoveryTimer += Time.deltaTime;
        // A last unlocked item restarts the hint countdown, so hints come only after a quiet
        // spell.
        if(CommonSaveData.LastUnlockedItem != null)
            DiscoveryTimer = 0;
        
        using (PooledList<ItemVariantId>.Acquire(out var lockedKeyItems))
        {
            foreach (var id in IslandAsset.UnlockableVariants)
                if(id.IsKey && !CommonSaveData.IsItemUnlocked(id.Id))
                    lockedKeyItems.Add(id.Id);
            
            if (lockedKeyItems.Count <= 0)
            {
                HighlightedItems.Clear();
            }
            else
            {
                // Iterating a copy allows HighlightedItems to be changed inside the loop.
                using (var copy = HighlightedItems.GetPooledCopy())
                {
                    foreach (var behaviour in copy.List)
                    {
                        // Removing the kept id from lockedKeyItems stops PopulateKeyItemCache from
                        // highlighting a second object for it: with locked {A, B} and an existing
                        // highlight for A, A is kept and only B is searched for.
                        if(LevelEditor.GetUnlockId(behaviour) is {} unlockId && lockedKeyItems.Remove(unlockId))
                            continue; // keeping highlight
                        HighlightedItems.Remove(behaviour);
                        
                    }
                    
                    PopulateKeyItemCache(lockedKeyItems);
                }
            }

            // Also reached when locked key items remain but no object on the grid matches them,
            // and that ends discovery too.
            if (HighlightedItems.Count <= 0)
            {
                IsInDiscoveryPhase = false;
                HighlightedItems.Clear();
                            
                if(!IsInDiscoveryPhase)
                    CommonSaveData.SetVisitedIsland(IslandAsset.SaveId);
                
                if(IslandAsset.EndDiscoveryDialogue)
                    DialogueManager.Instance.TriggerDialogue(IslandAsset.EndDiscoveryDialogue);
                return;
            }

            var focusTime = PrefabLibrary.Instance.DiscoveryTimeSecs;
            var dialogues = PrefabLibrary.Instance.DiscoveryDialogues;
            // For example, with DiscoveryTimeSecs at 20, a hint fires on the first frame past 20
            // seconds with no dialogue and no unlock, and the timer then restarts from zero.
            if (DiscoveryTimer > focusTime)
            {
                var highlightedItem = HighlightedItems.PickRandom();
                if(highlightedItem != null) 
                    LevelEditor.Instance?.CameraController.Focus(highlightedItem, PrefabLibrary.Instance.DiscoveryZoom);
                
                var hintDialogue = dialogues.PickRandom();
                DialogueManager.Instance.TriggerDialogue(hintDialogue, true);
                DiscoveryTimer = 0;
            }
            
        }
            
    }

    /// <summary>
    /// Matches each locked key id to one on-grid object, searching first the island's preferred key
    /// items and then every object behaviour in the level. Both lists are shuffled, so the chosen
    /// object varies. Each match adds the object to HighlightedItems and removes the id from the
    /// caller's lockedKeyItems, and the method returns as soon as every id is matched.
    /// </summary>
    void PopulateKeyItemCache(List<ItemVariantId> lockedKeyItems)
    {
        using var _ = PooledList<GridObjectBehaviour>.Acquire(out var behaviours);
        IslandAsset.PreferredKeyItems.GetBehaviours(Level, behaviours);
        behaviours.Shuffle();

        foreach (var item in behaviours)
        {
            if (item == null) 
                continue;
            
            // Objects that are not on the grid are skipped and cannot be highlighted.
            if(item.GridObject.IsOnGrid == false)
                continue;

            var itemUnlockId = LevelEditor.GetUnlockId(item);
            
            for (var i = 0; i < lockedKeyItems.Count; i++) 
            {
                var unlockId = lockedKeyItems[i];
                if (itemUnlockId != unlockId)
                    continue;
                
                HighlightedItems.Add(item);
                lockedKeyItems.RemoveAt(i);
                break;
            }
            
            if (lockedKeyItems.Count == 0) 
                return;
        }
        
        // This is an Else Loop.
        using var pooledList = Level.Controller.ObjectBehaviours.GetPooledCopy(e => e != null);
        {
            pooledList.List.Shuffle();
            foreach (var item in pooledList.List)
            {
                if (item == null) 
                    continue;
                
                if(item.GridObject.IsOnGrid == false)
                    continue;

                var itemUnlockId = LevelEditor.GetUnlockId(item);

                for (var i = 0; i < lockedKeyItems.Count; i++)
                {
                    var unlockId = lockedKeyItems[i];
                    if (itemUnlockId != unlockId)
                        continue;

                    HighlightedItems.Add(item);
                    lockedKeyItems.RemoveAt(i);
                    break;
                }

                if (lockedKeyItems.Count == 0)
                    return;
            }
        }
    }

    public void OnValidate()
    {
        // Fills the QuestController reference from a component on the same GameObject when none is
        // assigned.
        if (!QuestController)
            QuestController = GetComponent<QuestIslandController>();
    }
    
    /// <summary>
    /// Creates one behaviour per non-null quest asset, passing this transform, and returns them in
    /// asset order; because null entries are skipped, list positions need not match the asset
    /// array.
    /// </summary>
    protected List<QuestBehaviour> PopulateQuestBehaviours(QuestAsset[] questBehaviourPrefabs)
    {
        var behaviours = new List<QuestBehaviour>();

        
        foreach (var questBehaviourPrefab in questBehaviourPrefabs)
        {
            if (questBehaviourPrefab == null)
            {
                continue;
            }
            
            var questBehaviour = questBehaviourPrefab.CreateBehaviour(transform);
            behaviours.Add(questBehaviour);
        }
        return behaviours;
    }

    /// <summary>
    /// Fails every quest behaviour, passing true, before hiding the island; QuestBehaviours is not
    /// cleared here.
    /// </summary>
    public void OnExiting()
    {
        foreach (var behaviour in QuestBehaviours)
            behaviour.FailQuest(true);
        
        gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Reactivates an island that was already initialized. It only checks that the same level and
    /// asset are passed and does not run Initialize again.
    /// </summary>
    public void OnEnter(Level level, IslandAsset islandAsset)
    {
        gameObject.SetActive(true);

        if (IslandAsset != islandAsset)
            throw new Exception("Re-entering different island");

        if (Level != level)
            throw new Exception("Re-entering different island");
    }

    public void DisableInteraction()
    {
        UIState.Instance?.DisableAll();
        LevelEditor.Instance?.SetTool(LevelEditorTools.None);
    }

    /// <summary>
    /// Ends the intro: clearing IsDoingIntroAnim lets UpdateDiscovery run and lets discovery
    /// graphics show. The main island starts the current story state's enter dialogue if there is
    /// one; any other island starts its intro dialogue only while the save has no visit record. UI
    /// state is reset on every island except the tutorial island.
    /// </summary>
    public void EnableInteraction()
    {
        IsDoingIntroAnim = false;

        if (IslandAsset) 
        {
            if (IslandAsset == PrefabLibrary.Instance.MainIsland) 
            {
                var start = CommonSaveData.GetCurrentStoryState()?.EnterMainIslandDialogue;
                if(start)
                    DialogueManager.Instance.TriggerDialogue(start);
            }
            else if(!CommonSaveData.HasVisitedIsland(IslandAsset.SaveId))
            {
                if(IslandAsset.IntroDialogue)
                    DialogueManager.Instance.TriggerDialogue(IslandAsset.IntroDialogue, true);
            }
        }

        LevelEditor.Instance?.SetTool(LevelEditorTools.Select);
        if(IslandAsset != PrefabLibrary.Instance.TutorialIsland)
            UIState.Instance?.ResetState();
    }

    // Called each step. Any behaviour must accumulate data something, and then let the
    // quest execute after all the behaviours.
    public void BeforeStep()
    {
        // The island's quest controller receives the step before the quest behaviours, which then
        // run in list order.
        QuestController?.BeforeStep(Level);

        foreach (var behaviour in QuestBehaviours)
            behaviour.BeforeStep();
    }

    // Called each step
    public void AfterStep()
    {
        QuestController?.AfterStep(Level);
            
        foreach (var behaviour in QuestBehaviours)
            behaviour.AfterStep();
    }

    /// <summary>
    /// Returns the first behaviour whose id matches, or null when none does.
    /// </summary>
    public QuestBehaviour GetQuestBehaviour(string questId)
    {
        foreach (var behaviour in QuestBehaviours)
            if (behaviour.QuestId == questId)
                return behaviour;
        
        return null;
    }
    
    /// <summary>
    /// Same lookup, matching the quest number in each behaviour's options.
    /// </summary>
    public QuestBehaviour GetQuestBehaviour(int questNumber)
    {
        foreach (var behaviour in QuestBehaviours)
            if (behaviour.Options.QuestNumber == questNumber)
                return behaviour;
        
        return null;
    }
}
