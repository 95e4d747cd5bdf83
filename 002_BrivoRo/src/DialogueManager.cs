/*
 * Plays dialogues one phrase at a time and queues any that arrive while one is already playing.
 * TriggerDialogue marks a dialogue as said, then either starts it through DoTrigger or enqueues
 * it. MoveNext ends the current phrase and starts the next one; when the phrases run out it ends
 * the dialogue and starts the first queued one that can start. Each phrase's action is routed to
 * handlers that spawn items, drive the character panel or focus quests. Update keeps the FMOD
 * talking emitter playing while any dialogue box talks, and places it at the active Imogen.
 */
using FMODUnity;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.DestructibleProp;
using BrivoRo.Animo.Tools;
using BrivoRo.Animo.Game.UI;
using BrivoRo.Animo.Unity.UI;

public class DialogueManager : MonoBehaviour
{
    [Header("Sound")]
    public StudioEventEmitter TalkingEvent;
    public FmodEventParam Imogen2DParam;
    public FmodEventParam Imogen3DParam;
    public List<EmotionVocalization> EmotionVocalizations;


    /// <summary>
    /// Played in place of a null dialogue passed to TriggerDialogue; data serialized under the name
    /// PlaceholderDialogue still loads into this field.
    /// </summary>
    [FormerlySerializedAs("PlaceholderDialogue")]
    [Header("Testing")]
    public Dialogue MissingDialogue;

    public Dialogue TestDialogue;
    public Dialogue CurrentDialogue;
    /// <summary>
    /// Index into CurrentDialogue.Phrases. DoTrigger sets it to 0, and MoveNext clears it to null
    /// after the last phrase.
    /// </summary>
    private int? _currentPhraseIndex;

    /// <summary>
    /// Resolved through LevelManager each call, so it is null while no LevelManager instance
    /// exists.
    /// </summary>
    public static DialogueManager Instance => LevelManager.Instance ? LevelManager.Instance.DialogueManager : null;

    public int? CurrentPhraseIndex => _currentPhraseIndex;

    #region Dialogue Playing

    public DialoguePhrase CurrentPhrase =>
        CurrentDialogue != null && _currentPhraseIndex != null
            ? CurrentDialogue.Phrases[_currentPhraseIndex.Value]
            : null;

    /// <summary>
    /// Dialogues triggered while another was playing, kept in arrival order and drained by
    /// AdvancePendingTriggers.
    /// </summary>
    private readonly Queue<Dialogue> _pendingDialogues = new Queue<Dialogue>();

    public List<DialogueBox> DialogueBoxes = new List<DialogueBox>();

    public List<Imogen> Imogens = new List<Imogen>();

    public bool IsTalking => DialogueBoxes.Exists(it => it.IsTalking);

    public event Action<Dialogue> DialogueStarted;

    public event Action<Dialogue> DialogueEnded;

    public event Action<Dialogue, DialoguePhrase> DialoguePhraseEnded;

    public event Action<Dialogue, DialoguePhrase> DialoguePhraseStarted;

    /// <summary>
    /// False while the cosmetic-unlock or discover-item notification is showing, even if a dialogue
    /// is current. A notification that doesn't exist counts as not showing.
    /// </summary>
    public bool ShouldShowDialogue => (!CosmeticNotification || !CosmeticNotification.IsShowing) &&
                                      (!DiscoverItemNotification || !DiscoverItemNotification.IsShowing) &&
                                      CurrentDialogue;

    public CosmeticUnlockNotification CosmeticNotification =>   AnimoUI.Instance?.CosmeticNotification;

    public DiscoverItemNotification DiscoverItemNotification => AnimoUI.Instance?.DiscoverItemNotification;

    public Imogen Imogen
    {
        get
        {
            foreach (var imogen in Imogens)
            {
                if (imogen.isActiveAndEnabled)
                    return imogen;
            }
            return null;
        }
    }

