/*
 * Raises a row of props outward from a centre along one direction, one by one or all at once.
 * Raise works out each prop's place from the row's spec, skips places too close to the walls, and
 * gives each prop its own spec through Each, keeping sounds and shakes to every so many props.
 * A row with a delay runs on Runner; StopAll ends an owner's rows that are still raising, and the
 * props already up are left to Prop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BossKit.World;
using UnityEngine;

namespace BossKit.Fight;

/// <summary>
/// A row of props that come up out of the floor one after another, such as Bone Slam's rows of
/// bones.
/// </summary>
internal static class PropRow
{
    /// <summary>How a row is laid out and paced.</summary>
    public sealed class Spec
    {
        /// <summary>The row's name, for the log.</summary>
        public string Name = "Row";
        public int Count;
        /// <summary>
        /// Units per step of At: prop i stands At(i) times Spacing from the centre, or i times
        /// Spacing when At is not given.
        /// </summary>
        public float Spacing = 1f;
        public Func<int, float>? At;
        /// <summary>Seconds between one prop and the next; 0 raises the whole row at once.</summary>
        public float Delay;
        /// <summary>A prop closer than this to either inner wall is left out.</summary>
        public float WallMargin;
        /// <summary>
        /// The props face back toward the centre rather than out along the row's direction.
        /// </summary>
        public bool FacingBack;
        /// <summary>
        /// Every so many props, counting from the first, keep their own sounds and screen shakes;
        /// the rest are raised quiet and still. 1 or less keeps them all.
        /// </summary>
        public int SoundEvery = 1, ShakeEvery = 1;
        /// <summary>Prop i's spec, from the row's base spec.</summary>
        public Func<int, Prop.Spec, Prop.Spec>? Each;
        /// <summary>How deep prop i stands below the floor, given its x.</summary>
        public Func<int, float, float>? Sink;
    }

    /// <summary>
    /// The rows still raising, by owner, so StopAll can end them.
    /// </summary>
    private sealed class Running
    {
        public GameObject? Owner;
        public bool Stopped;
    }

    private static readonly List<Running> running = new();

    /// <summary>
    /// Raise a row: from the centre out along dir (+1 right, -1 left), on the floor, owned by
    /// owner, between the inner walls innerL and innerR.
    /// </summary>
    public static void Raise(Prop.Spec spec, Spec row, float centre, float floor, int dir, GameObject? owner, float innerL, float innerR)
    {
        if (row.Delay <= 0f)
        {
            for (int i = 0; i < row.Count; i++) One(spec, row, i, centre, floor, dir, owner, innerL, innerR);
            return;
        }
        var run = new Running { Owner = owner };
        running.Add(run);
        Runner.Run(Paced(spec, row, centre, floor, dir, run, innerL, innerR));
    }

    /// <summary>
    /// Ends this owner's rows that are still raising; no more of their props come up.
    /// </summary>
    public static void StopAll(GameObject? owner)
    {
        foreach (var run in running) if (run.Owner == owner) run.Stopped = true;
        running.RemoveAll(run => run.Stopped);
    }

    private static IEnumerator Paced(Prop.Spec spec, Spec row, float centre, float floor, int dir, Running run, float innerL, float innerR)
    {
        for (int i = 0; i < row.Count && !run.Stopped; i++)
        {
            if (i > 0) yield return new WaitForSeconds(row.Delay);
            if (run.Stopped) yield break;
            One(spec, row, i, centre, floor, dir, run.Owner, innerL, innerR);
        }
        running.Remove(run);
    }

    /// <summary>
    /// Prop i: its x from the centre, left out past the wall margins, its spec from Each with the
    /// row's sound and shake pacing, sunk by Sink, and facing out along dir unless FacingBack.
    /// </summary>
    private static void One(Prop.Spec spec, Spec row, int i, float centre, float floor, int dir, GameObject? owner, float innerL, float innerR)
    {
        float x = centre + dir * (row.At != null ? row.At(i) : i) * row.Spacing;
        if (x < innerL + row.WallMargin || x > innerR - row.WallMargin)
        {
            Kit.Info($"prop row: {row.Name}: prop {i} at x {x:0.0} is past the walls; left out");
            return;
        }
        var s = row.Each != null ? row.Each(i, spec) : spec;
        bool sounds = row.SoundEvery <= 1 || i % row.SoundEvery == 0;
        bool shakes = row.ShakeEvery <= 1 || i % row.ShakeEvery == 0;
        if (!sounds || !shakes)
            s = s.With(b => { if (!sounds) b.Quiet = true; if (!shakes) b.KeepShakes = false; });
        float sunk = row.Sink != null ? row.Sink(i, x) : 0f;
        // Like a tip raised by hand, the prop is given its base point below the floor, and the
        // floor line by how far that is.
        Prop.Raise(s, x, floor - sunk, owner, (dir > 0) ^ row.FacingBack, sunk);
    }
}
