/*
 * Central UI controller. Its per-frame Update reads the level manager mode, the shared UI state
 * and the dialogue state, and from them sets which bars, panels, dialogue boxes and navigation
 * buttons show. It also rebuilds per-frame lists of item types in the level, reward categories and
 * unlocked content. A panel and its bar are kept consistent: ShowPanel switches to the panel's
 * bar, and SetBar closes any panel that does not belong to the new bar. Child elements report
 * pointer enter and exit through OnElementHover and OnElementExit. The resulting hover list,
 * together with an open panel, blocks grid interaction.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Game.UI;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards.Categories;
using BrivoRo.Animo.Tools;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.UI
{
    public class AnimoUI : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// Static and recomputed every Update from the character name field; also cleared when this
        /// component is disabled.
        /// </summary>
        public static bool IsEditingText { get; set; }

        /// <summary>
        /// Assigned in Awake, so the most recently awakened instance wins.
        /// </summary>
        public static AnimoUI Instance { get; private set; }


        public LevelEditor LevelEditor;
        public Graphic BlockerGraphic;

        public AnimoPhotoBooth PhotoBooth;
        public Tooltip Tooltip;

        [Header("Fadeout")]
        public Animator FadeoutAnimator;
        [AnimatorParameter(nameof(FadeoutAnimator))] public int Anim_Fadeout;

        [Header("Panels")]
        public CharacterPanel CharacterPanel;
        public ItemPanel ItemPanel;
        public InfoPanel InfoPanel;
        public SettingsPanel SettingsPanel;
        public DialogueBox DialogueBox;
        public DialogueBox SecondaryDialogueBox;
        public AnimoTrainingPanel AgentSessionPanel;
        public SelectorPopUp SelectorPopUp;
        public TrainingSettingsBar TrainingSettingsBar;
        public ToolBar ToolBar;
        public StatusPanel StatusPanel;
        public CharacterUnlockPrompt UnlockPrompt;
        public CosmeticUnlockNotification CosmeticNotification;
        public DiscoverItemNotification DiscoverItemNotification;
        public GameObject DiscoveryModeReminder;
        public GameObject DemoModePopup;

        [Header("Bars")]
        public CharacterBar CharacterBar;
        public ItemBar ItemBar;

        [Header("Navigation Buttons")]
        public GoToCloudButton CloudButton;
        public GoToMapButton MapButton;
        public ReturnToIslandButton ReturnToIslandButton;
        public SettingsButton SettingsButton;
        public InfoPanelButton InfoPanelButton;
        
        /// <summary>
        /// The three collections below are cleared every Update before the no-level early return,
        /// so they are empty whenever no level is loaded.
        /// </summary>
        public List<TypeIds> AccessibleItemsInLevel { get; } = new List<TypeIds>();
        public HashSet<TypeIds> CurrentItemsInLevel { get; } = new HashSet<TypeIds>();
        public List<RewardCategory> AvailableRewardSources { get; } = new List<RewardCategory>();

        /// <summary>
        /// Filled by AnimoUIElement pointer enter, and emptied by pointer exit and OnDisable;
        /// OnElementHover skips duplicates, so each element appears at most once.
        /// </summary>
        public readonly List<AnimoUIElement> HoveredElements = new List<AnimoUIElement>();
        public Bars CurrentBar;
        public Panels CurrentPanel;
        /// <summary>
        /// These two lists are rebuilt only after the no-level return in Update, so without a level
        /// they keep their last contents.
        /// </summary>
        public List<int> UnlockedCharacterVariants = new List<int>();
        public List<TypeIds> UnlockedItemIds = new List<TypeIds>();

        
        public int? SelectedGridCharacterId => (LevelEditor.GridSelection.CurrentGridObject as CharacterObject)?.CharacterId;

        public int? SelectedToolCharacterId => (LevelEditor.CurrentTool as CharacterTool)?.CharacterIdToPlace;

        /// <summary>
        /// Grid selection wins over the placement tool: with character 3 selected and the tool
        /// placing 5, the result is 3.
        /// </summary>
        public int? SelectedCharacterId => SelectedGridCharacterId ?? SelectedToolCharacterId;

        public bool IsPanelOpen => CurrentPanel != Panels.None;

        protected void Awake()
        {
            Instance = this;

            // The character bar is the starting bar; Update also forces it whenever tools are
            // unavailable.
            CurrentBar = Bars.Character;
        }

        /// <summary>
        /// Background click priority: advance the primary dialogue, else the secondary dialogue,
        /// else dismiss the cosmetic notification and close the open panel unless the pointer is
        /// over it.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (DialogueBox.IsShowing)
            {
                DialogueBox.OnNextClicked();
            }
            else if (SecondaryDialogueBox.IsShowing)
            {
                SecondaryDialogueBox.OnNextClicked();
            }
            else
            {
                if (CosmeticNotification.IsShowing) CosmeticNotification.Dismiss();
                var panel = GetPanel(CurrentPanel);

                // GetPanel returns null for Panels.None, so nothing happens when no panel is open.
                if (panel && !panel.IsHovered) ShowPanel(Panels.None);
            }
        }

        public void ShowDemoModePopup()
        {
            DemoModePopup.gameObject.SetActive(true);
        }

        private void Update()
        {
            var manager = LevelEditor.LevelManager;
            var level = manager.Level;

            FadeoutAnimator.TrySetFloat(Anim_Fadeout, manager.FadeoutAmount);

            var uiState = UIState.Instance;

            var isWorldMap = manager.Mode == LevelManagerModes.WorldMap;
            
            var isMainIsland = manager.Mode == LevelManagerModes.Overworld && level && level.LevelType == LevelTypes.MainIsland;
            // Unlike isMainIsland, this does not require a loaded level, only the overworld's
            // current island asset.
            var isTutorialIsland = manager.Mode == LevelManagerModes.Overworld && LevelEditor.LevelManager.Overworld.CurrentIslandAsset == PrefabLibrary.Instance.TutorialIsland;
            
            // On the world map, only the settings panel may stay open.
            if (isWorldMap && CurrentPanel is not(Panels.Settings or Panels.None)) ShowPanel(Panels.None);

            var showToolBar = uiState.AreToolsEnabled && LevelEditor.IsLevelEditable;
            // Without editable tools, the character bar is forced; through SetBar this also closes
            // an open item panel.
            if (!showToolBar) SetBar(Bars.Character);

            ToolBar.IsShowing = showToolBar;

            // The null-conditional makes both flags false when no level is loaded.
            var isQuestIslandDiscoveryPhase = manager.Level?.LevelType == LevelTypes.QuestIsland && manager.Overworld.IslandController.IsInDiscoveryPhase;
            var isQuestIslandDoingIntroAnim = manager.Level?.LevelType == LevelTypes.QuestIsland && manager.Overworld.IslandController.IsDoingIntroAnim;

            var dialogueManager = DialogueManager.Instance;
            var isDialogueShown = dialogueManager != null && dialogueManager.ShouldShowDialogue;

            if (DiscoveryModeReminder)
                DiscoveryModeReminder.gameObject.SetActive(isQuestIslandDiscoveryPhase && !isQuestIslandDoingIntroAnim && !isDialogueShown);

            var showInfoPanelButton = uiState.IsNavigationEnabled && !isQuestIslandDiscoveryPhase;
            // The info button is additionally hidden on the tutorial island.
            InfoPanelButton.IsShowing = showInfoPanelButton && manager.Overworld.CurrentIslandAsset != PrefabLibrary.Instance.TutorialIsland;
            
            // Shown only for a loaded level that is neither a main nor a quest island, for example
            // a training level.
            TrainingSettingsBar.IsShowing = uiState.AreTrainingSettingsEnabled && level && level.LevelType switch {
                LevelTypes.MainIsland or LevelTypes.QuestIsland => false,
                _ => true
            };
            
            // An unlisted mode throws, so a new LevelManagerModes value needs a case here.
            var showNavigationButtons = manager.Mode switch
            {
                LevelManagerModes.Overworld => isMainIsland || isTutorialIsland,
                LevelManagerModes.WorldMap => false,
                LevelManagerModes.TrainingCloud => true,
                LevelManagerModes.MultiCloud => true,
                _ => throw new ArgumentOutOfRangeException()
            };
            
            // An open info panel counts as the navigation layout even where the mode alone would
            // hide the buttons.
            showNavigationButtons |= CurrentPanel == Panels.Info;

            // At most one dialogue box shows: the secondary one when navigation buttons are
            // visible, e.g. in TrainingCloud, otherwise the primary one.
            DialogueBox.IsShowing = isDialogueShown && !showNavigationButtons;
            SecondaryDialogueBox.IsShowing = isDialogueShown && showNavigationButtons;
            
            // Reads DialogueBox.IsShowing just assigned above, so these assignments must stay in
            // this order.
            var canNavigate = showInfoPanelButton && !DialogueBox.IsShowing;

            // Traced per mode: Overworld shows cloud and map; TrainingCloud shows cloud and
            // return; MultiCloud shows only return.
            CloudButton.IsShowing = canNavigate && manager.Mode != LevelManagerModes.MultiCloud;
            MapButton.IsShowing = canNavigate && manager.Mode == LevelManagerModes.Overworld;
            ReturnToIslandButton.IsShowing = canNavigate && manager.Mode != LevelManagerModes.Overworld;
            

            CharacterBar.IsShowing = level && uiState.IsAnimoStatusEnabled && !isWorldMap && CurrentBar == Bars.Character;
            ItemBar.IsShowing = level && !isWorldMap && CurrentBar == Bars.Item;
            CharacterPanel.IsShowing = CurrentPanel == Panels.Character;
            ItemPanel.IsShowing = CurrentPanel == Panels.Item;
            SettingsPanel.IsShowing = CurrentPanel == Panels.Settings;
            InfoPanel.IsShowing = CurrentPanel == Panels.Info;
            
            AgentSessionPanel.IsShowing = ShouldShowRewardPanel();

            // The blocker graphic takes raycasts only while a panel or either dialogue box is
            // open.
            BlockerGraphic.raycastTarget = IsPanelOpen || DialogueBox.IsShowing || SecondaryDialogueBox.IsShowing;
            LevelEditor.GridInteraction.IsBlockedByUI = IsPanelOpen || HoveredElements.Count > 0;

            var (charId, huskId) = GetCurrentSelectedCharacter();
            var selectedCharacterAsset = PrefabLibrary.Instance.GetCharacterAsset(charId);
            // Depends on CharacterPanel and ItemPanel IsShowing set above this frame; it also
            // requires a known asset for the selected character id.
            StatusPanel.IsShowing = uiState.IsAnimoStatusEnabled && selectedCharacterAsset != null && !CharacterPanel.IsShowing && !ItemPanel.IsShowing;

            PhotoBooth.TargetHuskId = huskId;
            // Uses the animator feedback field IsShowingPanel, not IsShowing, so swapping waits on
            // what the animator reports.
            PhotoBooth.CanSwap = !StatusPanel.IsShowingPanel;
            // DetectPhotoBoothState reads panel states assigned earlier in this Update.
            PhotoBooth.PhotoBoothState = DetectPhotoBoothState();

            AvailableRewardSources.Clear();
            AccessibleItemsInLevel.Clear();
            CurrentItemsInLevel.Clear();

            // Reset then OR-ed, so further editable fields can be added with more |= lines.
            IsEditingText = false;
            IsEditingText |= CharacterPanel.NameField.IsEditing;

            // Everything below needs a grid, so it is skipped without a level.
            if (!level) return;

            // The pooled set is released when Update exits; it merges access labels from all
            // objects and removes duplicates before they are copied to the list.
            using var labelsLease = PooledSet<TypeIds>.Acquire(out var accessibleLabels);

            foreach (var gridObject in level.Grid.Objects)
            {
                // Empty grid entries are skipped.
                if(gridObject == null) continue;
                
                gridObject.Info.GetAccessSet(accessibleLabels);
                CurrentItemsInLevel.Add(gridObject.TypeId);
            }

            foreach (var label in accessibleLabels)
            {
                AccessibleItemsInLevel.Add(label);
            }

            foreach (var category in RewardRegistry.Instance.Categories)
            {
                if(!category.AppliesToGrid(level.Grid)) continue;
                // A null filter admits every category; only an explicit false result excludes one.
                if (UIState.Instance.CategoryFilter?.Invoke(category) == false)
                {
                    continue;
                }
                
                AvailableRewardSources.Add(category);
            }

            UnlockedCharacterVariants.Clear();
            UnlockedItemIds.Clear();
            
            foreach (var characterAsset in PrefabLibrary.Instance.Characters)
                if (characterAsset.IsUnlocked) UnlockedCharacterVariants.Add(characterAsset.Id);

            foreach (var itemAsset in PrefabLibrary.Instance.Items)
            {
                // Only items that are unlocked and unlockable count, and lockable gates are always
                // left out.
                if (itemAsset.IsUnlocked && itemAsset.CanBeUnlocked && itemAsset.ObjectType != TypeIds.LockableGate)
                    UnlockedItemIds.Add(itemAsset.ObjectType);
            }
        }

        /// <summary>
        /// True only when the reward panel is enabled, the character panel is closed, a non-zero
        /// character id is selected, and that agent has an island location.
        /// </summary>
        public bool ShouldShowRewardPanel()
        {
            if (!UIState.Instance.IsRewardPanelEnabled) return false;
            if (CharacterPanel.IsShowing) return false;

            return SelectedCharacterId is { } selectedCharId and not 0 && LevelEditor.LevelManager.GetAgentLocation(selectedCharId).islandLocation != null;
        }

        /// <summary>
        /// The status panel takes priority over the character panel; character panel tabs without a
        /// listed state map to None.
        /// </summary>
        private PhotoBoothStates DetectPhotoBoothState()
        {
            if (StatusPanel.IsShowing) return PhotoBoothStates.Status;

            if (CharacterPanel.IsShowing)
            {
                return CharacterPanel.CurrentTab switch
                {
                    CharacterPanelTabs.Nature => PhotoBoothStates.NaturePanel,
                    CharacterPanelTabs.Cosmetics => PhotoBoothStates.CosmeticsPanel,
                    CharacterPanelTabs.Progress => PhotoBoothStates.ProgressPanel,
                    _ => PhotoBoothStates.None
                };
            }

            return PhotoBoothStates.None;
        }


        /// <summary>
        /// Priority is the dragged character, then the grid selection, then the placement tool.
        /// Husk id is the variant id for placed characters and a library lookup for the tool;
        /// (null, null) is returned when none applies.
        /// </summary>
        private (int? charId, int? huskId) GetCurrentSelectedCharacter()
        {
            if (LevelEditor == null) return (default, default);

            if (LevelEditor.Dragger.DraggedObjectBehaviour is CharacterBehaviour draggedCharBeh) return (draggedCharBeh.Character.CharacterId, draggedCharBeh.Character.VariantId);
            if (LevelEditor.GridSelection.CurrentBehaviour is CharacterBehaviour charBeh) return (charBeh.Character.CharacterId, charBeh.Character.VariantId);
            if (LevelEditor.CurrentTool is CharacterTool charTool) return (charTool?.CharacterIdToPlace, PrefabLibrary.Instance.GetCharacterHuskId(charTool?.CharacterIdToPlace));

            return default;
        }


        /// <summary>
        /// Panels without a bar also close here: with Info open, SetBar(Item) finds
        /// GetPanelBar(Info) null, which differs from Item, so the panel is closed.
        /// </summary>
        public void SetBar(Bars bar)
        {
            if (bar == CurrentBar) return;

            CurrentBar = bar;

            if (GetPanelBar(CurrentPanel) != bar) ShowPanel(Panels.None);
        }

        /// <summary>
        /// The grid selection is cleared for the item panel before any other check. A disabled
        /// character panel request is ignored outright.
        /// </summary>
        public void ShowPanel(Panels panel)
        {
            if (panel == Panels.Item) LevelEditor.GridSelection.SelectNull();
            if (panel == Panels.Character && !UIState.Instance.IsAnimoPanelEnabled) return;
            
            // Set before SetBar, so SetBar sees the new panel already matching its bar and does
            // not close it again.
            CurrentPanel = panel;

            if (GetPanelBar(panel) is { } barType) SetBar(barType);
        }

        private static Bars? GetPanelBar(Panels panel)
        {
            return panel switch
            {
                Panels.Character => Bars.Character,
                Panels.Item => Bars.Item,
                _ => null
            };
        }

        /// <summary>
        /// Maps the enum to its panel component; values other than those listed throw.
        /// </summary>
        private AnimoPanelElement GetPanel(Panels panel)
        {
            return panel switch
            {
                Panels.None => null,
                Panels.Character => CharacterPanel,
                Panels.Item => ItemPanel,
                Panels.Info => InfoPanel,
                Panels.Settings => SettingsPanel,
                _ => throw new ArgumentOutOfRangeException(nameof(panel), panel, null)
            };
        }

        /// <summary>
        /// Requesting the panel that is already open closes it.
        /// </summary>
        public void TogglePanel(Panels panel) => ShowPanel(CurrentPanel == panel ? Panels.None : panel);

        public void OnElementHover(AnimoUIElement element)
        {
            if (!HoveredElements.Contains(element)) HoveredElements.Add(element);
        }

        public void OnElementExit(AnimoUIElement element) => HoveredElements.Remove(element);

        private void OnDisable() => IsEditingText = false;

        /// <summary>
        /// Acts only in the overworld on islands other than the tutorial and main islands. It opens
        /// the info panel if needed, then highlights the bubble's quest for that island.
        /// </summary>
        public void OnQuestBubbleClick(QuestBubble questBubble)
        {
            if (questBubble.QuestBehaviour == null) return;
            if (LevelManager.Instance.Mode != LevelManagerModes.Overworld) return;
            var island = LevelManager.Instance.Overworld.CurrentIslandAsset;
            if (island == PrefabLibrary.Instance.TutorialIsland || island == PrefabLibrary.Instance.MainIsland) return;

            if (CurrentPanel != Panels.Info) TogglePanel(Panels.Info);
            InfoPanel.HighlightQuest(questBubble.QuestBehaviour.QuestAsset, island);
        }
    }
}
