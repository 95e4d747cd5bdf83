/*
 * Shows one character as a clickable box whose look and click action follow that character's live
 * state. Each frame it looks up the character's body in the current level and its cloud location.
 * It uses these to set animator flags and to switch the portrait between the husk sprite and the
 * normal icon. SetCharId binds the character and records its selected checkpoint timestamp. While
 * the box is enabled, any newer checkpoint row for that character fires a one-shot animator
 * trigger. A click either toggles the character panel, selects the character on the grid, opens
 * its training cloud or arms the placement tool.
 */
#region
using BrivoRo.Animo.Data;
using BrivoRo.Animo.Data.Database;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
#endregion

namespace BrivoRo.Animo.Unity.UI {
    public class CharacterBox : AnimoButtonElement {

        #region Public Data

        [FormerlySerializedAs("CharacterPortraits")]
        [Header("Child Refs")]

        public Image CharacterPortrait;

        public Button CheckpointBubble;

        public Button AttentionBubble;

        public Button NewCosmeticBubble; 

        /// <summary>
        /// Null means no character is bound. OnZZZPressed and the training-cloud click branch test
        /// it before reading Value.
        /// </summary>
        private int? _characterId;

        /// <summary>
        /// Checkpoints at or before this timestamp are ignored by OnCheckpointModified. It is only
        /// set in SetCharId, so every later checkpoint row newer than the value taken at binding
        /// fires the trigger.
        /// </summary>
        private long _lastCheckpointTime;

        /// <summary>
        /// Overwritten every Update from the level body, so values set from outside last at most
        /// one frame.
        /// </summary>
        public bool IsHusk;

        [Header("Animation")]
        public Animator Animator;

        [AnimatorParameter]
        public int Anim_IsHovered;

        [AnimatorParameter]
        public int Anim_IsTraining;

        [AnimatorParameter]
        public int Anim_RequiresAttention;

        [AnimatorParameter]
        public int Anim_IsActive;

        [AnimatorParameter]
        public int Anim_IsSelectedTool;

        [AnimatorParameter]
        public int Anim_IsSelectedOnGrid;

        [AnimatorParameter]
        public int Anim_IsOnThisIsland;
        
        [AnimatorParameter]
        public int Anim_OnNewCheckpointReceived;

        [AnimatorParameter]
        public int Anim_IsHusk;

        #endregion

        #region Private Properties

        private bool IsSelectedTool => AnimoUI.SelectedToolCharacterId == _characterId;

        private bool IsSelectedOnGrid => AnimoUI.SelectedGridCharacterId == _characterId;

        private bool IsSelected => AnimoUI.SelectedCharacterId == _characterId;

        #endregion

        #region Implementation of IAnimoUIElement

        public override string ToolTip => CommonSaveData.GetCharacterName(_characterId);

        #endregion

        #region Engine Hooks
        
        protected override void Awake () {
            base.Awake();
            // The checkpoint bubble opens the bound character's cloud instead of running the box's
            // own click logic.
            CheckpointBubble.onClick.AddListener(OnZZZPressed);
        }

        private void OnZZZPressed() {
            // Does nothing while the overworld shows the tutorial island, and does nothing when no
            // character is bound.
            if (LevelManager.Overworld.CurrentIslandAsset == PrefabLibrary.Instance.TutorialIsland) return;
            if (_characterId == null) return;
            var charIsland = LevelManager.GetAgentLocation(_characterId.Value).cloudLocation;
            LevelManager.OpenCloud(charIsland);
        }

