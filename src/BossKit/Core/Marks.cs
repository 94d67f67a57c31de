/*
 * Shows debug crosses at named points when the ShowAnchors setting is on. The first Show creates
 * one persistent host. Each new name gets a cross coloured by the order of first report, and
 * reporting a name again moves its cross and restarts its timer. LateUpdate shows each cross for
 * 0.4 seconds after its last report.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace BossKit.Core;

/// <summary>
/// Debug crosses at the anchor points found in a scene, each shown for a moment after it
/// was last reported, slightly in front of its own depth.
/// </summary>
sealed class Marks : MonoBehaviour
{
    /// <summary>
    /// Null until Bind runs, and Show does nothing until then.
    /// </summary>
    public static ConfigEntry<bool> On;
    public static void Bind(ConfigFile config)
        => On = config.Bind("9. Development", "ShowAnchors", false,
            "Draw the shards of life BossKit steers by, as found in this scene: red orbs, cyan backbone, magenta throne, yellow carved bench, green the sylph Lace's real eyes. Reported once per scene they were found in, and again affirmed (with their positions) when a fight's geometry is decided.");

    static readonly Color[] Colours = { new Color(1, 0.15f, 0.15f), new Color(0.1f, 0.9f, 1), new Color(1, 0.9f, 0.1f), new Color(0.3f, 1, 0.3f), new Color(1, 0.3f, 1), new Color(1, 0.6f, 0.1f) };
    static readonly string[] ColourNames = { "red", "cyan", "yellow", "green", "magenta", "orange" };
    /// <summary>
    /// The host sits on a DontDestroyOnLoad object, so crosses survive scene loads.
    /// </summary>
    static Marks me;
    static Sprite dot;

    public static void Show(string name, Vector3 at)
    {
        if (On == null || !On.Value) return;
        if (me == null)
        {
            var host = new GameObject(Kit.Tag + " Marks");
            Object.DontDestroyOnLoad(host);
            me = host.AddComponent<Marks>();
        }
        me.Put(name, at);
    }

    void Put(string name, Vector3 at)
    {
        if (!shown.TryGetValue(name, out var mark))
            mark = (at, 0, Cross(name, Colours[shown.Count % Colours.Length]));
        // The middle field holds the report time, which LateUpdate reads.
        shown[name] = (at, Time.time, mark.tr);
    }

    Transform Cross(string name, Color c)
    {
        if (dot == null) dot = MakeDot();
        var root = new GameObject("Mark " + name).transform;
        root.SetParent(transform, false);
        var layers = SortingLayer.layers;
        // The last sorting layer and order 32700 put the cross above most sprites.
        string layer = layers.Length > 0 ? layers[layers.Length - 1].name : "Default";
        // Two bars of 0.7 by 0.06 units, one wide and one tall, crossing at the root.
        foreach (var b in new (float x, float y)[] { (0.7f, 0.06f), (0.06f, 0.7f) })
        {
            var go = new GameObject("bar");
            go.transform.SetParent(root, false);
            go.transform.localScale = new Vector3(b.x, b.y, 1f);
            var sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = dot; sr.color = c; sr.sortingLayerName = layer; sr.sortingOrder = 32700;
        }
        return root;
    }

    static Sprite MakeDot()
    {
        var t = new Texture2D(2, 2);
        t.SetPixels(new[] { Color.white, Color.white, Color.white, Color.white });
        t.Apply();
        // Two pixels at 2 per unit make a 1-unit square, so the bar scales are sizes in units.
        return Sprite.Create(t, new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f), 2f);
    }

    readonly Dictionary<string, (Vector3 at, float reported, Transform tr)> shown = new();

    void LateUpdate()
    {
        foreach (var (at, t, tr) in shown.Values)
        {
            if (tr == null) continue;
            bool visible = Time.time - t < 0.4f;
            if (tr.gameObject.activeSelf != visible) tr.gameObject.SetActive(visible);
            // One unit nearer along z than the reported point.
            if (visible) tr.position = new Vector3(at.x, at.y, at.z - 1f);
        }
    }
}
