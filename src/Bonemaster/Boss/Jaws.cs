/*
 * Bone Bite's floor jaws. Open marks the spot with his dust for the tell, then raises two bones of
 * the spear set on either side of it, leaning in, sunk so that their points meet over the spot at
 * a hero's height: the jaws bite shut as they rise, and break on their own once risen. The Maw it
 * hands back runs that on Runner, tells when it is over and can close it early, before the bite
 * or after.
 */
using System.Collections;
using System.Collections.Generic;
using BossKit.Core;
using BossKit.Fight;
using BossKit.World;
using UnityEngine;

namespace Bonemaster.Boss;

/// <summary>A jaw of bone that opens in the floor under her and bites shut.</summary>
internal static class Jaws
{
    /// <summary>The jaw bones' size against the spear set's.</summary>
    private const float Size = 1.2f;
    /// <summary>Degrees each bone leans in toward the spot.</summary>
    private const float Lean = 30f;
    /// <summary>Height above the floor at which the two points meet.</summary>
    private const float Bite = 2.6f;

    /// <summary>One jaw bone: the spear set, leaning, its own camera shakes stripped.</summary>
    private static readonly Prop.Spec Jaw = Bones.Spear.With(s =>
    {
        s.Name = "Jaw";
        s.Scale = Size;
        s.Lean = Lean;
        s.Sharp = true;
        s.KeepShakes = false;
        s.RiseSound = Bones.RiseSound;
        s.RiseBeat = "bite-snap";
    });

    /// <summary>Asks for the jaw bones ahead of the fight.</summary>
    public static void Want() => Prop.Want(Jaw);

    /// <summary>
    /// Opens a jaw at x on the floor at floorY: its mark for tellSeconds, then the bite, each bone
    /// dealing damage. markDust is the template the mark is played from; null plays none.
    /// </summary>
    public static Maw Open(Kit k, float x, float floorY, float tellSeconds, int damage, GameObject markDust)
    {
        var maw = new Maw();
        Runner.Run(maw.Run(k.Self, x, floorY, tellSeconds, Jaw.With(s => s.Damage = damage), markDust));
        return maw;
    }

    /// <summary>One opened jaw.</summary>
    internal sealed class Maw
    {
        private readonly List<Prop> bones = new();
        private bool shut;
        private bool bitten;

        /// <summary>Closed early, or bitten with both bones broken or gone.</summary>
        public bool Done => shut || bitten && bones.TrueForAll(b => b == null || b.Now == Prop.Stage.Broken);

        /// <summary>Shuts it now: no bite if it has not bitten yet, and its bones broken if it has.</summary>
        public void Close()
        {
            if (shut) return;
            shut = true;
            foreach (var bone in bones)
                if (bone != null) bone.Break("its bite was cut short");
        }

        internal IEnumerator Run(GameObject owner, float x, float floorY, float tell, Prop.Spec jaw, GameObject markDust)
        {
            var at = new Vector3(x, floorY, owner.transform.position.z + 0.02f);
            Bones.Burst(markDust, at, tell, 1f);
            Picks.Play("bite-tell", at, 1f, Bones.MarkSound, 1f, owner);
            for (var until = Time.time + tell; Time.time < until; )
            {
                // Closed during the tell, or he is gone: it never bites.
                if (shut || owner == null) yield break;
                yield return null;
            }
            if (shut || owner == null) yield break;
            // The left bone faces right, so it leans right, and the right one left. Each is set
            // back from the spot by its point's reach and sunk by its point's height less Bite;
            // at size 1.2 and 30 degrees the point is about (3.2, 5.2) from the feet, so the feet
            // sit 3.2 either side, 2.6 under the floor.
            foreach (var right in new[] { true, false })
            {
                var point = Bones.PointFrom(jaw.Lean, right, jaw.Scale);
                var sunk = Mathf.Max(0f, point.y - Bite);
                var bone = Prop.Raise(jaw, x - point.x, floorY - sunk, owner, right, sunk);
                if (bone != null) bones.Add(bone);
            }
            bitten = true;
        }
    }
}
