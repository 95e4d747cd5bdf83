/*
 * Serializable settings that map reward amounts, categories and targets to tooltip and sprite
 * pairs for the reward UI. PrefabLibrary reads them through its RewardUIOptions field. Each lookup
 * scans its list in order and returns the first match, or null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using BrivoRo.Animo.Rewards;

[Serializable]
public class RewardUISettings
{
    [Serializable]
    public struct RewardAmountInfo
    {
        public RewardAmounts Amount;
        public Sprite Sprite;
        public string Tooltip;
        /// <summary>
        /// Tooltip comes first, matching the (Name, Icon) shape that PrefabLibrary returns.
        /// </summary>
        public (string, Sprite) GetInfo() => (Tooltip, Sprite);
    }

    [Serializable]
    public class RewardCategoryInfo
    {
        [FormerlySerializedAs("Source")]
        public string CategoryId;
        public Sprite Sprite;
        public string Tooltip;
        public (string, Sprite) GetInfo() => (Tooltip, Sprite);
        /// <summary>
        /// Returns the first interaction whose Id matches, or null.
        /// </summary>
        public InteractionInfo GetInteractionInfo(string id)
        {
            foreach (var interaction in Interactions)
            {
                if (interaction.Id == id)
                    return interaction;
            }

            return null;
        }

        public List<InteractionInfo> Interactions = new();
    }

    [Serializable]
    public class TargetCategories
    {
        public RewardTargetTypes TargetType;
        public List<CustomTargetInfo> Infos;
    }

    [Serializable]
    public struct CustomTargetInfo
    {
        public int Id;
        public string Tooltip;
        public Sprite Sprite;
        public (string, Sprite) GetInfo() => (Tooltip, Sprite);
    }

    [Serializable]
    public struct ColorTuple
    {
        public Color MainColor;
        public Color SecondaryColor;
    }

    public List<ColorTuple> RewardColorPairs;
    public List<RewardAmountInfo> AmountInfos = new();
    [FormerlySerializedAs("IntrinsicInfos")] public List<RewardCategoryInfo> IntrinsicCategories = new();
    public List<TargetCategories> TargetInfos = new();
    public CustomTargetInfo AutonimoRewardTarget;
    public CustomTargetInfo AnyAnimoRewardTarget;
    public RewardCategoryInfo CharacterInteractions = new();

    /// <summary>
    /// The comparison is lifted to nullable, so a null amount matches no entry and returns null. A
    /// match is returned as a copy of the struct.
    /// </summary>
    public RewardAmountInfo? GetAmountInfo(RewardAmounts? amount)
    {
        foreach (var info in AmountInfos)
            if (info.Amount == amount)
                return info;

        return null;
    }

    /// <summary>
    /// Returns the first category whose TargetType matches; PrefabLibrary then searches its Infos
    /// by Id.
    /// </summary>
    public TargetCategories GetTargetInfoCategory(RewardTargetTypes targetType)
    {
        foreach (var category in TargetInfos)
            if (category.TargetType == targetType)
                return category;

        return null;
    }
}

[Serializable]
public class InteractionInfo
{
    public string Id;
    public string Name;
    public Sprite Icon;
    /// <summary>
    /// Unlike the other GetInfo methods, the text here comes from Name rather than Tooltip.
    /// </summary>
    public (string, Sprite) GetInfo() => (Name, Icon);
}
