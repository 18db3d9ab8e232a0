using System;
using UnityEngine;

/// <summary>
/// Screen-space helpers shared by ImpressionTracker and SceneReport.
/// </summary>
internal static class ScreenMath
{
    /// <summary>
    /// The camera that renders the scene.
    /// </summary>
    public static Camera FindCamera()
    {
        return Camera.main;
    }

    /// <summary>
    /// The lower screen corner of the bounds: the least of its eight corners through the camera.
    /// </summary>
    public static Vector3 GetScreenMin(GameObject element, Camera camera, Bounds bounds)
    {
        return ScreenCorner(camera, bounds, Math.Min);
    }

    /// <summary>
    /// The upper screen corner of the bounds: the greatest of its eight corners through the camera.
    /// </summary>
    public static Vector3 GetScreenMax(GameObject element, Camera camera, Bounds bounds)
    {
        return ScreenCorner(camera, bounds, Math.Max);
    }

    public static bool IsUiElement(GameObject element)
    {
        return element.GetComponent<RectTransform>() != null;
    }

    /// <summary>
    /// To the nearest whole pixel.
    /// </summary>
    public static int Round(float value)
    {
        return (int)Math.Round(value);
    }

    private static Vector3 ScreenCorner(Camera camera, Bounds bounds, Func<float, float, float> pick)
    {
        Vector3 result = default(Vector3);
        for (int corner = 0; corner < 8; corner++)
        {
            Vector3 world = new Vector3(
                (corner & 1) == 0 ? bounds.min.x : bounds.max.x,
                (corner & 2) == 0 ? bounds.min.y : bounds.max.y,
                (corner & 4) == 0 ? bounds.min.z : bounds.max.z);
            Vector3 screen = camera.WorldToScreenPoint(world);
            result = corner == 0 ? screen : new Vector3(pick(result.x, screen.x), pick(result.y, screen.y), pick(result.z, screen.z));
        }
        return result;
    }
}
