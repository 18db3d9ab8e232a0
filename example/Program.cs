// The start: plays the engine's part (a scene, its frames, the mouse) and uses each part of the
// game as the game's own scripts would, printing what comes back.
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using BELLERIA.Advertisement;
using BELLERIA.Advertisement.Providers;
using BELLERIA.EventDispatcher;
using UnityEngine;

// Each frame is 0.02 s of game time, so Frames(3) moves Time.time on by 0.06 s while running
// Start, Update, due repeating calls and visibility changes.
void Frames(int count)
{
    for (int i = 0; i < count; i++)
    {
        EngineHost.Step(0.02f);
    }
}

// The stub camera maps one world unit to one pixel, and its view extends from 0 to these sizes on
// x and y.
Screen.width = 1000;
Screen.height = 500;
// Camera.main returns the first Camera in the scene, so it has to exist before anything looks for
// it.
new GameObject("camera").AddComponent<Camera>();

Console.WriteLine("== ads ==");
FDAdvertisement ads = FDAdvertisement.SharedAdvertisement;
var placement = new FDAdPlacement("main");
ads.AddProvider(new FDTestAdProvider().AddUnit(FDAdUnit.Create(placement, FDTestAdProvider.PROVIDER, "test-interstitial", FDAdType.Interstitial)));
// Nothing here adds a provider named "absent", so only the test provider's unit can serve "main".
ads.CreatePlacement(placement, new List<FDAdTarget> { new FDAdTarget { Provider = "absent" }, new FDAdTarget { Provider = FDTestAdProvider.PROVIDER } });
ads.StatusDidChange += advertisement => Console.WriteLine("status changed");
Console.WriteLine("HasAd before Cache: " + ads.HasAd(placement, 0));
ads.Cache(placement);
Console.WriteLine("HasAd after Cache: " + ads.HasAd(placement, 0));
var printer = new AdPrinter();
ads.Show(placement, printer, 0);
// Waits up to 5 s, since the ad ends on another thread with AdDidComplete or FailedToShowAd.
printer.Done.Wait(5000);
// The tests show the played time is saved only once frames have run, so these frames come before
// the second show.
Frames(3);
// Without the reset, the next Wait would return at once on the first show's signal.
printer.Done.Reset();
// In the tests, a placement played within the given 60 s is refused with Limit.
ads.Show(placement, printer, 60);
printer.Done.Wait(5000);

Console.WriteLine("== events ==");
FDEventDispatcherCenter center = FDEventDispatcherCenter.SharedCenter;
center.AddCategory(new FDEventCategory("net"));
center.AddCategory(new FDEventCategory("ui"));
center.EventWillBegin += e => Console.WriteLine("begin  " + e.Category.Identifier + "/" + e.Tag);
center.EventDidFinish += e => Console.WriteLine("finish " + e.Category.Identifier + "/" + e.Tag);
IFDEvent Make(string tag, FDEventType type, bool finishNow)
{
    IFDEvent e = FDEvent.Create(type);
    e.Tag = tag;
    // Events made with finishNow finish inside their operation; the others stay in flight until
    // Finish is called below.
    e.Operation = new FDEventOperation(e) { Delegate = operation => { if (finishNow) operation.Event.Finish(); } };
    return e;
}
IFDEvent Dispatch(string category, string tag, FDEventType type, bool finishNow)
{
    IFDEvent e = Make(tag, type, finishNow);
    center.Dispatch(category, e);
    return e;
}
IFDEvent download = Dispatch("net", "download", FDEventType.Queue, false);
Dispatch("net", "retry", FDEventType.Queue, true);
IFDEvent fade = Dispatch("ui", "fade", FDEventType.Overlap, false);
Dispatch("ui", "sparkle", FDEventType.Overlap, true);
IFDEvent popup = Dispatch("ui", "popup", FDEventType.Independent, false);
Dispatch("ui", "menu", FDEventType.Queue, true);
Dispatch("ui", "alert", FDEventType.Urgent, true);
// Made without dispatching, so the dependency on download is in place before the center sees the
// event.
IFDEvent results = Make("results", FDEventType.Queue, true);
results.AddDependency(download);
center.Dispatch("ui", results);
// Popup has not finished yet; if no event with that tag is found, the null-conditional prints
// nothing after the colon.
Console.WriteLine("tagged in flight: " + center.GetEventByTag("popup")?.Tag);
fade.Finish();
popup.Finish();
download.Finish();

