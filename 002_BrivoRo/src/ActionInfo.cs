/*
 * Serializable button data for a character action; the explicit interface members expose the
 * public Id, Label and Icon fields to IButtonInfo consumers.
 */
using System;
using BrivoRo.Animo.Objects.Character;
using UnityEngine;

[Serializable]
public class ActionInfo : IButtonInfo<CharacterObject.Actions>
{
    public CharacterObject.Actions Id;
    public string Label;
    public Sprite Icon;

	CharacterObject.Actions IButtonInfo<CharacterObject.Actions>.Id => this.Id;
	string IButtonInfo<CharacterObject.Actions>.Label => this.Label;
	Sprite IButtonInfo<CharacterObject.Actions>.Icon => this.Icon;
}
