/*
 * Lets the user pick the target of a targeted reward. Every frame, Update rebuilds _targets from
 * the committed reward's target types, using the items that are unlocked and in the level, the
 * ground materials, the characters on the grid, and the State and Height entries in
 * RewardUIOptions. It then removes the targets that UIState's TargetFilter rejects. The selector
 * count, the option info and UpdateReward all index this list, so an index is only valid for the
 * frame it was built in. IsWarning uses the same list to flag a chosen target that is no longer
 * offered.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Tools;
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
    public class RewardTargetButton : RewardButton
    {
        /// <summary>
        /// Rebuilt every frame in Update, and empty when the committed reward is not a
        /// TargetedReward.
        /// </summary>
        private readonly List<RewardTarget> _targets = new List<RewardTarget>();
        
        protected override Sprite GetCurrentSprite()
        {
            return GetTargetInfo(Element.PreviewReward.Target)?.Icon;
        }

        public override int GetSelectorCount() => _targets.Count;
        /// <summary>
        /// A target with no info gives (null, null).
        /// </summary>
        public override (string, Sprite) GetSelectorInfo(int optionIndex) =>
            GetTargetInfo(_targets[optionIndex]) ?? default;

        public override string ToolTip => "Target";

        protected override RewardFunction UpdateReward(RewardFunction currentReward, int optionIndex)
        {
            currentReward.Target = _targets[optionIndex];
            return currentReward;
        }
        
        private static (string Name, Sprite Icon)? GetTargetInfo(RewardTarget? target) => 
            PrefabLibrary.Instance.GetTargetInfo(target);

        
        protected override void Update()
        {
            base.Update();
            
            // Cleared first so a reward without targets leaves no options from the previous frame.
            _targets.Clear();
            Reward reward = Element.CurrentReward.Reward;
            if (reward is not TargetedReward targetedReward)
                return;
            // Each target type appends its entries in the order of targetedReward.Targets.
            foreach (var targetType in targetedReward.Targets)
            {
                switch (targetType)
                {
                    case RewardTargetTypes.Anything:
                        _targets.Add(RewardTarget.Anything());
                        break;
                    case RewardTargetTypes.Object:
                        // An item is offered only if it is unlocked, passes the reward's object
                        // filter, and is accessible in the level.
                        foreach (var itemAsset in PrefabLibrary.Instance.Items)
                        {
                            var objectType = itemAsset.ObjectType;
                            if (!CommonSaveData.IsItemUnlocked(objectType))
                                continue;
                            if (!targetedReward.TargetObjectTypeFilter(ObjectRegistry.GetInfo(objectType)))
                                continue;
                            if (AnimoUI.AccessibleItemsInLevel.Contains(objectType))
                                _targets.Add(RewardTarget.ObjectType(objectType));
                        }

                        break;
                    case RewardTargetTypes.Ground:
                        foreach (var groundMaterial in EnumUtils<GroundMaterials>.Values)
                        {
                            if (!targetedReward.TargetGroundMaterialFilter(groundMaterial))
                                continue;
                            // The Empty material is skipped even when the filter accepts it.
                            switch (groundMaterial)
                            {
                                case GroundMaterials.Empty:
                                    continue;
                            }
                            
                            _targets.Add(RewardTarget.Ground(groundMaterial));
                        }

                        break;
                    case RewardTargetTypes.Character:
                        // These flags add Autonimo once for all negative ids, and AnyCharacter
                        // once, just before the first positive-id character. For example, ids -2,
                        // 3, -1, 5 give Autonimo, AnyCharacter, Character 3, Character 5.
                        var hasAnyCharacter = false;
                        var hasAutonimo = false;
                        foreach (var character in AnimoUI.LevelEditor.Level.Grid.Characters)
                        {
                            // The selected character is left out unless the reward allows
                            // targeting oneself.
                            if (character.CharacterId == AnimoUI.SelectedCharacterId && !targetedReward.CanUserTargetSelf)
                                continue;
                            
                            switch (character.CharacterId)
                            {
                                case < 0:
                                    // This break leaves only the switch, and the loop goes on to
                                    // the next character.
                                    if (hasAutonimo)
                                        break;
                                    
                                    hasAutonimo = true;
                                    _targets.Add(RewardTarget.Autonimo());
                                    break;
                                case 0:
                                    // A character id of 0 on the grid is treated as an error and
                                    // throws.
                                    throw new Exception("Character with CharacterId 0 is detected on grid");
                                case > 0:
                                    if (!hasAnyCharacter)
                                    {
                                        hasAnyCharacter = true;
                                        _targets.Add(RewardTarget.AnyCharacter());
                                    }

                                    _targets.Add(RewardTarget.Character(character.CharacterId));
                                    break;
                            }
                        }
                        break;
                    case RewardTargetTypes.Block:
                        _targets.Add(RewardTarget.Block());
                        break;
                    case RewardTargetTypes.State:
                        // A state is offered only if the State category in RewardUIOptions has an
                        // info with the same id. The inner loop checks every info, so a repeated
                        // id adds the state once per match.
                        foreach (var state in EnumUtils<CharacterObject.States>.Values)
                        {
                            foreach (var customTargetInfo in PrefabLibrary.Instance.RewardUIOptions.GetTargetInfoCategory(RewardTargetTypes.State).Infos)
                                if (customTargetInfo.Id == (int)state)
                                    _targets.Add(RewardTarget.State(state));
                        }
                        break;
                    case RewardTargetTypes.Height:
                        var customTargetInfos = PrefabLibrary.Instance.RewardUIOptions.GetTargetInfoCategory(RewardTargetTypes.Height)?.Infos;
                        // Without a Height category, no heights are offered.
                        if (customTargetInfos == null)
                            break;
                        foreach (var customTargetInfo in customTargetInfos)
                        {
                            if (!targetedReward.TargetHeightsFilter(customTargetInfo.Id))
                                continue;
                            _targets.Add(RewardTarget.Height(customTargetInfo.Id));
                        }
                        break;
                    case RewardTargetTypes.Fail:
                        _targets.Add(RewardTarget.Fail());
                        break;
                    case RewardTargetTypes.Nothing:
                        _targets.Add(RewardTarget.Nothing());
                        break;
                    default:
                        // A target type not handled above throws.
                        throw new ArgumentOutOfRangeException();
                }
            }
            // When TargetFilter is null, the ?. gives null rather than false, so nothing is
            // removed. Only an explicit false removes a target.
            _targets.RemoveAll(it => UIState.Instance.TargetFilter?.Invoke(it) == false);
        }
        
        /// <summary>
        /// Needy while the selector is open, or when the interaction takes a target and none is
        /// set.
        /// </summary>
        public override bool IsNeedy => IsSelectorOpen || Element.CurrentReward.Reward?.HasTarget == true && !Element.CurrentReward.Target.HasValue;
        /// <summary>
        /// Warns when the interaction takes a target and the chosen one is not in this frame's
        /// list, for example a character no longer on the grid. A target that is not set also
        /// warns.
        /// </summary>
        public override bool IsWarning => Element.CurrentReward.Reward is {HasTarget: true} && !TargetExists(Element.CurrentReward.Target);
        public override bool IsAbsent => Element.CurrentReward.Reward == null || !Element.CurrentReward.Reward.HasTarget;
        public override bool IsVanish => false;

        private bool TargetExists(RewardTarget? target) => target.HasValue && _targets.Contains(target.Value);
    }
}
