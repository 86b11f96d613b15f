/*
 * Schedules handlers in whole ms of game time, read from Time.time. AddTimer stores each timer's
 * first due time and makes sure GameLoop exists; GameLoop's Update then calls Tick once a frame.
 * Tick walks a copy of the list, skipping any timer that an earlier handler removed, and sets the
 * next due time before it runs a handler.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace sw.util
{
    /// <summary>
    /// Timers in ms of game time: a handler first runs after its delay, then every interval (every
    /// frame when 0) until DelTimer removes it.
    /// </summary>
    public class TimerManager2
    {
        private class Timer
        {
            public Action handler;
            public double due;
            public int interval;
        }

        private static List<Timer> timers = new List<Timer>();

        private static double Now
        {
            get { return Math.Round(Time.time * 1000d); }
        }

        public static void AddTimer(int delay, int interval, Action handler)
        {
            timers.Add(new Timer { handler = handler, due = Now + delay, interval = interval });
            GameLoop.Ensure();
        }

        public static void DelTimer(Action handler)
        {
            timers.RemoveAll(timer => timer.handler == handler);
        }

        internal static void Tick()
        {
            double now = Now;
            foreach (Timer timer in timers.ToArray())
            {
                if (timers.Contains(timer) && timer.due <= now)
                {
                    // The next due time counts from the old one, so a late frame causes no drift:
                    // due 100, interval 50, a tick at 120 gives 150.
                    timer.due = timer.interval == 0 ? now + 1 : timer.due + timer.interval;
                    timer.handler();
                }
            }
        }
    }
}
