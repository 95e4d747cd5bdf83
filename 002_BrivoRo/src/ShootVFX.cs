/*
 * Water spray particle effect for a shooter. Initialize must run first; it stores the transform,
 * the level and the particle system's base start speed multiplier. Play scales that base by the
 * horizontal tile distance, so longer shots travel faster. While the effect plays, Update re-aims
 * it at the target tile and, depending on FXAimCorrection, also moves it to the start tile.
 */
using System;
using BrivoRo.Animo.Numerics;
using UnityEngine;
using Vec2Int = BrivoRo.Animo.Numerics.Vec2Int;

[Serializable]
public class ShootVFX
{
    public enum AimCorrection
    {
        None,
        AimOnly,
        AimAndPosition,
    }
    [SerializeField, Tooltip("How to override the position and rotation of the vfx to cover the correct tiles.")] 
    private AimCorrection FXAimCorrection = AimCorrection.AimAndPosition;
    [SerializeField] private ParticleSystem WaterFX;

    /// <summary>
    /// Uses Unity's bool conversion, so a destroyed transform also counts as not initialized.
    /// </summary>
    public bool IsInitialized => transform && Level != null;
    public bool IsPlaying => WaterFX.isPlaying;
    
    private float speedMultiplier;
    private Transform transform;
    private Level Level;
    
    public void Initialize(Transform transform, Level level)
    {
        this.transform = transform;
        Level = level;
        var main = WaterFX.main;
        speedMultiplier = main.startSpeedMultiplier;
    }

    public void Play(Vec3Int startPosition, Vec3Int endPosition)
    {
        // Scales the stored base rather than the current value, so repeated plays do not compound;
        // for example, base 2 and distance 3 give 6.
        var numberOfTiles = Vec2Int.Distance(endPosition.XZ, startPosition.XZ);
        var main = WaterFX.main;
        main.startSpeedMultiplier = speedMultiplier * numberOfTiles;
        WaterFX.Play();
    }

    public void Update(Vec3Int startPosition, Vec3Int endPosition)
    {
        if (!IsPlaying) return;
        if (FXAimCorrection == AimCorrection.None) return;

        // Aims half a unit above the raw end tile.
        var endWorldPosition = Level.View.GridToWorldPosition(endPosition, GroundCoordinateTypes.Raw)
                               + Vector3.up * 0.5f;

        if (FXAimCorrection == AimCorrection.AimAndPosition)
        {
            var startPos = Level.View.GridToWorldPosition(startPosition, GroundCoordinateTypes.Object);
            WaterFX.transform.position = startPos + Vector3.up * 0.5f;
        }

        var forward = endWorldPosition - WaterFX.transform.position;
        WaterFX.transform.forward = forward;
    }
}
