using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Test asset: a grid loaded from JSON and played for Duration turns, then looped, with
/// per-character instructions.
/// </summary>
public class AnimationTest : ScriptableObject
{

	[Tooltip("The json file containing the testing environment.")]
	public TextAsset GridData; // Input file containing test environment.

	/// <summary>
	/// Range keeps the loop length between 1 and 99 turns.
	/// </summary>
	[Tooltip("The turn after which the test will loop.")]
	[Range(1, 99)]
	public int Duration = 1; // how long to play before looping

	[Tooltip("List of Animos to test in the level.")]
	public List<CharacterTestInstruction> AnimoTests = new List<CharacterTestInstruction>();

}
