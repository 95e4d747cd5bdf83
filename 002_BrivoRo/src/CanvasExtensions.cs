using UnityEngine;

public static class CanvasExtensions
{
    /// <summary>
    /// The point of the canvas, in its local space, over which worldPoint appears to the main camera.
    /// </summary>
    public static Vector3 WorldToCanvasPoint(this Canvas canvas, Vector3 worldPoint)
    {
        var screenPoint = Camera.main.WorldToScreenPoint(worldPoint);
        RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)canvas.transform, screenPoint,
            canvas.worldCamera, out var localPoint);
        return localPoint;
    }
}
