/*
 * Shows a fixed set of reward elements for a list of reward functions, and relays their add, edit
 * and remove requests as events keyed by element index. Awake numbers each element by its position
 * and subscribes to its callbacks. Every frame, UpdateRewardElements copies the edit mode to each
 * element and hides elements beyond the UI's maximum reward count. It fills the visible ones from
 * Rewards and from the target checkpoint's statistics. The element handlers here only raise events
 * and leave any change to Rewards to the subscribers.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using BrivoRo.Animo.Data;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Unity.UI;

public class RewardList : AnimoUIElement
{
    [Header("State")]
    public RewardEditMode Mode = RewardEditMode.None;

    public List<RewardFunction> Rewards = new();
    public bool ShowCheckpointResult = false;

    [Header("References")]
    public List<RewardElement> RewardElements;

    public CheckpointData TargetCheckpoint;
    public event Action<int, RewardFunction> RewardAdded;
    public event Action<int, RewardFunction> RewardEdited;
    public event Action<int, RewardFunction> RewardRemoved;

    protected override void Awake()
    {
        base.Awake();

        for (var i = 0; i < RewardElements.Count; i++)
        {
            var ele = RewardElements[i];
            // This index ties each element to the same slot in Rewards and to that slot's
            // checkpoint statistics.
            ele.RewardIndex = i;
            ele.OnRewardAdded += OnRewardAdded;
            ele.OnRewardRemoved += OnRewardRemoved;
            ele.OnRewardEdited += OnRewardEdited;
        }
    }

    protected void Update()
    {
        UpdateRewardElements();
    }

    void GrowRewardsToIndex(int index)
    {
        for (var i = 0; i <= index; i++)
        {
            if (Rewards.Count > i)
                continue;
            Rewards.Add(null);
        }
    }

    void UpdateRewardElements()
    {
        var isElementHovered = false;
        for (var i = 0; i < RewardElements.Count; i++)
        {
            var rewardElement = RewardElements[i];
            isElementHovered |= rewardElement.IsHovered;
            rewardElement.Mode = Mode;

            var reward = i < Rewards.Count
                    ? Rewards[i] // index is within list bounds
                    : null;       // null, user is adding

            // Example: with a maximum of 3 and five elements, elements 3 and 4 are hidden and skip
            // the rest of the update.
            var shouldShow = i < UIState.Instance.MaxRewardCount;
            rewardElement.IsShowing = shouldShow;

            if (!shouldShow)
                continue;

            if (reward != null)
            {
                rewardElement.CurrentReward = reward;

                // Without a target checkpoint, both values fall back to 0.
                var checkpointFrequency = TargetCheckpoint?.MeanOccurrencesByIndex(i) ?? 0;
                var checkpointReward = TargetCheckpoint?.MeanRewardByIndex(i) ?? 0;
                rewardElement.SetCheckpointInfo(checkpointFrequency, checkpointReward);

                // A result is shown only when it is requested, a checkpoint is set, and the reward
                // is valid.
                rewardElement.IsShowingRewardResult = ShowCheckpointResult && TargetCheckpoint != null && reward.IsValid;
                rewardElement.HasReward = true;
            }
            else
            {
                // An empty slot, whether a null entry or past the end of Rewards, shows as having
                // no reward.
                rewardElement.HasReward = false;
            }
        }
    }

    private void OnRewardAdded(RewardElement rewardElement)
    {
        // An add request carries a new RewardFunction for that index; subscribers decide whether
        // to store it.
        RewardAdded?.Invoke(rewardElement.RewardIndex, new RewardFunction());
    }

    void OnRewardRemoved(RewardElement rewardElement)
    {
        // Passes the reward the element last displayed.
        RewardRemoved?.Invoke(rewardElement.RewardIndex, rewardElement.CurrentReward);
    }

    void OnRewardEdited(RewardElement element, RewardFunction updatedReward)
    {
        RewardEdited?.Invoke(element.RewardIndex, updatedReward);
    }
}
