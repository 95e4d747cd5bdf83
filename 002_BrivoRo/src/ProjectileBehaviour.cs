/*
 * Animates the visible pivot of a rolled or launched holdable object along the path of the
 * BallRollIntent or ArcLaunchIntent it issued. BeforeStep records whether the object was held, and
 * AfterStep picks up the intent and clears StartPosition and _previousT. While the intent's grid
 * still matches the level's, LateUpdate calls AnimateIntent. That method maps TurnProgress inside
 * the turn window to a fractional path index, rebuilds world-space line segments from the path
 * points, samples a line or parabola in the segment holding that index, and rolls the pivot by how
 * far the index advanced. Outside the window the pivot sits at HomePosition.
 */
using System;
using System.Collections.Generic;
using BrivoRo.Animo;
using BrivoRo.Animo.Intents;
using BrivoRo.Animo.Tools;
using UnityEngine;
using UnityEngine.Serialization;

public abstract class ProjectileBehaviour : HoldableObjectBehaviour
{
    /// <summary>
    /// The pivot's local position, captured in Awake; the pivot returns here whenever there is no
    /// intent or the turn window is not active.
    /// </summary>
    [Header("State")] [ReadOnly] public Vector3 HomePosition;
    /// <summary>
    /// World position of path index 0, filled on the first animated frame after a step and cleared
    /// in AfterStep so each new path gets its own start.
    /// </summary>
    [ReadOnly] public Vector3? StartPosition;

    /// <summary>
    /// The position in time that the ball will past by. We can't be in every moment the ball was moving.
    /// </summary>
    public AnimationCurve TravelSpeed = AnimationCurve.Linear(0, 0, 1, 1);

    /// <summary>
    /// Degrees turned per path point advanced: AnimateIntent multiplies it by the change in
    /// fractional path index, not by frame time.
    /// </summary>
    public float RotationSpeedDegsPerSec = 360;

    /// <summary>
    /// The percentage of the ball movement taking to complete turning.
    /// This is helpful if the ball goes over a small range.
    /// </summary>
    [MinMaxSlider] public Vector2 RollTurnDuration = new(2f / 9, 8f / 9);

    /// <summary>
    /// Turn window for ArcLaunchIntent, as fractions of TurnProgress; RollTurnDuration serves
    /// BallRollIntent. The default 2/9 to 8/9 makes the flight fill the middle two thirds of the
    /// turn.
    /// </summary>
    [MinMaxSlider] public Vector2 ArcTurnDuration = new(2f / 9, 8f / 9);

    /// <summary>
    /// Intent being animated; set in AfterStep, and cleared in OnDisable or when the level grid no
    /// longer matches.
    /// </summary>
    private ProjectileIntent _intent;
    /// <summary>
    /// Held state from before the step, since the step itself may release the object; when true,
    /// path index 0 starts at the pivot's current position.
    /// </summary>
    private bool _wasHeld;

    /// <summary>
    /// This is the distance from the floor of the ball object to the ball pivot height.
    /// </summary>
    private float _ballRadius;

    /// <summary>
    /// Transform that is moved and rolled; Awake reads it, so it has to be assigned before the
    /// object wakes.
    /// </summary>
    [FormerlySerializedAs("BallPivot")] public Transform Pivot = null;
    /// <summary>
    /// Animator bool set after each step to whether a projectile intent was found.
    /// </summary>
    [AnimatorParameter]
    public int Anim_WasLaunched;

    /// <summary>
    /// We save the T variable we used to calculate the position.
    /// We use this value to calculate the rotation.
    /// </summary>
    private float _previousT;

    /// <summary>
    /// Captures the rest pose: the pivot's local position and its height above the object root,
    /// which ConvertPathPosToWorldPos adds so path points give the pivot centre rather than the
    /// floor.
    /// </summary>
    protected override void Awake()
    {
        HomePosition = Pivot.localPosition;
        _ballRadius = Pivot.position.y - transform.position.y;
    }

    protected void LateUpdate()
    {
        Level level;
        if (_intent == null)
        {
            Pivot.localPosition = HomePosition;
        }
        else
        {
            // Falls back to the LevelManager's level when this behaviour has none; with no level
            // or a different grid, for example after switching levels, the intent is dropped and
            // the next frame restores HomePosition.
            level = Level;
            if (level == null) level = LevelManager.Instance.Level;
            if (level == null || level.Grid != _intent?.Grid)
            {
                _intent = null;
            }
            else AnimateIntent(level, _intent);
        }
    }

    public override void BeforeStep()
    {
        base.BeforeStep();
        _wasHeld = HoldableObject.IsBeingHeld;
    }

