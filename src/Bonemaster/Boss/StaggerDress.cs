/*
 * Hooks the boss's stagger states. A wound line plays on entering Stun Start and on each Stun
 * Damage, and frame 0 of Stun Land brings sound, dust, shake and a shove. Frame 1 of Stun Land
 * stops horizontal motion, and ShoveSpeed(null) runs on Stun Recover and on interrupt. The landing
 * reads downShove when it fires, so Bind must have run by then.
 */
using BossKit.Core;
using BossKit.Fight;
using Silksong.FsmUtil;
using static Bonemaster.BonemasterPlugin;
using BepInEx.Configuration;
using HutongGames.PlayMaker;
using UnityEngine;

namespace Bonemaster.Boss
{
    /// <summary>Dresses his stagger: a line when it starts and when he is hit
    /// in it, sound, dust, shake and a downward shove when he lands, and the
    /// shove cleared when he recovers or is interrupted.</summary>
    internal sealed class StaggerDress : Part<Kit>
    {
        const string LandSound = "bone_hunter_land";
        const int LandPuffs = 10;

        ConfigEntry<float> downShove;

        public override string Name => "Stagger Dress";

        public override void Bind(ConfigFile config)
        {
            // BepInEx keeps the value within 0 to 10. It defaults to 2 and is read fresh at each
            // landing.
            downShove = config.Bind("4. Stagger", "DownShove", 2f, new ConfigDescription("", new AcceptableValueRange<float>(0f, 10f)));
        }

        public override void Build(Kit k)
        {
            FsmState start = k.Fsm.Fsm.GetState("Stun Start");
            FsmState hit = k.Fsm.Fsm.GetState("Stun Damage");
            FsmState recover = k.Fsm.Fsm.GetState("Stun Recover");
            // All three states are required; if any is missing, nothing is hooked, not even the
            // landing effects.
            if (start == null || hit == null || recover == null)
            { Log.LogWarning("stagger dress: no stagger states; his stagger stays unvoiced"); return; }

            // Voice the stagger as it starts, and dress its landing.
            ParticleSystem dust = k.Child("Pt LandDust")?.GetComponent<ParticleSystem>();
            FsmUtil.AddAction(start, new Do { What = "", Enter = () => k.Say(k.Lines?.Wound) });
            // Frame 0 plays the sound, dust, shake and the configured shove; the dust is skipped
            // when Pt LandDust isn't found.
            FrameWatch.On(k.Self).Frame("Stun Land", 0, () =>
            {
                Picks.Play("stun-land", k.Self.transform.position, 1f, LandSound, k.PitchScale, k.Self);
                if (dust != null) { dust.Play(true); dust.Emit(LandPuffs); }
                Shake.Do("EnemyKillShake", k.Self);
                k.ShoveSpeed(downShove.Value);
            });
            FrameWatch.On(k.Self).Frame("Stun Land", 1, () =>
            {
                // One frame later the horizontal velocity is zeroed while the vertical velocity is
                // kept.
                if (k.Body != null) k.Body.linearVelocity = new Vector2(0f, k.Body.linearVelocity.y);
            });

            // Voice each hit taken while staggered.
            FsmUtil.InsertAction(hit, 0, new Do { What = "", Enter = () => k.Say(k.Lines?.Wound) });

            // Clear the shove on recovery.
            FsmUtil.InsertAction(recover, 0, new Do { What = "", Enter = () => k.ShoveSpeed(null) });

            // The shove is also cleared through OnInterrupt, with the same call made on recovery.
            k.OnInterrupt(() => k.ShoveSpeed(null));
        }
    }
}
