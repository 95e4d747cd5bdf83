/*
 * Holds wiggle settings per category for blocks, items and characters. Each list starts with one
 * entry of zero chance and zero amount, and GetWiggleOptions selects a list by WiggleTypes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public struct WiggleOption
{
    public string Tooltip;
    public Sprite Icon;
    /// <summary>
    /// Range limits only the inspector slider; code can still assign values outside 0 to 1.
    /// </summary>
    [Range(0f, 1f)] public float WiggleChance;
    public int WiggleAmount;
    public (string,Sprite) GetInfo() => (Tooltip, Icon);
}
    
[Serializable]
public class WiggleOptions
{
    public List<WiggleOption> BlockWiggleOptions = new() { new WiggleOption { WiggleAmount = 0, WiggleChance = 0f } };

    public List<WiggleOption> ItemWiggleOptions = new() { new WiggleOption { WiggleAmount = 0, WiggleChance = 0f } };
    public List<WiggleOption> CharacterWiggleOptions = new() { new WiggleOption { WiggleAmount = 0, WiggleChance = 0f } };

    /// <summary>
    /// Returns the stored list itself, so changes made through it persist; any other WiggleTypes
    /// value throws ArgumentOutOfRangeException.
    /// </summary>
    public List<WiggleOption> GetWiggleOptions(WiggleTypes type)
    {
        return type switch
        {
            WiggleTypes.Character => CharacterWiggleOptions,
            WiggleTypes.Block => BlockWiggleOptions,
            WiggleTypes.Item => ItemWiggleOptions,
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
        };
    }
}