        private void Update() {
            var level= LevelManager.Level;
            // The level object is tested with Unity's bool conversion, so there is no body lookup
            // when no level is loaded. A missing body leaves characterBehaviour null, which makes
            // IsHusk and IsOnThisIsland false.
            var characterBehaviour= !level ? null : level.Controller.GetCharacterBehaviour(_characterId);
            IsHusk = characterBehaviour && characterBehaviour.IsInHuskMode;

            Animator.TrySetBool(Anim_IsActive, true);
            Animator.TrySetBool(Anim_IsHovered, IsHovered);
            // The cloud slot is only looked up when a character is bound. Otherwise it stays null
            // and every cloud-dependent flag is false.
            int? cloudSlot = _characterId is {} charId ? LevelManager.GetAgentLocation(charId).cloudLocation : null;
            bool hasCloudSlot= cloudSlot != null;
            bool isTrainingCloudOpen = LevelManager.Mode == LevelManagerModes.TrainingCloud;
            // Training is shown whenever the character has a cloud slot, except when that slot is
            // the one currently open in the training cloud. Example: slot 2 with mode
            // TrainingCloud at index 2 gives false, at index 1 gives true, and any other mode
            // gives true.
            Animator.TrySetBool(Anim_IsTraining, hasCloudSlot && isTrainingCloudOpen ? LevelManager.TrainingCloud.CurrentIndex != cloudSlot : hasCloudSlot);
            // Attention is needed only when the character has a cloud slot, has a body in the
            // level and that body is helpless.
            Animator.TrySetBool(Anim_RequiresAttention, cloudSlot != null && characterBehaviour && characterBehaviour.IsHelpless);
            Animator.TrySetBool(Anim_IsOnThisIsland, characterBehaviour);
            Animator.TrySetBool(Anim_IsSelectedTool, IsSelectedTool);
            Animator.TrySetBool(Anim_IsSelectedOnGrid, IsSelectedOnGrid);
            Animator.TrySetBool(Anim_IsHusk, IsHusk);

            // When no character asset is found the portrait is left as it was and not cleared.
            var charAsset= PrefabLibrary.Instance.GetCharacterAsset(_characterId);
            if(charAsset) 
                CharacterPortrait.sprite = IsHusk ? charAsset.HuskSprite : charAsset.Icon;
        }

        /// <summary>
        /// The checks run in priority order. If the box is already the selected character, the
        /// character panel is toggled. Otherwise, if grid selection succeeds, the Select tool is
        /// chosen. Otherwise, in training-cloud mode with a cloud slot, that cloud is opened.
        /// Failing all of these, the Character tool is armed to place this id, which may be null.
        /// </summary>
        protected override void OnButtonClick() {
            if (IsSelected) {
                AnimoUI.TogglePanel(Panels.Character);
                return;
            }
            
            var selectedOnGrid = LevelEditor.GridSelection.SelectCharacter(_characterId);
            if (selectedOnGrid) {
                LevelEditor.SetTool(LevelEditorTools.Select);
                return;
            }

            if (LevelManager.Mode == LevelManagerModes.TrainingCloud && _characterId != null) {
                var charIsland = LevelManager.GetAgentLocation(_characterId.Value).cloudLocation;
                if (charIsland != null) {
                    LevelManager.OpenCloud(charIsland.Value);
                    return;
                }    
            }
            
            LevelEditor.SetTool(LevelEditorTools.Character);
            LevelEditor.CharacterTool.CharacterIdToPlace = _characterId;
        }

        #endregion
        
        #region UIBehaviour
        
        private void OnEnable() {
            // Subscribes here and unsubscribes in OnDisable, so disabled boxes get no checkpoint
            // events.
            AnimoSystem.Database.Checkpoints.TableModified += OnCheckpointModified;
        }

        protected override void OnDisable() {
            base.OnDisable();
            AnimoSystem.Database.Checkpoints.TableModified -= OnCheckpointModified;
        }

        #endregion
        
        #region Callbacks
        /// <summary>
        /// Ignores rows for other agents and rows not newer than the bound timestamp. The
        /// modification type is not checked, so any qualifying change fires the trigger.
        /// </summary>
        private void OnCheckpointModified(CheckpointData checkpointData, ModificationType modificationType) {
            if (checkpointData.AgentId != _characterId) return;
            if (checkpointData.Timestamp <= _lastCheckpointTime) return;
            Animator.TrySetTrigger(Anim_OnNewCheckpointReceived);
        }

        #endregion
        
        #region Public Methods
        
        /// <summary>
        /// Rebinding the same id returns early and keeps the stored timestamp. A new id reads that
        /// agent's selected checkpoint timestamp, using 0 when no agent record comes back, so then
        /// any positive timestamp counts as new.
        /// </summary>
        public void SetCharId(int? agentId) {
            if (_characterId == agentId) return;
            _characterId = agentId;
            _lastCheckpointTime = AnimoSystem.Database.Agents.Get(agentId)?.SelectedCheckpointTimestamp ?? 0;
        }

        #endregion
    }
}
