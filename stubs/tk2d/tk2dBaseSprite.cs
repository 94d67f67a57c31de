/*
 * Stand-in for the 2D Toolkit sprite kit: tk2dBaseSprite — a component showing one drawing of a
 * collection. Showing a drawing rebuilds the object's mesh from the definition (positions times
 * scale, uvs, indices) and hands the renderer the drawing's material when it changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
/// <summary>Shows one drawing of a sprite collection on its object's mesh.</summary>
public class tk2dBaseSprite : MonoBehaviour
{
    private tk2dSpriteCollectionData collection;
    private int id;
    private Vector3 size = Vector3.one;
    /// <summary>The mesh this sprite built; a copy of the sprite builds its own.</summary>
    [NonSerialized] private Mesh mesh;
    /// <summary>The material last handed to the renderer.</summary>
    private Material shownMaterial;
    /// <summary>The tint the drawing is shown with.</summary>
    public Color color { get; set; } = Color.white;
    /// <summary>The collection the drawing comes from.</summary>
    public tk2dSpriteCollectionData Collection { get => collection; set { collection = value; Build(); } }
    /// <summary>Adds a sprite showing a drawing, with the mesh filter and renderer it draws through.</summary>
    public static T AddComponent<T>(GameObject go, tk2dSpriteCollectionData spriteCollection, int spriteId) where T : tk2dBaseSprite
    {
        if (go.GetComponent<MeshFilter>() == null) go.AddComponent<MeshFilter>();
        if (go.GetComponent<MeshRenderer>() == null) go.AddComponent<MeshRenderer>();
        var sprite = go.AddComponent<T>();
        sprite.SetSprite(spriteCollection, spriteId);
        return sprite;
    }
    /// <summary>The drawing's scale, applied to its mesh.</summary>
    public Vector3 scale { get => size; set { size = value; Build(); } }
    /// <summary>The drawing shown, or null.</summary>
    public tk2dSpriteDefinition CurrentSprite => GetCurrentSpriteDef();
    /// <summary>The id of the drawing shown in its collection.</summary>
    public int spriteId { get => id; set { id = value; Build(); } }
    /// <summary>The drawing shown, or null when the id lies outside the collection.</summary>
    public tk2dSpriteDefinition GetCurrentSpriteDef()
    {
        var defs = collection != null ? collection.spriteDefinitions : null;
        return defs != null && id >= 0 && id < defs.Length ? defs[id] : null;
    }

    /// <summary>A copy of a sprite builds its own mesh as it wakes.</summary>
    private void Awake() => Build();

    /// <summary>Shows a drawing of a collection.</summary>
    internal void SetSprite(tk2dSpriteCollectionData spriteCollection, int spriteId)
    {
        collection = spriteCollection;
        id = spriteId;
        Build();
    }

    /// <summary>Rebuilds the mesh from the drawing shown.</summary>
    private void Build()
    {
        var def = GetCurrentSpriteDef();
        var filter = GetComponent<MeshFilter>();
        if (def == null || filter == null) return;
        if (mesh == null) mesh = new Mesh();
        filter.sharedMesh = mesh;
        mesh.Clear();
        mesh.vertices = (def.positions ?? Array.Empty<Vector3>()).Select(p => Vector3.Scale(p, size)).ToArray();
        mesh.uv = def.uvs;
        mesh.triangles = def.indices;
        mesh.RecalculateBounds();
        var material = def.materialInst != null ? def.materialInst : def.material;
        var renderer = GetComponent<MeshRenderer>();
        if (renderer != null && material != shownMaterial)
        {
            renderer.sharedMaterial = material;
            shownMaterial = material;
        }
    }
}
