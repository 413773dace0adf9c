// Stand-in for the async-await helper asset's Awaiters: awaitable waits that resume on the frame loop
// after that much scaled (Seconds) or unscaled (SecondsRealtime) time.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class Awaiters
{
    public static Wait Seconds(float seconds) => new(seconds, false);

    public static Wait SecondsRealtime(float seconds) => new(seconds, true);

    public readonly struct Wait : INotifyCompletion
    {
        private readonly float seconds;
        private readonly bool realtime;

        public Wait(float seconds, bool realtime)
        {
            this.seconds = seconds;
            this.realtime = realtime;
        }

        public Wait GetAwaiter() => this;
        public bool IsCompleted => false;
        public void GetResult() { }
        public void OnCompleted(Action continuation) => PlayerLoop.Schedule(seconds, realtime, continuation);
    }
}
