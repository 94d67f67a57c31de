/*
 * Times code sections with a disposable struct and watches for slow frames, both only while On is
 * set. Each timed section reports its milliseconds to the kit's log, and a slow frame is reported
 * with the last section that ran.
 */
using System;
using System.Diagnostics;
using UnityEngine;

namespace BossKit.Core;

/// <summary>A clock over what a passage of play costs.</summary>
internal static class Clock
{
    private static string last = "";
    public const float HitchMs = 50f;

    /// <summary>Whether sections are timed.</summary>
    public static bool On;
    public static Section Time([DevText] string what) => new Section(what);

    public readonly struct Section : IDisposable
    {
        private readonly long start; private readonly string what;
        public Section([DevText] string what) { this.what = what; start = Stopwatch.GetTimestamp(); }

        public void Dispose()
        {
            if (!On) return;
            // Converts timestamp ticks to milliseconds: 250,000 ticks at a frequency of 10,000,000
            // give 25 ms.
            double ms = (Stopwatch.GetTimestamp() - start) * 1000.0 / Stopwatch.Frequency;
            last = what;
            Kit.Log.LogInfo($"clock: {what} took {ms:0.00} ms");
        }
    }

    /// <summary>Watches for frames that took at least <see cref="HitchMs"/> of real time.</summary>
    internal sealed class Hitches : MonoBehaviour
    {
        void Update()
        {
            if (!On) return;
            // Uses unscaled time, so slowed or paused game time cannot hide a slow real frame. 50
            // ms is one frame at 20 fps.
            float ms = UnityEngine.Time.unscaledDeltaTime * 1000;
            if (ms >= HitchMs) Kit.Log.LogWarning($"clock: frame {UnityEngine.Time.frameCount} took {ms:0} ms (last timed: {last})");
        }
    }
}
