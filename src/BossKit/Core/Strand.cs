/*
 * Draws a tk2d clip as a segment between two world points by rotating it and scaling it along its
 * long axis. The constructor measures every frame of the clip once and keeps the largest frame's
 * long-axis extent, cross-axis centre and orientation. Play fires a one-shot strand. Hold loops
 * one, Stretch re-lays it whenever its ends move, and Release ends the loop and hides it. All
 * drawing goes through a TkFx built on the template.
 */
using UnityEngine;

namespace BossKit.Core;

/// <summary>
/// A strand drawn between two points: a tk2d clip, rotated and stretched so that it
/// reaches from one point to the other.
/// </summary>
internal sealed class Strand {
    private readonly TkFx fx;
    private readonly tk2dSpriteAnimationClip clip;
    private readonly bool upright;
    /// <summary>
    /// lo and hi bound the frame along its long axis, and mid is its centre across it, all in the
    /// sprite's own units.
    /// </summary>
    private readonly float lo, hi, mid;
    /// <summary>The arc's near end is its <see cref="hi"/> tip, not its <see cref="lo"/>:
    /// a clip whose work runs down from that end.</summary>
    private readonly bool nearHigh;

    public bool Ready => clip != null && hi - lo > 0.1f;
    /// <summary>
    /// Frames divided by frame rate, with the rate floored at 1. Twelve frames at 24 fps give 0.5
    /// seconds.
    /// </summary>
    public float Seconds => clip == null ? 0 : clip.frames.Length / Mathf.Max(1f, clip.fps);

    /// <summary>
    /// From the hero's bind silk.
    /// </summary>
    public Strand(string clipName, Transform parent, int count, string name, bool nearHigh = false)
        : this(HeroController.instance != null
            ? HeroController.instance.transform.Find("Bind Effects/Bind Silk")?.gameObject : null,
            clipName, parent, count, name, nearHigh) { }

    /// <summary>
    /// <paramref name="nearHigh"/> is for a clip whose work runs towards its top rather than its
    /// bottom: the arc then reaches from <see cref="hi"/> back along its length instead of up
    /// to it.
    /// </summary>
    public Strand(GameObject template, string clipName, Transform parent, int count, string name,
                  bool nearHigh = false) {
        this.nearHigh = nearHigh;
        fx = new(template, parent, count, name);
        clip = string.IsNullOrEmpty(clipName) ? null : fx.Clip(clipName);
        if (clip == null) return;

        // The largest frame fixes the orientation and the extent.
        float best = 0;
        for (int i = 0; i < clip.frames.Length; i++) {
            Bounds b = fx.Measure(clip, i, Vector2.one);
            float size = Mathf.Max(b.size.x, b.size.y);
            // Only a strictly larger frame replaces the current one, so a tie keeps the earlier
            // frame.
            if (size <= best) continue;
            best = size;
            upright = b.size.y > b.size.x;
            lo = upright ? b.min.y : b.min.x;
            hi = upright ? b.max.y : b.max.x;
            mid = upright ? b.center.x : b.center.y;
        }
    }

    public string Describe() => !Ready ? "none"
        : $"{clip.name}, {(upright ? "upright" : "across")} {lo:0.00} to {hi:0.00} u";

    /// <summary>Draws a strand from <paramref name="from"/> to <paramref name="to"/> and lets it finish.</summary>
    public void Play(Vector3 from, Vector3 to, float width = 1, float alpha = 1) {
        Vector3 d = to - from;
        float len = new Vector2(d.x, d.y).magnitude;
        if (!Ready || len < 1) return;

        // Upright clips have their long axis on y, so 90 degrees is taken off to turn that axis
        // onto the direction.
        float rot = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg - (upright ? 90 : 0);
        // This is the scale along the long axis that makes the extent span the distance: 6 units
        // over an extent of 2 gives 3.
        float along = (nearHigh ? -1 : 1) * len / (hi - lo);
        // Negative where the arc's top sits at its near end, so the drawn top is what
        // faces into the strand.
        float tip = nearHigh ? hi : lo;
        Vector2 scale = upright ? new(width, along) : new(along, width);
        // The near end's local position after scaling. Subtracting it, rotated, from the start
        // point puts that end on from. For example, across with lo -1, hi 1, mid 0 and length 4:
        // along is 2 and midArc is (-2,0), so the sprite is centred 2 units past from and its far
        // end lands on to.
        Vector3 midArc = upright ? new(mid * width, tip * along, 0) : new(tip * along, mid * width, 0);

        Vector3 pos = from - Quaternion.Euler(0, 0, rot) * midArc;
        tk2dSpriteAnimator a = fx.Play(clip, pos + new Vector3(0, 0, -0.02f), scale, false, rot, null);
        tk2dBaseSprite s = a != null ? a.GetComponent<tk2dBaseSprite>() : null;
        if (s != null) s.color = new Color(1, 1, 1, alpha);
    }

    /// <summary>
    /// Drawn and left, for as long as whatever it joins stays. The clip is played looping and
    /// put back to its first frame whenever it would finish, which it then never does: the
    /// caller releases the returned animator once the strand is spent.
    /// </summary>
    public tk2dSpriteAnimator Hold(Vector3 from, Vector3 to, float width = 1, float alpha = 1) {
        Vector3 d = to - from;
        if (!Ready || new Vector2(d.x, d.y).magnitude < 0.2f) return null;
        tk2dSpriteAnimator a = fx.Play(clip, from, Vector2.one, false, 0, null);
        if (a == null) return null;
        // Restarts from the first frame on each completion, so the strand keeps playing until
        // Release swaps this handler.
        a.AnimationCompleted = static (an, _) => an.PlayFromFrame(0);
        tk2dBaseSprite s = a.GetComponent<tk2dBaseSprite>();
        if (s != null) s.color = new Color(1, 1, 1, alpha);
        Stretch(a, from, to, width);
        return a;
    }

    /// <summary>Lays the strand between two points, which move while it is drawn.</summary>
    public void Stretch(tk2dSpriteAnimator a, Vector3 from, Vector3 to, float width = 1) {
        // Does nothing once released, since Release deactivates the object.
        if (a == null || !a.gameObject.activeSelf || !Ready) return;
        Vector3 d = to - from;
        // Floored at 0.2 so that ends which meet do not collapse the scale to zero.
        float len = Mathf.Max(0.2f, new Vector2(d.x, d.y).magnitude);
        float rot = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg - (upright ? 90 : 0);
        float along = (nearHigh ? -1 : 1) * len / (hi - lo);
        float tip = nearHigh ? hi : lo;
        Vector2 scale = upright ? new(width, along) : new(along, width);
        Vector3 midArc = upright ? new(mid * width, tip * along, 0) : new(tip * along, mid * width, 0);

        Quaternion rotation = Quaternion.Euler(0, 0, rot);
        a.transform.position = from - rotation * midArc + new Vector3(0, 0, -0.02f);
        a.transform.rotation = rotation;
        a.transform.localScale = new(scale.x, scale.y, 1);
    }

    /// <summary>The animator <see cref="Hold"/> returns when the strand is spent. Breaks the loop.</summary>
    public static void Release(tk2dSpriteAnimator a) {
        if (a == null) return;
        // A completion still to come now hides the object instead of restarting it.
        a.AnimationCompleted = static (an, _) => an.gameObject.SetActive(false);
        if (a.gameObject.activeSelf) a.gameObject.SetActive(false);
    }

    public void Quiet() => fx.Quiet();
}