    public override void AfterStep()
    {
        base.AfterStep();
        // BallRollIntent is preferred; the cast gives both ?? operands the common ProjectileIntent
        // type.
        _intent = HoldableObject.FindIssuedIntent<BallRollIntent>() ?? (ProjectileIntent)HoldableObject.FindIssuedIntent<ArcLaunchIntent>();
        Animator.TrySetBool(Anim_WasLaunched, _intent != null);
        // Clearing these makes the next AnimateIntent compute a fresh start point and measure
        // rotation from path index 0.
        StartPosition = null;
        _previousT = 0;
    }

    private void OnDisable()
    {
        // Vector3.zero is a value, not null, so AnimateIntent's ??= keeps it until the next
        // AfterStep clears StartPosition.
        StartPosition = Vector3.zero;
        _intent = null;
    }

    private void AnimateIntent(Level level, ProjectileIntent intent)
    {
        var turnRange = GetTurnRange(intent);
        var path = intent.Path;
        // Fewer than two path points, or TurnProgress outside the window, leaves the object at
        // rest.
        if (path.Count < 2 || TurnProgress < turnRange.x || TurnProgress > turnRange.y)
        {
            Pivot.localPosition = HomePosition;
            return;
        }

        // Computed once per step, so the start stays where the pivot was on the first animated
        // frame rather than following the pivot as it moves.
        StartPosition ??= ConvertPathPosToWorldPos(level, path, 0);

        // Example: window 2/9 to 8/9 and TurnProgress 5/9 give t 0.5; with the linear curve and a
        // five-point path, currentT is 2.0, the third point. deltaT is the index advanced since
        // the last frame.
        var t = Mathf.InverseLerp(turnRange.x, turnRange.y, TurnProgress);
        t = TravelSpeed.Evaluate(t);
        var currentT = Mathf.Lerp(0, path.Count - 1, t);
        var deltaT = currentT - _previousT;
        _previousT = currentT;

        // The pooled list is released when the method exits; segments are rebuilt from the path
        // every frame.
        using var pooledLineSegments = PooledList<LineSegment>.Acquire(out var lineSegments);

        var lineSegmentsCount = CalculateLineSegments(level, StartPosition.Value, path,
            lineSegments); // this is including back and forth between the same 2 tiles
        if (lineSegmentsCount == 0)
        {
            Pivot.localPosition = HomePosition;
            return;
        }

        // find the current line segment
        var currentLineSegment = lineSegments[0];
        // Takes the first segment whose EndIndex is at least currentT, so a value on a boundary
        // belongs to the earlier segment; the last segment ends at path.Count - 1, which currentT
        // never exceeds because Mathf.Lerp clamps.
        foreach (var lineSegment in lineSegments)
        {
            if (lineSegment.EndIndex < currentT) continue;
            currentLineSegment = lineSegment;
            break;
        }

        // Fraction through the chosen segment; for example, a segment from 2 to 4 with currentT 3
        // gives 0.5.
        var positionT = Mathf.InverseLerp(currentLineSegment.StartIndex, currentLineSegment.EndIndex, currentT);
        // The shape is chosen by heights: all three equal gives a straight line, an apex level
        // with the end gives a rising half parabola, an apex level with the start gives a falling
        // one, and anything else gives a full arc.
        Vector3 position;
        // Line
        if (Mathf.Approximately(currentLineSegment.StartPoint.y, currentLineSegment.HighestPoint.y) &&
            Mathf.Approximately(currentLineSegment.StartPoint.y, currentLineSegment.EndPoint.y))
        {
            position = Vector3.Lerp(currentLineSegment.StartPoint, currentLineSegment.EndPoint, positionT);
        }
        // Half parabola
        else if (Mathf.Approximately(currentLineSegment.EndPoint.y, currentLineSegment.HighestPoint.y))
        {
            position = SampleHalfParabola(currentLineSegment.StartPoint, currentLineSegment.HighestPoint, positionT);
        }
        // Half parabola from behind
        else if (Mathf.Approximately(currentLineSegment.StartPoint.y, currentLineSegment.HighestPoint.y))
        {
            // Mirrors the rising case: sampling from the end with 1 - positionT traces the descent
            // forwards.
            position = SampleHalfParabola(currentLineSegment.EndPoint, currentLineSegment.HighestPoint, 1 - positionT);
        }
        // Full parabola
        else
        {
            position = SampleParabola(currentLineSegment.StartPoint, currentLineSegment.HighestPoint, currentLineSegment.EndPoint, positionT);
        }

        // Calculate rotation
        var towardsMovementDirection = position - Pivot.transform.position;
        // Uses the pivot's previous position, since the pivot is only moved after the rotation,
        // and drops height so the roll axis stays horizontal.
        towardsMovementDirection.y = 0;
        var rollingAxis = Vector3.Cross(towardsMovementDirection, Vector3.up);
        var rollingRotationDir = -rollingAxis.normalized;
        // Rolls about the horizontal axis perpendicular to travel; for example, 360 degrees times
        // a deltaT of 0.25 turns it 90 degrees.
        Pivot.transform.Rotate(rollingRotationDir, RotationSpeedDegsPerSec * deltaT);
        Pivot.transform.position = position;
    }

