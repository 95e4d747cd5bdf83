using System.Collections.Generic;
using UnityEngine;
using BrivoRo.Animo.Unity.UI;

/// <summary>
/// Runs in edit mode too, so the overlay is forced off there and only drawn during play.
/// </summary>
[ExecuteAlways]
public class GlobalVisionShader : MonoBehaviour
{
    public Texture2D             Texture;
    public static readonly List<Vector2> Points = new();
    public static byte[]         Pixels = new byte[0];

    public float FadeLerp = .1f;
    public static Vector2 Min = Vector2.zero;
    /// <summary> The origin Pixels were last drawn from, in whole texels, so the mask can follow Min down. </summary>
    private static Vector2 _pixelsMin = Vector2.zero;
    public static float   DelayedAmount = 0f;

    public static bool IsVisionEnabled { get; set; }


    private static readonly int IsInVisionMode =  Shader.PropertyToID("LLM_Vision_IsInVisionMode");
    private static readonly int VisionXMin     =  Shader.PropertyToID("LLM_Vision_VisionXMin");
    private static readonly int VisionYMin     =  Shader.PropertyToID("LLM_Vision_VisionYMin");
    private static readonly int VisionTexture  =  Shader.PropertyToID("LLM_Vision_VisionTexture");

    /// <summary>
    /// Per frame, fade every texel of a 64x64 Alpha8 mask toward zero, stamp this frame's points at
    /// 255, then push the mask, its origin and a smoothed on/off amount to global shader
    /// properties.
    /// </summary>
    private void LateUpdate()
    {
        if (!Application.isPlaying)
        {
            Shader.SetGlobalFloat(IsInVisionMode, 0f);
            Shader.SetGlobalFloat(VisionXMin, Min.x);
            Shader.SetGlobalFloat(VisionYMin, Min.y);
            Shader.SetGlobalTexture(VisionTexture, null);
            return;
        }

        // Texture and Pixels are both created at this size only when Texture is null, so the index
        // math below assumes 64x64.
        int sizeX = 64;
        int sizeY = 64;

        if (Texture == null)
        {
            Texture = new Texture2D(sizeX, sizeY, TextureFormat.Alpha8, false);

            Pixels = new byte[sizeX * sizeY];
        }

        // CalculateVision returns false as soon as IsVisionEnabled is false, so vision has to be
        // enabled from outside before this can report true.
        IsVisionEnabled = CalculateVision();

        // Min only ever moves down, and the mask is shifted up by as many whole texels, so earlier
        // points keep their world positions from frame to frame.
        foreach (var point in Points)
        {
            if (point.x < Min.x) Min.x = point.x;
            if (point.y < Min.y) Min.y = point.y;
        }

        int shiftX = Mathf.RoundToInt(_pixelsMin.x - Min.x);
        int shiftY = Mathf.RoundToInt(_pixelsMin.y - Min.y);
        _pixelsMin -= new Vector2(shiftX, shiftY);

        // Runs from the last texel back, so each texel is read before the shift overwrites it.
        for (int y = sizeY - 1; y >= 0; y--)
        {
            for (int x = sizeX - 1; x >= 0; x--)
            {
                int index = y * sizeX + x;
                byte current = x >= shiftX && y >= shiftY ? Pixels[index - shiftY * sizeX - shiftX] : (byte)0;
                // With FadeLerp 0.1 and current 255, the step is floor(-25.5) = -26, giving 229;
                // flooring a negative value keeps each step at least 1 and lets small values reach
                // 0.
                byte toZero = (byte)(current + Mathf.FloorToInt(FadeLerp * (0 - current)));

                Pixels[index] = toZero;
            }
        }

        foreach (var point in Points)
        {
            // Points sit in world XZ units offset by Min, so one world unit maps to one texel; a
            // point 64 or more units past Min lies outside the mask and is not drawn.
            var v = point - Min;

            int x = (int)Mathf.Floor(v.x);
            int y = (int)Mathf.Floor(v.y);
            if (x >= sizeX || y >= sizeY) continue;
            int index = y * sizeX + x;

            Pixels[index] = 255;
        }

        Texture.SetPixelData(Pixels, 0);
        Texture.Apply();

        // Smoothing the amount makes the overlay fade in and out over several frames instead of
        // switching at once.
        DelayedAmount = Mathf.Lerp(DelayedAmount, IsVisionEnabled ? 1 : 0, FadeLerp);

        Shader.SetGlobalFloat(IsInVisionMode, DelayedAmount);
        Shader.SetGlobalFloat(VisionXMin, Min.x);
        Shader.SetGlobalFloat(VisionYMin, Min.y);
        Shader.SetGlobalTexture(VisionTexture, Texture);

        // Points are collected for one frame only; callers have to call SetPoint again every
        // frame.
        Points.Clear();
    }

    private bool CalculateVision()
    {
        if (!IsVisionEnabled) return false;

        var levelEditor = LevelEditor.Instance;

        if (levelEditor == null) return false;
        if (levelEditor.GridSelection.CurrentBehaviour is not CharacterBehaviour) return false;
        if (levelEditor.Dragger.IsDragging) return false;
        if (AnimoUI.Instance.IsPanelOpen) return false;

        return true;

    }

    /// <summary>
    /// Stores only the XZ part of the position; height is dropped.
    /// </summary>
    public static void SetPoint(Vector3 worldPos)
    {
        Points.Add(worldPos.XZ());
    }

    /// <summary>
    /// Subtracting one unit leaves a margin of one texel below the given minimum corner.
    /// </summary>
    public static void SetBounds(Vector3 min3d)
    {
        var min2d = min3d.XZ() - Vector2.one;
        if (min2d.x < Min.x) Min.x = min2d.x;
        if (min2d.y < Min.y) Min.y = min2d.y;
    }

    /// <summary>
    /// Resets the global shader state when play starts, so the overlay never begins partly faded
    /// in.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    public static void Init()
    {
        Shader.SetGlobalFloat(IsInVisionMode, 0f);
        DelayedAmount = 0f;
    }
}
