/*
 * Turns a boss's death into a timed finale attached to each corpse the boss emits. Bind registers
 * the hold, pitch and volume settings and queues the needed clips and the final-hit effect from
 * the bundles, so it has to run before Build. Build swaps the common big-enemy death profile for a
 * boss one and subscribes to CorpseEmitted. Each corpse then has its loot switched off, and either
 * its stun is stretched or its body is marked to be held, before a Sequence component is added.
 * The Sequence coroutine plays the final hit, the antic and scream, and then the blow, and reports
 * the blow's position back through the owner's Blown event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using BossKit.Core;
using BossKit.World;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Audio;

namespace BossKit.Fight;

/// <summary>
///     The big boss dying, told whole: its corpse hangs still where it fell, the camera
///     shakes, the boss flashes with the final hit, the death scream plays under the hold,
///     and at the end the boss is blown apart with its cry and its pieces are flung.
///
///     All of it is the game's own, sounds and effects, borrowed from its bundles.
///
///     The corpse's own lay is one-shot, and at its end the body goes non-kinematic and falls.
///     So the body is frozen in place from the start (unless the corpse's own stun can be
///     stretched over the hold), and the blow at the end lets it fall and throws the pieces.
/// </summary>
internal sealed class BossDeath(string section, BossDeath.Spec spec) : Part
{
    /// <summary>
    /// Per-boss settings read both here and by Sequence through Owner.spec; the Default values only
    /// seed the config entries in Bind, and the config values are used from then on.
    /// </summary>
    internal sealed class Spec
    {
        /// <summary>The death scream (the name, the bundle group). It starts with the second hit
        /// and is cut off the instant the boss blows apart; each of the boss's own voices is cut
        /// off when it starts. Null: no scream is played.</summary>
        public (string name, string group)? Scream { get; set; }

        /// <summary>The cry the boss breaks with (the name, the bundle group); none when
        /// null.</summary>
        public (string name, string group)? BlowCry { get; set; }

        /// <summary>Called with each corpse once the sequence is attached to it.</summary>
        public Action<GameObject> OnCorpse { get; set; }

        /// <summary>
        /// Seconds between the first hit and the second. It is also added to the configured hold to
        /// give the corpse's full hold, so with the defaults 0.2 + 3.25 = 3.45 seconds.
        /// </summary>
        public float HitSeconds = 0.2f;

        /// <summary>Whether the death scream is played this time.</summary>
        public Func<bool> ScreamOn = () => true;

        /// <summary>The boss's own voice sources start with this name; they are stopped when
        /// the death scream starts.</summary>
        public string VoicePrefix = "Audio Loop Voice";

        /// <summary>Named drops the corpse does not keep: every child whose name starts with one
        /// of these is switched off. Matches by name prefix - the game's drops are instantiated
        /// "Name(Clone)".</summary>
        public string[] NoLoot = ["Silk Ration Dropper"];

        /// <summary>The game's big-enemy profile, and the boss profiles it is swapped for, the
        /// first one found winning.</summary>
        public string CommonProfile = "BigEnemy Death Effect";

        /// <summary>
        /// Tried in order; each name is looked up across all loaded profiles before the next name
        /// is tried.
        /// </summary>
        public string[] BossProfiles = ["Pure Thread Death Effect", "Regular Death Effect"];

        public float DefaultHoldSeconds = 3.25f, DefaultScreamPitch = 0.95f, DefaultScreamVolume = 0.8f;
    }

    /// <summary>
    /// Asset name used both to request the effect in Bind and to spawn or instantiate it at the
    /// first hit.
    /// </summary>
    private const string FinalHit = "Boss Death FinalHit";
    private readonly string section = section;
    /// <summary>
    /// A null spec fails at construction rather than at the first death.
    /// </summary>
    private readonly Spec spec = spec ?? throw new ArgumentNullException(nameof(spec));

    /// <summary>
    /// Raised with the blow's position once for each Sequence that plays to the end.
    /// </summary>
    public event Action<Vector3> Blown;

    /// <summary>
    /// An exception from a subscriber is logged here instead of escaping the Sequence coroutine.
    /// </summary>
    private void OnBlown(Vector3 at)
    {
        try { Blown?.Invoke(at); }
        catch (Exception e) { Kit.Log.LogError($"ending: after the blow: {e}"); }
    }

    public override string Name => "Ending";

    /// <summary>
    /// Assigned in Bind and read by Build and Sequence, so they stay null until Bind has run.
    /// </summary>
    private ConfigEntry<float> holdSeconds, screamPitch, screamVolume;

    // Set before a death to drop the next corpse quietly instead: held still for QuietFor
    // seconds and then removed, or removed at once.
    public bool Quiet;
    /// <summary>
    /// Zero or less removes the quiet corpse at once; a positive value freezes it and destroys it
    /// after that many seconds.
    /// </summary>
    public float QuietFor;

    public override void Bind(ConfigFile config)
    {
        // The hold is read at each death, so a changed value applies to the next corpse.
        holdSeconds = config.Bind(section, "SteamSeconds", spec.DefaultHoldSeconds,
            "How long the death scream holds the boss on the screen, in seconds: the scream for"
                + " bosses whose sung scream outlasts it (Trobbio), the animation's length for ones"
                + " that do not (Skarrsinger)");
        screamPitch = config.Bind(section, "DeathScreamPitch", spec.DefaultScreamPitch,
            new ConfigDescription("The pitch the death scream sings at.", new AcceptableValueRange<float>(0.6f, 1.2f)));
        screamVolume = config.Bind(section, "DeathScreamVolume", spec.DefaultScreamVolume,
            new ConfigDescription("The volume the death scream sings at.", new AcceptableValueRange<float>(0f, 1f)));
        // Requests are only queued here by name and group; Sequence later looks the clips up by
        // name.
        if (spec.Scream is (string song, string songGroup)) Borrow.Ask<AudioClip>(song, songGroup);
        if (spec.BlowCry is (string cry, string cryGroup)) Borrow.Ask<AudioClip>(cry, cryGroup);
        Borrow.Ask<AudioClip>("boss_death_pt_1", "sfxstatic_assets_shared");
        Borrow.Ask<AudioClip>("boss_death_pt_2", "sfxstatic_assets_boss");
        Borrow.Ask<AudioClip>("boss_death_pt_3", "sfxstatic_assets_boss");
        Borrow.Ask<GameObject>(FinalHit, "sharedeffects_assets_all");
    }

    /// <summary>
    /// These private members are reached by reflection; AccessTools.Field gives null where a name
    /// is absent, and each use checks for that.
    /// </summary>
    private static readonly FieldInfo SpawnsField = AccessTools.Field(typeof(EnemyDeathEffectsProfile), "spawnEffectPrefabs");
    private static readonly FieldInfo SoundsField = AccessTools.Field(typeof(EnemyDeathEffectsProfile), "deathSounds");
    private static readonly FieldInfo BloodField = AccessTools.Field(typeof(EnemyDeathEffectsProfile), "blood");
    private static readonly FieldInfo FlingsField = AccessTools.Field(typeof(EnemyDeathEffectsProfile), "spawnFlings");
    private static readonly FieldInfo ShakeField = AccessTools.Field(typeof(EnemyDeathEffects), "deathCameraShake");
    private static readonly FieldInfo ProfileField = AccessTools.Field(typeof(CorpseRegular), "profile");
    private static readonly FieldInfo StunField = AccessTools.Field(typeof(CorpseRegularEffectsProfile), "stunTime");

    public override void Build(Rig k)
    {
        // Without EnemyDeathEffects there is no CorpseEmitted event to hook, so the boss keeps its
        // normal death.
        var death = k.Self.GetComponent<EnemyDeathEffects>();
        if (death == null) { Kit.Log.LogWarning($"ending: no death effects on {k.Self.name}; it dies as a common enemy"); return; }

        // Only the regular kind carries a profile that can be swapped.
        if (death is EnemyDeathEffectsRegular regular) BossProfile(regular);

        // The scream joins the boss's own voice mix.
        var voice = k.Voice();
        // Null when the boss has no voice source; the scream then plays with no mixer group set.
        var route = voice != null ? voice.outputAudioMixerGroup : null;
        // Cleared on every Build, so a flag left set beforehand does not swallow this boss's first
        // corpse.
        Quiet = false;
        // Runs once per emitted corpse; Quiet and QuietFor are shared fields on this part, and
        // everything else is per corpse.
        death.CorpseEmitted += corpse =>
        {
            if (corpse == null) return;
            if (Quiet)
            {
                // Quiet applies to one corpse only, so it is cleared before anything else.
                Quiet = false;
                if (QuietFor > 0)
                {
                    var quietBody = corpse.GetComponent<Rigidbody2D>();
                    // Zeroing the velocity and going kinematic keeps the corpse where it was
                    // emitted until the delayed Destroy.
                    if (quietBody != null) { quietBody.linearVelocity = Vector2.zero; quietBody.bodyType = RigidbodyType2D.Kinematic; }
                    var quietCorpse = corpse.GetComponent<Corpse>();
                    if (quietCorpse != null) quietCorpse.enabled = false;
                    UnityEngine.Object.Destroy(corpse, QuietFor);
                }
                else UnityEngine.Object.Destroy(corpse);
                return;
            }

            // No loot falls from this corpse.
            var stripped = 0;
            // Inactive children are included, so drops that are not active yet are caught too. The
            // break stops at the first matching prefix, so each child is switched off and counted
            // once.
            foreach (var child in corpse.GetComponentsInChildren<Transform>(true))
            {
                if (child == null) continue;
                foreach (var n in spec.NoLoot)
                    if (child.name.StartsWith(n, StringComparison.Ordinal))
                    {
                        child.gameObject.SetActive(false); stripped++;
                        break;
                    }
            }

            // The full time from the first hit to the blow, for example 0.2 + 3.25 = 3.45 seconds
            // with the defaults.
            float total = spec.HitSeconds + holdSeconds.Value;
            var regularCorpse = corpse.GetComponent<CorpseRegular>();
            // True only when the corpse's stun could be stretched over the hold; its own stun then
            // keeps it up, and the Sequence leaves the body alone.
            bool holdAir = regularCorpse != null && HoldFor(regularCorpse, total);

            // Start is not called during AddComponent, so the fields set below are in place before
            // the sequence begins.
            var sequence = corpse.AddComponent<Sequence>();
            sequence.Owner = this;
            sequence.Hold = total;
            sequence.Route = route;
            // Where the corpse's own stun does not hold it, the body is held in place here.
            sequence.HoldBody = !holdAir;
            // The flings are switched off here and thrown later, together with the blow.
            if (!holdAir)
                foreach (var fling in corpse.GetComponentsInChildren<FlingChildrenOnStart>(true))
                    if (fling != null && fling.enabled) { fling.enabled = false; sequence.Flings.Add(fling); }
            // A failing callback is logged so the handler still finishes; the Sequence is already
            // attached at this point.
            try { spec.OnCorpse?.Invoke(corpse); } catch (Exception e) { Kit.Log.LogError($"ending: OnCorpse failed: {e}"); }
        };
    }

    // The big-enemy profile is swapped for the first of the boss profiles found by name.
    private void BossProfile(EnemyDeathEffectsRegular death)
    {
        // Only the common big-enemy profile is replaced; any other profile the boss already has is
        // kept.
        var profile = death.Profile;
        if (profile == null || profile.name != spec.CommonProfile) return;
        EnemyDeathEffectsProfile pick = null;
        foreach (var name in spec.BossProfiles)
        {
            // Searches every loaded profile by exact name, including ones not placed in the scene.
            foreach (var candidate in Resources.FindObjectsOfTypeAll<EnemyDeathEffectsProfile>())
                if (candidate != null && candidate.name == name) { pick = candidate; break; }
            if (pick != null) break;
        }
        if (pick != null) death.Profile = pick;
    }

    /// <summary>
    /// Builds a one-line text of a profile: spawned effect names, death clip names, and the blood
    /// and fling counts, with - for an empty slot and -1 where a field could not be read.
    /// </summary>
    private static string Describe(EnemyDeathEffectsProfile p)
    {
        if (p == null) return "none";
        var spawns = new List<string>();
        var prefabs = SpawnsField?.GetValue(p) as GameObject[];
        if (prefabs != null) foreach (var e in prefabs) spawns.Add(e != null ? e.name : "-");
        var sounds = new List<string>();
        var deathSounds = SoundsField?.GetValue(p) as AudioEvent[];
        if (deathSounds != null) foreach (var s in deathSounds) sounds.Add(s.Clip != null ? s.Clip.name : "-");
        var blood = BloodField?.GetValue(p) as Array;
        var flings = FlingsField?.GetValue(p) as Array;
        return $"{p.name} (spawns [{string.Join(", ", spawns)}], sounds [{string.Join(", ", sounds)}], blood {blood?.Length ?? -1}, flings {flings?.Length ?? -1})";
    }

    /// <summary>
    /// Reads the camera shake's profile name and freeze flag by reflection, giving ? when no shake
    /// is set.
    /// </summary>
    private static string DescribeShake(EnemyDeathEffects death)
    {
        var shake = ShakeField?.GetValue(death);
        if (shake == null) return "?";
        var profile = AccessTools.Field(shake.GetType(), "profile")?.GetValue(shake);
        var freeze = AccessTools.Field(shake.GetType(), "doFreeze")?.GetValue(shake);
        return $"{(profile is UnityEngine.Object o && o != null ? o.name : "none")}, freeze {freeze}";
    }

    /// <summary>
    /// Stretches the corpse's stun over the given time, on a copy of its profile so the shared
    /// one is left alone. Returns false where the corpse has no such profile.
    /// </summary>
    private static bool HoldFor(CorpseRegular corpse, float seconds)
    {
        if (ProfileField == null || StunField == null) return false;
        if (ProfileField.GetValue(corpse) is not CorpseRegularEffectsProfile profile) return false;
        var own = UnityEngine.Object.Instantiate(profile);
        own.name = profile.name + " (" + Kit.Tag + ")";
        // The stun is set to the whole hold, for example 3.45 seconds, so the corpse's own stun
        // lasts until the blow.
        StunField.SetValue(own, seconds);
        ProfileField.SetValue(corpse, own);
        return true;
    }

    /// <summary>One death, played the whole way through: the final hit lands with a shake and a
    /// flash, the scream plays under the hold, and the boss is blown with its cry - the corpse
    /// let go and the flings thrown at the same instant.</summary>
    private sealed class Sequence : MonoBehaviour
    {
        /// <summary>
        /// Set by Build before Start runs; S and the config values are read through it.
        /// </summary>
        public BossDeath Owner;
        private Spec S => Owner.spec;
        public AudioMixerGroup Route;

        /// <summary>
        /// Build replaces this with the hit time plus the configured hold; 3.45 equals the default
        /// 0.2 + 3.25.
        /// </summary>
        public float Hold = 3.45f;

        /// <summary>Whether the corpse is held in place here for the hold.</summary>
        public bool HoldBody;
        /// <summary>
        /// Fling components that Build switched off; ThrowNow switches them back on at the blow.
        /// </summary>
        public readonly List<FlingChildrenOnStart> Flings = [];

        private AudioSource screamSource;
        private Corpse held;
        private Rigidbody2D heldBody;
        /// <summary>
        /// The velocity the corpse had when it was held; only the sign of its x is used, to pick
        /// the throw direction.
        /// </summary>
        private Vector2 fling;
        /// <summary>
        /// Restored at the throw, so the body returns to whatever type it had before.
        /// </summary>
        private RigidbodyType2D bodyWas;

        /// <summary>The body in place, where the death sent it: frozen - kinematic, moved by
        /// nothing - with its corpse behaviour switched off and its stun pose played. Each piece
        /// with a body of its own is frozen too, and only the blow gets them moving again.</summary>
        private void HoldNow(Vector3 at)
        {
            held = GetComponent<Corpse>();
            heldBody = GetComponent<Rigidbody2D>();
            if (heldBody == null) { Kit.Log.LogWarning("ending: the corpse has no body to hold; it falls on its own"); return; }
            // Captured before zeroing, because ThrowNow needs its direction.
            fling = heldBody.linearVelocity;
            bodyWas = heldBody.bodyType;
            heldBody.bodyType = RigidbodyType2D.Kinematic;
            heldBody.linearVelocity = Vector2.zero;
            // Puts the body back at the spot read in Start, undoing any move since it was emitted.
            transform.position = at;
            if (held != null) held.enabled = false;
            var anim = GetComponent<tk2dSpriteAnimator>();
            // Falls back to the air pose where the stun clip is missing.
            if (anim != null && !anim.TryPlay("Death Stun")) anim.TryPlay("Death Air");
            foreach (var piece in GetComponentsInChildren<Rigidbody2D>(true))
            {
                // The main body is held separately above, so it is skipped here.
                if (piece == null || piece == heldBody) continue;
                // Each piece's velocity and body type are stored so ThrowNow can restore them
                // exactly.
                pieces.Add((piece, piece.linearVelocity, piece.bodyType));
                piece.bodyType = RigidbodyType2D.Kinematic;
                piece.linearVelocity = Vector2.zero;
            }
        }

        private readonly List<(Rigidbody2D body, Vector2 velocity, RigidbodyType2D was)> pieces = [];

        /// <summary>At the blow: the flings switched off at the start are set loose, and the body
        /// is let go, thrown up and out the way it was moving, its pieces given back their own
        /// motion.</summary>
        private void ThrowNow()
        {
            foreach (var fling in Flings)
                if (fling != null) fling.enabled = true;
            // Without a held body, either because HoldBody was off or because none was found, only
            // the flings are released.
            if (heldBody == null) return;
            heldBody.bodyType = bodyWas;
            // A fixed throw of 10 sideways and 15 up. It goes left when the held velocity's x was
            // below zero and right otherwise, including when it was zero.
            heldBody.linearVelocity = new Vector2(fling.x < 0f ? -10f : 10f, 15f);
            if (held != null) held.enabled = true;
            foreach (var (body, velocity, was) in pieces)
            {
                if (body == null) continue;
                body.bodyType = was;
                body.linearVelocity = velocity;
            }
        }

        /// <summary>The scream plays under the hold.</summary>
        private void ScreamNow()
        {
            // No scream when the spec has none or ScreamOn returns false; screamSource then stays
            // null, and BlowNow relies on that to skip the cry.
            if (S.Scream is not (string song, _) || !S.ScreamOn()) return;
            var sound = Sound.Pick(song, null);
            if (sound == null) { Kit.Log.LogWarning($"ending: the death scream {song} was not found; the hold is silent"); return; }

            // The boss's own voice is cut off entering here. The scream's own source is not
            // under the prefix.
            foreach (var source in GetComponentsInChildren<AudioSource>(true))
                if (source != null && source.name.StartsWith(S.VoicePrefix, StringComparison.Ordinal)) source.Stop();
            screamSource = gameObject.AddComponent<AudioSource>();
            screamSource.outputAudioMixerGroup = Route;
            screamSource.playOnAwake = false;
            // A spatial blend of zero plays the sound fully 2D, at the same loudness wherever the
            // camera is.
            screamSource.spatialBlend = 0f;
            screamSource.clip = sound;
            // The setting's pitch and volume, not the boss's own.
            screamSource.pitch = Owner.screamPitch.Value;
            screamSource.volume = Owner.screamVolume.Value;
            screamSource.Play();
        }

        /// <summary>At the break: the scream is cut off at once and the boss's cry is put in its
        /// place on the same source.</summary>
        private void BlowNow()
        {
            // With no scream playing there is nothing to cut, so the cry is skipped too.
            if (screamSource == null) return;
            screamSource.Stop();
            if (S.BlowCry is not (string cry, _)) return;
            var sound = Sound.Pick(cry, null);
            if (sound == null) { Kit.Log.LogWarning($"ending: the blow cry {cry} was not found; the scream is cut silent"); return; }
            screamSource.clip = sound;
            // Restarts from the beginning, because the source was partway through the scream.
            screamSource.time = 0f;
            screamSource.Play();
        }

        /// <summary>
        /// Runs as a coroutine: hit 1, a short wait, hit 2 with the scream, a wait for the rest of
        /// the hold, then the blow. With the defaults, hit 1 lands at 0, hit 2 at 0.2 and the blow
        /// at 3.45 seconds.
        /// </summary>
        private IEnumerator Start()
        {
            // The emission spot; HoldNow pins the body here.
            var at = transform.position;
            if (HoldBody) HoldNow(at);

            Shake.Do(GlobalSettings.Camera.BigShake, this);

            // Hit 1: the game's final-hit effect; where it cannot be had, the game is frozen for a
            // moment instead.
            var hit = Pool.Spawn(FinalHit, at);
            // Falls back to instantiating the borrowed prefab when the pool gives nothing.
            if (hit == null) { var fb = Borrow.Get<GameObject>(FinalHit); if (fb != null) hit = UnityEngine.Object.Instantiate(fb, at, Quaternion.identity); }
            if (hit == null && GameManager.instance != null) GameManager.instance.FreezeMoment(GlobalEnums.FreezeMomentTypes.HeroDash, null);
            Sound.Play(Borrow.Get<AudioClip>("boss_death_pt_1"), at, 1f, 1f);
            GetComponent<SpriteFlash>()?.FlashBossFinalHit();
            // The flash lasts one frame before it is cancelled.
            yield return null;
            GetComponent<SpriteFlash>()?.CancelRepeatingFlash();

            // The frame already waited is subtracted so hit 2 lands close to HitSeconds after hit
            // 1; Max keeps the wait from going negative.
            yield return new WaitForSeconds(Mathf.Max(0f, S.HitSeconds - Time.deltaTime));

            // Hit 2: the death antic, a rumble under the hold, and the scream.
            at = transform.position;
            Pool.Spawn("Boss Death Antic", at);
            Shake.Do(GlobalSettings.Camera.MedRumble, this);
            Sound.Play(Borrow.Get<AudioClip>("boss_death_pt_2"), at, 1f, 1f);
            ScreamNow();
            // Hold minus HitSeconds is the rest of the hold, for example 3.45 - 0.2 = 3.25
            // seconds.
            yield return new WaitForSeconds(Mathf.Max(0f, Hold - S.HitSeconds));

            // The blow: the boss explodes with its cry and everything held is let go.
            Shake.Stop(GlobalSettings.Camera.MedRumble);
            at = transform.position;
            Pool.Spawn("Boss Death Explosion", at);
            Sound.Play(Borrow.Get<AudioClip>("boss_death_pt_3"), at, 1f, 1f);
            // The cry first, then the release, then Blown, so subscribers see the body already let
            // go.
            BlowNow();
            ThrowNow();
            Owner.OnBlown(at);
        }

        /// <summary>
        /// Keeps the rumble from outliving a corpse that is destroyed partway through the hold.
        /// </summary>
        private void OnDestroy() => Shake.Stop(GlobalSettings.Camera.MedRumble);
    }
}
