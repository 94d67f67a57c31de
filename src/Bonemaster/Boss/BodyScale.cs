/*
 * His size. Bind reads the Scale entry, and K holds it from then on, also outside the fight, where
 * the corpse and the heart death draw him at it. Prepare grows him by K about his feet, before any
 * move reads his size, and shrinks the named range children back so that they keep their stock
 * world size. Build has nothing left to do.
 */
using BepInEx.Configuration;
using BossKit.Fight;
using UnityEngine;

namespace Bonemaster.Boss;

/// <summary>
/// He is drawn from the hunter, larger by the factor <see cref="K" />; the
/// ranges he answers from stay as the hunter's.
/// </summary>
internal sealed class BodyScale : Part
{
    private readonly string section;
    private readonly float stock;
    private ConfigEntry<float>? scale;

    /// <summary>The children whose world size stays the stock one, named as <see cref="Rig.Child" /> finds them.</summary>
    public string[] KeepRanges = [];

    /// <summary>His size setting in the given section, with its default.</summary>
    public BodyScale(string section, float scale)
    {
        this.section = section;
        stock = scale;
    }

    public override string Name => "Scale";

    /// <summary>His size as a factor of the hunter's: the default until Bind has run.</summary>
    public float K => scale?.Value ?? stock;

    public override void Bind(ConfigFile config)
    {
        scale = config.Bind(section, "Scale", stock,
            new ConfigDescription("His size, as a factor of the hunter he is drawn from.",
                new AcceptableValueRange<float>(0.8f, 1.5f)));
    }

    /// <summary>
    /// Grows him by K. It runs in the first pass, ahead of every move's Build, so the moves
    /// measure him at his new size.
    /// </summary>
    public override void Prepare(Rig k)
    {
        var by = K;
        var t = k.Self.transform;
        var s = t.localScale;
        // How far his feet, the bottom of his box, lie below his pivot; growing about the pivot
        // would sink them by that much times K - 1, so he is raised by it. A box 4.4 high with its
        // centre at 0 and a y scale of 1 gives 2.2, and at K 1.15 he goes up 0.33.
        var box = k.Self.GetComponent<BoxCollider2D>();
        var below = box != null ? (box.size.y / 2f - box.offset.y) * Mathf.Abs(s.y) : 0f;
        // The x scale keeps its sign, so he keeps his facing.
        t.localScale = new Vector3(s.x * by, s.y * by, s.z);
        t.position += Vector3.up * below * (by - 1f);
        foreach (var name in KeepRanges)
        {
            var range = k.Child(name);
            if (range == null) continue;
            // Its world size is its own scale times his, so dividing its own by K undoes his
            // growth for it alone.
            var r = range.transform.localScale;
            range.transform.localScale = new Vector3(r.x / by, r.y / by, r.z);
        }
    }

    /// <summary>Nothing: Prepare has already grown him.</summary>
    public override void Build(Rig k)
    {
    }
}
