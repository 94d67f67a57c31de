/*
 * Builds glow rings for a mesh-drawn body. The constructor makes one child object per spec entry,
 * each holding a LiveMesh that copies the body's mesh into a mesh of its own and a Ring that
 * scales that copy and sets its vertex alpha and flash tint. Set and Colour only change Ring
 * fields. The LateUpdates of Ring and LiveMesh apply them every frame, with LiveMesh first by
 * execution order.
 */
using System;
using UnityEngine;

namespace BossKit.Core;

// Glow outlines around a boss body: each ring is a live copy of the body's mesh, scaled
// outward about its center and drawn fully flashed in a tint, below the body in draw order.
sealed class FormGlow
{
    readonly Ring[] rings;

    public FormGlow(GameObject body, string name, Color tint, params (float scale, float alpha)[] spec)
    {
        var from = body.GetComponent<MeshFilter>();
        var drawn = body.GetComponent<MeshRenderer>();
        // Without both a MeshFilter and a MeshRenderer on the body, no rings are made and Ready is
        // false.
        rings = from == null || drawn == null ? Array.Empty<Ring>() : new Ring[spec.Length];
        for (int n = 0; n < rings.Length; n++)
        {
            var glow = new GameObject($"{name} {n}");
            glow.transform.SetParent(body.transform, false);
            var into = new Mesh();
            glow.AddComponent<MeshFilter>().sharedMesh = into;
            var view = glow.AddComponent<MeshRenderer>();
            // Uses the same materials and sorting as the body; only the property block set in
            // LateUpdate sets the ring apart.
            view.sharedMaterials = drawn.sharedMaterials;
            view.sortingLayerID = drawn.sortingLayerID;
            view.sortingOrder = drawn.sortingOrder;
            view.enabled = false;   // until the ring has strength

            var copy = glow.AddComponent<LiveMesh>();
            copy.From = from; copy.Into = into; copy.Live = true;

            var r = glow.AddComponent<Ring>();
            r.Mesh = into; r.Drawn = view; r.Copier = copy;
            r.Scale = spec[n].scale; r.Alpha = spec[n].alpha; r.Tint = tint;
            r.Strength = 0;
            rings[n] = r;
        }
    }

    public bool Ready => rings.Length > 0;

    /// <summary>
    /// Negative strengths become 0; the null checks skip rings whose objects were already
    /// destroyed.
    /// </summary>
    public void Set(float strength) { foreach (Ring r in rings) if (r != null) r.Strength = Mathf.Max(0, strength); }

    public void Colour(Color tint) { foreach (Ring r in rings) if (r != null) r.Tint = tint; }

    public void Destroy() { foreach (Ring r in rings) if (r != null) UnityEngine.Object.Destroy(r.gameObject); }

    static readonly int FlashAmount = Shader.PropertyToID("_FlashAmount");
    static readonly int FlashColor = Shader.PropertyToID("_FlashColor");

    // Scales the copy about the mesh's center, sets its vertex alpha from the strength and
    // flashes it in the tint through a property block of its own renderer.
    [DefaultExecutionOrder(32001)]   // after the LiveMesh copy it drives
    sealed class Ring : MonoBehaviour
    {
        public Mesh Mesh;
        public MeshRenderer Drawn;
        public LiveMesh Copier;
        public float Scale = 1.05f;
        public float Alpha = 0.3f;
        public float Strength;
        public Color Tint = Color.white;
        MaterialPropertyBlock block;

        // The copy's mesh belongs to this ring alone and goes with it.
        void OnDestroy() { if (Mesh != null) Destroy(Mesh); }

        void LateUpdate()
        {
            var b = Mesh.bounds;
            var c = b.center;
            transform.localScale = new Vector3(Scale, Scale, 1);
            // Offsetting by center*(1-Scale) scales about the mesh center: center x 2 at Scale 1.1
            // maps to 2.2 - 0.2 = 2. The z offset grows with Scale.
            transform.localPosition = new Vector3(c.x * (1 - Scale), c.y * (1 - Scale), 0.01f + 0.002f * Scale);

            // Alpha 0.3 at Strength 2 gives 0.6, which is byte 153. Because this runs after
            // LiveMesh, the new colour reaches the vertices on the next frame.
            Copier.Colour = new Color32(255, 255, 255, (byte)Mathf.RoundToInt(Mathf.Clamp01(Alpha * Strength) * 255));

            // A property block on this renderer, so the shared material the body uses is
            // left alone.
            block ??= new MaterialPropertyBlock();
            Drawn.GetPropertyBlock(block);
            block.SetFloat(FlashAmount, 1);
            // The tint's alpha is forced to 1, so the ring's transparency comes only from the
            // vertex alpha.
            block.SetColor(FlashColor, new Color(Tint.r, Tint.g, Tint.b, 1));
            Drawn.SetPropertyBlock(block);

            Drawn.enabled = Strength > 0.001f;
        }
    }
}

// A mesh copied from another one, once or every frame while Live, with every vertex
// painted in one colour.
[DefaultExecutionOrder(32000)]
sealed class LiveMesh : MonoBehaviour
{
    public MeshFilter From;
    public Mesh Into;       // the copy's own mesh
    public bool Live;       // re-read the mesh each frame rather than copying it once
    public Color32 Colour = new Color32(255, 255, 255, 255);

    bool copied;
    Color32 painted;

    void LateUpdate()
    {
        if (Into == null) return;
        // Copies on the first frame and then every frame while Live; otherwise it repaints only
        // when Colour has changed.
        if (!copied || Live)
        {
            var m = From != null ? From.sharedMesh : null;
            // With no source mesh yet, copied stays false and the copy is tried again next frame.
            if (m == null) return;
            // Cleared first so old triangles never index past a new, shorter vertex array; this
            // also drops the colours, hence the Paint that follows.
            Into.Clear();
            Into.vertices = m.vertices;
            Into.uv = m.uv;
            Into.triangles = m.triangles;
            copied = true;
            Paint();
        }
        else if (!painted.Equals(Colour)) Paint();
    }

    void Paint()
    {
        if (Into == null) return;
        var cols = new Color32[Into.vertexCount];
        for (int n = 0; n < cols.Length; n++) cols[n] = Colour;
        Into.colors32 = cols;
        painted = Colour;
    }
}
