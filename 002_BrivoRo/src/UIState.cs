/*
 * Shared UI switchboard: a static Instance holds flags that enable parts of the UI, a reward cap
 * and predicate filters, which other code sets and reads. DisableAll turns every flag off.
 * ResetState restores every flag, the cap and the filters to their defaults.
 */
using System;
using BrivoRo.Animo.Rewards.Categories;
using BrivoRo.Animo.Rewards;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;

public class UIState : MonoBehaviour
{
    [Header("UI Disabling")]
    public bool AreTrainingSettingsEnabled = true;
    public bool IsNavigationEnabled = true;
    public bool IsAnimoStatusEnabled = true;
    public bool IsErasingAnimoEnabled = true;
    public bool AreToolsEnabled = true;
    public bool IsRewardPanelEnabled = true;
    public bool IsTrainingGraphEnabled = true;
    public bool IsNameBarEnabled = true;
    public bool IsCosmeticsTabEnabled = true;
    public bool IsProgressTabEnabled = true;
    public bool IsAnimoPanelEnabled = true;
    public bool IsCameraMoveEnabled = true;

    public int MaxRewardCount = 5;

    public static UIState Instance { get; set; }

    /// <summary>
    /// Null is the reset value of each of these filters.
    /// </summary>
    public Predicate<LevelEditorTools> ToolFilter { get; set; }
    public Predicate<Panels> PanelFilter { get; set; }
    public Predicate<RewardCategory> CategoryFilter { get; set; }
    public Predicate<Reward> InteractionFilter { get; set; }
    public Predicate<RewardTarget> TargetFilter { get; set; }
    public Predicate<RewardAmounts> AmountFilter { get; set; }

    public void ResetState()
    {
        AreTrainingSettingsEnabled = true;
        IsNavigationEnabled = true;
        IsAnimoStatusEnabled = true;
        IsErasingAnimoEnabled = true;
        AreToolsEnabled = true;
        IsRewardPanelEnabled = true;
        IsNameBarEnabled = true;
        IsTrainingGraphEnabled = true;
        IsCosmeticsTabEnabled = true;
        IsProgressTabEnabled = true;
        IsAnimoPanelEnabled = true;
        IsCameraMoveEnabled = true;
        // Matches the field initializer of 5, so a reset and a fresh component agree.
        MaxRewardCount = 5;
        ToolFilter = null;
        PanelFilter = null;
        CategoryFilter = null;
        InteractionFilter = null;
        TargetFilter = null;
        AmountFilter = null;
    }

    /// <summary>
    /// Leaves MaxRewardCount and all filters untouched, so callers set those separately, as the
    /// tutorial does.
    /// </summary>
    public void DisableAll()
    {
        AreTrainingSettingsEnabled = false;
        IsNavigationEnabled = false;
        IsAnimoStatusEnabled = false;
        IsErasingAnimoEnabled = false;
        AreToolsEnabled = false;
        IsRewardPanelEnabled = false;
        IsNameBarEnabled = false;
        IsTrainingGraphEnabled = false;
        IsCosmeticsTabEnabled = false;
        IsProgressTabEnabled = false;
        IsAnimoPanelEnabled = false;
        IsCameraMoveEnabled = false;
    }

    void Awake()
    {
        // A second UIState removes only this component, not its GameObject, and the first instance
        // stays current.
        if (Instance)
        {
            Destroy(this);
        }
        else
        {
            if (!Instance) Instance = FindObjectOfType<UIState>();
            Instance = this;
        }
    }
}