    /// <returns> Height is calculated from the center of the move tile. </returns>
    private Vector3 ConvertPathPosToWorldPos(Level level, List<ProjectileIntent.PathPoint> path, int index)
    {
        var pathPoint = path[index];
        var type = pathPoint.PathPointType;
        // Case order matters: the index-0 cases come first, so an ArcMiddle never recurses from
        // index 0, and the start point uses floor coordinates whatever its type unless the object
        // was held.
        switch (type)
        {
            // For starting tile
            case var _ when index == 0 && _wasHeld:
                return Pivot.transform.position;
            case var _ when index == 0:
            case ProjectileIntent.PathPointTypes.MoveToTile:
            case ProjectileIntent.PathPointTypes.RollingMiddle:
                // Every branch adds _ballRadius, so results are pivot-centre heights above floor
                // or raw tile positions.
                var moveToWorldPos = level.View.GridToWorldPosition(pathPoint.Position, GroundCoordinateTypes.Floor);
                return moveToWorldPos + Vector3.up * _ballRadius;
            case ProjectileIntent.PathPointTypes.Point:
                var pointWorldPos = level.View.GridToWorldPosition(pathPoint.Position, GroundCoordinateTypes.Raw);
                return pointWorldPos + Vector3.up * _ballRadius;
            case ProjectileIntent.PathPointTypes.ArcMiddle:
                // An ArcMiddle lies halfway between its raw tile position and the world position
                // of the previous point, found recursively.
                var lineWorldPos = level.View.GridToWorldPosition(pathPoint.Position, GroundCoordinateTypes.Raw) + Vector3.up * _ballRadius;
                var movedTo = ConvertPathPosToWorldPos(level, path, index - 1);
                var newPathPoint = Vector3.Lerp(lineWorldPos, movedTo, 0.5f);
                return newPathPoint;
            default:
                throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }
    }

    /// <summary>
    /// AfterStep only stores BallRollIntent or ArcLaunchIntent, so the arc window covers
    /// ArcLaunchIntent.
    /// </summary>
    private Vector2 GetTurnRange(ProjectileIntent intent) => intent is BallRollIntent ? RollTurnDuration : ArcTurnDuration;

    protected override void OnDeletionUpdate()
    {
        // Deletion waits until TurnProgress passes the end of the window, so the object stays
        // visible for its whole flight or roll.
        if (_intent != null && TurnProgress < GetTurnRange(_intent).y) return;
        base.OnDeletionUpdate();
    }

    /// <summary>
    /// This calculates the line segments from the intent path.
    /// It's the reverse function of <see cref="ProjectileIntent.CalculateProjectilePath"/>.
    /// </summary>
    private int CalculateLineSegments(Level level, Vector3 startPoint, List<ProjectileIntent.PathPoint> path, List<LineSegment> outLineSegments)
    {
        // Fewer than two points cannot form a segment.
        if (path.Count is 1 or 0) return 0;
        var grid = level.Grid;
        // Number of points averaged into HighestPoint at the current top height.
        var pointsAddedToHighest = 1;
        var lineSegment = new LineSegment
        {
            StartPoint = startPoint,
            HighestPoint = startPoint,
            EndPoint = startPoint,
            StartIndex = 0,
            EndIndex = 0
        };
        var current = path[0];
        // doing skip iteration because it's the easier way to compare nodes

        var lineSegmentsCount = 0;

        for (var i = 1; i < path.Count; i++)
        {
            var previous = current;
            current = path[i];
            var currentPos = current.Position;
            var startToTileWorldPos = ConvertPathPosToWorldPos(level, path, i);
            var isSurfaceTile = grid.IsSurfacePosition(currentPos);

            // A strictly higher point becomes the new apex, and a point at the same height is
            // folded into a running mean. For example, an apex at x 0 plus an equal point at x 2
            // gives n 2 and x 1, so flat tops peak at their centre.
            if (startToTileWorldPos.y > lineSegment.HighestPoint.y)
            {
                pointsAddedToHighest = 1;
                lineSegment.HighestPoint = startToTileWorldPos;
            }
            else if (startToTileWorldPos.y == lineSegment.HighestPoint.y)
            {
                pointsAddedToHighest++;
                lineSegment.HighestPoint += (startToTileWorldPos - lineSegment.HighestPoint) / pointsAddedToHighest;
            }

            ProjectileIntent.PathPoint? nextPoint = path.Count == i + 1 ? null : path[i + 1];
            var isMoveToTile = current.PathPointType == ProjectileIntent.PathPointTypes.MoveToTile;
            var isArcMiddle = current.PathPointType == ProjectileIntent.PathPointTypes.ArcMiddle;
            var isRollingMiddle = current.PathPointType == ProjectileIntent.PathPointTypes.RollingMiddle;
            // True when the grid Y changes between consecutive points.
            var hadCornerHit = previous.Position.Y != currentPos.Y;


            // Only read below, to decide whether a one-step segment gets a made-up hop apex.
            var isNewLineSegment = !isMoveToTile && !isRollingMiddle && (isSurfaceTile || isArcMiddle) && !hadCornerHit;
            // Segments close at move, rolling-middle and arc-middle points and at the last point,
            // so the final segment always ends at path.Count - 1.
            var isLineEnded = isMoveToTile || isRollingMiddle || isArcMiddle || nextPoint == null;
            if (!isLineEnded) continue;

            lineSegment.EndPoint = startToTileWorldPos;
            lineSegment.EndIndex = i;

            // after we know the start and end of the line segment,
            // we can compute the highest point using only the start and end point
            if ((!isNewLineSegment || isRollingMiddle) && lineSegment.EndIndex - lineSegment.StartIndex == 1)
            {
                var middle = (lineSegment.StartPoint + lineSegment.EndPoint) / 2;
                middle.y = Mathf.Max(lineSegment.StartPoint.y, lineSegment.EndPoint.y);
                lineSegment.HighestPoint = middle + (GridView.BlockSize.y * Vector3.up);
            }

            outLineSegments.Add(lineSegment);
            lineSegmentsCount++;

            // after adding a new line segment, 
            // we can reset the line segment to contain the "negative" space between bumps,
            // so we can start calculating the highest point again
            lineSegment.StartIndex = i;
            lineSegment.StartPoint = startToTileWorldPos;
            lineSegment.HighestPoint = startToTileWorldPos;
            pointsAddedToHighest = 1;
        }

        return lineSegmentsCount;
    }

