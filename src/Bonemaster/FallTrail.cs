/*
 * Draws motion trails for an animated mesh body from a separate GameObject that follows it. The
 * Smear and Echoes factories choose between two modes. Both go through Make, which returns null
 * unless the body has both a MeshFilter and a MeshRenderer. Each LateUpdate copies the body's
 * current mesh and property block. In smear mode it rebuilds one combined mesh on a child, made of
 * stretched, narrowed and faded copies. In echo mode it bakes world-space snapshots at a fixed
 * interval and fades them out over their life. The trail object is created at the origin and never
 * moved, so meshes built in world coordinates draw where they were computed. The trail destroys
 * itself and all its echoes when the body, its mesh filter or its renderer is gone.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bonemaster;

/// <summary>
/// Motion past an animated body, rebuilt from its own mesh data. A <b>smear</b>
/// stacks copies of that mesh behind the body along a direction, narrowed and
/// faded with their depth, rebuilt every frame. <b>Echoes</b> instead shed
/// fading copies at a steady interval. The trail destroys itself once the drawn
/// body is gone.
/// </summary>
[DefaultExecutionOrder(32000)]
internal sealed class FallTrail : MonoBehaviour
{
    /// <summary>
    /// Copies is raised to at least 1. The way is normalized, tail caps how far the smear reaches,
    /// narrow is the width of the last copy and leadAlpha is the opacity of the first.
    /// </summary>
    public static FallTrail Smear(GameObject self, Vector2 way, int copies, float tail, float narrow, float leadAlpha)
    {
        var t = Make(self);
        if (t == null) return null;
        t.smear = true;
        t.copies = Mathf.Max(1, copies);
        t.way = way.normalized;
        t.tail = tail;
        t.narrow = narrow;
        t.leadAlpha = leadAlpha;
        var child = new GameObject("Fall Smear");
        t.smeared = new();
        child.AddComponent<MeshFilter>().sharedMesh = t.smeared;
        t.smearDrawn = child.AddComponent<MeshRenderer>();
        t.smearDrawn.sharedMaterials = t.drawn.sharedMaterials;
        child.transform.SetParent(t.transform, false);
        return t;
    }

    /// <summary>
    /// since starts at every, so the first echo is left on the first frame.
    /// </summary>
    public static FallTrail Echoes(GameObject self, float every, float life, float alpha)
    {
        var t = Make(self);
        if (t == null) return null;
        t.every = every;
        t.life = life;
        t.alpha = alpha;
        t.since = every;
        return t;
    }

    /// <summary>
    /// start is the body's position at this moment, and the smear measures the distance travelled
    /// from it.
    /// </summary>
    private static FallTrail Make(GameObject self)
    {
        var filter = self.GetComponent<MeshFilter>();
        var drawn = self.GetComponent<MeshRenderer>();
        if (filter == null || drawn == null) return null;
        var t = new GameObject("Fall Trail").AddComponent<FallTrail>();
        t.body = self.transform;
        t.shown = filter;
        t.drawn = drawn;
        t.block = new();
        t.start = self.transform.position;
        return t;
    }

    public void Stop()
    {
        if (drawn != null) drawn.enabled = true;
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        if (drawn != null) drawn.enabled = true;
        // Echoes are separate GameObjects, so they are destroyed here along with the trail.
        foreach (var (node, pose, _, _) in echoes)
        {
            if (node != null) Destroy(node);
            if (pose != null) Destroy(pose);
        }
        echoes.Clear();
        if (smeared != null) Destroy(smeared);
    }

    // After his animation has set this frame's mesh and pose, so the smear
    // reads them rather than lagging a frame.
    private void LateUpdate()
    {
        if (body == null || shown == null || drawn == null || shown.sharedMesh == null)
        {
            Destroy(gameObject);
            return;
        }
        // Echo ages are measured against this running clock, not against Time.time.
        clock += Time.deltaTime;
        // The copies draw with the body's current property block.
        drawn.GetPropertyBlock(block);
        if (smear)
        {
            Smudge(shown.sharedMesh);
            return;
        }
        since += Time.deltaTime;
        // The 0.001 slack absorbs float drift. With every 0.05, an echo is left once since reaches
        // 0.049.
        if (since >= every - 0.001f)
        {
            since = 0;
            Leave(shown.sharedMesh);
        }
        Fade();
    }

    // One mesh of copies stacked behind the body: each copy is the current mesh
    // moved back along the way, stretched to cover the distance travelled, and
    // narrowed and alpha-faded by its depth.
    private void Smudge(Mesh m)
    {
        // Each world vertex is split into a distance along the way and a distance across it. hi is
        // the leading edge and lo the trailing edge.
        var vertices = m.vertices;
        var uv = m.uv;
        var tris = m.triangles;
        var tints = Shade(m);
        var to = body.localToWorldMatrix;
        var ahead = way;
        var across = new Vector2(-ahead.y, ahead.x);
        var hi = float.MinValue;
        var lo = float.MaxValue;
        var left = float.MaxValue;
        var right = float.MinValue;
        var along = new float[vertices.Length];
        var side = new float[vertices.Length];
        // z ends as the last vertex's depth, and every copy is placed 0.01 behind it.
        var z = 0f;
        for (var i = 0; i < vertices.Length; i++)
        {
            var p = to.MultiplyPoint3x4(vertices[i]);
            along[i] = Vector2.Dot(p, ahead);
            side[i] = Vector2.Dot(p, across);
            z = p.z;
            hi = Mathf.Max(hi, along[i]);
            lo = Mathf.Min(lo, along[i]);
            left = Mathf.Min(left, side[i]);
            right = Mathf.Max(right, side[i]);
        }
        // The floor of 0.01 keeps scale finite for a mesh that has no length along the way.
        var span = Mathf.Max(0.01f, hi - lo);
        var mid = 0.5f * (left + right);
        // For example, moving 3 units with tail 2 and 4 copies gives a step of 0.5. Moving
        // backwards clamps to 0, so the copies collapse onto the body.
        var step = Mathf.Clamp(Vector2.Dot(body.position - start, ahead), 0, tail) / copies;
        // Stretches each copy so that it also covers the step on both sides. A span of 2 with a
        // step of 0.5 gives 1.5.
        var scale = (span + 2 * step) / span;
        var smearVerts = new Vector3[copies * vertices.Length];
        var smearUvs = new Vector2[smearVerts.Length];
        var smearTints = new Color32[smearVerts.Length];
        var smearTris = new int[copies * tris.Length];
        for (var c = 0; c < copies; c++)
        {
            // Copy 0 is the deepest. With 4 copies, drag runs from 0.875 down to 0.125, so the
            // nearest copy is the widest and the most opaque.
            var depth = copies - c;
            var off = c * vertices.Length;
            var drag = (depth - 0.5f) / copies;
            var thin = Mathf.Lerp(1f, narrow, drag);
            var light = leadAlpha * (1f - drag);
            var place = hi - depth * step;
            for (var i = 0; i < vertices.Length; i++)
            {
                // Each vertex keeps its distance from the leading edge, multiplied by scale,
                // measured back from place. Its distance across is pulled toward the centre line
                // by thin.
                var point = ahead * (place - (hi - along[i]) * scale)
                    + across * (mid + (side[i] - mid) * thin);
                smearVerts[off + i] = new(point.x, point.y, z + 0.01f);
                smearUvs[off + i] = uv[i];
                smearTints[off + i] = tints[i];
                smearTints[off + i].a = (byte)Mathf.RoundToInt(tints[i].a * light);
            }
            // Indices are offset so each copy's triangles point at its own block of vertices.
            for (var i = 0; i < tris.Length; i++) smearTris[c * tris.Length + i] = off + tris[i];
        }
        // Cleared first so the old triangles never index past a smaller new vertex array.
        smeared.Clear();
        smeared.vertices = smearVerts;
        smeared.uv = smearUvs;
        smeared.triangles = smearTris;
        smeared.colors32 = smearTints;
        smeared.RecalculateBounds();
        smearDrawn.sortingLayerID = drawn.sortingLayerID;
        // One sorting order below the body, so the smear draws behind him.
        smearDrawn.sortingOrder = drawn.sortingOrder - 1;
        smearDrawn.SetPropertyBlock(block);
    }

    private void Leave(Mesh m)
    {
        var vertices = m.vertices;
        var to = body.localToWorldMatrix;
        for (var i = 0; i < vertices.Length; i++)
            vertices[i] = to.MultiplyPoint3x4(vertices[i]) + new Vector3(0, 0, 0.01f);
        var tints = Shade(m);
        var pose = new Mesh { vertices = vertices, uv = m.uv, triangles = m.triangles, colors32 = tints };
        pose.RecalculateBounds();
        var node = new GameObject("Fall Echo");
        node.AddComponent<MeshFilter>().sharedMesh = pose;
        var drawn = node.AddComponent<MeshRenderer>();
        drawn.sharedMaterials = this.drawn.sharedMaterials;
        drawn.sortingLayerID = this.drawn.sortingLayerID;
        drawn.sortingOrder = this.drawn.sortingOrder - 1;
        drawn.SetPropertyBlock(block);
        // Its birth time on the trail's clock, which Fade reads to age it.
        echoes.Add((node, pose, tints, clock));
    }

    /// Some animated meshes carry no colors; give them a flat opaque tint so
    /// the color array still matches the vertex count.
    private static Color32[] Shade(Mesh m)
    {
        // A color array of any other length is replaced by opaque white so that it matches the
        // vertex count.
        var tints = m.colors32;
        if (tints.Length == m.vertexCount) return tints;
        tints = new Color32[m.vertexCount];
        for (var i = 0; i < tints.Length; i++) tints[i] = new Color32(255, 255, 255, 255);
        return tints;
    }

    private void Fade()
    {
        // Walks backwards so that RemoveAt does not skip the next entry.
        for (var i = echoes.Count - 1; i >= 0; i--)
        {
            var (node, pose, tints, made) = echoes[i];
            // The fraction of its life used. For example, aged 0.1 with life 0.4 gives 0.25, so
            // the alpha becomes alpha × 0.75 of the original.
            var used = (clock - made) / Mathf.Max(0.01f, life);
            // Also drops echoes whose object was destroyed elsewhere.
            if (used >= 1 || node == null)
            {
                if (node != null) Destroy(node);
                if (pose != null) Destroy(pose);
                echoes.RemoveAt(i);
                continue;
            }
            // Each frame starts again from the stored original tints, so the fade never compounds.
            var faded = new Color32[tints.Length];
            for (var k = 0; k < faded.Length; k++)
            {
                faded[k] = tints[k];
                faded[k].a = (byte)Mathf.RoundToInt(tints[k].a * alpha * (1 - used));
            }
            pose.colors32 = faded;
        }
    }

    /// <summary>
    /// Each echo's object, its own baked mesh, its original tints and the clock time it was left.
    /// </summary>
    private readonly List<(GameObject node, Mesh pose, Color32[] tints, float made)> echoes = [];
    private Transform body;
    private MeshFilter shown;
    private MeshRenderer drawn;
    private MaterialPropertyBlock block;
    private Vector2 way;
    private Vector3 start;
    private bool smear;
    /// <summary>
    /// Settings for smear mode only.
    /// </summary>
    private float tail, narrow, leadAlpha;
    private int copies;
    /// <summary>
    /// Settings and timers for echo mode, apart from clock, which both modes advance.
    /// </summary>
    private float every, life, alpha, since, clock;
    private Mesh smeared;
    private MeshRenderer smearDrawn;
}
