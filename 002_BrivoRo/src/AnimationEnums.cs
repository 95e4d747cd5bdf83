/*
 * A data-only asset that holds one field of each animation-related enum, grouped under inspector
 * headers for Imogen, Animo, quests, items, the dog and the snowpal. It has no methods, and its
 * values live only as serialized fields of the asset.
 */
using BrivoRo.Animo.Numerics;
using BrivoRo.Animo.Objects.Dog;
using BrivoRo.Animo.Objects.SnowPal;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;

/// <summary>
/// Adds an Animo &gt; Animation Integers entry to the Create Asset menu, with AnimationIntegers as
/// the default file name.
/// </summary>
[CreateAssetMenu(fileName = "AnimationIntegers", menuName = "Animo/Animation Integers")]
public class AnimationEnums : ScriptableObject
{
    [Header("Imogen")]
    [Numbered] public ImogenEmotions ImogenEmotions;
    /// <summary>
    /// InspectorName changes only the label shown in the inspector; the serialized field is still
    /// ImogenPositions.
    /// </summary>
    [Numbered, InspectorName("Positions (Island/Photobooth)")] public ImogenPositions ImogenPositions;
    [Numbered] public ImogenTabletStates ImgImogenTabletStates;
    [Numbered] public HintDialogueStates HintDialogueStates;

    [Header("Animo")]
    [Numbered] public CharacterAnimations CharacterAnimations;
    [Numbered] public PhotoBoothStates PhotoBoothStates;
    [Numbered] public SpecialWaits SpecialWaits;
    [Numbered] public Directions Directions;

    [Header("Quests")]
    [Numbered] public QuestStates QuestStates;
    [Numbered] public QuestResultAnimations QuestResults;

    [Header("Items")]
    [Numbered] public BrivoRo.Animo.Constants.TypeIds ItemTypeIds;

    [Header("Dog")]
    [Numbered] public DogAnimation.DogAnimations DogActions;
    [Numbered] public DogObject.States DogStates;

    [Header("SnowPal")]
    [Numbered] public SnowPalAnimations SnowPalActions;
    [Numbered] public SnowPalObject.States SnowPalStates;
    [Numbered] public SnowPalWaits SnowPalWaits;
}