    /// <summary>
    /// Path index range and world points of one stretch; HighestPoint is the apex used to choose
    /// and sample the curve.
    /// </summary>
    private struct LineSegment
    {
        public int StartIndex;
        public int EndIndex;
        public Vector3 StartPoint;
        public Vector3 HighestPoint;
        public Vector3 EndPoint;
    }

    /// <summary>
    /// Builds a symmetric arc by mirroring start across middle horizontally at start height, then
    /// samples its first half, so t 1 maps to 0.5, the apex.
    /// </summary>
    private Vector3 SampleHalfParabola(Vector3 start, Vector3 middle, float t)
    {
        var end = start + (middle - start) * 2;
        end.y = start.y;
        return SampleParabola(start, middle, end, t / 2);
    }

    /// <summary>
    /// Works in a vertical plane: x1 and x2 are the horizontal distances from start to middle and
    /// end, and y1 and y2 are the height changes. Horizontal motion is linear from start to end,
    /// and height comes from the parabola through the origin and both points.
    /// </summary>
    private Vector3 SampleParabola(Vector3 start, Vector3 middle, Vector3 end, float t)
    {
        var dir1 = middle - start; // direction towards the full parabola middle 
        var y1 = dir1.y;
        dir1.y = 0;
        var x1 = dir1.magnitude; // full parabola middle

        var dir2 = end - start; // direction towards the full parabola end 
        var y2 = dir2.y;
        dir2.y = 0;
        var x2 = dir2.magnitude; // full parabola end

        var x = Mathf.Lerp(0, x2, t);
        var y = SampleOriginParabola(x1, y1, x2, y2, x);


        var result = start + dir2 * t;
        result.y = start.y + y;

        return result;
    }

    /// <summary>
    /// Fits y = a x squared + b x through (0,0), (x1,y1) and (x2,y2) and evaluates it at x; the
    /// guards throw on inputs that cannot give such a curve. For example, (1,1) and (2,0) give a -1
    /// and b 2, so x 1 returns 1.
    /// </summary>
    public float SampleOriginParabola(float x1, float y1, float x2, float y2, float x)
    {
        if (x1 <= 0) throw new Exception("vertical line test 1");
        if (x2 <= x1) throw new Exception("vertical line test 2");
        if (y1 == 0) throw new Exception("horizontal line test 1");
        if (y2 == y1) throw new Exception("horizontal line test 1");
        if (x1 == x2 - x1 && y1 == y2 - y1) throw new Exception("diagonal line test 1");

        var a = (y1 / x1 - y2 / x2) / (-x2 + x1);
        var B1 = y1 / x1 - a * x1;
        var B2 = y2 / x2 - a * x2;
        // b is computed from both points; a gap beyond 0.0001 means the fit failed, and the method
        // throws.
        if (!MathHelpers.IsApprox(B1, B2, 0.0001f)) throw new Exception($"B mismatch {B1}, {B2}");

        var y = a * x * x + B1 * x;

        return y;
    }
}
