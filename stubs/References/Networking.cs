// Stand-in for the surface of Alvadex's networking package that the porting hints name: declarations
// only. Nothing here runs; the compiler lowers these calls itself.
using System;
using UnityEngine;
using VRC.Udon.Common.Interfaces;

namespace Alvadex
{
    /// <summary>How a synced value moves between the states that arrive.</summary>
    public enum SyncInterpolation
    {
        None,
        Linear,
        Smooth
    }

    /// <summary>A field kept in step across the network.</summary>
    public sealed class Synced<T>
    {
        public Synced(SyncInterpolation interpolation = SyncInterpolation.None) => throw new NotSupportedException();

        public T Value { get; set; }

        public void Subscribe(Action handler) => throw new NotSupportedException();
    }

    public static class NetworkEvents
    {
        public static void SendCustomNetworkEvent(this MonoBehaviour behaviour, NetworkEventTarget target, string eventName) => throw new NotSupportedException();

        public static void SendCustomNetworkEvent(this MonoBehaviour behaviour, NetworkEventTarget target, string eventName, object value) => throw new NotSupportedException();

        public static void SendCustomEventDelayedSeconds(this MonoBehaviour behaviour, string eventName, float delaySeconds) => throw new NotSupportedException();

        public static void SendCustomEventDelayedFrames(this MonoBehaviour behaviour, string eventName, int delayFrames) => throw new NotSupportedException();
    }
}
