/*
 * Drives the island tutorial as one async sequence started from Initialize. It resets this
 * island's quest progress, waits until the level is playing and removes crystals. It then locks
 * down the shared UIState and plays the intro, dense and fjord chapters in turn. Saved tutorial
 * state gates each chapter, so a restarted run resumes at the first unfinished one, and during the
 * sequence dialogue phrases trigger side effects through PhraseActions.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Objects.Crystal;
using BrivoRo.Animo.Rewards.Categories;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;
using UnityEngine.UI;

public class TutorialQuestController : QuestIslandController
{
    [Header("SharedObjects")]
    public GameObject PositionHighlight;
    public GameObject ReminderCanvas;
    public Button DoItForMeButton;
    public Button SkipButton;
    public CharacterAsset IntroCharacter;

    [ReadOnly]
    [SerializeField] private GameObject CurrentReminder;
    public float ReminderDelaySecs = 4f;

    public UIState State => UIState.Instance;
    public LevelEditor LevelEditor => LevelEditor.Instance;

    [Header("Debug State")]
    [ReadOnly]
    [SerializeField] string DebugPhase;

    /// <summary>
    /// Frame of the latest click on each button; the Was...Clicked methods compare it with the
    /// current frame, so a click reads true only during the frame it happened and must be polled
    /// every frame.
    /// </summary>
    int _doItButtonClickFrame;
    int _skipButtonClickFrame;

    [Header("Chapters")]
    [SerializeField] IntroTutorialChapter IntroChapter;
    [Space]
    [SerializeField] DenseTutorialChapter DenseChapter;
    [Space]
    [SerializeField] SparseTutorialChapter SparseChapter;
    [Space]
    [SerializeField] FjordTutorialChapter FjordChapter;

    public override async void Initialize(IslandController controller, List<QuestBehaviour> questBehaviours)
    {
        var islandAsset = controller.IslandAsset;
        // Each quest on this island is set to not completed and zero attempts, and its manual lock
        // is reset, before base initialization.
        foreach (var questAsset in islandAsset.QuestAssets)
        {
            CommonSaveData.SetQuestCompleted(questAsset.QuestId, false);
            CommonSaveData.SetQuestAttempts(questAsset.QuestId, 0);
            questAsset.Options.UnlockCondition.ResetManualLock(questAsset.QuestId);
        }

        base.Initialize(controller, questBehaviours);

        // Yields at least one frame, then keeps yielding until the level is playing; a
        // cancellation here returns before any UI or save state changes.
        do
        {
            try
            {
                await YieldAndLogPhase("WaitForPlay");
            }
            catch (OperationCanceledException)
            {
                return;
            }
        } while (!controller.Level.IsPlaying);

        // The using declaration holds the lease until Initialize exits, so it spans every awaited
        // chapter below.
        using var leases = controller.Level.Grid.LeaseObjectsOfType<CrystalObject>();
        foreach (var crystal in leases.List)
        {
            crystal.DestroyImmediate();
        }

        // Every UI flag goes off, the reward cap drops to 1 and only crystal categories pass;
        // later steps re-enable parts as the tutorial advances.
        State.DisableAll();
        State.MaxRewardCount = 1;

        CommonSaveData.SetItemBarItems(new List<ItemVariantId?>
        {
            new ItemVariantId(TypeIds.Apple, 0),
        }, count: 10);

        State.CategoryFilter = it => it is CrystalRewards;

        var level = controller.Level;
        var behaviour = level.Controller.GetCharacterBehaviour(IntroCharacter.Id);
        var id = behaviour.Character.CharacterId;
        CommonSaveData.SetCharacterUnlocked(id, true);

        var manager = LevelManager.Instance;
        var location = manager.GetAgentLocation(id);
        if (location.islandLocation != null)
        {
            manager.WakeUpCharacter(id);
        }

        // Detaching makes the canvas a root object, which is why OnDestroy destroys it explicitly.
        if (ReminderCanvas) ReminderCanvas.transform.SetParent(null);

        IntroChapter.Initialize(this);
        DenseChapter.Initialize(this);
        SparseChapter.Initialize(this);
        FjordChapter.Initialize(this);

        var dialogueManager = DialogueManager.Instance;
        dialogueManager.DialoguePhraseStarted += PhraseActions;

        // Saved state advances NotStarted, CompletedIntro, CompletedDense, CompletedAll, and each
        // block runs only at its predecessor state. Example: a save at CompletedIntro skips the
        // intro, plays dense, then fjord.
        try
        {
            if (CommonSaveData.GetTutorialState() == TutorialStates.NotStarted)
            {
                await IntroChapter.PlayAsync(behaviour);
                CommonSaveData.SetTutorialState(TutorialStates.CompletedIntro);
            }

            State.IsAnimoStatusEnabled = true;
            State.IsCameraMoveEnabled = true;

            if (CommonSaveData.GetTutorialState() == TutorialStates.CompletedIntro)
            {
                await DenseChapter.PlayAsync(behaviour);
                CommonSaveData.SetTutorialState(TutorialStates.CompletedDense);
            }

            CommonSaveData.SetManualUnlockClear(DenseChapter.Quest.QuestId, false);

            State.IsAnimoStatusEnabled = true;
            State.IsRewardPanelEnabled = true;
            State.IsNameBarEnabled = true;
            State.IsTrainingGraphEnabled = true;
            State.IsCosmeticsTabEnabled = true;
            State.IsAnimoPanelEnabled = true;
            State.AmountFilter = null;

            if (CommonSaveData.GetTutorialState() == TutorialStates.CompletedDense)
            {
                await FjordChapter.PlayAsync(behaviour);
            }

            // Fjord has no intermediate state: after it, or if it was already passed, the tutorial
            // is marked fully complete and the world map opens.
            CommonSaveData.SetTutorialState(TutorialStates.CompletedAll);
            manager.OpenWorldMap();
        }
        catch (OperationCanceledException)
        {
            // OK
        }
        catch (Exception ex)
        {
            // Any other failure is logged and still completes the tutorial and opens the map,
            // leaving no locked-down UI; a cancellation instead keeps the saved state for
            // resuming.
            Debug.LogException(ex);
            CommonSaveData.SetTutorialState(TutorialStates.CompletedAll);
            manager.OpenWorldMap();
        }
        finally
        {
            // Unsubscribes on every exit from the try, including cancellation.
            dialogueManager.DialoguePhraseStarted -= PhraseActions;
        }
    }

    /// <summary>
    /// Maps each dialogue phrase's action to a tutorial side effect and ignores unlisted actions.
    /// global:: is needed because this method's name, PhraseActions, hides the enum type.
    /// </summary>
    void PhraseActions(Dialogue dialogue, DialoguePhrase phrase)
    {
        var levelEditor = LevelEditor;
        var manager = levelEditor.LevelManager;

        int id = IntroCharacter.Id;

        switch (phrase.Action)
        {
            case global::PhraseActions.Tutorial_SelectAnimo:
                levelEditor.GridSelection.SelectCharacter(id);

                break;

            case global::PhraseActions.Tutorial_PutAnimoToSleep:
                PutAnimoToSleep(manager, IntroCharacter);
                break;

            case global::PhraseActions.Tutorial_EnableRewardPanel:
                State.IsRewardPanelEnabled = true;
                break;

            case global::PhraseActions.Tutorial_EnableNameBox:
                State.IsNameBarEnabled = true;
                break;

            case global::PhraseActions.Tutorial_ActivateVision:
                GlobalVisionShader.IsVisionEnabled = true;
                break;

            case global::PhraseActions.Tutorial_DeactivateVision:
                GlobalVisionShader.IsVisionEnabled = false;
                break;

            case global::PhraseActions.Tutorial_SetCloudSpeed1x:
                LevelEditor.CloudSpeed = 1;
                break;

            case global::PhraseActions.Tutorial_SetCloudSpeed2x:
                LevelEditor.CloudSpeed = 2;
                break;

            case global::PhraseActions.Tutorial_SetCloudSpeed4x:
                LevelEditor.CloudSpeed = 4;
                break;
        }
    }

    /// <summary>
    /// Does nothing if the character already has a cloud location or the manager is not in
    /// overworld mode; otherwise it places a new character at half the saved grid size of the first
    /// training cloud level and saves that level data.
    /// </summary>
    static void PutAnimoToSleep(LevelManager manager, CharacterAsset characterAsset)
    {
        var (_, cloudLocation) = manager.GetAgentLocation(characterAsset.Id);
        if (cloudLocation != null) return;

        if (manager.Mode != LevelManagerModes.Overworld) return;
        var cloudLevel = manager.TrainingCloud.CloudLevels[0];
        var character = new CharacterObject(characterAsset.Id, characterAsset.HuskId);
        var levelData = cloudLevel.LevelData;
        var center = levelData.SavedGrid.Size / 2;
        levelData.SavedGrid.PlaceOnImmediate(character, center);
        AnimoSystem.Database.Levels.Update(levelData);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public UnityYieldAwaitable YieldAndLogPhase(string debugPhase)
    {
        DebugPhase = debugPhase;
        return new UnityYieldAwaitable(this);
    }

    void OnDestroy()
    {
        // Returns the shared UIState to defaults so the tutorial's lockdown does not outlive it.
        State.ResetState();
        Destroy(ReminderCanvas);
    }

    protected void Update()
    {
        // With the skip cheat set, the tutorial is marked complete and the main island is loaded
        // in the overworld.
        if (CheatCodes.SkippedTutorial)
        {
	        var overworld = LevelManager.Instance.Overworld;
	        CommonSaveData.SetTutorialState(TutorialStates.CompletedAll);
	        overworld.LoadIsland(PrefabLibrary.Instance.MainIsland);
	        overworld.Open();
        }

        if (ReminderCanvas && AnimoUI.Instance)
        {
            // Negating a null IsShowing stays null and ?? makes it false: no dialogue box or a
            // showing box hides the canvas, and a hidden box shows it.
            ReminderCanvas.SetActive(!AnimoUI.Instance.DialogueBox?.IsShowing ?? false);
        }
    }

    public void ActivateReminder(GameObject reminder)
    {
        // At most one reminder is active: re-activating the current one does nothing, another
        // replaces it, and null just hides the current one.
        if (CurrentReminder == reminder) return;
        if (CurrentReminder)
        {
            CurrentReminder.SetActive(false);
            CurrentReminder = null;
        }
        CurrentReminder = reminder;
        if (CurrentReminder) CurrentReminder.SetActive(true);
    }

    /// <summary>
    /// With no argument it hides whatever is current; with one, only if that one is current.
    /// The hidden reminder is no longer current, so activating it again shows it.
    /// </summary>
    public void DeactivateReminder(GameObject reminder = null)
    {
        if (CurrentReminder == null) return;
        if (reminder == CurrentReminder || reminder == null)
        {
            CurrentReminder.SetActive(false);
            CurrentReminder = null;
        }
    }

    void Awake()
    {
        DoItForMeButton.onClick.AddListener(
            () => _doItButtonClickFrame = Time.frameCount);
        SkipButton.onClick.AddListener(
            () => _skipButtonClickFrame = Time.frameCount);
    }

    public bool WasDoItForMeButtonClicked() =>
        _doItButtonClickFrame == Time.frameCount;
    public bool WasSkipButtonClicked() =>
        _skipButtonClickFrame == Time.frameCount;
}
