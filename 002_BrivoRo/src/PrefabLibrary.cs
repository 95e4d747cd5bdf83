/*
 * Holds the game's prefab and asset lists, tuning values and sound events in one ScriptableObject
 * that the static Instance loads from Resources on first use. Lookups by numeric or enum id build
 * a dictionary from their list on the first call and keep it, so changes to those lists afterwards
 * are not seen by those lookups; the other lookups scan their list each time. The spawn methods
 * resolve a character's husk prefab and instantiate the shared character prefab with the husk as a
 * child, or hand item objects to their ItemAsset. The reward lookups combine RewardUIOptions with
 * item and character assets to produce name and icon pairs for the UI.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using BrivoRo.Animo.Objects.Character;
using BrivoRo.Animo.Rewards;
using UnityEngine;
using System.Linq;
using BrivoRo.Animo.Rewards.Categories;
using UnityEngine.Serialization;

[CreateAssetMenu(menuName = "Animo/Prefab Library")]
public class PrefabLibrary : ScriptableObject
{
    /// <summary>
    /// Backing field for Instance; being static, it is shared by every caller.
    /// </summary>
    private static PrefabLibrary _Instance;

    [Header("Prefab Infos")]
    public CharacterBehaviour           CharacterPrefab;
    public List<CharacterAsset>         Characters;
    public List<CharacterAnimation>     HuskPrefabs;
    public List<ItemAsset>              Items;
    public List<IslandAsset>            QuestIslands;
    public List<ActionInfo>             ActionInfos;
    public List<CosmeticSlot>           CosmeticSlotPrefabs;
    public List<Cinematic>              Cinematics;
    public WiggleOptions                WiggleOptions;
    public VariantUnlockRedirection[]   VariantUnlockRedirections = Array.Empty<VariantUnlockRedirection>();

    [Header("Affinity info")]
    [FormerlySerializedAs("EmptyAffinitySprite")] public Sprite EmptyCharacterAffinitySprite;
    [FormerlySerializedAs("EmptyAffinitySprite")] public Sprite EmptyItemAffinitySprite;

    [Header("UI Options")]
    public Sprite AnyAnimoIcon;
    public RewardUISettings RewardUIOptions;

    [Header("Cloud Settings")]
    [EditModeOnly] public int CloudCount = 4;
    [EditModeOnly] public Vector3Int CloudLevelSize;

    [Header("Story States")]
    [HelpBox("Each Previous condition needs to be met for the next one to be met", HelpBoxMessageType.None)]
    public List<StoryState> StoryStates = new();

    [Header("Islands")]
    public IslandAsset TutorialIsland;
    public CharacterAsset IntroCharacter;
    public IslandAsset MainIsland;
    public QuestBubble QuestBubblePrefab;
    public int TrainingSceneIndex = 3;

    [Header("Settings")]
    public bool ForceTraining;

    /// <summary>
    /// EaseInOut takes start time, start value, end time, end value, so both raise curves climb
    /// from 0 to 1 over normalized time.
    /// </summary>
    public AnimationCurve RaiseFloorLerpCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    public AnimationCurve RaiseObjectLerpCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    /// <summary>
    /// Both lower curves run the other way, from 1 at time 0 down to 0 at time 1.
    /// </summary>
    public AnimationCurve LowerFloorLerpCurve = AnimationCurve.EaseInOut(0, 1, 1, 0);
    public AnimationCurve LowerObjectLerpCurve = AnimationCurve.EaseInOut(0, 1, 1, 0);
    public float FloorLerpDuration = 0.5f;

    [Header("Discovery and unlocking")]
    public float DiscoveryTimeSecs = 30f;
    public Dialogue[] DiscoveryDialogues = Array.Empty<Dialogue>();
    [Range(0, 1)] public float DiscoveryZoom = 0;
    [Range(0, 1)] public float UnlockZoom = 0;

    [Header("SFX")]
    public EventReference PickupItemSfx;
    public EventReference RaiseBlockSfx;
    public EventReference LowerBlockSfx;

    /// <summary>
    /// Unity's bool conversion is false for a null or destroyed object, and in either case the
    /// asset named "PrefabLibrary" is loaded again and cached. If the load finds nothing, the cache
    /// stays null and the next access tries again.
    /// </summary>
    public static PrefabLibrary Instance => (bool)_Instance ? _Instance : _Instance = Resources.Load<PrefabLibrary>("PrefabLibrary");

    /// <summary>
    /// Lazily built caches; each one is filled by the first call to its lookup method.
    /// </summary>
    private Dictionary<TypeIds, ItemAsset>           _itemPrefabInfoById;
    private Dictionary<int, CharacterAsset>          _characterPrefabInfoById;
    private Dictionary<int, CharacterAnimation>      _characterHusksById;
    private Dictionary<CharacterObject.Actions, ActionInfo> _actionInfoById;

    /// <summary>
    /// A null id returns null without building the cache. ToDictionary throws if two items share an
    /// ObjectType. An id with no entry leaves result at its default, so the method returns null.
    /// </summary>
    public ItemAsset GetItemAsset(TypeIds? itemId)
    {
        if (!itemId.HasValue)
            return null;

        _itemPrefabInfoById ??= Items.ToDictionary(info => info.ObjectType);
        _itemPrefabInfoById.TryGetValue(itemId.Value, out var result);
        return result;
    }

    /// <summary>
    /// Returns null if the id is null or its item is unknown; otherwise the item asset picks the
    /// variant by VariantIndex.
    /// </summary>
    public ItemVariant GetItemVariant(ItemVariantId? itemVariantId)
    {
        if (!itemVariantId.HasValue)
            return null;

        return GetItemAsset(itemVariantId.Value.Item)?.GetVariant(itemVariantId.Value.VariantIndex);
    }

    /// <summary>
    /// Both null and 0 mean no character here and return null before the cache is built.
    /// </summary>
    public CharacterAsset GetCharacterAsset(int? characterId)
    {
        if (!characterId.HasValue || characterId == 0)
            return null;

        _characterPrefabInfoById ??= Characters.ToDictionary(info => info.Id);
        _characterPrefabInfoById.TryGetValue(characterId.Value, out var result);
        return result;
    }

    /// <summary>
    /// For a null or 0 id, an error is logged and the first husk prefab is returned instead. A
    /// non-zero id with no entry returns null without logging.
    /// </summary>
    public CharacterAnimation GetHuskPrefab(int? huskId)
    {
        if (!huskId.HasValue || huskId == 0)
        {
            Debug.LogError($"Failed to find character with {nameof(huskId)}: {huskId}");
            return HuskPrefabs[0];
        }

        _characterHusksById ??= HuskPrefabs.ToDictionary(info => info.HuskId);
        _characterHusksById.TryGetValue(huskId.Value, out var result);
        return result;
    }

    /// <summary>
    /// Same lazy-cache pattern as the other id lookups, keyed by the action enum.
    /// </summary>
    public ActionInfo GetActionInfo(CharacterObject.Actions action)
    {
        _actionInfoById ??= ActionInfos.ToDictionary(info => info.Id);
        _actionInfoById.TryGetValue(action, out var result);
        return result;
    }

    /// <summary>
    /// Indices 0 through 3 are the only ones with an id; any other index throws, which matches the
    /// default CloudCount of 4.
    /// </summary>
    public string GetCloudLevelId(int i) =>
        i switch
        {
            0 => "Cloud_0",
            1 => "Cloud_1",
            2 => "Cloud_2",
            3 => "Cloud_3",
            _ => throw new ArgumentOutOfRangeException()
        };

    /// <summary>
    /// Linear scan that returns the first quest island whose SaveId matches, or null.
    /// </summary>
    public IslandAsset GetIsland(string islandId)
    {
        foreach (var island in QuestIslands)
            if (island.SaveId == islandId)
                return island;

        return null;
    }

    public CosmeticSlot GetCosmeticSlot(CosmeticSlotIds slotId)
    {
        foreach (var prefab in CosmeticSlotPrefabs)
            if (prefab.SlotId == slotId)
                return prefab;

        return null;
    }

    /// <summary>
    /// The source category decides which interaction list is searched. With no associated object,
    /// the intrinsic category with the same CategoryId is used. For I_Basic, the character
    /// interactions are used. Any other type uses that item's Actions. The reward is then matched
    /// by RewardId, and a miss at any step gives null.
    /// </summary>
    public InteractionInfo GetInteractionInfo(RewardCategory source, Reward reward)
    {
        var interactionInfos = source.AssociatedObject switch
        {
            null => RewardUIOptions.IntrinsicCategories.Find(it => it.CategoryId == source.CategoryId)?.Interactions,
            TypeIds.I_Basic => RewardUIOptions.CharacterInteractions?.Interactions,
            _ => GetItemAsset(source.AssociatedObject)?.Actions
        };
        return interactionInfos?.Find(it => it.Id == reward.RewardId);
    }

    /// <summary>
    /// A null target returns null. Item targets use the item asset. Autonimo targets branch on
    /// CharacterTarget: below 0 gives the generic autonimo entry, 0 gives the any-animo entry, and
    /// a positive value gives that character's own info.
    /// </summary>
    public (string Name, Sprite Icon)? GetTargetInfo(RewardTarget? target)
    {
        switch (target?.Type)
        {
            case null:
                return null;
            case RewardTargetTypes.Item:
                var itemAsset = GetItemAsset(target.Value.ObjectTypeTarget);
                return itemAsset.GetInfo();
            case RewardTargetTypes.Autonimo:
                return target.Value.CharacterTarget switch
                {
                    < 0 => RewardUIOptions.AutonimoRewardTarget.GetInfo(),
                    0 => RewardUIOptions.AnyAnimoRewardTarget.GetInfo(),
                    _ => GetCharacterAsset(target.Value.CharacterTarget).GetInfo()
                };
        }

        // Every other target type falls through to here: find the configured category for the
        // type, then return the entry whose Id matches.
        var targetCategories = RewardUIOptions.GetTargetInfoCategory(target.Value.Type);
        if (targetCategories == null)
            return null;

        foreach (var targetInfo in targetCategories.Infos)
            if (targetInfo.Id == target.Value.Id)
                return targetInfo.GetInfo();

        return null;
    }

    /// <summary>
    /// Searches the cosmetics of every slot in list order and returns the first CosmeticId match.
    /// </summary>
    public CharacterCosmetic GetCosmetic(string cosmeticId)
    {
        foreach (var slot in CosmeticSlotPrefabs)
            foreach (var cosmetic in slot.Cosmetics)
                if (cosmetic.CosmeticId == cosmeticId)
                    return cosmetic;

        return null;
    }

    /// <summary>
    /// Uses the same three-way choice as GetInteractionInfo, but returns the category's own name
    /// and icon instead of one interaction.
    /// </summary>
    public (string Name, Sprite Icon)? GetRewardCategoryInfo(RewardCategory rewardCategory)
    {
        if (rewardCategory == null)
            return null;

        return rewardCategory.AssociatedObject switch
        {
            null => RewardUIOptions.IntrinsicCategories.Find(it => it.CategoryId == rewardCategory.CategoryId)?.GetInfo(),
            TypeIds.I_Basic => RewardUIOptions.CharacterInteractions.GetInfo(),
            var item => GetItemAsset(item).GetInfo()
        };
    }

    /// <summary>
    /// Reads the husk id from the character asset, wraps both ids in a new CharacterObject, and
    /// hands off to the overload below.
    /// </summary>
    public CharacterBehaviour SpawnCharacterBehaviour(int characterId)
    {
        // Get the husk for this character
        var characterAsset = GetCharacterAsset(characterId);
        var characterObject = new CharacterObject(characterId, characterAsset.HuskId);
        return SpawnCharacterBehaviour(characterObject);
    }

    public CharacterBehaviour SpawnCharacterBehaviour(CharacterObject character)
    {
        var characterAsset = GetCharacterAsset(character.CharacterId);

        // A positive id must resolve to an asset. An id of 0 or below with no asset is allowed and
        // falls back to VariantId for the husk, e.g. CharacterId 0 with VariantId 5 asks for husk
        // 5.
        if (character.CharacterId > 0 && characterAsset == null)
            throw new Exception($"Could not find character with {character.CharacterId}");

        var characterHusk = Instance.GetHuskPrefab(characterAsset ? characterAsset.HuskId : character.VariantId);
        // Creates the shared character prefab and attaches the grid object. The husk is then
        // instantiated as a child of the behaviour's transform and set as its animation.
        var characterBehaviour = Instantiate(CharacterPrefab);
        characterBehaviour.GridObject = character;
        characterBehaviour.SetAnimation(Instantiate(characterHusk, characterBehaviour.transform));
        return characterBehaviour;
    }

    /// <summary>
    /// Character objects take the character path. Any other object needs an ItemAsset for its
    /// TypeId, or this throws, and spawning is left to that asset.
    /// </summary>
    public GridObjectBehaviour SpawnObjectBehaviour(GridObject gridObject)
    {
        if (gridObject is CharacterObject characterObject)
            return SpawnCharacterBehaviour(characterObject);

        var itemAsset = GetItemAsset(gridObject.TypeId);
        if (itemAsset == null)
            throw new Exception($"Could not find item with {gridObject.TypeId}");

        return itemAsset.SpawnItemBehaviour(gridObject);
    }

    /// <summary>
    /// Returns null when no asset is found, including for a null or 0 id, and the asset's HuskId
    /// otherwise.
    /// </summary>
    public int? GetCharacterHuskId(int? characterId)
    {
        var characterAsset = GetCharacterAsset(characterId);
        return characterAsset == default ? null : characterAsset.HuskId;
    }
}