Console.WriteLine("== tracker ==");
var banner = new GameObject("banner");
// Box x 100 to 300, y 100 to 200, z 9.5 to 10.5.
banner.AddComponent<Collider>().bounds = new Bounds(new Vector3(200, 150, 10), new Vector3(200, 100, 1));
banner.AddComponent<Renderer>().isVisible = true;
var popupBox = new GameObject("popup");
// Box x 100 to 200, y 100 to 200, z 4.5 to 5.5: nearer the camera than the banner and covering its
// left half.
popupBox.AddComponent<Collider>().bounds = new Bounds(new Vector3(150, 150, 5), new Vector3(100, 100, 1));
// This frame sends OnBecameVisible while the banner has no scripts, so the tracker added next does
// not get that call.
Frames(1);
var tracker = banner.AddComponent<ImpressionTracker>();
tracker.SetLabel("banner");
tracker.ImpressionDetected += (sender, e) =>
{
    Console.WriteLine("impression: " + tracker.Label + " at " + Time.time.ToString("0.00") + " s");
    tracker.MarkImpressionDone();
};
tracker.Clicked += (sender, e) =>
{
    Console.WriteLine(string.Format("click: pressed at ({0}, {1}) {2} ms, released at ({3}, {4}) {5} ms",
        e.SecondValue.Position.x, e.SecondValue.Position.y, e.SecondValue.Timestamp,
        e.FirstValue.Position.x, e.FirstValue.Position.y, e.FirstValue.Timestamp));
    Console.WriteLine("position delta: " + JsonSerializer.Serialize(SceneReport.BuildPositionDelta(e.SecondValue, e.FirstValue)));
};
Frames(10);
// At x 250 the ray along +z misses the popup and meets the banner at z 9.5; the button flags are
// cleared at the end of each frame, so press and release each take one frame.
EngineHost.SetMouse(new Vector3(250, 150, 0), true, false);
Frames(1);
EngineHost.SetMouse(new Vector3(260, 170, 0), false, true);
Frames(1);
ObjectMetrics metrics = tracker.ComputeVisibility();
Console.WriteLine("visibility: " + metrics.VisibleFraction + " of it unobstructed, " + metrics.ScreenAreaFraction + " of the screen");
var global = new CameraView { Position = new Vector3(100, 100, 10) };
Dictionary<string, object> report = SceneReport.BuildSceneReport(tracker, new List<ImpressionTracker> { tracker }, default(CameraView), global);
Console.WriteLine("report: " + JsonSerializer.Serialize(report, new JsonSerializerOptions { WriteIndented = true }));

/// <summary>Prints the ad delegate's callbacks; the test network finishes its ads on another thread.</summary>
internal sealed class AdPrinter : IFDAdMediationDelegate
{
    /// <summary>
    /// Set by whichever of the two final callbacks comes first.
    /// </summary>
    public readonly ManualResetEventSlim Done = new ManualResetEventSlim();

    public void AdWillBegin(IFDAdMediation dispatcher, FDAdUnit adUnit) => Console.WriteLine("AdWillBegin " + adUnit.Identifier);
    public void AdDidBegin(IFDAdMediation dispatcher, FDAdUnit adUnit) => Console.WriteLine("AdDidBegin " + adUnit.Identifier);
    public void AdDidFinish(IFDAdMediation dispatcher, FDAdUnit adUnit) => Console.WriteLine("AdDidFinish " + adUnit.Identifier);

    public void AdDidComplete(IFDAdMediation dispatcher, FDAdUnit adUnit)
    {
        Console.WriteLine("AdDidComplete " + adUnit.Identifier);
        Done.Set();
    }

    public void FailedToShowAd(IFDAdMediation dispatcher, FDAdError error)
    {
        Console.WriteLine("FailedToShowAd " + error);
        Done.Set();
    }
}
