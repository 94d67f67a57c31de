/*
 * Keeps track of the room's lamps so it can put them out and later relight them. Darken switches
 * off each lamp under a root, together with its sibling light and haze parts, and also does this
 * for the roots that the root's fixed joints hang from; it records each lamp's x. Out switches off
 * single objects to be faded back in later. Up starts one coroutine per lamp through Runner,
 * ordered by distance from a point, each flickering on with a short delay between lamps. It starts
 * another coroutine per Out object that holds it dark for a few frames and then fades it in. Up
 * then empties both lists and returns a wait time; Clear forgets both lists without relighting.
 */
using System.Collections;
using System.Collections.Generic;
using BossKit.World;
using UnityEngine;
using Random = System.Random;

namespace Bonemaster.World;

/// <summary>
/// The room's lamps go out, and later come back on one by one from a given point
/// outward, each with a short sputter.
/// </summary>
internal sealed class Lamps
{
    /// <summary>
    /// Matched as a name prefix, as is Haze.
    /// </summary>
    private const string Light = "shop_lamp_bug";
    private const string Haze = "haze2";

    /// <summary>
    /// Lamps are filled by Darken and lights by Out; Up and Clear empty both.
    /// </summary>
    private readonly List<Lamp> lamps = [];
    private readonly List<GameObject> lights = [];

    // The delay from one lamp to the next, and how long a faded light takes to rise, both seconds.
    private const float Stagger = 0.04f;
    private const float Rise = 1f;

    // How many frames a light is held dark after it is switched back on (see Rises).
    private const int SettleFrames = 3;

    public const string OnSound = "city_spot_lamp_open";
    private const string OnSoundFile = "sfxstatic_assets_areasong";

    // The lengths of one lamp's sputter, each varied a little per lamp.
    private static readonly float[] Sputter = [0.06f, 0.1f, 0.05f, 0.14f];

    public static void Want()
    {
        Borrow.Ask<AudioClip>(OnSound, OnSoundFile);
    }

    public void Clear()
    {
        lamps.Clear();
        lights.Clear();
    }

    /// <summary>
    /// The object is switched back on and faded in by Up.
    /// </summary>
    public void Out(GameObject o)
    {
        o.SetActive(false);
        lights.Add(o);
    }

    /// <summary>
    /// Puts out every lamp under the root, and every lamp on anything its fixed joints
    /// hang from outside it.
    /// </summary>
    public int Darken(Transform root)
    {
        var kept = Lights(root);
        foreach (var joint in root.GetComponentsInChildren<FixedJoint2D>(true))
        {
            // Joints with no body, or with a body inside root, are skipped because root's own
            // lamps are already counted.
            if (joint.connectedBody == null
                || joint.connectedBody.transform.IsChildOf(root)) continue;
            // Lights takes only active lamps, so a root reached through two joints is recorded
            // only once.
            kept += Lights(joint.connectedBody.transform.root);
        }
        return kept;
    }

    private int Lights(Transform root)
    {
        var kept = 0;
        foreach (var t in root.GetComponentsInChildren<Transform>(true))
        {
            // A parent is needed because a lamp's parts are gathered from its siblings.
            if (t.name.StartsWith(Light) && t.gameObject.activeSelf && t.parent != null)
            {
                var lamp = new Lamp { X = t.position.x };
                // Siblings, itself included, are switched off here, so a second lamp under the
                // same parent is already inactive when the loop reaches it and joins this lamp.
                foreach (Transform o in t.parent)
                    if ((o.name.StartsWith(Light) || o.name.StartsWith(Haze)) && o.gameObject.activeSelf)
                    {
                        o.gameObject.SetActive(false);
                        lamp.Parts.Add(o.gameObject);
                    }
                lamps.Add(lamp);
                kept++;
            }
        }
        return kept;
    }

