/*
 * Checks how FDEventDispatcherCenter orders event starts by recording, in one list, when each
 * event's operation runs. Events from Make log their tag and stay running until the test calls
 * Finish, so a test can hold events open and watch which waiting ones start as others finish.
 * Tests cover the four event types, event and category dependencies, tag lookup and the center's
 * re-raised notifications.
 */
using System.Collections.Generic;
using BELLERIA.EventDispatcher;
using Xunit;

public class EventDispatcherTests
{
    private readonly List<string> log = new List<string>();
    /// <summary>
    /// xUnit builds a new instance per test, so every test starts with a fresh center holding only
    /// the main category.
    /// </summary>
    private readonly FDEventDispatcherCenter center = new FDEventDispatcherCenter();
    private readonly FDEventCategory category = new FDEventCategory("main");

    public EventDispatcherTests()
    {
        center.AddCategory(category);
    }

    /// <summary>An event whose work logs its name and finishes later, when the test calls Finish.</summary>
    private IFDEvent Make(string name, FDEventType type)
    {
        IFDEvent e = FDEvent.Create(type);
        e.Tag = name;
        // The delegate only logs; nothing finishes the event until the test calls Finish, so it
        // keeps its place meanwhile.
        e.Operation = new FDEventOperation(e) { Delegate = operation => log.Add(name) };
        return e;
    }

    private IFDEvent Send(string name, FDEventType type, string categoryName = "main")
    {
        IFDEvent e = Make(name, type);
        center.Dispatch(categoryName, e);
        return e;
    }

    [Fact]
    public void QueueEventsRunOneAtATimeInOrder()
    {
        IFDEvent first = Send("q1", FDEventType.Queue);
        Send("q2", FDEventType.Queue);
        Send("q3", FDEventType.Queue);
        // Only q1 has started; q2 and q3 wait while it runs.
        Assert.Equal(new[] { "q1" }, log);
        first.Finish();
        Assert.Equal(new[] { "q1", "q2" }, log);
    }

    [Fact]
    public void OverlapIndependentAndUrgentEventsKeepTheirOrder()
    {
        IFDEvent o1 = Send("o1", FDEventType.Overlap);
        IFDEvent o2 = Send("o2", FDEventType.Overlap);
        IFDEvent q = Send("q", FDEventType.Queue);
        IFDEvent i = Send("i", FDEventType.Independent);
        // Both overlap events run side by side, q waits for both of them, and i waits behind q.
        Assert.Equal(new[] { "o1", "o2" }, log);
        o1.Finish();
        o2.Finish();
        q.Finish();
        Assert.Equal(new[] { "o1", "o2", "q", "i" }, log);
        IFDEvent o3 = Send("o3", FDEventType.Overlap);
        Send("q2", FDEventType.Queue);
        IFDEvent u = Send("u", FDEventType.Urgent);
        // With i still running, o3 and q2 wait, but u starts at once on dispatch.
        Assert.Equal(new[] { "o1", "o2", "q", "i", "u" }, log);
        i.Finish();
        u.Finish();
        // o3 starts only once i and u are both done; q2 then waits for o3 to finish.
        Assert.Equal(new[] { "o1", "o2", "q", "i", "u", "o3" }, log);
        o3.Finish();
        Assert.Equal(new[] { "o1", "o2", "q", "i", "u", "o3", "q2" }, log);
    }

    [Fact]
    public void OverlapEventsWaitingForAnIndependentOneGoAheadOfQueuedOnes()
    {
        IFDEvent independent = Send("i", FDEventType.Independent);
        Send("q", FDEventType.Queue);
        Send("o1", FDEventType.Overlap);
        Send("o2", FDEventType.Overlap);
        // While i runs, the overlap events are listed ahead of q although q was dispatched before
        // them.
        Assert.Equal(new[] { "o1", "o2", "q" }, category.UnExecutedEvents.ConvertAll(e => e.Tag));
        independent.Finish();
        Assert.Equal(new[] { "i", "o1", "o2" }, log);
    }