    /// <summary>
    /// Subscribed once, so every phrase start from DoTrigger or MoveNext routes its action by enum
    /// range: quest-island actions, character panel actions, or item spawn slots. Actions outside
    /// these ranges do nothing here.
    /// </summary>
    private void Awake()
    {
        DialoguePhraseStarted += (dialogue, phrase) =>
        {
            var action = phrase.Action;

            if (action >= PhraseActions.QuestIsland_Min &&
                action <= PhraseActions.QuestIsland_Max)
                HandleFocusQuestAction(action);

            else if (action >= PhraseActions.AnimoPanel_Min &&
                     action <= PhraseActions.AnimoPanel_Max)
                HandlePanelAction(action);

            else if (action >= PhraseActions.Item_Spawn1 &&
                     action <= PhraseActions.Item_Spawn5)
                HandleSpawnAction(action);
        };
    }

    private void Update()
    {
        // Assigning TestDialogue replays it once. Its said flag is cleared first, so a OneTimeOnly
        // dialogue isn't skipped; the field is then reset.
        if (TestDialogue != null)
        {
            CommonSaveData.SetSaidDialogue(TestDialogue.DialogueId, false);

            TriggerDialogue(TestDialogue);

            this.TestDialogue = null;
        }

        // Every entry whose emotion matches the active Imogen's current emotion pushes its
        // parameter to TalkingEvent. The emotion counts as Idle when no Imogen is active, and
        // later matches are applied after earlier ones.
        foreach (var emotionVocalization in EmotionVocalizations)
        {
            if (emotionVocalization.Emotion == (this.Imogen?.CurrentEmotion ?? ImogenEmotions.Idle))
            {
                var param = emotionVocalization.SpeechParameter;
                this.TalkingEvent.SetParameter(param.ParamId, param.Value);
            }
        }

        // Play/Stop Event Emitter based on talking
        var talkingTransition = (IsTalking, TalkingEvent.IsPlaying());
        // Only the two mismatched states act: start the emitter when talking but silent, and stop
        // it when silent but playing. Matching states leave it alone, so Play isn't called again
        // every frame.
        switch (talkingTransition)
        {
            case (true, false):
                TalkingEvent.Play();
                break;
            case (false, true):
                TalkingEvent.Stop();
                break;
        }

        // With no active Imogen, the emitter stays at this manager's position and uses the 3D
        // parameter value.
        var pos = transform.position;
        var isImogen2D = false;
        // Only the first active and enabled entry is looked at, as for Imogen; the loop breaks
        // after it.
        foreach (var imogen in Imogens)
        {
            if (!imogen.isActiveAndEnabled) continue;
            // For a photo-booth Imogen with a level editor present, the sound goes to the world
            // point under the secondary dialogue box's screen position, and the 2D value is used.
            if (imogen.IsPhotoBooth && LevelEditor.Instance != null)
            {
                pos = LevelEditor.Instance.CameraController.Camera.ScreenToWorldPoint(
                    AnimoUI.Instance.SecondaryDialogueBox.transform.position);
                isImogen2D = true;
            }
            else
            {
                pos = imogen.transform.position;
            }


            break;
        }

        TalkingEvent.SetParameter(Imogen2DParam.ParamId, isImogen2D ? Imogen2DParam.Value : Imogen3DParam.Value);
        TalkingEvent.transform.position = pos;
    }

