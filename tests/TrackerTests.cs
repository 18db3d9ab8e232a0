/*
 * Tests ImpressionTracker and SceneReport against a scene built with the Scene helpers and driven
 * frame by frame through EngineHost. Each test resets the scene with Scene.New, attaches a tracker
 * through Track, which turns impression and click events into strings in one list, then steps
 * frames or moves the mouse. It then checks that list, the fractions from ComputeVisibility, or
 * the nested dictionaries SceneReport builds.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class TrackerTests
{
    /// <summary>
    /// Click strings put SecondValue before FirstValue; the click test shows SecondValue is the
    /// press and FirstValue the release, each stamped in milliseconds.
    /// </summary>
    private static ImpressionTracker Track(GameObject gameObject, string label, List<string> log)
    {
        var tracker = gameObject.AddComponent<ImpressionTracker>();
        tracker.SetLabel(label);
        tracker.ImpressionDetected += (sender, e) => log.Add("impression");
        tracker.Clicked += (sender, e) => log.Add(string.Format("click {0},{1}@{2} {3},{4}@{5}",
            e.SecondValue.Position.x, e.SecondValue.Position.y, e.SecondValue.Timestamp,
            e.FirstValue.Position.x, e.FirstValue.Position.y, e.FirstValue.Timestamp));
        return tracker;
    }

    [Fact]
    public void PollsForImpressionsUntilMarkedDone()
    {
        Scene.New();
        var log = new List<string>();
        var tracker = Track(Scene.Object3D("banner", Scene.Box(100, 100, 200, 100, 10)), "banner", log);
        Scene.Frames(10);
        // Ten frames of 0.05 s cover half a second, in which four to six impressions are expected.
        Assert.InRange(log.Count, 4, 6);
        tracker.MarkImpressionDone();
        Scene.Frames(10);
        // After MarkImpressionDone, ten more frames add no impression.
        Assert.InRange(log.Count, 4, 6);
    }

    [Fact]
    public void ARendererStartsAndPausesPollingByItsVisibility()
    {
        Scene.New();
        var log = new List<string>();
        var gameObject = Scene.Object3D("banner", Scene.Box(100, 100, 200, 100, 10));
        var renderer = gameObject.AddComponent<Renderer>();
        Track(gameObject, "banner", log);
        Scene.Frames(10);
        // Before isVisible is set to true, the tracker records nothing.
        Assert.Empty(log);
        renderer.isVisible = true;
        Scene.Frames(10);
        int seen = log.Count;
        Assert.InRange(seen, 4, 6);
        renderer.isVisible = false;
        Scene.Frames(10);
        // After hiding, at most one more impression is logged.
        Assert.InRange(log.Count, seen, seen + 1);
    }

    [Fact]
    public void NoImpressionForATinyObjectOneOffScreenOrOneBehindTheCamera()
    {
        Scene.New();
        var log = new List<string>();
        // tiny is 8 px wide, off spans x = -500..-300 left of the screen, and behind sits at z =
        // -10.
        var tiny = Track(Scene.Object3D("tiny", Scene.Box(100, 100, 8, 100, 10)), "tiny", log);
        var offScreen = Track(Scene.Object3D("off", Scene.Box(-500, 100, 200, 100, 10)), "off", log);
        Track(Scene.Object3D("behind", Scene.Box(600, 100, 200, 100, -10)), "behind", log);
        Scene.Frames(10);
        Assert.Empty(log);
        // BuildSummary takes tiny first and offScreen in its list; the off entry's visible
        // rectangle has zero width and height.
        var visibleRect = (Dictionary<string, string>)((Dictionary<string, object>)((Dictionary<string, object>)
            SceneReport.BuildSummary(tiny, new List<ImpressionTracker> { offScreen })["components"])["off"])["visible_rect"];
        Assert.Equal(("0", "0"), (visibleRect["width"], visibleRect["height"]));
    }

    [Fact]
    public void SetLabelWithoutAColliderSaysWhatIsMissing()
    {
        Scene.New();
        var tracker = new GameObject("bare").AddComponent<ImpressionTracker>();
        var error = Assert.Throws<InvalidOperationException>(() => tracker.SetLabel("bare"));
        // The message names what is missing when the object has neither collider type.
        Assert.Contains("should have a Collider or a Collider2D", error.Message);
    }

    [Fact]
    public void APressAndReleaseOnTheObjectMakeAClick()
    {
        Scene.New();
        var log = new List<string>();
        Track(Scene.Object3D("button", Scene.Box(100, 100, 200, 100, 10)), "button", log);
        Scene.Frames(1);
        // The press lands inside the box, which spans x = 100..300 and y = 100..200.
        EngineHost.SetMouse(new Vector3(150, 120, 0), true, false);
        Scene.Frames(1);
        // Time.time is in seconds, while click strings carry milliseconds.
        float pressTime = Time.time * 1000f;
        EngineHost.SetMouse(new Vector3(160, 130, 0), false, true);
        Scene.Frames(1);
        Assert.Equal(new[] { string.Format("click 150,120@{0} 160,130@{1}", pressTime, Time.time * 1000f) }, Clicks(log));
        // A release at x = 500 falls outside the box, so no second click is logged.
        Scene.Click(new Vector3(150, 120, 0), new Vector3(500, 120, 0));
        Assert.Single(Clicks(log));
    }

    [Fact]
    public void AnObjectBehindAnotherIsObstructed()
    {
        Scene.New();
        var log = new List<string>();
        var tracker = Track(Scene.Object3D("back", Scene.Box(100, 100, 200, 100, 10)), "back", log);
        // The strip covers x = 110..130 at a smaller z than the back box.
        Scene.Object3D("strip", Scene.Box(110, 100, 20, 100, 5));
        Scene.Frames(1);
        // The click at x = 120 hits the strip, so back gets no click.
        Scene.Click(new Vector3(120, 120, 0), new Vector3(120, 120, 0));
        Assert.Empty(Clicks(log));
        ObjectMetrics metrics = tracker.ComputeVisibility();
        // 200 × 100 = 20000 px of a 1000 × 500 = 500000 px screen gives 0.04.
        Assert.Equal(0.04f, metrics.ScreenAreaFraction);
        // Sampled every 5 px: 41 columns, of which x = 110..130 (5) are behind the strip.
        Assert.Equal(36f / 41f, metrics.VisibleFraction);
    }

    [Fact]
    public void AnObjectWithOnlyACollider2DTakesThe2DPaths()
    {
        Scene.New();
        var log = new List<string>();
        var gameObject = new GameObject("sprite");
        // No 3D Collider is added, so the tracker works from the Collider2D alone.
        gameObject.AddComponent<Collider2D>().bounds = Scene.Box(100, 100, 200, 100, 10);
        var tracker = Track(gameObject, "sprite", log);
        // The cover spans x = 100..200 at a smaller z than the sprite.
        new GameObject("cover").AddComponent<Collider2D>().bounds = Scene.Box(100, 100, 100, 100, 5);
        Scene.Frames(2);
        Assert.Contains("impression", log);
        // 41 columns, of which x = 100..200 (21) are behind the cover.
        Assert.Equal(20f / 41f, tracker.ComputeVisibility().VisibleFraction);
        // Only the click at x = 250, outside the cover, reaches the sprite; the one at 150 lands
        // on the cover.
        Scene.Click(new Vector3(250, 150, 0), new Vector3(250, 150, 0));
        Scene.Click(new Vector3(150, 150, 0), new Vector3(150, 150, 0));
        Assert.Single(Clicks(log), entry => entry.StartsWith("click 250,150"));
    }

    [Fact]
    public void AUiElementIsSampledByTheGraphicRaycaster()
    {
        Scene.New();
        new GameObject("events").AddComponent<EventSystem>();
        var canvas = new GameObject("canvas");
        canvas.AddComponent<GraphicRaycaster>();
        var log = new List<string>();
        var background = new GameObject("background") { parent = canvas };
        background.AddComponent<RectTransform>().rect = new Rect(0, 0, 1000, 500);
        var button = Scene.Object3D("button", Scene.Box(100, 100, 200, 100, -10));
        button.parent = canvas;
        RectTransform rect = button.AddComponent<RectTransform>();
        rect.position = new Vector3(100, 100, 2);
        rect.rect = new Rect(0, 0, 200, 100);
        var tracker = Track(button, "button", log);
        var cover = new GameObject("cover") { parent = canvas };
        RectTransform coverRect = cover.AddComponent<RectTransform>();
        coverRect.position = new Vector3(100, 100, 1);
        // A width of 102 rather than 100 keeps x = 200 under the cover, since a rectangle leaves
        // out its far edge.
        coverRect.rect = new Rect(0, 0, 102, 100);
        Scene.Frames(2);
        Assert.Contains("impression", log);
        // The rectangle leaves out its far edges, so 40 columns hit it; x = 100..200 (21) are under
        // the cover, drawn after it, and none under the background, drawn before it.
        Assert.Equal(19f / 40f, tracker.ComputeVisibility().VisibleFraction);
    }

    [Fact]
    public void TheSceneReportDescribesEachTrackedObject()
    {
        Scene.New();
        var log = new List<string>();
        var banner = Scene.Object3D("banner", Scene.Box(100, 100, 200, 100, 10));
        // Half alpha on the material is reported as alpha 0.5.
        banner.AddComponent<Renderer>().material.color = new Color(1, 1, 1, 0.5f);
        var tracker = Track(banner, "banner", log);
        // A collider removed after SetLabel: the stand-in has no Destroy, so the label is set as
        // SetLabel would.
        var bare = new GameObject("bare").AddComponent<ImpressionTracker>();
        // Sets the private label field directly, leaving bare labelled but without a collider.
        typeof(ImpressionTracker).GetField("label", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(bare, "bare");
        Scene.Frames(3);
        // The report rounds the local position: 10.4 gives 10 and 20.6 gives 21.
        var local = new CameraView { Position = new Vector3(10.4f, 20.6f, 1) };
        var global = new CameraView { Position = new Vector3(110, 220, 4) };

        // A null entry in the tracker list still yields entries for banner and bare.
        var report = SceneReport.BuildSceneReport(tracker, new List<ImpressionTracker> { tracker, null, bare }, local, global);

        var meta = (Dictionary<string, string>)report["meta"];
        Assert.Equal("unity", meta["engine"]);
        Assert.Equal(tracker.FramesPerSecond.ToString(), meta["fps"]);
        var components = (Dictionary<string, object>)report["components"];
        var component = (Dictionary<string, object>)components["banner"];
        // y is the box's upper edge, 100 + 100 = 200; coverage is the same 20000 of 500000 px as
        // above.
        Assert.Equal("100 200 200 100 screenspace", Join((Dictionary<string, string>)component["rect"], "x", "y", "width", "height", "metric_type"));
        Assert.Equal("0 0 200 100 visible", Join((Dictionary<string, string>)component["visible_rect"], "x", "y", "width", "height", "metric_type"));
        Assert.Equal((1f).ToString(), component["visibility"]);
        Assert.Equal((0.04f).ToString(), component["coverage"]);
        Assert.Equal((0.5f).ToString(), component["alpha"]);
        var none = (Dictionary<string, object>)components["bare"];
        // Without a collider the rect is zeros with status no_collider and no metric_type, while
        // visible_rect carries both.
        Assert.Equal("0 0 0 0 no_collider", Join((Dictionary<string, string>)none["rect"], "x", "y", "width", "height", "status"));
        Assert.False(((Dictionary<string, string>)none["rect"]).ContainsKey("metric_type"));
        Assert.Equal("0 0 0 0 no_collider visible", Join((Dictionary<string, string>)none["visible_rect"], "x", "y", "width", "height", "status", "metric_type"));
        // Visibility and coverage are 0 and alpha is -1 for an object with no collider or
        // renderer.
        Assert.Equal(("0", "0", "-1"), (none["visibility"], none["coverage"], none["alpha"]));
        var data = (Dictionary<string, object>)report["data"];
        Assert.Equal("banner", data["label"]);
        Assert.Equal("10 21 110 220 px", Join((Dictionary<string, string>)data["bounds"], "local_x", "local_y", "x", "y", "unit"));
    }

    [Fact]
    public void ThePositionDeltaIsBMinusA()
    {
        var a = new CameraView { Position = new Vector3(10, 20, 1) };
        var b = new CameraView { Position = new Vector3(15, 50, 4) };
        // Each field is b minus a: 15 - 10 = 5, 50 - 20 = 30, 4 - 1 = 3.
        Assert.Equal("5 30 3", Join(SceneReport.BuildPositionDelta(a, b), "left_difference", "top_difference", "z_index_difference"));
    }

    private static List<string> Clicks(List<string> log)
    {
        // Keeps only click entries, so impressions logged in the same list do not disturb click
        // counts.
        return log.FindAll(entry => entry.StartsWith("click"));
    }

    private static string Join(Dictionary<string, string> values, params string[] keys)
    {
        // Looks values up in key order; a missing key throws KeyNotFoundException, so each Join
        // also checks that its keys are present.
        return string.Join(" ", Array.ConvertAll(keys, key => values[key]));
    }
}
