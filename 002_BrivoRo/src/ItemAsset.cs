/*
 * Defines an item type as an asset: display data, held-character animators, interaction actions
 * and an ordered list of variants whose position is their id. OnValidate keeps the main prefab's
 * variant at index 0, clears variant prefabs that use a different simulation type, and renumbers
 * every variant id from its position. GetVariant and SpawnItemBehaviour then use that index to
 * choose the prefab instantiated for a grid object. ItemVariant holds each variant's name, icon,
 * prefab, unlock dialogue and library visibility.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Constants;
using UnityEngine;

[CreateAssetMenu(menuName = "Animo/Item Asset", fileName = "ItemAsset")]
public class ItemAsset : ScriptableObject
{
    public string DisplayName;

    [TextArea]
    public string Description;
    public Sprite Icon;
    public GridObjectBehaviour Prefab;
    public RuntimeAnimatorController HeldCharacterAnimator;
    public RuntimeAnimatorController HeldCharacterAutonimoAnimator;
    
    [HelpBox("When Filling in the Name, you can use {Source} and {Target} to refer to the target and source")]
    public List<InteractionInfo> Actions = new();
    [HelpBox("Be very careful when deleting items or re-organizing this list. The id of a variant is stored as a position on this list.")]
    public List<ItemVariant> Variants = new();
    
    /// <summary>
    /// Both properties read Prefab, so they need it to be assigned.
    /// </summary>
    public TypeIds ObjectType => ObjectRegistry.ToTypeId(Prefab.SimulationType);
    public Type SimulationType => Prefab.SimulationType;
    
    /// <summary>
    /// The item is unlockable if at least one variant may be shown in the library.
    /// </summary>
    public bool CanBeUnlocked => Variants.Exists(it => it.IsShownInLibrary);
    public bool IsUnlocked => CommonSaveData.IsItemUnlocked(ObjectType);

    void OnValidate()
    {
        if(Prefab && string.IsNullOrWhiteSpace(DisplayName))
            DisplayName = Prefab.name;

        // A variant whose prefab runs a different simulation type is logged and loses its prefab,
        // but it stays in the list.
        for (int i = 0; i < Variants.Count; i++)
        {
            var variant = Variants[i];
            if (Prefab && variant.Prefab && variant.Prefab.SimulationType != SimulationType)
            {
                Debug.LogError("Bad Variant. It uses a different ItemBehaviour than the main prefab");
                variant.Prefab = null;
            }
        }

        if (Prefab == null)
            return;
            
        // For example, variants [A, B, Main] become [Main, A, B] with ids 0, 1, 2. If no variant
        // uses Prefab, a new one built from the asset's icon and name is inserted at 0 and the
        // rest move up by one.
        var index = Variants.FindIndex(it => it.Prefab == Prefab);
        if (index == -1) // Bring Default to Front of list
        {
            var simpleVariant = new ItemVariant
            {
                Icon = Icon,
                Name = DisplayName,
                Prefab = Prefab,
            };
            
            Variants.Insert(0, simpleVariant);
        }
        else if (index > 0) // Bring Default to Front of list
        {
            var existing = Variants[index];
            Variants.RemoveAt(index);
            Variants.Insert(0, existing);
        }
        
        // Ids are rewritten from positions on every validation, after any reordering above.
        for (int i = 0; i < Variants.Count; i++)
        {
            var variant = Variants[i];
            variant.Id = new ItemVariantId
            {
                Item = ObjectType,
                VariantIndex = i,
            };
        }
    }

    public ItemVariantId GetVariantId() => CommonSaveData.GetTitularItemVariant(ObjectType);
    public ItemVariantId GetVariantId(int variantId) => new (){ Item = ObjectType, VariantIndex = variantId };
    /// <summary>
    /// An out-of-range id logs a warning and falls back to variant 0: with three variants, both 5
    /// and -1 return the first one.
    /// </summary>
    public ItemVariant GetVariant(int variantId = 0)
    {
        if (variantId < 0 || variantId >= Variants.Count)
        {
            Debug.LogWarning($"Missing Variant {variantId}", this);
            return Variants[0];
        }
        
        return Variants[variantId];
    }

    public (string name, Sprite icon) GetInfo() => (DisplayName, Icon);

    /// <summary>
    /// Instantiates the prefab of the variant named by the grid object's VariantId and binds that
    /// object to the new behaviour.
    /// </summary>
    public GridObjectBehaviour SpawnItemBehaviour(GridObject item)
    {
        var variant = GetVariant(item.VariantId);
        var prefab = variant.Prefab;
        var instance = Instantiate(prefab); 
        instance.GridObject = item;
        return instance;
    }
}

[Serializable]
public class ItemVariant
{
    [ReadOnly] public ItemVariantId Id;
    public string Name;
    public Sprite Icon;
    public GridObjectBehaviour Prefab;

    [TextArea]
    public string Description;
    public Dialogue UnlockDialogue;
    public bool UsableInDemo;
    public GridObject CreateSimulationInstance(VoxelGrid grid) => Prefab.CreateSimulationInstance(this, grid);
    [Tooltip("Can this item be placed by the user in build.")]
    public bool IsShownInLibrary = true;
}
