/*
 * Builds and caches display names for reward functions. A name is a "Fear " or "Love " prefix
 * taken from RewardAmount, followed by the interaction's name from PrefabLibrary with its {Target}
 * and {Source} placeholders filled in. While parts of the rule are unset, a partial text ending in
 * "..." is built instead. Full names are cached by sign of Scale, category id, reward id and
 * target id, and names with empty placeholders are cached per Reward. Both caches are static and
 * never cleared, and one shared StringBuilder is reused for every build.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Rewards.Categories;
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
    public static class RewardNames
    {
        /// <summary>
        /// The key is (sign of Scale, category id, reward id, target id), and null parts are part
        /// of the key.
        /// </summary>
        private static readonly Dictionary<(int, string, string, int?), string> CachedNames = new();
        private static readonly System.Text.StringBuilder Builder = new();

        private static readonly Dictionary<Reward, string> EmptyInteractions = new();

        private static (int, string, string, int?) ToTuple(RewardFunction reward)
        {
            // Math.Sign maps every positive scale to 1, so for example scales 0.5 and 3 share one
            // cached name.
            var sign = Math.Sign(reward.Scale);
            var source = reward.Category?.CategoryId;
            var interaction = reward.Reward?.RewardId;
            var target = reward.Target?.Id;
            return (sign, source, interaction, target);
        }
        
        public static string RewardName(RewardFunction reward)
        {
            if (CachedNames.TryGetValue(ToTuple(reward), out var name))
                return name;

            // Builder is shared, so its text is copied out with ToString before being cached.
            name = Builder.BuildRewardName(reward).ToString();
            CachedNames.Add(ToTuple(reward), name);
            return name;
        }
        
        /// <summary>
        /// You better call this one before using the sb again.
        /// </summary>
        private static System.Text.StringBuilder BuildRewardName(this System.Text.StringBuilder sb, RewardFunction reward)
        {
            sb.Clear();
            // The amount as an int picks the prefix: negative gives "Fear ", positive gives "Love
            // ", and zero gives none.
            switch ((int)reward.RewardAmount)
            {
                case < 0:
                    sb.Append("Fear ");
                    break;
                case > 0:
                    sb.Append("Love ");
                    break;
            }

            // With no category, only the prefix and "..." are shown.
            if (reward.Category == null)
                return sb.Append("...");
            if (reward.Reward == null)
            {
                // If the category has no info, null + "..." is just "...", so only "..." follows
                // the prefix.
                sb.Append(PrefabLibrary.Instance.GetRewardCategoryInfo(reward.Category)?.Name + "...");
                return sb;
            }
            
            var rewardInfo = PrefabLibrary.Instance.GetInteractionInfo(reward.Category, reward.Reward);
            if (rewardInfo == null)
            {
                // An interaction with no info gives a " !!! " marker after the prefix.
                sb.Append(" !!! ");
                return sb;
            }
            sb.Append(rewardInfo.Name);
            
            var source = GetSource(reward.Category);
            var target = GetTarget(reward);
            
            // Replace works on the whole builder and substitutes every occurrence of each
            // placeholder.
            sb.Replace("{Target}", target);
            sb.Replace("{Source}", source);
            return sb;
        }
        
        private static string GetTarget(RewardFunction reward)
        {
            if (reward.Reward == null)
                return "!!!";
            // An interaction without a target puts empty text in place of {Target}.
            if (!reward.Reward.HasTarget)
                return "";
            if (reward.Target == null)
                return "...";
            return PrefabLibrary.Instance.GetTargetInfo(reward.Target)?.Name ?? "!!!";
        }
        
        private static string GetSource(RewardCategory source)
        {
            // A null AssociatedObject gives "!!!" and the Animo type id gives "An Animo". Any
            // other value is looked up as an item asset and its display name is used.
            return source.AssociatedObject switch
            {
                null => "!!!",
                TypeIds.Animo => "An Animo",
                _ => PrefabLibrary.Instance.GetItemAsset(source.AssociatedObject).DisplayName
            };
        }
        
        public static (string Name, Sprite Icon)? GetEmptyInteraction(RewardCategory source, Reward reward)
        {
            var original = PrefabLibrary.Instance.GetInteractionInfo(source, reward);
            if (original == null)
                return default;

            // The cache is keyed by the reward only, so the stored name is the one built on the
            // first lookup for that reward, whatever category is passed later. The icon is read
            // fresh on each call.
            if (EmptyInteractions.TryGetValue(reward, out var cachedName))
                return (cachedName, original.Icon);
            
            cachedName = original.Name.Replace("{Target}", "...").Replace("{Source}", "...");
            EmptyInteractions[reward] = cachedName;
            return (cachedName, original.Icon);
        }
    }
}
