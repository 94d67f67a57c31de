/*
 * Keeps a fixed ring of copies of a slam effect and reuses them in turn. Each use plays a named
 * clip at a chosen place, angle, scale and flip. Copies are made in the constructor, and one lost
 * with a parent that carried it is made again. Play
 * takes the next copy, places it, starts the clip from its first frame, and may hand it to a
 * moving parent.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BossKit.Core;

/// <summary>
/// A set of slam strikes, each put up at a point, angle and scale of its own.
///
/// Every strike is a copy of the given effect, made under an inactive holder and then
/// parented where it is used.
/// </summary>
internal sealed class Strikes {
    private readonly Transform parent;
    private readonly GameObject source;
    private int next;

    /// <summary>The copies, used in turn.</summary>
    private readonly List<GameObject> pool = new();

    public bool Ready => source != null;

    /// <summary>A pool of copies of <paramref name="slamEffect"/>.</summary>
    public Strikes(GameObject slamEffect, Transform parent, int size = 6) {
        this.parent = parent;
        source = slamEffect;
        if (source == null) return;
        for (int i = 0; i < size; i++) pool.Add(Copy());
    }

    /// <summary>A copy of the effect, switched off under parent.</summary>
    private GameObject Copy() {
        // Copies made under an inactive holder start inactive, so none runs its enabling code
        // before being switched off and moved under parent.
        GameObject holder = new("Strikes (building)");
        holder.SetActive(false);
        GameObject g = Object.Instantiate(source, holder.transform);
        g.name = "Strike (ours)";
        g.SetActive(false);
        g.transform.SetParent(parent, false);
        Object.Destroy(holder);
        return g;
    }

    /// <summary>Puts one strike up at <paramref name="at"/>, parented to <paramref name="carry"/> if given.</summary>
    public GameObject Play(string clip, Vector3 at, float angle = 0, float scale = 1, bool flip = false,
                           Transform carry = null) {
        if (pool.Count == 0) return null;
        // Round robin: with six copies, the seventh play takes the first one again and cuts it
        // short.
        int slot = next++ % pool.Count;
        GameObject g = pool[slot];
        // A copy that went down with a parent it was carried by is made again in its place.
        if (g == null) pool[slot] = g = Copy();
        g.SetActive(false);
        g.transform.SetParent(parent, false);
        g.transform.position = at;
        g.transform.rotation = Quaternion.Euler(0, 0, angle);
        g.transform.localScale = new(flip ? -scale : scale, scale, 1);
        g.SetActive(true);

        var animator = g.GetComponent<tk2dSpriteAnimator>();
        // A copy without the clip is hidden and null is returned, though its turn is still used
        // up.
        if (animator == null || animator.GetClipByName(clip) == null) { g.SetActive(false); return null; }
        animator.Play(clip);
        animator.PlayFromFrame(0);
        // Keeps the world pose just set. The next use puts it back under parent.
        if (carry != null) g.transform.SetParent(carry, true);
        return g;
    }
}
