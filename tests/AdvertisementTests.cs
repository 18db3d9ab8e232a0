/*
 * xUnit tests of the ad mediation through the shared FDAdvertisement instance. Each test builds
 * its placement with Placement, which points PlayerPrefs at a new temporary file, adds a unit to
 * the one test provider registered in a static field, and creates the placement with the given
 * targets. Because the test unit finishes its ads on another thread, Recorder gathers callbacks
 * under a lock and blocks until a completing or failing one arrives. Small providers stand in for
 * networks that record pause calls or always fail to load, and tests run Scene.Frames before
 * reading values back from PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using BELLERIA.Advertisement;
using BELLERIA.Advertisement.Providers;
using UnityEngine;
using Xunit;

public class AdvertisementTests
{
    /// <summary>Records the delegate's callbacks; the test unit finishes its ads on another thread.</summary>
    private sealed class Recorder : IFDAdMediationDelegate
    {
        /// <summary>
        /// Written from the ad thread and read by the test thread, so every access takes a lock on
        /// the list itself.
        /// </summary>
        public readonly List<string> Log = new List<string>();
        public readonly ManualResetEventSlim Done = new ManualResetEventSlim();

        /// <summary>
        /// Only AdDidComplete and FailedToShowAd pass done, as each show ends with exactly one of
        /// them.
        /// </summary>
        private void Add(string entry, bool done = false)
        {
            lock (Log)
            {
                Log.Add(entry);
            }
            if (done)
            {
                Done.Set();
            }
        }

        public void AdDidComplete(IFDAdMediation dispatcher, FDAdUnit adUnit) => Add("complete " + adUnit.UnitID, true);
        public void AdWillBegin(IFDAdMediation dispatcher, FDAdUnit adUnit) => Add("will begin " + adUnit.UnitID);
        public void AdDidBegin(IFDAdMediation dispatcher, FDAdUnit adUnit) => Add("did begin " + adUnit.UnitID);
        public void AdDidFinish(IFDAdMediation dispatcher, FDAdUnit adUnit) => Add("finish " + adUnit.UnitID);
        public void FailedToShowAd(IFDAdMediation dispatcher, FDAdError error) => Add("failed " + error, true);

        public List<string> Wait()
        {
            // Fails the test if no final callback arrives within 5 s; the 50 ms sleep lets a
            // callback that lands just after it still reach the copy.
            Assert.True(Done.Wait(5000));
            Thread.Sleep(50);
            lock (Log)
            {
                // A copy is returned so later callbacks cannot change the list the test asserts
                // on.
                return new List<string>(Log);
            }
        }
    }

    private sealed class PauseRecordingUnit : FDTestUnit
    {
        public readonly List<string> Log = new List<string>();

        public PauseRecordingUnit(IFDAdProvider provider, FDAdUnit unit) : base(provider, unit)
        {
        }

        public override void Pause() => Log.Add("pause");
        public override void Resume() => Log.Add("resume");
    }

    private sealed class PauseRecordingProvider : FDAdProvider
    {
        public PauseRecordingUnit Unit;

        public PauseRecordingProvider() : base("recording")
        {
        }

        /// <summary>
        /// Keeps the entity it creates, so the pause test can read that unit's log.
        /// </summary>
        public override IFDAdUnitEntity CreateAdEntity(FDAdUnit unit) => Unit = new PauseRecordingUnit(this, unit);
    }

    private sealed class FailingUnit : FDAdUnitEntityBase
    {
        public FailingUnit(IFDAdProvider provider, FDAdUnit unit) : base(provider, unit)
        {
        }

        /// <summary>
        /// The load fails right after it starts, so the unit never holds an ad.
        /// </summary>
        protected override void LoadAd()
        {
            base.LoadAd();
            FailToLoadAd();
        }
    }

    private sealed class FailingProvider : FDAdProvider
    {
        public FailingProvider() : base("failing")
        {
        }

        public override IFDAdUnitEntity CreateAdEntity(FDAdUnit unit) => new FailingUnit(this, unit);
    }

    private static readonly FDAdvertisement Ads = FDAdvertisement.SharedAdvertisement;
    /// <summary>
    /// Static field initializers run in textual order, so Ads is already set when AddTestNetwork
    /// registers the provider on it.
    /// </summary>
    private static readonly IFDAdProvider TestNetwork = AddTestNetwork();

    private static IFDAdProvider AddTestNetwork()
    {
        var provider = new FDTestAdProvider();
        Ads.AddProvider(provider);
        return provider;
    }

    /// <summary>
    /// Seconds since 1970 in UTC; the tests set and compare LastShown and played times on this
    /// scale.
    /// </summary>
    private static double Now => FDAdvertisementInfo.SecondsSince1970UTC;

    private static FDAdTarget Target(string provider, double frequency = 0, double lastShown = 0, bool useCachedOnly = false)
    {
        return new FDAdTarget { Provider = provider, Frequency = frequency, LastShown = lastShown, UseCachedOnly = useCachedOnly };
    }

    /// <summary>A placement of the test's own, with a test unit, on PlayerPrefs in a file of its own.</summary>
    private static FDAdPlacement Placement(string identifier, params FDAdTarget[] targets)
    {
        // A new path makes the PlayerPrefs stub reload, so each placement starts with no saved
        // targets or times.
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json"));
        var placement = new FDAdPlacement(identifier);
        // The unit's ID is the identifier plus "-unit", which is why logs read e.g. "will begin
        // show-unit".
        TestNetwork.AddUnit(FDAdUnit.Create(placement, FDTestAdProvider.PROVIDER, identifier + "-unit", FDAdType.Interstitial));
        Ads.CreatePlacement(placement, new List<FDAdTarget>(targets));
        return placement;
    }

    [Fact]
    public void SavedTargetsWinOverTheDefaults()
    {
        // Targets are saved under "saved" before that placement is created, so its own "test"
        // target gives way to the saved one with frequency 30, while "defaults" keeps its given
        // target.
        Placement("defaults", Target("test"));
        FDAdvertisementInfo.SetTargets("saved", new List<FDAdTarget> { Target("saved-network", 30) });
        var placement = new FDAdPlacement("saved");
        Ads.CreatePlacement(placement, new List<FDAdTarget> { Target("test") });
        Assert.Equal("test", Ads.GetMediation(new FDAdPlacement("defaults")).Targets[0].Provider);
        FDAdTarget saved = Assert.Single(Ads.GetMediation(placement).Targets);
        Assert.Equal(("saved-network", 30.0), (saved.Provider, saved.Frequency));
    }

    [Fact]
    public void CacheLoadsTheUnitsAndTellsOfTheChange()
    {
        FDAdPlacement placement = Placement("cache", Target("none"), Target("test"));
        int changes = 0;
        // The handler is removed after Cache because the shared instance outlives this test.
        FDAdvertisementStatusDidChange count = advertisement => changes++;
        Ads.StatusDidChange += count;
        Assert.False(Ads.HasAd(placement, 0));
        Ads.Cache(placement);
        Ads.StatusDidChange -= count;
        Assert.Equal(1, changes);
        Assert.True(Ads.HasAd(placement, 0));
    }

    [Fact]
    public void HasAdAndShowPassOverATargetInItsInterval()
    {
        // LastShown 100 s ago with frequency 60: limit 0 finds an ad, 200 does not; once LastShown
        // is 10 s ago, 0 fails and -1 still finds one, and Show gives NoFill.
        FDAdPlacement placement = Placement("interval", Target("test", 60, Now - 100));
        Ads.Cache(placement);
        Assert.True(Ads.HasAd(placement, 0));
        Assert.False(Ads.HasAd(placement, 200));
        Ads.GetMediation(placement).Targets[0].LastShown = Now - 10;
        Assert.False(Ads.HasAd(placement, 0));
        Assert.True(Ads.HasAd(placement, -1));
        var recorder = new Recorder();
        Ads.Show(placement, recorder, 0);
        Assert.Equal(new[] { "failed NoFill" }, recorder.Wait());
    }

    [Fact]
    public void ShowPlaysTheFirstAvailableTargetAndSavesItsTime()
    {
        FDAdPlacement placement = Placement("show", Target("none"), Target("test"));
        var recorder = new Recorder();
        double before = Now;
        Ads.Show(placement, recorder, 0);
        // The "none" target is passed over and the test unit serves; this unit sends no "did
        // begin", and the second target's LastShown falls between the times taken before and
        // after.
        Assert.Equal(new[] { "will begin show-unit", "finish show-unit", "complete show-unit" }, recorder.Wait());
        Assert.InRange(Ads.GetMediation(placement).Targets[1].LastShown, before, Now);
        // Right after the show the played time is not yet saved, so CanPlay still allows it; only
        // after two frames do the saved targets match and a 60 s limit refuse it.
        Assert.True(FDAdvertisementInfo.CanPlay("show", 60));
        Scene.Frames(2);
        Assert.Equal(Ads.GetMediation(placement).Targets[1].LastShown, FDAdvertisementInfo.GetTargets("show")[1].LastShown);
        Assert.False(FDAdvertisementInfo.CanPlay("show", 60));
    }

    [Fact]
    public void ShowIsRefusedWithinTheLimitAndWithNoFill()
    {
        FDAdPlacement placement = Placement("refused", Target("none"));
        // Played 10 s ago: a 60 s limit refuses with Limit, while a 5 s limit passes and then the
        // lone "none" target leaves NoFill.
        FDAdvertisementInfo.SetPlayed("refused", Now - 10);
        var limited = new Recorder();
        Ads.Show(placement, limited, 60);
        Assert.Equal(new[] { "failed Limit" }, limited.Wait());
        var unfilled = new Recorder();
        Ads.Show(placement, unfilled, 5);
        Assert.Equal(new[] { "failed NoFill" }, unfilled.Wait());
    }

    [Fact]
    public void AUnitWhoseLoadFailsAtOnceLoadsAgainWhenShown()
    {
        var provider = new FailingProvider();
        Ads.AddProvider(provider);
        FDAdPlacement placement = Placement("failing", Target("failing"));
        // The unit is added after the placement exists; Cache fails its load, Show loads it again
        // and fails, giving NoFill.
        provider.AddUnit(FDAdUnit.Create(placement, provider.Provider, "failing-unit", FDAdType.Interstitial));
        Ads.Cache(placement);
        var recorder = new Recorder();
        Ads.Show(placement, recorder, 0);
        Assert.Equal(new[] { "failed NoFill" }, recorder.Wait());
    }

    [Fact]
    public void CanPlayAllowsAMissingUnreadableOrFutureTime()
    {
        Placement("can-play");
        Assert.True(FDAdvertisementInfo.CanPlay("can-play", 60));
        // Writes the played-time key directly to store a value that is not a number.
        PlayerPrefs.SetString("fd-advertisement-can-play-played_time", "soon");
        Assert.True(FDAdvertisementInfo.CanPlay("can-play", 60));
        FDAdvertisementInfo.SetPlayed("can-play", Now + 100);
        // A time 100 s ahead is treated as playable; at 100 s ago, a 200 s limit refuses and a 60
        // s limit allows.
        Assert.True(FDAdvertisementInfo.CanPlay("can-play", 60));
        FDAdvertisementInfo.SetPlayed("can-play", Now - 100);
        Assert.False(FDAdvertisementInfo.CanPlay("can-play", 200));
        Assert.True(FDAdvertisementInfo.CanPlay("can-play", 60));
    }

    [Fact]
    public void AUseCachedOnlyTargetShowsOnlyOnceLoaded()
    {
        FDAdPlacement placement = Placement("cached-only", Target("test", useCachedOnly: true));
        var unloaded = new Recorder();
        Ads.Show(placement, unloaded, 0);
        // Before Cache the only target may not load on demand, so the show gives NoFill; after
        // Cache it begins.
        Assert.Equal(new[] { "failed NoFill" }, unloaded.Wait());
        Ads.Cache(placement);
        var loaded = new Recorder();
        Ads.Show(placement, loaded, 0);
        Assert.Equal("will begin cached-only-unit", loaded.Wait()[0]);
    }

    [Fact]
    public void UpdateTargetsKeepsLastShownAndSavesTheTargets()
    {
        FDAdPlacement placement = Placement("update", Target("test", 60, 1000));
        // Needs an update while no update time has been saved.
        Assert.True(Ads.NeedUpdateTargets(placement, 1800));
        Ads.UpdateTargets(placement, new List<FDAdTarget> { Target("test", 30), Target("other") });
        Scene.Frames(2);
        List<FDAdTarget> saved = FDAdvertisementInfo.GetTargets("update");
        // The first new target keeps LastShown 1000, the added "other" starts at 0, and the saved
        // list is read only after frames have run.
        Assert.Equal(new[] { 1000.0, 0.0 }, saved.ConvertAll(target => target.LastShown));
        Assert.Equal(30.0, Ads.GetMediation(placement).Targets[0].Frequency);
        Assert.False(Ads.NeedUpdateTargets(placement, 1800));
        // An update time 100 s ago needs an update within 60 s; a future time or the unreadable
        // "later" also needs one.
        FDAdvertisementInfo.SetTargetsUpdatedTime("update", Now - 100);
        Assert.True(Ads.NeedUpdateTargets(placement, 60));
        FDAdvertisementInfo.SetTargetsUpdatedTime("update", Now + 100);
        Assert.True(Ads.NeedUpdateTargets(placement, 1800));
        PlayerPrefs.SetString("fd-advertisement-update-updated_time", "later");
        Assert.True(Ads.NeedUpdateTargets(placement, 1800));
    }

    [Fact]
    public void PauseAndResumeReachEveryProvidersUnits()
    {
        var provider = new PauseRecordingProvider();
        provider.AddUnit(FDAdUnit.Create(new FDAdPlacement("pause"), provider.Provider, "pause-unit", FDAdType.RewardedVideo));
        Ads.AddProvider(provider);
        // EngineHost sends OnApplicationPause to every script in the scene; the assertion expects
        // this provider's unit to log one pause, then one resume.
        EngineHost.SetApplicationPause(true);
        EngineHost.SetApplicationPause(false);
        Assert.Equal(new[] { "pause", "resume" }, provider.Unit.Log);
    }
}
