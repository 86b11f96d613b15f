/*
 * Pins down the static event dispatcher and the timer manager, both driven through the test base's
 * Listen, PlayerLoop and Wait helpers. The dispatcher tests cover how listener ids are handed out,
 * call order, removal by id, listeners added during a dispatch, and main-thread dispatches that
 * wait for the next frame. The timer tests advance simulated time and count handler calls.
 */
using System.Collections.Generic;
using sw.util;
using UnityEngine;
using Xunit;

public class EventDispatcherTests : GameTest
{
    [Fact]
    public void IdsCountPerEventFromZeroAndAreNeverReused()
    {
        // Ids are counted separately per event name, so the first listener on both a and b gets 0.
        Assert.Equal(0, EventDispatcher.AddEventListener("a", args => { }));
        Assert.Equal(0, EventDispatcher.AddEventListener("b", args => { }));
        Assert.Equal(1, EventDispatcher.AddEventListener("a", args => { }));
        // Removing id 1 does not free it for reuse, so the next listener on a still gets 2.
        EventDispatcher.RemoveEventListener("a", 1);
        Assert.Equal(2, EventDispatcher.AddEventListener("a", args => { }));
    }

    [Fact]
    public void DispatchCallsTheListenersInOrderAndRemoveTakesOnlyThatId()
    {
        List<string> calls = new List<string>();
        EventDispatcher.AddEventListener("e", args => calls.Add("first " + args[0]));
        double second = EventDispatcher.AddEventListener("e", args => calls.Add("second"));
        // This listener adds another one each time it runs. A listener added during a dispatch is
        // not called by that same dispatch, so the first pass records only two calls.
        EventDispatcher.AddEventListener("e", args => EventDispatcher.AddEventListener("e", more => calls.Add("added")));
        EventDispatcher.DispatchEvent("e", 1d);
        Assert.Equal(new[] { "first 1", "second" }, calls);
        // Only the listener with the id held in second goes away. Id 99 was never handed out, and
        // removing it changes nothing.
        EventDispatcher.RemoveEventListener("e", second);
        EventDispatcher.RemoveEventListener("e", 99);
        calls.Clear();
        EventDispatcher.DispatchEvent("e", 2d);
        // On the second pass the listener added during the first pass runs after first, while the
        // one added during this pass does not run yet.
        Assert.Equal(new[] { "first 2", "added" }, calls);
        object[] got = new object[0];
        EventDispatcher.AddEventListener("n", args => got = args);
        // A null argument array reaches the listener as null, not as an empty array.
        EventDispatcher.DispatchEvent("n", null);
        Assert.Null(got);
    }

    [Fact]
    public void MainThreadEventsArriveInOrderAtTheNextFrame()
    {
        List<object[]> got = Listen("m");
        EventDispatcher.DispatchEventMainThread("m", 1d);
        EventDispatcher.DispatchEventMainThread("m", 2d);
        // Main-thread dispatches are queued, and nothing runs until the next frame, which delivers
        // them in the order they were sent.
        Assert.Empty(got);
        PlayerLoop.RunFrame(20);
        Assert.Equal(new[] { new object[] { 1d }, new object[] { 2d } }, got);
    }
}

public class TimerManager2Tests : GameTest
{
    [Fact]
    public void FiresAfterTheDelayThenEveryIntervalUntilRemoved()
    {
        int fired = 0;
        System.Action handler = () => fired++;
        TimerManager2.AddTimer(100, 40, handler);
        // With a delay of 100 and an interval of 40 there are no calls at 80 ms. The first call
        // comes at 100 ms, and calls at 140 and 180 ms bring the count to 3.
        Wait(80);
        Assert.Equal(0, fired);
        Wait(20);
        Assert.Equal(1, fired);
        Wait(80);
        Assert.Equal(3, fired);
        // Removal goes by the delegate instance, so the same handler variable that was added is
        // passed here.
        TimerManager2.DelTimer(handler);
        Wait(100);
        Assert.Equal(3, fired);
    }

    [Fact]
    public void ZeroIntervalFiresEveryFrame()
    {
        int fired = 0;
        TimerManager2.AddTimer(0, 0, () => fired++);
        Wait(60);
        // A zero delay and interval give one call per frame, which makes three calls in 60 ms of
        // waiting.
        Assert.Equal(3, fired);
    }
}
