/*
 * Three helpers for game objects. FillNulls gives a component's empty reference fields empty
 * values and counts how many it filled. Aura builds a hidden glow sprite under a parent and, when
 * run, moves, fades and scales it through timed keys until the last key has passed, then hides it.
 * Its picture and material come from the haze taken by UseHaze or from the hero's light, so
 * UseHaze must run before Make for hazes to use the haze's picture. CapSize shrinks its object
 * each late update whenever its renderer is drawn wider than a set width.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace BossKit.Core;

/// <summary>
/// Gives a component's null reference fields an empty value: a string becomes "", an
/// array an empty one, and a public or [SerializeField] class with a parameterless
/// constructor a new instance.  Unity objects are left alone.  It walks every class
/// between the script and MonoBehaviour, and returns how many fields it filled.
/// </summary>
internal static class Added
{
    public static int FillNulls(Component c)
    {
        int n = 0;
        // Stops before MonoBehaviour so Unity's own fields are skipped. A type that does not
        // derive from MonoBehaviour is walked up to object. DeclaredOnly visits each field once,
        // at the class that declares it, which is also how a base class's private fields are
        // reached.
        for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Value types can't be null, Unity objects are left alone, and fields that already
                // hold a value are kept.
                if (f.FieldType.IsValueType || typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType) || f.GetValue(c) != null) continue;
                if (f.FieldType == typeof(string)) { f.SetValue(c, ""); n++; }
                else if (f.FieldType.IsArray)
                { f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0)); n++; }
                else if (!f.FieldType.IsAbstract && !f.FieldType.IsInterface
                    && f.FieldType.GetConstructor(Type.EmptyTypes) != null
                    && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null))
                { try { f.SetValue(c, Activator.CreateInstance(f.FieldType)); n++; } catch (Exception) { } }
            }
        return n;
    }
}

/// <summary>
/// One glow sprite, faded and scaled through keyed points in time.  It draws with the
/// haze's picture and material, once <see cref="UseHaze"/> has taken them, or with the
/// hero light's picture.
/// </summary>
internal sealed class Aura : MonoBehaviour
{
    /// <summary>
    /// Shared by every aura and null until UseHaze finds them; until then Make uses the light's
    /// picture.
    /// </summary>
    private static Sprite hazeSprite;          // the haze's picture and material
    private static Material hazeMaterial;

    /// <summary>Takes the haze's picture and material.</summary>
    public static void UseHaze(Transform haze)
    {
        var hr = haze != null ? haze.GetComponent<SpriteRenderer>() : null;
        hazeSprite = hr != null ? hr.sprite : null;
        hazeMaterial = hr != null ? hr.sharedMaterial : null;
        // Warns when either the renderer or its sprite is missing; later Make calls then fall back
        // to the light's picture.
        if (hr == null || hazeSprite == null)
            Kit.Log.LogWarning("aura: his spell sphere's haze2 was not found; hazes use the glow sprite, screen-blended");
    }

    /// <summary>
    /// The renderer sits on the child picture object, not on the aura's own object.
    /// </summary>
    private SpriteRenderer sr;

    public SpriteRenderer Renderer => sr;

    /// <summary>A glow child of <paramref name="parent"/>, nothing playing yet.</summary>
    /// <param name="material">
    /// The material to draw with: null, "haze" or "Sprites-Screen" takes the haze's,
    /// "light" takes the hero light's, and any other name a loaded material of that name.
    /// When none is found a warning is logged and null comes back.
    /// </param>
    public static Aura Make(Transform parent, string name, string material = null, Renderer over = null)
    {
        var hero = HeroController.instance;
        var lt = hero != null ? hero.transform.Find("HeroLight") : null;
        var lightPic = lt != null ? lt.GetComponent<SpriteRenderer>() : null;
        var lightSprite = lightPic != null ? lightPic.sprite : null;
        // These three names ask for the haze; "light" or any other name does not.
        bool haze = (material == null || material == "haze" || material == "Sprites-Screen");
        // Asking for "light" always takes the light's picture; a haze request takes it too while
        // no haze sprite has been found.
        var picture = haze && hazeSprite != null ? hazeSprite : lightSprite;
        if (picture == null) { Kit.Log.LogWarning("aura: no glow picture found; " + name + " is left out"); return null; }
        Material draw = null;
        if (haze && hazeSprite != null) draw = hazeMaterial;
        else if (material == "light") draw = lightPic != null ? lightPic.sharedMaterial : null;
        else
        {
            // the first loaded material of that name
            string materialName = haze ? "Sprites-Screen" : material;
            foreach (var m in Resources.FindObjectsOfTypeAll<Material>())
                if (m != null && m.name == materialName) { draw = m; break; }
        }
        if (draw == null) { Kit.Log.LogWarning("aura: no material for " + (material ?? "haze") + "; " + name + " is left out"); return null; }

        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        // Kept inactive until Run, so a new aura shows nothing.
        go.SetActive(false);
        var pic = new GameObject(name + " picture");
        pic.transform.SetParent(go.transform, false);
        // a picture other than the light's is scaled to the light's width
        float fit = lightSprite != null
            && picture != lightSprite && picture.bounds.size.x > 0.01f
            ? lightSprite.bounds.size.x / picture.bounds.size.x : 1;
        pic.transform.localScale = new Vector3(fit, fit, 1);
        var r = pic.AddComponent<SpriteRenderer>();
        r.sprite = picture;
        r.sharedMaterial = draw;
        // With over given, it draws on that renderer's layer two orders above it; otherwise it
        // takes the light's layer and order, or 0.
        r.sortingLayerID = over != null ? over.sortingLayerID : lightPic != null ? lightPic.sortingLayerID : 0;
        r.sortingOrder = over != null ? over.sortingOrder + 2 : lightPic != null ? lightPic.sortingOrder : 0;
        var a = go.AddComponent<Aura>();
        a.sr = r;
        return a;
    }

    /// <summary>
    /// Empty until Run, so Update does nothing before the first run.
    /// </summary>
    private Key[] keys = Array.Empty<Key>();
    private Color tint = Color.white;
    /// <summary>
    /// Seconds since the last Run.
    /// </summary>
    private float t;

    /// <summary>A point in an aura's life: how opaque and how wide, at this time.</summary>
    public readonly struct Key
    {
        public readonly float T, Alpha, Scale;
        public Key(float t, float alpha, float scale) { T = t; Alpha = alpha; Scale = scale; }
    }

    public void Run(Vector3 at, Color tint, params Key[] keys)
    {
        // With no keys the aura is left exactly as it was.
        if (keys.Length == 0) return;
        this.keys = keys;
        this.tint = tint;
        t = 0;
        transform.position = at;
        gameObject.SetActive(true);
        // Applied at once so the first frame shows the first key, not the last run's values.
        Apply();
    }

    /// <summary>A quick pulse: gone in <paramref name="seconds"/>.</summary>
    public void Pulse(Vector3 at, Color tint, float alpha, float scale, float seconds = 0.15f) =>
        Run(at, tint, new Key(0, alpha, scale), new Key(seconds * 0.2f, alpha, scale * 1.05f),
            new Key(seconds, 0, scale * 1.15f));

    public void Stop() => gameObject.SetActive(false);

    private void Update()
    {
        if (keys.Length == 0) return;
        t += Time.deltaTime;
        // Deactivating ends the updates, but the keys are kept, and a later Run replaces them and
        // starts again.
        if (t > keys[keys.Length - 1].T) { Stop(); return; }
        Apply();
    }

    private void Apply()
    {
        // the two keys around the time, eased between
        Key a = keys[0], b = keys[0];
        // Keys are read in order and must have rising T: b becomes the first key with T at or past
        // t, and a the key before it.
        for (int i = 0; i < keys.Length; i++)
        {
            b = keys[i];
            if (keys[i].T >= t) break;
            a = keys[i];
        }
        // With keys at 0, 0.03 and 0.15 and t at 0.09, a is the second key and b the third, so k
        // is 0.06 / 0.12 = 0.5. At t = 0 both are the first key and k is 1.
        float k = b.T > a.T ? Mathf.Clamp01((t - a.T) / (b.T - a.T)) : 1;
        float alpha = Mathf.Lerp(a.Alpha, b.Alpha, k);
        float scale = Mathf.Lerp(a.Scale, b.Scale, k);
        // The key's alpha replaces the tint's own alpha.
        sr.color = new Color(tint.r, tint.g, tint.b, alpha);
        // Set on the aura's object, so it multiplies the picture child's fit scale.
        transform.localScale = new Vector3(scale, scale, 1);
    }
}

/// <summary>
/// Holds a picture's width at most <see cref="MaxWidth"/>, scaling its object down
/// when its renderer is drawn wider.
/// </summary>
internal sealed class CapSize : MonoBehaviour
{
    /// <summary>
    /// In world units, since it is compared with the renderer's bounds.
    /// </summary>
    public float MaxWidth = 17.8f;
    /// <summary>
    /// The renderer on the same object; without one the cap does nothing.
    /// </summary>
    private Renderer drawn;

    private void Awake() => drawn = GetComponent<Renderer>();

    // after the game's own scaling of the picture, which runs before late updates
    private void LateUpdate()
    {
        if (drawn == null) return;
        float w = drawn.bounds.size.x;
        // A zero-width renderer is skipped, so there is no division by zero.
        if (w <= MaxWidth || w <= 0.0001f) return;
        // A 35.6-wide picture with the default cap is halved in scale; all three axes shrink
        // together.
        transform.localScale *= MaxWidth / w;
    }
}