    public float Up(float fromX)
    {
        // Nearest lamps to fromX come first and so light first.
        lamps.Sort((a, b) => Mathf.Abs(a.X - fromX).CompareTo(Mathf.Abs(b.X - fromX)));
        // Seeded by the lamp count, so the same number of lamps always gives the same sputters.
        var rng = new Random(lamps.Count);
        var range = 0f;
        foreach (var r in Sputter) range += r;
        for (var i = 0; i < lamps.Count; i++)
            Runner.Run(Wake(lamps[i], i * Stagger, rng));
        foreach (var o in lights)
            if (o != null) Runner.Run(Rises(o));
        // Ten lamps give 9 × 0.04 + 0.35 × 1.3 = 0.815 seconds, which covers the longest varied
        // sputter; the result is raised to at least 1.
        var total = lamps.Count > 0 ? (lamps.Count - 1) * Stagger + range * 1.3f : 0f;
        // The coroutines already hold their lamps, so clearing the lists does not stop them.
        lamps.Clear();
        lights.Clear();
        return Mathf.Max(total, 1f);
    }

    // One lamp's sputter, starting after the given delay and ending lit.
    private static IEnumerator Wake(Lamp lamp, float after, Random rng)
    {
        var beats = new float[Sputter.Length];
        // Each beat is scaled by a factor from 0.7 to 1.3.
        for (var i = 0; i < beats.Length; i++) beats[i] = Sputter[i] * (0.7f + 0.6f * (float)rng.NextDouble());
        yield return new WaitForSeconds(after);
        // The parts go on, off, on, off over the four beats, then end lit.
        var on = true;
        foreach (var beat in beats)
        {
            foreach (var o in lamp.Parts) if (o != null) o.SetActive(on);
            on = !on;
            yield return new WaitForSeconds(beat);
        }
        foreach (var o in lamp.Parts) if (o != null) o.SetActive(true);
    }

    // A light is switched back on while held dark for a few frames, then faded in.
    private static IEnumerator Rises(GameObject o)
    {
        var drawn = new List<Renderer>();
        // Enabled renderers are switched off and remembered, so only those are switched back on at
        // the end.
        foreach (var r in o.GetComponentsInChildren<Renderer>(true))
            if (r.enabled) { r.enabled = false; drawn.Add(r); }
        var sprites = new List<(SpriteRenderer, Color)>();
        foreach (var s in o.GetComponentsInChildren<SpriteRenderer>(true))
            // A sprite carrying its own fade group is faded by the group instead.
            if (s.GetComponent<TeamCherry.NestedFadeGroup.NestedFadeGroupBase>() == null)
                sprites.Add((s, s.color));
        var groups = new List<TeamCherry.NestedFadeGroup.NestedFadeGroupBase>();
        foreach (var g in o.GetComponentsInChildren<TeamCherry.NestedFadeGroup.NestedFadeGroupBase>(true))
            // Only the outermost groups are driven here.
            if (g.transform.parent == null
                || g.transform.parent.GetComponentInParent<TeamCherry.NestedFadeGroup.NestedFadeGroupBase>(true) == null)
                groups.Add(g);

        // Hide runs before and after activation and again after each settle frame, forcing group
        // alphas and renderers back off as the object wakes.
        void Hide()
        {
            foreach (var g in groups) if (g != null) g.AlphaSelf = 0f;
            foreach (var r in drawn) if (r != null) r.enabled = false;
        }

        Hide();
        o.SetActive(true);
        Hide();
        for (var f = 0; f < SettleFrames; f++)
        {
            yield return null;
            if (o == null) yield break;
            Hide();
        }
        // Groups fade from 0 to 1 over Rise; the sprites are faded by FadeIn.
        foreach (var g in groups) if (g != null) g.FadeTo(1f, Rise, null);
        foreach (var (s, c) in sprites)
        {
            if (s == null) continue;
            // Alpha is zeroed before the renderers come back, so the sprites appear transparent.
            s.color = new Color(c.r, c.g, c.b, 0f);
            Runner.Run(FadeIn(s, c));
        }
        foreach (var r in drawn) if (r != null) r.enabled = true;
    }

    private static IEnumerator FadeIn(SpriteRenderer r, Color full)
    {
        // Alpha is the full alpha × t / Rise: halfway through, the sprite shows half its alpha;
        // the full colour is set at the end.
        for (var t = 0f; t < Rise && r != null; t += Time.deltaTime)
        {
            r.color = new Color(full.r, full.g, full.b, full.a * t / Rise);
            yield return null;
        }
        if (r != null) r.color = full;
    }

    // One lamp: its position and the parts that are switched off and on together.
    private sealed class Lamp
    {
        public float X;
        public readonly List<GameObject> Parts = [];
    }
}
