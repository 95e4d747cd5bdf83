/*
 * Serializable pair holding an accuracy value and a Dialogue together.
 */
using System;

[Serializable]
public struct AccuracyGatedDialogue
{
	public float Accuracy;
	public Dialogue Dialogue;
}