    /// <summary>
    /// Returns true if a dialogue is playing after the call, either because the next phrase started
    /// or because a queued dialogue took over. Events fire as PhraseEnded, then PhraseStarted or
    /// DialogueEnded. For example, with 3 phrases at index 2, the index becomes 3, DialogueEnded
    /// fires, state is cleared and the queue is tried.
    /// </summary>
    public bool MoveNext()
    {
        if (!_currentPhraseIndex.HasValue) return false;

        DialoguePhraseEnded?.Invoke(CurrentDialogue, CurrentPhrase);
        ++_currentPhraseIndex;
        if (_currentPhraseIndex < CurrentDialogue.Phrases.Count)
        {
            DialoguePhraseStarted?.Invoke(CurrentDialogue, CurrentPhrase);

            return true;
        }

        DialogueEnded?.Invoke(CurrentDialogue);

        // DialogueEnded fires while CurrentDialogue is still set, so a listener that calls
        // TriggerDialogue enqueues its dialogue; clearing here lets AdvancePendingTriggers start
        // it right away.
        _currentPhraseIndex = null;
        CurrentDialogue = null;
        return AdvancePendingTriggers();
    }

    /// <summary>
    /// Dequeues until one dialogue starts. Entries that DoTrigger rejects, such as null or
    /// destroyed assets, are discarded.
    /// </summary>
    private bool AdvancePendingTriggers()
    {
        while (_pendingDialogues.Count != 0)
        {
            var nextDialogue = _pendingDialogues.Dequeue();

            var success = this.DoTrigger(nextDialogue);

            if (success) return true;
        }

        return false;
    }

    /// <summary>
    /// Fires DialoguePhraseStarted before DialogueStarted, so the first phrase's action runs before
    /// dialogue-start listeners do.
    /// </summary>
    private bool DoTrigger(Dialogue dialogue)
    {
        if (dialogue == null) return false;

        CurrentDialogue = dialogue;
        _currentPhraseIndex = 0;

        DialoguePhraseStarted?.Invoke(CurrentDialogue, CurrentPhrase);
        DialogueStarted?.Invoke(CurrentDialogue);

        return true;
    }

    private void HandleSpawnAction(PhraseActions action)
    {
        // The action's offset from Item_Spawn1 is the SpawnableItems index. An index outside the
        // list is logged and nothing spawns.
        var index = action - PhraseActions.Item_Spawn1;

        if (CurrentDialogue?.SpawnableItems is not { } itemList || index < 0 || index >= itemList.Count)
        {
            Debug.LogError($"Invalid Spawnable item with index: {index}");
            return;
        }

        var levelManager = LevelManager.Instance;
        switch (levelManager.Mode)
        {
            case LevelManagerModes.MultiCloud:
            case LevelManagerModes.WorldMap:
                Debug.LogError($"Tried to spawn item in invalid mode: {levelManager.Mode}");
                return;
        }

        var level = LevelManager.Instance.Level;

        if (level == null)
        {
            Debug.LogError("Tried to spawn item when level is null");
            return;
        }

        var grid = level.Grid;
        // The default cell is the grid's middle (Size / 2). In Overworld mode it is replaced by a
        // position picked from the island's ItemSpawnPositions, or by CentreCell when Pick yields
        // null.
        var startCell = grid.Size / 2;
        if (levelManager.Mode == LevelManagerModes.Overworld)
        {
            var islandAsset = levelManager.Overworld.CurrentIslandAsset;
            startCell = islandAsset.ItemSpawnPositions.Pick()?.ToAnimo().XZ ?? level.Grid.CentreCell;
        }

        var item = itemList[index];

        // If the item can't go there, the offsets from GridUtils.IterateByDistance(5) are tried in
        // the order they come, and the first placeable cell wins. If none fits, the spawn is
        // abandoned with an error.
        if (!grid.CanPlace(item.Item, startCell))
        {
            Vec2Int? newStartCell = null;
            foreach (var offset in GridUtils.IterateByDistance(5))
            {
                var candidatePos = offset + startCell;
                if (grid.CanPlace(item.Item, candidatePos))
                {
                    newStartCell = candidatePos;
                    break;
                }
            }

            if (newStartCell == null)
            {
                Debug.LogError($"Could not find spawn location");
                return;
            }

            startCell = newStartCell.Value;
        }

        var spawnTransform = startCell.ToSurfaceTransform(grid);

        level.Controller.TryAddItemToGridAndLevel(item, spawnTransform, true);
    }