    [Fact]
    public void EventsAndCategoriesWaitForWhatTheyDependOn()
    {
        var other = new FDEventCategory("other");
        var held = new FDEventCategory("held");
        center.AddCategory(other);
        center.AddCategory(held);
        held.AddDependency(other);
        IFDEvent dependent = Make("dependent", FDEventType.Queue);
        IFDEvent first = Send("first", FDEventType.Queue, "other");
        // The dependency is set before dispatch, so dependent enters main already tied to first.
        dependent.AddDependency(first);
        center.Dispatch("main", dependent);
        Send("held", FDEventType.Queue, "held");
        // Neither dependent nor the event in held, whose category depends on other, starts while
        // first runs.
        Assert.Equal(new[] { "first" }, log);
        first.Finish();
        // Finishing first releases both, and the held event is logged before dependent.
        Assert.Equal(new[] { "first", "held", "dependent" }, log);
    }

    [Fact]
    public void AnOverlapEventWaitsForItsDependenciesWhichMayFinishBeforeItIsDispatched()
    {
        center.AddCategory(new FDEventCategory("other"));
        IFDEvent blocker = Send("blocker", FDEventType.Queue, "other");
        IFDEvent waiting = Make("waiting", FDEventType.Overlap);
        waiting.AddDependency(blocker);
        center.Dispatch("main", waiting);
        Assert.Equal(new[] { "blocker" }, log);
        blocker.Finish();
        Assert.Equal(new[] { "blocker", "waiting" }, log);
        IFDEvent done = Send("done", FDEventType.Queue, "other");
        IFDEvent late = Make("late", FDEventType.Overlap);
        late.AddDependency(done);
        // done finishes before late is dispatched, so late starts right at dispatch instead of
        // waiting.
        done.Finish();
        center.Dispatch("main", late);
        Assert.Equal(new[] { "blocker", "waiting", "done", "late" }, log);
    }

    [Fact]
    public void AnEventNotReadyAtTheHeadHoldsQueuedEventsButNotTheOverlapsBehindIt()
    {
        center.AddCategory(new FDEventCategory("other"));
        center.AddCategory(new FDEventCategory("overlaps"));
        IFDEvent blocker = Send("blocker", FDEventType.Queue, "other");
        IFDEvent head = Make("head", FDEventType.Queue);
        head.AddDependency(blocker);
        // head waits for blocker, and behind is queued after head in main.
        center.Dispatch("main", head);
        Send("behind", FDEventType.Queue);
        IFDEvent independent = Send("i", FDEventType.Independent, "overlaps");
        IFDEvent waiting = Make("waiting", FDEventType.Overlap);
        waiting.AddDependency(blocker);
        center.Dispatch("overlaps", waiting);
        Send("o", FDEventType.Overlap, "overlaps");
        independent.Finish();
        // Once i finishes, o starts even though waiting, dispatched ahead of it, is still held by
        // blocker; head and behind do not start.
        Assert.Equal(new[] { "blocker", "i", "o" }, log);
        blocker.Finish();
        head.Finish();
        // Finishing blocker starts head, and finishing head starts behind.
        Assert.Equal(new[] { "blocker", "i", "o", "head", "behind" }, log);
    }

    [Fact]
    public void ATaggedEventIsFoundUntilItFinishes()
    {
        IFDEvent e = Send("tagged", FDEventType.Queue);
        Assert.Same(e, center.GetEventByTag("tagged"));
        e.Finish();
        // Once finished, the event is no longer found by its tag.
        Assert.Null(center.GetEventByTag("tagged"));
    }

    [Fact]
    public void TheCenterReraisesEveryCategorysNotificationsAndDropsEventsForUnknownCategories()
    {
        center.AddCategory(new FDEventCategory("second"));
        center.EventWillBegin += e => log.Add("will begin " + e.Tag);
        center.EventDidBegin += e => log.Add("did begin " + e.Tag);
        center.EventWillFinish += e => log.Add("will finish " + e.Tag);
        center.EventDidFinish += e => log.Add("did finish " + e.Tag);
        Send("a", FDEventType.Queue).Finish();
        Send("b", FDEventType.Queue, "second").Finish();
        Send("lost", FDEventType.Queue, "unknown");
        // Per event the order is will begin, the operation, did begin, will finish, did finish;
        // the event sent to the unknown category adds nothing.
        Assert.Equal(new[]
        {
            "will begin a", "a", "did begin a", "will finish a", "did finish a",
            "will begin b", "b", "did begin b", "will finish b", "did finish b"
        }, log);
        Assert.Null(center.GetEventByTag("lost"));
    }
}
