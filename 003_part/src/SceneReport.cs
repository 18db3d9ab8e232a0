/*
 * Builds nested string-keyed dictionaries that describe tracked scene objects: a shared "meta"
 * block, one entry per tracker with its projected screen rectangle, its on-screen clipped size,
 * its visibility fractions and its material alpha. BuildSceneReport adds a single element's label
 * and offsets on top of what BuildSummary returns. BuildComponents calls BuildComponent for each
 * tracker, and BuildComponent calls BuildScreenRect and BuildVisibleRect. Those two read the
 * object's collider bounds and project them through ScreenMath. Numeric values are stored as
 * strings produced by ToString.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

internal static class SceneReport {
    /// <summary>
    /// Each difference is B minus A; x and y go through ScreenMath.Round, while z is subtracted and
    /// converted unrounded. For example, A.x = 10 and B.x = 25.4 gives left_difference from
    /// Round(15.4).
    /// </summary>
    public static Dictionary<string, string> BuildPositionDelta(CameraView elementA, CameraView elementB) {
        return new Dictionary<string, string>
        {
            { "left_difference", ScreenMath.Round(elementB.Position.x - elementA.Position.x).ToString() },
            { "top_difference", ScreenMath.Round(elementB.Position.y - elementA.Position.y).ToString() },
            { "z_index_difference",  (elementB.Position.z - elementA.Position.z).ToString() }
        };
    }

    /// <summary>
    /// The returned root holds "meta" and "components" from BuildSummary, plus "data" with the
    /// element's label and its local and global bounds.
    /// </summary>
    public static Dictionary<string, object> BuildSceneReport(ImpressionTracker element, List<ImpressionTracker> allComponents, CameraView localOffset, CameraView globalOffset)
    {
        var data = new Dictionary<string, object>();
        data.Add("label", element.Label);

        var localBoundsDict = new Dictionary<string, string>
        {
            { "local_x", ScreenMath.Round(localOffset.Position.x).ToString() },
            { "local_y", ScreenMath.Round(localOffset.Position.y).ToString() },
            { "x", ScreenMath.Round(globalOffset.Position.x).ToString() },
            { "y", ScreenMath.Round(globalOffset.Position.y).ToString() },
            { "unit", "px" }
        };
        data.Add("bounds", localBoundsDict);

        // "data" is added after the summary is built; BuildSummary only adds "meta" and
        // "components", so this Add never meets an existing key.
        Dictionary<string, object> report = BuildSummary(element, allComponents);
        report.Add("data", data);
        return report;
    }

    public static Dictionary<string, object> BuildSummary(ImpressionTracker element, List<ImpressionTracker> allComponents) {
        Dictionary<string, string> meta = new Dictionary<string, string>();
        Dictionary<string, object> root = new Dictionary<string, object>();

        meta.Add("engine", "unity");
        meta.Add("fps", element.FramesPerSecond.ToString());
        root.Add("meta", meta);
        root.Add("components", BuildComponents(allComponents));

        return root;
    }

    private static Dictionary<string, object> BuildComponents(List<ImpressionTracker> components) {
        Dictionary<string, object> componentsData = new Dictionary<string, object>();

        foreach (var component in components) {
            if (component != null) {
                // Trackers are keyed by Label through Dictionary.Add, so two trackers with the
                // same label throw ArgumentException and a null label throws
                // ArgumentNullException, which ends the whole build; null list entries are
                // skipped.
                componentsData.Add(component.Label, BuildComponent(component));
            }
        }

        return componentsData;
    }

    private static Dictionary<string, object> BuildComponent(ImpressionTracker component) {
        float alpha;
        Color color;
        GameObject element;
        ObjectMetrics metrics;
        Dictionary<string, object> data = new Dictionary<string, object>();

        element = component.gameObject;
        data.Add("rect", BuildScreenRect(element));
        data.Add("visible_rect", BuildVisibleRect(element));

        metrics = component.ComputeVisibility();
        data.Add("visibility", metrics.VisibleFraction.ToString());
        data.Add("coverage", metrics.ScreenAreaFraction.ToString());

        // -1 stays as the reported alpha when the object has no Renderer.
        alpha = -1;
        if (element.GetComponent<Renderer>() != null) {
            color = element.GetComponent<Renderer>().material.color;
            alpha = color.a;
        }
        data.Add("alpha", alpha.ToString());

        return data;
    }

    private static Dictionary<string, string> BuildScreenRect(GameObject element) {
        bool notColliderComponent;
        Camera viewCamera;
        Bounds bounds;
        Vector3 screenSpaceMin;
        Vector3 screenSpaceMax;
        float height;
        float width;
        Dictionary<string, string> data = new Dictionary<string, string>();

        // A 3D Collider is checked first; Collider2D is used only when no 3D collider exists.
        // Objects with neither get an all-zero rect marked no_collider.
        notColliderComponent = element.GetComponent<Collider>() == null;
        if (notColliderComponent && element.GetComponent<Collider2D>() == null) {
            data.Add("x", "0");
            data.Add("y", "0");
            data.Add("width", "0");
            data.Add("height", "0");
            data.Add("status", "no_collider");
            return data;
        }

        viewCamera = ScreenMath.FindCamera();
        // When both collider kinds are present, the 3D bounds win.
        bounds = notColliderComponent ? element.GetComponent<Collider2D>().bounds : element.GetComponent<Collider>().bounds;

        screenSpaceMin = ScreenMath.GetScreenMin(element, viewCamera, bounds);
        screenSpaceMax = ScreenMath.GetScreenMax(element, viewCamera, bounds);

        height = screenSpaceMax.y - screenSpaceMin.y;
        width = screenSpaceMax.x - screenSpaceMin.x;

        data.Add("x", ScreenMath.Round(screenSpaceMin.x).ToString());
        // min.y + height equals max.y, so "y" is the rectangle's upper edge. For example, min.y =
        // 100 and max.y = 160 gives height 60 and y = 160.
        data.Add("y", ScreenMath.Round(screenSpaceMin.y + height).ToString());
        data.Add("width", ScreenMath.Round(width).ToString());
        data.Add("height", ScreenMath.Round(height).ToString());
        data.Add("metric_type", "screenspace");

        return data;
    }

    private static Dictionary<string, string> BuildVisibleRect(GameObject element) {
        bool notColliderComponent;
        Camera viewCamera;
        Bounds bounds;
        Vector3 screenSpaceMin, screenSpaceMax;
        float widthInScreenSpace, heightInScreenSpace;
        Dictionary<string, string> data = new Dictionary<string, string>();

        notColliderComponent = element.GetComponent<Collider>() == null;
        // The same collider fallback as BuildScreenRect, but this version also sets metric_type.
        if (notColliderComponent && element.GetComponent<Collider2D>() == null) {
            data.Add("x", "0");
            data.Add("metric_type", "visible");
            data.Add("y", "0");
            data.Add("width", "0");
            data.Add("height", "0");
            data.Add("status", "no_collider");
            return data;
        }

        viewCamera = ScreenMath.FindCamera();
        bounds = notColliderComponent ? element.GetComponent<Collider2D>().bounds : element.GetComponent<Collider>().bounds;

        screenSpaceMin = ScreenMath.GetScreenMin(element, viewCamera, bounds);
        screenSpaceMax = ScreenMath.GetScreenMax(element, viewCamera, bounds);

        // Each extent is clipped to the screen, [0, Screen.width] and [0, Screen.height]. For
        // example, min.x = -50 and max.x = 200 on a 1920-wide screen gives 200 - 0 = 200.
        widthInScreenSpace = Math.Min(Screen.width, screenSpaceMax.x) - Math.Max(0f, screenSpaceMin.x);
        heightInScreenSpace = Math.Min(Screen.height, screenSpaceMax.y) - Math.Max(0f, screenSpaceMin.y);

        // A rectangle wholly off-screen on either axis gives a non-positive span, so both sizes
        // are zeroed together rather than reporting a width with no height.
        if (widthInScreenSpace <= 0 || heightInScreenSpace <= 0) {
            widthInScreenSpace = 0;
            heightInScreenSpace = 0;
        }

        // Only the visible size is reported; the position is always written as 0, 0.
        data.Add("x", "0");
        data.Add("y", "0");
        data.Add("width", ScreenMath.Round(widthInScreenSpace).ToString());
        data.Add("height", ScreenMath.Round(heightInScreenSpace).ToString());
        data.Add("metric_type", "visible");

        return data;
    }
}
