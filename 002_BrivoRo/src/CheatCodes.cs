/*
 * Exposes one-frame cheat key checks, each true only on the frame its letter key is pressed while
 * Shift is held. Cheats work in the editor, or in a build when ANIMO_CHEATS is "true", "on" or
 * "yes" in any case. They are off while a UI text field is being edited.
 */
#nullable enable
using System;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;
using UnityEngine.InputSystem;

internal static class CheatCodes
{
    /// <summary>
    /// The variable is read once, when the class is first used, so later changes to the environment
    /// have no effect.
    /// </summary>
    private static readonly string? EnvVar = Environment.GetEnvironmentVariable("ANIMO_CHEATS")?.ToLowerInvariant();
    private static bool HasCheats => Application.isEditor || EnvVar is "true" or "on" or "yes";

    static CheatCodes()
    {
        if (EnvVar != null) Debug.Log($"CHEATS: {EnvVar} - {HasCheats}");
    }

    /// <summary>
    ///  Disables use of cheat codes when there is an active input field.
    /// </summary>
    private static bool AreCheatsActive => HasCheats && !AnimoUI.IsEditingText;
    private static bool Modifier => Keyboard.current.shiftKey.isPressed;

    /// <summary>
    /// Because the &amp;&amp; chain short-circuits, the keyboard is not queried while cheats are
    /// inactive.
    /// </summary>
    public static bool SkippedTimeline => AreCheatsActive && Modifier && Keyboard.current.xKey.wasPressedThisFrame;
    public static bool SkippedTutorial => AreCheatsActive && Modifier && Keyboard.current.cKey.wasPressedThisFrame;
    public static bool UnlockEverything => AreCheatsActive && Modifier && Keyboard.current.aKey.wasPressedThisFrame;
    public static bool CompleteQuest => AreCheatsActive && Modifier && Keyboard.current.qKey.wasPressedThisFrame;
    public static bool GoToCredits => AreCheatsActive && Modifier && Keyboard.current.eKey.wasPressedThisFrame;
}