    /// <summary>
    /// Acts only when the level editor, UI and UI state all exist and the grid selection is a
    /// character. Note that AnimoPanel_Min is itself the action that opens the Vision page.
    /// </summary>
    private static void HandlePanelAction(PhraseActions action)
    {
        var editor = LevelEditor.Instance;
        var ui = AnimoUI.Instance;
        var uiState = UIState.Instance;
        if (editor == null || ui == null || uiState == null) return;

        if ((editor.GridSelection.CurrentBehaviour as CharacterBehaviour) is not { } curAgent) return;
        var agentId = curAgent.Character.CharacterId;

        switch (action)
        {
            case PhraseActions.AnimoPanel_OpenActions:
                uiState.IsAnimoPanelEnabled = true;
                ui.ShowPanel(Panels.Character);
                ui.CharacterPanel.CurrentTab = CharacterPanelTabs.Nature;
                ui.CharacterPanel.NaturePanel.CurrentPage = NaturePages.Actions;
                ui.ShowPanel(Panels.Character);
                break;

            case PhraseActions.AnimoPanel_Min:
                uiState.IsAnimoPanelEnabled = true;
                ui.ShowPanel(Panels.Character);
                ui.CharacterPanel.CurrentTab = CharacterPanelTabs.Nature;
                ui.CharacterPanel.NaturePanel.CurrentPage = NaturePages.Vision;
                ui.ShowPanel(Panels.Character);
                break;

            case PhraseActions.AnimoPanel_OpenNetwork:
                uiState.IsAnimoPanelEnabled = true;
                ui.ShowPanel(Panels.Character);
                ui.CharacterPanel.CurrentTab = CharacterPanelTabs.Nature;
                ui.CharacterPanel.NaturePanel.CurrentPage = NaturePages.Network;
                ui.ShowPanel(Panels.Character);
                break;

            // Names the selected character with its asset's ImogenName, then refreshes the name
            // field and opens it for editing with its arrow shown.
            case PhraseActions.AnimoPanel_SetNameToImogenName:
                var characterAsset = PrefabLibrary.Instance.GetCharacterAsset(agentId);
                CommonSaveData.SetCharacterName(agentId, characterAsset.ImogenName);
                uiState.IsAnimoPanelEnabled = true;
                ui.ShowPanel(Panels.Character);
                ui.CharacterPanel.NameField.Update();
                ui.CharacterPanel.NameField.OnEditClicked();
                ui.CharacterPanel.NameField.Arrow.IsShowing = true;
                break;

            case PhraseActions.AnimoPanel_OpenCosmetics:
                uiState.IsAnimoPanelEnabled = true;
                ui.ShowPanel(Panels.Character);
                uiState.IsCosmeticsTabEnabled = true;
                editor.GridSelection.SelectCharacter(agentId);
                ui.CharacterPanel.CurrentTab = CharacterPanelTabs.Cosmetics;
                ui.ShowPanel(Panels.Character);
                break;

            case PhraseActions.AnimoPanel_ClosePanel:
                if (ui.CurrentPanel == Panels.Character)
                    ui.ShowPanel(Panels.None);
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Does nothing off quest islands. QuestIsland_Min and FocusQuest2 to FocusQuest5 map to quest
    /// numbers 1 to 5, and the camera focuses on that quest behaviour's first marker.
    /// </summary>
    private static void HandleFocusQuestAction(PhraseActions action)
    {
        var level = LevelManager.Instance.Level;
        if (level?.LevelType != LevelTypes.QuestIsland)
            return;

        if (action == PhraseActions.QuestIsland_SpawnAnimo)
            SpawnIntroCharacter(level);

        var questIndex = action switch
        {
            PhraseActions.QuestIsland_Min => 1,
            PhraseActions.QuestIsland_FocusQuest2 => 2,
            PhraseActions.QuestIsland_FocusQuest3 => 3,
            PhraseActions.QuestIsland_FocusQuest4 => 4,
            PhraseActions.QuestIsland_FocusQuest5 => 5,
            _ => (int?)null
        };

        if (questIndex is not { } value) return;

        var questBehaviour = LevelManager.Instance.Overworld.IslandController.GetQuestBehaviour(value);
        var marker = questBehaviour == null ? null : questBehaviour.Markers[0];

        if (marker != null)
            LevelEditor.Instance.CameraController.Focus(marker, 0f);
    }

    /// <summary>
    /// Prefers unlocked characters that aren't training, then any unlocked character, then the
    /// library's IntroCharacter, and places the choice at the island's AnimoSpawnPosition. The
    /// pooled list handle is disposed when the method returns.
    /// </summary>
    private static void SpawnIntroCharacter(Level level)
    {
        var islandAsset = LevelManager.Instance.Overworld.CurrentIslandAsset;
        var cell = islandAsset.AnimoSpawnPosition.ToAnimo();
        using var _ = PooledList<int>.Acquire(out var availableCharacters);
        foreach (var asset in PrefabLibrary.Instance.Characters)
        {
            if (!CommonSaveData.IsCharacterUnlocked(asset.Id)) continue;

            if (TrainingSessionManager.Instance.IsAgentTraining(asset.Id)) continue;

            availableCharacters.Add(asset.Id);
        }

        if (availableCharacters.Count == 0)
        {
            foreach (var asset in PrefabLibrary.Instance.Characters)
            {
                if (!CommonSaveData.IsCharacterUnlocked(asset.Id)) continue;
                availableCharacters.Add(asset.Id);
            }
        }

        var character = availableCharacters.Pick() ?? PrefabLibrary.Instance.IntroCharacter.Id;

        level.Controller.TryAddCharacterToGridAndLevel(character, new GridTransform(cell), true);
    }

    /// <summary>
    /// The said flag is written before the story-state check. So a dialogue dropped because Imogen
    /// is absent still counts as said, and if OneTimeOnly it won't play later without force.
    /// </summary>
    public void TriggerDialogue(Dialogue dialogue, bool force = false)
    {
        if (dialogue == null)
        {
            dialogue = this.MissingDialogue;
            Debug.LogError("Missing Dialogue!");
        }

        if (dialogue.OneTimeOnly)
        {
            if (!force && CommonSaveData.HasSaidDialogue(dialogue.DialogueId)) return;
        }

        CommonSaveData.SetSaidDialogue(dialogue.DialogueId, true);

        var state = CommonSaveData.GetCurrentStoryState();
        if (state is { IsImogenPresent: false })
        {
            return;
        }

        // Starts now if nothing is playing; otherwise it waits in the queue until MoveNext
        // finishes the current dialogue.
        if (CurrentDialogue == null)
            this.DoTrigger(dialogue);
        else
            _pendingDialogues.Enqueue(dialogue);
    }

    /// <summary>
    /// Checks the current phrase, every phrase of the current dialogue (including phrases already
    /// played), and every queued dialogue.
    /// </summary>
    public bool IsActionEnqueued(PhraseActions actionTrigger)
    {
        if (this.CurrentPhrase?.Action == actionTrigger) return true;

        if (CurrentDialogue)
        {
            foreach (var phrase in CurrentDialogue.Phrases)
            {
                if (phrase.Action == actionTrigger)
                    return true;
            }
        }

        foreach (var dialogue in _pendingDialogues)
        {
            foreach (var phrase in dialogue.Phrases)
            {
                if (phrase.Action == actionTrigger)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Lets DialogueReceiver hold a timeline until the dialogue is neither current nor queued.
    /// Throws on null.
    /// </summary>
    public bool IsDialogueEnqueued(Dialogue dialogue)
    {
        if (dialogue == null) throw new ArgumentNullException();

        if (this.CurrentDialogue == dialogue) return true;

        return _pendingDialogues.Contains(dialogue);
    }

    #endregion
}
