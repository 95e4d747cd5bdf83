/*
 * Runs the grid level editor for the level owned by LevelManager, holding one instance of each of
 * four editing tools and switching between them. Awake registers the static Instance, wires the
 * tools, pointer interaction and selection, and only then starts LevelManager. Each frame Update
 * drives pointer handling, pools discovery effects to follow the island's highlighted items, runs
 * the current tool, moves the tile highlight, sets the cursor and time scale, and falls back to
 * the Select tool where editing is limited. Pointer gestures arrive through OnInteraction and
 * discrete actions through PerformAction, and both end up gated by CanEdit. StartUnlockingSequence
 * is a frame-by-frame async flow that pauses the level, plays dialogues and prompts, and restores
 * tool, vision, level and UI state in its finally block.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Unity.GridEditor;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.SceneManagement;

public class LevelEditor : MonoBehaviour
{
    [Header("References")]
    public LevelManager LevelManager = null;
    /// <summary>
    /// Becomes Time.timeScale in Update, but only while the level is playing and is a QuestIsland
    /// or TrainingCloud; in every other case the time scale is forced back to 1.
    /// </summary>
    public float CloudSpeed { get; set; } = 1.0f;

    [ReadOnly]
    public Level HighlightedLevel;
    
    [Header("Tools")]
    public SelectTool SelectTool = new SelectTool();
    public TerrainTool TerrainTool = new TerrainTool();
    public ItemTool ItemTool = new ItemTool();
    public CharacterTool CharacterTool = new CharacterTool();

    /// <summary>
    /// FormerlySerializedAs keeps values saved under the old field name when scenes and prefabs
    /// load. Its IsShowing flag backs IsUnlockingAnimo and is set and cleared by
    /// StartUnlockingSequence.
    /// </summary>
    [FormerlySerializedAs("MagicMode")] public HuskUnlockMode HuskUnlockMode;
    [SerializeField] private Transform TileHighlight;
    [SerializeField] public GridPointerInteraction GridInteraction;
    [SerializeField] public GridSelection GridSelection;
    [SerializeField] public CameraController CameraController;
    [SerializeField] public GridObjectDragger Dragger;
    [SerializeField] public Transform CameraRotationRoot;

    /// <summary>
    /// Pool of spawned discovery effects. Update grows it on demand and never shrinks it; entries
    /// beyond the current highlight count are kept with a null TrackedObject.
    /// </summary>
    private List<DiscoverObjectEffect> _discoverObjectEffects = new List<DiscoverObjectEffect>();
    public DiscoverObjectEffect DiscoverObjectEffectPrefab = null;
    public Transform DiscoverEffectParent = null;
    public int MaxLevelHeight = 20;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy only while it still points at this component, so a
    /// newer editor's registration is not wiped by an older one being destroyed.
    /// </summary>
    public static LevelEditor Instance { get; set; }
    public GridObjectBehaviour HoveredBehaviour => CurrentTool?.Target?.ObjectBehaviour;
    public LevelEditorTool CurrentTool { get; set; }
    public LevelEditorTools CurrentToolType => CurrentTool?.ToolType ?? LevelEditorTools.None;
    public GridRaycaster Raycaster => GridInteraction.Raycaster;

    private List<LevelEditorTool> _tools;
    private CursorData _lastData;
    public Level Level => LevelManager.Level;
    /// <summary>
    /// One-shot override: Update uses it for the tile highlight in place of the tool's target and
    /// clears it straight away, so a caller must set it every frame to keep it showing.
    /// </summary>
    public ToolTarget? OverrideTarget { get; set; }

    /// <summary>
    /// Editing is refused when there is no level, on a quest island outside dev mode, in world map
    /// or multi-cloud mode, and on a training cloud that is playing.
    /// </summary>
    public bool IsLevelEditable
    {
        get
        {
            if(Level == null)
                return false;
            
            if (Level.LevelType == LevelTypes.QuestIsland && EditorPrefUtils.IsDevMode == false)
                return false;
            
            LevelManagerModes mode = LevelManager.Mode;
            if (mode == LevelManagerModes.WorldMap || mode == LevelManagerModes.MultiCloud)
                return false;
            
            if (LevelManager.Mode == LevelManagerModes.TrainingCloud && Level.IsPlaying)
                return false;

            return true;
        }
    }

    public bool IsUnlockingAnimo => HuskUnlockMode.IsShowing;

    /// <summary>
    /// Tools must be initialized before SetTool, which calls OnEnable on the chosen tool.
    /// GridInteraction is initialized before it is handed to the camera controller, and
    /// LevelManager starts last, once the editor is wired.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        InitializeTools();
        GridInteraction.Initialize(this);
        CameraController.Interaction = GridInteraction;
        GridSelection.Initialize(this);
        SetTool(LevelEditorTools.Select);

        LevelManager.Initialize();
    }

    private void InitializeTools()
    {
        // Fixed list of the four tool instances; each receives this editor through Initialize.
        _tools = new List<LevelEditorTool>()
        {
            SelectTool,
            TerrainTool,
            ItemTool,
            CharacterTool
        };

        foreach (LevelEditorTool tool in _tools)
        {
            tool.Initialize(this);
        }
    }

    /// <summary>
    /// No-op when the requested type is already active. Any tool other than Select clears the
    /// selection first, then the old tool is disabled and the new one enabled. Passing None leaves
    /// CurrentTool null.
    /// </summary>
    public void SetTool(LevelEditorTools tool)
    {
        if (CurrentTool?.ToolType == tool)
            return;
        
        if(tool != LevelEditorTools.Select)
            GridSelection.SelectNull();
        
        CurrentTool?.OnDisable();
        CurrentTool = GetEditorTool(tool);
        CurrentTool?.OnEnable();
    }

    public LevelEditorTool GetEditorTool(LevelEditorTools tool)
    {
        // Maps the enum to the tool fields, with None giving null; any other value throws.
        return tool switch
        {
            LevelEditorTools.Select => SelectTool,
            LevelEditorTools.Terrain => TerrainTool,
            LevelEditorTools.Character => CharacterTool,
            LevelEditorTools.Item => ItemTool,
            LevelEditorTools.None => null,
            _ => throw new ArgumentOutOfRangeException(nameof(tool), tool, null)
        };
    }

    private void Update()
    {
        // Hack Cabin Sim: Cheat code to skip the level and go to the credits scene
        if (CheatCodes.GoToCredits)
        {
            GoToCredits();
            return;
        }

        // The order matters: pointer input is processed before the tool updates, and selection and
        // cursor are refreshed after the tool has set its target.
        GridInteraction.Update();

        IslandController islandController = LevelManager.GetOverworld()?.IslandController;
        // The index is shared by both loops. The first binds one effect per highlighted item,
        // reusing pooled ones and instantiating the rest, and the second clears everything left
        // over. Example: 3 highlighted items and a pool of 5 gives effects 0 to 2 tracking items
        // and 3 to 4 set to null. With discovery graphics off, every effect is cleared.
        int index = 0;
        if (islandController != null && islandController.ShowDiscoveryGraphics)
        {
            for (; index < islandController.HighlightedItems.Count; index++)
            {
                GridObjectBehaviour trackedBehaviour = islandController.HighlightedItems[index];
                
                DiscoverObjectEffect effect;
                if (index < _discoverObjectEffects.Count)
                {
                    effect = _discoverObjectEffects[index];
                }
                else
                {
                    effect = Instantiate(DiscoverObjectEffectPrefab, DiscoverEffectParent);
                    _discoverObjectEffects.Add(effect);
                }

                effect.TrackedObject = trackedBehaviour;
            }
        }

        for (; index < _discoverObjectEffects.Count; index++)
        {
            _discoverObjectEffects[index].TrackedObject = null;
        }
        
        CurrentTool?.Update();

        // The highlight follows the tool's target unless an override was set for this frame.
        var target = CurrentTool?.Target;
        
        if (OverrideTarget != null)
        {
            target = OverrideTarget;
            OverrideTarget = null;
        }
        
        // The highlight sits at the target's world position and is turned to match the level view,
        // so it stays aligned with a rotated level.
        if (target != null && Level != null)
        {
            TileHighlight.gameObject.SetActive(true);
            TileHighlight.position = target.Value.WorldPosition;
            TileHighlight.rotation = Level.View.transform.rotation;
        }
        else
        {
            TileHighlight.gameObject.SetActive(false);
        }

        GridSelection.Update();
        
        UpdateCursor();

        // The null pattern fails on a missing level, so the time scale is 1 whenever there is no
        // level.
        UnityEngine.Time.timeScale = Level switch
        {
            { IsPlaying: true, LevelType: LevelTypes.QuestIsland or LevelTypes.TrainingCloud } => CloudSpeed,
            _ => 1
        };

        // Runs every frame, so a tool chosen elsewhere that is not allowed is switched back on the
        // next frame. With no level only Select remains; on a quest island outside dev mode only
        // Select, Character and None are kept.
        if (Level == null)
            SetTool(LevelEditorTools.Select);
        else if (Level.LevelType == LevelTypes.QuestIsland && EditorPrefUtils.IsDevMode == false
            && CurrentToolType is not LevelEditorTools.Select and not LevelEditorTools.Character and not LevelEditorTools.None) 
            SetTool(LevelEditorTools.Select);
    }

    /// <summary>
    /// When UI blocks the pointer or no tool is active, the Select tool's cursor is shown instead.
    /// </summary>
    private void UpdateCursor()
    {
        CursorData data;
        if (GridInteraction.IsBlockedByUI || CurrentTool == null)
            data = SelectTool.GetCursorData();
        else
            data = CurrentTool.GetCursorData();

        // Skips the work when the data matches what was last applied, so the OS cursor is not
        // reset every frame.
        if (_lastData == data)
            return;
        
        switch (Application.platform)
        {
            // The default label shares the Windows branch, so every platform except macOS uses the
            // Windows texture and hotspot.
            default:
            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.WindowsEditor:
                Cursor.SetCursor(data.WindowsTexture, data.WindowsHotspot, CursorMode.Auto);
                break;
            
            case RuntimePlatform.OSXPlayer:
            case RuntimePlatform.OSXEditor:
                Cursor.SetCursor(data.MacTexture, data.MacHotspot, CursorMode.Auto);
                break;
        }
        
        _lastData = data;
        
        // Visibility and lock state are only reapplied when the cursor data changes, because of
        // the early return above.
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
    }

    /// <summary>
    /// The checks run in order, and the first match decides. A held object is refused even in dev
    /// mode. Dev mode then allows everything else. With no level, or a training cloud that is
    /// playing, editing is refused. On a quest island only characters pass, and then only if they
    /// are not husks, Autonimos or defeated, with the tutorial-island exception. On other level
    /// types any character passes, and items pass only if their variant exists and is shown in the
    /// library.
    /// </summary>
    public bool CanEdit(GridObjectBehaviour target)
    {
        // When an object is held, don't allow selection in the new ItemView 
        if (target is HoldableObjectBehaviour holdable && holdable.CurrentHolder != null)
            return false;
        
        if (EditorPrefUtils.IsDevMode)
            return true;
        
        if (Level == null)
            return false;
        
        if (Level.LevelType == LevelTypes.TrainingCloud && Level.IsPlaying)
            return false;

        if (Level.LevelType == LevelTypes.QuestIsland)
        {
            if (target is not CharacterBehaviour characterBehaviour)
                return false;

            // Hack Cabin Sim: Make Autonimo Husks clickable in the welcome cabin, even if the player hasn't unlocked Husk Mode yet. So we can re-trigger the Husk mode unlock sequence.
            // Note: When re-clicking a character during the Husk Mode unlock sequence, the game crashed, so we disable selection during the unlock sequence. Clicking will now do nothing.
            if (global::LevelManager.IsInOverworld() && this.LevelManager.Overworld.CurrentIslandAsset == PrefabLibrary.Instance.TutorialIsland)
                return true;
            
            if (characterBehaviour.IsInHuskMode)
                return false;
            
            if (characterBehaviour.IsAutonimo)
                return false;

            if (characterBehaviour.IsInDefeat)
                return false;

            return true;
        }
        else if(target is CharacterBehaviour)
            return true;
        
        // Items are looked up by variant id; a missing variant or one hidden from the library
        // blocks editing.
        ItemVariant variant = PrefabLibrary.Instance.GetItemVariant(target.GridObject.GetItemVariantId());
        return variant != null && variant.IsShownInLibrary;
    }
    
    private void OnDestroy()
    {
        // Only clears the static reference if it still points here; disposing GridInteraction
        // happens regardless.
        if (Instance == this)
            Instance = null;
        GridInteraction.Dispose();
    }
    
    /// <summary>
    /// A click that lands on UI is swallowed, but other gestures over UI carry on. HighlightedLevel
    /// is updated for every gesture that gets past that check. In multi-cloud mode, clicking a
    /// level that maps to a cloud index opens that cloud and ends handling. Otherwise a level is
    /// required, a playing training cloud blocks input, and the gesture goes to the current tool
    /// with the hit passed by reference.
    /// </summary>
    public bool OnInteraction(GridPointerInteraction.Gestures gesture, ref GridRaycaster.Result lastHit,
        GridPointerInteraction.MouseButtons mouseButton)
    {
        if (lastHit.DidHitUI && gesture == GridPointerInteraction.Gestures.Click)
            return false;
        HighlightedLevel = lastHit.HitLevel;
        
        if (LevelManager.Mode == LevelManagerModes.MultiCloud && lastHit.HitLevel)
        {
            var cloudIndex = LevelManager.TrainingCloud.GetCloudIndex(lastHit.HitLevel);
            if (cloudIndex != null && gesture == GridPointerInteraction.Gestures.Click)
            {
                LevelManager.OpenCloud(cloudIndex);
                Analytics.CloudOpened(cloudIndex.Value);
                return true;
            }
        }
        
        if (!Level)
            return false;

        if (Level.IsPlaying && Level.LevelType == LevelTypes.TrainingCloud)
            return false;
        
        var tool = CurrentTool;
        if (tool == null)
            return false;
        
        return tool.Interact(gesture, ref lastHit, mouseButton);
    }

    /// <summary>
    /// The caller cannot await this method; control returns to it at the first await. State changed
    /// before the try block is restored by the finally block once the sequence ends.
    /// </summary>
    public async void StartUnlockingSequence(int characterId)
    {
        // If the character is not in this level or has no asset, it is marked unlocked immediately
        // and nothing else happens.
        var charBehaviour = Level ? Level.Controller.GetCharacterBehaviour(characterId) : null;
        var charAsset = PrefabLibrary.Instance.GetCharacterAsset(characterId);

        if (charBehaviour == null || charAsset == null)
        {
            CommonSaveData.SetCharacterUnlocked(characterId, true);
            // Char does not exist
            return;
        }
        
        // In demo mode an unusable character is only selected one yielded frame later and the
        // popup is shown; no tool, vision or level state is touched.
        if (EditorPrefUtils.IsDemoMode && !charAsset.UsableInDemo)
        {
            await Task.Yield();
            GridSelection.Select(charBehaviour);
            AnimoUI.Instance.ShowDemoModePopup();
            return;
        }

        UIState.Instance.DisableAll();
        
        // Reset any vision
        Level.Pause();
        GlobalVisionShader.IsVisionEnabled = true;
        
        // Switching to None also clears the selection, because SetTool clears it for any tool
        // other than Select, so input is off for the whole sequence.
        SetTool(LevelEditorTools.None);
        
        try
        {
            GridSelection.Select(charBehaviour);
            
            // Puts the unlock visual on the character and turns it toward the camera horizontally.
            // Example: camera at (10,5,0) and character at (0,0,0) gives diff (10,0,0) after
            // zeroing y, so it faces +X without tilting.
            Vector3 targetPos = charBehaviour.transform.position;
            Transform magicModeTransform = HuskUnlockMode.transform;
            magicModeTransform.position = targetPos;

            Vector3 camPos = CameraController.Camera.transform.position;
            Vector3 diff = camPos - targetPos;
            diff.y = 0;
            magicModeTransform.forward = diff;

            HuskUnlockMode.IsShowing = true;
            
            DialogueManager dialogueManager = DialogueManager.Instance;
            // The repeat dialogue is used once the first one has been said.
            Dialogue toSayDialogue = charAsset.PreUnlockDialogue.HasBeenSaid ? charAsset.PreUnlockDialogueRepeat : charAsset.PreUnlockDialogue;
            dialogueManager.TriggerDialogue(toSayDialogue, force: true);

            // Polls each frame until the dialogue leaves the queue, moving the vision point to the
            // character's current position on each step.
            while (dialogueManager.IsDialogueEnqueued(toSayDialogue))
                await YieldWithVision(charBehaviour.transform.position);
            
            bool shouldUnlock = charAsset.UnlockAutomatically;
            // A character that is not unlocked automatically is prompted only if it has no
            // required story state or the current state's index has reached it. Example: required
            // index 3 and current index 2 means no prompt, so shouldUnlock stays false and the
            // sequence just ends.
            if(!shouldUnlock && (charAsset.RequiredStoryState == null || charAsset.RequiredStoryState.Index() <= CommonSaveData.GetCurrentStoryState().Index()))
            {
                AnimoUI.Instance.UnlockPrompt.Show();
                // Result stays null until the player answers, so it is polled once per frame.
                while (AnimoUI.Instance.UnlockPrompt.Result == null)
                    await YieldWithVision(charBehaviour.transform.position);
                AnimoUI.Instance.UnlockPrompt.IsShowing = false;
                
                shouldUnlock = AnimoUI.Instance.UnlockPrompt.Result.Value;
            }

            if (shouldUnlock)
            {
                // The unlock is saved before the husk animation plays, and the flow waits until
                // the character has left husk mode before finishing the visual unlock.
                CommonSaveData.SetCharacterUnlocked(characterId, true);
                charBehaviour.Animation.UnlockHuskMode();

                while (charBehaviour.IsInHuskMode)
                    await YieldWithVision(charBehaviour.transform.position);

                HuskUnlockMode.Unlock();
                
                CameraController.Focus(charBehaviour);
                GridSelection.Select(charBehaviour);

                dialogueManager.TriggerDialogue(charAsset.AskForNameDialogue, force: true);
                
                while(dialogueManager.IsDialogueEnqueued(charAsset.AskForNameDialogue))
                    await YieldWithVision(charBehaviour.transform.position);

                // Only for prompted characters: if the character panel is open, name editing
                // starts and the flow waits for it to finish before the post-unlock dialogue.
                if (!charAsset.UnlockAutomatically)
                {
                    if (AnimoUI.Instance.CurrentPanel == Panels.Character)
                    {
                        AnimoUI.Instance.CharacterPanel.NameField.OnEditClicked();
                        while (AnimoUI.Instance.CharacterPanel.NameField.IsEditing)
                            await Task.Yield();
                    }

                    dialogueManager.TriggerDialogue(charAsset.PostUnlockDialogue, force: true);
                }
            }
        }
        finally
        {
            // Runs whether the sequence finishes, returns early or throws inside the try. It
            // restores the Select tool, turns vision off, resumes the level, hides the unlock
            // visual and resets the UI.
            SetTool(LevelEditorTools.Select);
            GlobalVisionShader.IsVisionEnabled = false;
            Level.Play();
            HuskUnlockMode.IsShowing = false;
            
            UIState.Instance.ResetState();
        }
    }

    /// <summary>
    /// While dragging, rotations go to the dragger and delete returns false; any other action
    /// throws.
    /// </summary>
    public bool PerformAction(LevelEditorActions action)
    {
        // While dragging, only rotation applies to the dragged object; a delete action is
        // ignored.
        if (Dragger.IsDragging)
        {
            switch (action)
            {
                case LevelEditorActions.RotateSelectionClockwise:
                    Dragger.RotateTarget(true);
                    return true;
                case LevelEditorActions.RotateSelectionCounterClockwise:
                    Dragger.RotateTarget(false);
                    return true;
                case LevelEditorActions.DeleteSelection:
                    return false;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        GridObjectBehaviour currentBehaviour = GridSelection.CurrentBehaviour;
        // The comparison uses Unity's object-to-bool conversion, so a destroyed behaviour counts
        // as no selection.
        if (currentBehaviour == false)
            return false;

        return action switch
        {
            LevelEditorActions.DeleteSelection => DeleteTarget(currentBehaviour),
            LevelEditorActions.RotateSelectionClockwise => RotateTarget(currentBehaviour),
            LevelEditorActions.RotateSelectionCounterClockwise => RotateTarget(currentBehaviour, false),
            _ => throw new ArgumentOutOfRangeException()
        };
    }
    
    /// <summary>
    /// Deletion needs the object on the grid and CanEdit to pass, and characters also need erasing
    /// enabled in the UI state. A selected target is deselected and unfocused before it is removed.
    /// </summary>
    public bool DeleteTarget(GridObjectBehaviour target)
    {
        BrivoRo.Animo.GridObject gridObject = target.GridObject;
        if (gridObject.IsOnGrid == false)
            return false;

        if (CanEdit(target) == false)
            return false;

        // Any owned or unowned Autonimo can be erased when unlocking Husk Mode
        if (target is CharacterBehaviour && UIState.Instance.IsErasingAnimoEnabled == false)
            return false;

        if (GridSelection.CurrentBehaviour == target)
        {
            GridSelection.SelectNull();
            CameraController.Focus(null);
        }
        
        Level.Controller.RemoveObjectFromGridAndLevel(target, true, true);
        // The analytics type id is read from the target after the removal.
        Analytics.ErasedObject(target.GridObject.TypeId);
        
        return true;
    }

    /// <summary>
    /// Clockwise uses the transform's Right orientation and counter-clockwise its Left; the
    /// analytics event is logged before the rotation is applied.
    /// </summary>
    public bool RotateTarget(GridObjectBehaviour target, bool clockwise = true)
    {
        BrivoRo.Animo.GridObject gridObject = target.GridObject;
        if (gridObject.IsOnGrid == false)
            return false;
        
        if (CanEdit(target) == false)
            return false;

        Analytics.RotatedObject(gridObject.TypeId);

        var newTransform = clockwise ? gridObject.Transform.Right : gridObject.Transform.Left;
        gridObject.RotateImmediate(newTransform);
        
        return true;
    }

    /// <summary>
    /// Works without an editor instance; the camera focus only happens when Instance is set.
    /// </summary>
    public static void UnlockItem(GridObjectBehaviour trackedBehaviour)
    {
        if (trackedBehaviour == null)
            return;

        ItemVariantId? unlockId = GetUnlockId(trackedBehaviour);
        if (unlockId == null)
            return;

        CommonSaveData.SetItemUnlocked(unlockId.Value, true, true);
        Instance?.CameraController.Focus(trackedBehaviour, PrefabLibrary.Instance.UnlockZoom);
    }

    /// <summary>
    /// Returns null for held objects, characters that unlock nothing, items that are already
    /// unlocked, and variants not shown in the library.
    /// </summary>
    public static ItemVariantId? GetUnlockId(GridObjectBehaviour trackedBehaviour)
    {
        if (trackedBehaviour == null)
            return null;

        if (trackedBehaviour is HoldableObjectBehaviour { CurrentHolder: not null })
            return null;
        
        ItemVariantId unlockId = trackedBehaviour.GridObject.GetItemVariantId();

        // Make sure Autonimos unlock the Kiosk
        if (trackedBehaviour is CharacterBehaviour charBehaviour)
        {
            // The kiosk loop does not break, so if several variants match, the last one wins. If
            // none match, unlockId stays the character's own variant id.
            if (charBehaviour is { IsAutonimo: true })
            {
                ItemAsset kiosk = PrefabLibrary.Instance.GetItemAsset(TypeIds.CoinKiosk);
                if (kiosk == null)
                    return null;

                for (int i = 0; i < kiosk.Variants.Count; i++)
                {
                    ItemVariant kioskVariant = kiosk.Variants[i];
                    if (kioskVariant.Prefab is FakeAgentObjectBehaviour fakeAgent && fakeAgent.AutonimoBehaviour == charBehaviour.Character.HeuristicBehaviour)
                        unlockId = new ItemVariantId(TypeIds.CoinKiosk, i);
                }
            }
            else if (charBehaviour.IsInHuskMode)
            {
                CharacterAsset characterAsset = PrefabLibrary.Instance.GetCharacterAsset(charBehaviour.Character.CharacterId);
                if (characterAsset == null)
                    return null;
                ItemVariantId unlockItemId = characterAsset.UnlockItemOnHuskClick;
                // A husk whose asset gives NONE as its item unlocks nothing.
                if (unlockItemId.Item == TypeIds.NONE)
                    return null;
                unlockId = unlockItemId;
            }
            else
            {
                // Non-Autonimo Characters do not unlock an item
                return null;
            }
        }

        // Redirect to the main item if the clicked item is a variant
        foreach (VariantUnlockRedirection redirection in PrefabLibrary.Instance.VariantUnlockRedirections)
        {
            if (redirection.ClickOn != unlockId)
                continue;
            
            unlockId = redirection.Unlock;
            break;
        }

        // Check if the item is already unlocked
        if (CommonSaveData.IsItemUnlocked(unlockId))
            return null;

        // Check if the variant is in the library
        ItemVariant variant = PrefabLibrary.Instance.GetItemVariant(unlockId);
        if (variant is not { IsShownInLibrary: true })
            return null;

        return unlockId;
    }
    
    /// <summary>
    /// Scenes are loaded by name and replace the current scene.
    /// </summary>
    public static void GoToCredits() => SceneManager.LoadScene("Credits");
    
    public static void GoToTitle() => SceneManager.LoadScene("Loading");

    /// <summary>
    /// Moves the vision point before handing back the Task.Yield awaitable, so each await in the
    /// unlock flow keeps vision centred on the character.
    /// </summary>
    internal static YieldAwaitable YieldWithVision(Vector3 vision)
    {
        GlobalVisionShader.SetPoint(vision);
        return Task.Yield();
    }
}
