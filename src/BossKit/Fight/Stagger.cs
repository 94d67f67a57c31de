/*
 * Turns a boss's stun into a timed stagger and puts up boss title cards. Stagger.Bind reads the
 * settings. Build adds four states to the boss's machine: a global STUN event enters Stun Start,
 * which knocks the boss back and waits for it to land. Stunned then counts the daze down, Stun
 * Damage takes a slice off it for each hit, and Stun Recover restores gravity and body damage
 * before handing on to the move's end. StunCounter hooks the game's stun damage, totals the stun
 * put into each registered boss and sends the stun event once the limit is passed; the stagger
 * stops that count on entry and resets and restarts it when the boss rises. Title fills the game's
 * large boss card with registered lines, or falls back to the area title presenter, and answers
 * the game's text lookup for registered keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BepInEx.Configuration;
using BossKit.Core;
using BossKit.World;
using HutongGames.PlayMaker;
using Silksong.FsmUtil;
using UnityEngine;
using static BossKit.Core.Steps;

namespace BossKit.Fight;

/// <summary>
/// When the boss has been hit enough, it is knocked back, drops to the ground
/// and stays there, dazed, until it gets up. While it is down its body only
/// hurts on contact where BodyHurtsWhileDown is on, and every hit it takes
/// there cuts the time it stays down.
///
/// A boss with a fall clip falls until it is on the ground (or until the
/// failsafe runs out), plays its landing and then lies dazed. One without
/// goes straight from the knock to the dazed clip, and its sideways drift is
/// stopped once the knockback's rise would have ended.
///
/// The gravity the knockback changes is put back when the boss rises, and
/// the stun counter is stopped for as long as the stagger runs, so another
/// stagger cannot start until the boss has actually risen.
/// </summary>
internal sealed class Stagger : Part
{
    /// <summary>
    /// The config section that every setting of this stagger is bound under, so staggers given
    /// different sections keep separate settings.
    /// </summary>
    private readonly string section;

    private readonly Look look;

    private ConfigEntry<bool> on = null!;

    private ConfigEntry<bool> bodyDown = null!;

    private ConfigEntry<bool> standingLand = null!;

    private ConfigEntry<int> hitMax = null!;

    /// <summary>
    /// Seconds the boss stays dazed. For a boss with a fall clip the count is set again at the
    /// landing, so it runs from there rather than from the knock.
    /// </summary>
    private ConfigEntry<float> time = null!;
    /// <summary>
    /// Seconds taken off the remaining daze for each hit while the boss is down.
    /// </summary>
    private ConfigEntry<float> cut = null!;
    /// <summary>
    /// Sideways and upward speed given at the knock; the sideways sign is chosen in start.
    /// </summary>
    private ConfigEntry<float> knockBack = null!;
    private ConfigEntry<float> knockUp = null!;

    public override string Name => "Stagger";

    /// <summary>
    /// The Default fields are only read in Bind, so they must be set before Bind runs. Changing
    /// them afterwards leaves the bound entries as they were.
    /// </summary>
    public int DefaultHitMax = 14;

    public float DefaultSeconds = 2f;

    public float DefaultCutPerHit = 0.25f;

    public float DefaultKnockBack = 8f;

    public float DefaultKnockUp = 11f;

    public bool DefaultBodyHurtsWhileDown = true;

    public bool DefaultStandingLand = true;

    public Stagger(string section, Look look)
    {
        this.section = section;
        // The look is required and checked here; the section is taken as given.
        this.look = look ?? throw new ArgumentNullException(nameof(look));
    }

    /// <summary>
    /// Whether the boss may fall at all.
    /// </summary>
    public bool On => on.Value;

    /// <summary>
    /// How many points of stun stagger it. The game's own limit
    /// for bosses is fourteen, which is the default.
    /// </summary>
    public int HitMax => hitMax.Value;

    public override void Bind(ConfigFile config)
    {
        var s = section;
        on = config.Bind<bool>(s, "On", true, "");
        // The ranges are held by BepInEx's acceptable-value check: HitMax stays within 5 to 40,
        // Seconds within 0.5 to 5, and CutPerHit within 0 to 1. KnockBack and KnockUp have no
        // range.
        hitMax = config.Bind<int>(s, "HitMax", DefaultHitMax, new ConfigDescription("", new AcceptableValueRange<int>(5, 40)));
        time = config.Bind<float>(s, "Seconds", DefaultSeconds, new ConfigDescription("", new AcceptableValueRange<float>(0.5f, 5f)));
        cut = config.Bind<float>(s, "CutPerHit", DefaultCutPerHit, new ConfigDescription("", new AcceptableValueRange<float>(0f, 1f)));
        knockBack = config.Bind<float>(s, "KnockBack", DefaultKnockBack, "");
        knockUp = config.Bind<float>(s, "KnockUp", DefaultKnockUp, "");
        bodyDown = config.Bind<bool>(s, "BodyHurtsWhileDown", DefaultBodyHurtsWhileDown, "");
        standingLand = config.Bind<bool>(s, "StandingLand", DefaultStandingLand, "");
        // Asked for in the world, not carried.
        Borrow.Ask<AudioClip>(Release, "sfxstatic_assets_shared");
        Borrow.Ask<AudioClip>(FeetLand, "herosfxstatic_assets_all");
    }

    private const string FeetLand = "hornet_ground_land";

    private const string Release = "boss_stun_ss_release";

    /// <summary>
    /// Adds the stagger to one boss's machine. The locals below are captured by the state actions
    /// and the local functions, so each boss that is built gets its own set, and every state reads
    /// and writes the same copies.
    /// </summary>
    public override void Build(Rig k)
    {
        // Before everything: the look may make what the graph wants,
        // so it has to exist by then.
        look.Make?.Invoke(k);

        // How much of the stagger is left, in game seconds.
        float left = 0f;

        // How long the knockback's drift is left to run, for a boss that
        // has no fall clip.
        float knockLeft = 0;

        // How long the boss has spent falling: this is what keeps a boss that
        // never touches the ground from waiting in the air forever.
        float airTime = 0;

        // Whether it has landed: set once, when it lands, and cleared when
        // the stagger starts.
        bool down = false;

        // The gravity from before the knockback, restored when the boss rises.
        float? gravityBefore = default;

        // The body's contact damage from before the stagger.
        int bodyDamage = k.Touch != null ? k.Touch.damageDealt : 1;

        // The spawned dazed effect, or null when none is showing. It is set in start and cleared
        // only by endDazed.
        GameObject? dazed = null;

        // A child marker placed at DazedAt relative to the boss, so the spawn point follows the
        // boss's position, facing and scale.
        var marker = new GameObject("DazedEffect Marker").transform;
        marker.SetParent(k.Self.transform, false);
        marker.localPosition = look.DazedAt;

        // An interruption also ends the dazed effect, so a stagger that is cut off does not leave
        // the effect or its sound running.
        k.OnInterrupt(endDazed);

        // STUN is registered below as a global event to goDown, so it can enter the stagger from
        // any state of the machine.
        var goDown = k.New(Name, "Stun Start");
        var stunned = k.New(Name, "Stunned");
        var damage = k.New(Name, "Stun Damage");
        var rise = k.New(Name, "Stun Recover");

        // Both fx on one figure, made only for a boss that names them.
        LandFx? landFx = look.LandEffects != null ? new LandFx(k, look) : null;

        // Whether the boss has started falling, and whether it has landed since.
        bool fell = false;
        bool landed = false;

        // This action comes before the update action below, so start has set left, airTime and
        // down before landing is reset and the first update runs.
        goDown.AddAction(new Do
        {
            What = "",
            Enter = start,
        });

        // Time spent in the current step of the fall.
        float landing = 0;

        // How long the landing clip runs.
        float landFor = 0;

        goDown.AddAction(new Do
        {
            What = "",
            Enter = () => landing = 0,
            Update = () =>
            {
                stopDrift();
                playLanding();

                landing += Time.deltaTime;

                // With no fall clip the state lasts only 0.2 seconds, and the daze counts from the
                // left that start set.
                if (look.Air == null)
                {
                    if (landing >= 0.2f)
                    {
                        k.Fsm.SendEvent("FINISHED");
                    }

                    return;
                }

                if (!down)
                {
                    airTime += Time.deltaTime;

                    // Landed once it is on the ground after a few frames of
                    // falling, or once the failsafe has run out.
                    if ((airTime < 0.05f || !onGround()) && airTime < look.AirFailsafe)
                    {
                        return;
                    }

                    down = true;
                    // Setting left again here is what makes the daze of a boss with a fall clip
                    // run from the landing and not from the knock.
                    left = time.Value;

                    string from = look.Land ?? look.Down;
                    k.Play(from);

                    var clip = k.Anim.GetClipByName(from);
                    // The landing clip's length is its frame count over its fps: for example, 6
                    // frames at 12 fps hold the state for 0.5 seconds. A missing clip or a zero
                    // fps falls back to 0.2 seconds.
                    landFor = clip != null && clip.fps > 0
                        ? clip.frames.Length / clip.fps
                        : 0.2f;

                    // The timer is restarted here, so from this point it measures the landing clip
                    // rather than the fall.
                    landing = 0;
                    return;
                }

                // The landing clip has played out.
                if (landing >= landFor)
                {
                    k.Fsm.SendEvent("FINISHED");
                }
            },
        });

        goDown.AddTransition("FINISHED", stunned.Name);

        stunned.AddAction(new Do
        {
            What = "",
            Update = () =>
            {
                stopDrift();
                playLanding();

                var name = k.Anim.CurrentClip?.name;

                // This is the clip that start or the landing put on: Down for a boss without a
                // fall clip, and otherwise Land where it is given, or Down.
                string from = look.Air == null
                    ? look.Down
                    : look.Land ?? look.Down;

                // The dazed clip once the down or landing clip has finished,
                // unless the hit clip is playing.
                if (!k.Anim.IsPlaying(from) && name != look.Dazed
                    && (look.Hit == null || name != look.Hit))
                {
                    k.Play(look.Dazed);
                }

                // Stunned has no Enter action, so coming back from Stun Damage keeps the count.
                // For example, with Seconds 2 and CutPerHit 0.25, three hits while down end the
                // daze after 1.25 seconds of time on the ground.
                left -= Time.deltaTime;
                if (left <= 0)
                {
                    k.Fsm.SendEvent("FINISHED");
                }
            },
        });

        stunned.AddTransition("FINISHED", rise.Name);
        stunned.AddTransition("TOOK DAMAGE", damage.Name);

        // Each hit while down cuts the stagger short and, where there is a
        // hit clip, plays it from its start.
        damage.AddAction(new Do
        {
            What = "",
            Enter = () =>
            {
                // left may go below zero here. Stunned then sends FINISHED on its first update
                // after the hit.
                left -= cut.Value;
                if (look.Hit != null)
                {
                    k.Anim.PlayFromFrame(look.Hit, 0);
                }
            },
        });

        damage.AddTransition("FINISHED", stunned.Name);

        rise.AddAction(new Do
        {
            What = "",
            Enter = () =>
            {
                k.Play(look.Rise);

                // The effect is only while the boss is down.
                endDazed();

                // Counting now rather than from the moment it lands.
                StunCounter.Reset(k.Self);
                StunCounter.Start(k.Self);

                Sound.Play(Borrow.Get<AudioClip>(Release), k.Self.transform.position);
            },

            Exit = () =>
            {
                // The body's contact damage saved at the stagger is put back on leaving the
                // rise.
                if (k.Touch != null)
                {
                    k.Touch.damageDealt = bodyDamage;
                }

                // Gravity is only restored when a value was saved and that value is above zero.
                // Clearing it afterwards lets the next stagger save a new one.
                if (k.Body != null && gravityBefore is { } restore && restore > 0)
                {
                    k.Body.gravityScale = restore;
                }

                gravityBefore = null;
            },
        });

        // The rise lasts RiseSeconds, 0.33 by default, before the machine moves to MoveEnd.
        rise.AddAction(Wait(look.RiseSeconds));
        rise.AddTransition("FINISHED", k.MoveEnd.Name);

        k.Global("STUN", goDown);

        // Ends the dazed effect, along with the tune it carries.
        void endDazed()
        {
            if (dazed == null)
            {
                return;
            }

            // The end event and the stop go only to an effect that is still active in the
            // hierarchy. The reference is dropped either way, so a second call does nothing.
            if (dazed.activeInHierarchy)
            {
                var fx = PlayMakerFSM.FindFsmOnGameObject(dazed, "Appear");
                if (fx != null)
                {
                    fx.SendEvent("STUN EFFECT END");
                }

                var tune = dazed.GetComponent<AudioSource>();
                if (tune != null)
                {
                    tune.Stop();
                }
            }

            dazed = null;
        }

        void start()
        {
            // Resetting both flags lets playLanding play the landing once in each stagger.
            fell = landed = false;

            k.Interrupt();

            // Nothing else is counted while this one is.
            StunCounter.Stop(k.Self);

            var collider = k.Self.GetComponent<Collider2D>();
            // A collider that is switched off is turned back on here. onGround reads this collider
            // to decide whether the boss has landed.
            if (collider is { enabled: false })
            {
                collider.enabled = true;
            }

            if (k.Body != null)
            {
                // The sideways sign is the opposite of the sign of k.DX, with zero counting as
                // positive, so a DX of 0 sends the boss towards negative x.
                float away = (k.DX >= 0 ? -1 : 1);

                // ??= keeps the gravity saved by an earlier start. If a second STUN comes before
                // the rise, KnockGravity is therefore not saved as the value to restore.
                gravityBefore ??= k.Body.gravityScale;
                k.Body.gravityScale = look.KnockGravity;

                k.Body.linearVelocity = new Vector2(away * knockBack.Value, knockUp.Value);
                // Without a fall clip, the drift runs for 2 × KnockUp ÷ (60 × KnockGravity), with
                // KnockGravity held to at least 0.1. With the defaults this is 2 × 11 ÷ 60, about
                // 0.37 seconds; a KnockGravity of 0.05 counts as 0.1, which gives about 3.7
                // seconds. With a fall clip it is infinite, because stopDrift never counts it down
                // then.
                knockLeft = look.Air != null
                    ? float.PositiveInfinity
                    : 2 * knockUp.Value / (60 * Mathf.Max(0.1f, look.KnockGravity));
            }

            if (k.Touch != null)
            {
                // bodyDamage keeps the largest contact damage seen at any start. While the boss is
                // down, its body deals 1 if BodyHurtsWhileDown is on and 0 if it is off.
                bodyDamage = Mathf.Max(bodyDamage, k.Touch.damageDealt);
                k.Touch.damageDealt = bodyDown.Value ? 1 : 0;
            }

            // Resetting these here is what sends the fall action's first update into the airborne
            // branch.
            left = time.Value;
            airTime = 0;
            down = false;

            k.Play(look.Air ?? look.Down);

            // When the pool has the stun effect, it is spawned at the boss; only when it does not
            // is the game's stun freeze used, and then only if a GameManager exists.
            if (Pool.Find("Stun Effect") is { } stunEffect)
            {
                ObjectPool.Spawn(stunEffect, k.Self.transform.position);
            }
            else if (GameManager.instance != null)
            {
                GameManager.instance.FreezeMoment(GlobalEnums.FreezeMomentTypes.Stun);
            }

            // The dazed effect, only while the boss is down.
            if (Pool.Find("Dazed Effect") is { } dazedEffect)
            {
                // The effect is given the marker's world scale and then parented with
                // worldPositionStays, so it keeps the spot and size it was spawned with and moves
                // with the boss afterwards.
                dazed = ObjectPool.Spawn(dazedEffect, marker.position);
                dazed.transform.localScale = marker.lossyScale;
                dazed.transform.SetParent(k.Self.transform, worldPositionStays: true);
            }
        }

        // A boss with a fall clip slides to a halt once it is down; one
        // without has its sideways drift stopped when the knockback ends.
        void stopDrift()
        {
            if (k.Body == null)
            {
                return;
            }

            // Once a boss with a fall clip is down, its sideways speed is multiplied by 0.85 to
            // the power of deltaTime × 50 each frame, so the slowing does not depend on frame
            // rate: at 0.02 seconds a frame that is 0.85 per frame, and over one second the speed
            // falls to about 0.0003 of what it was.
            if (look.Air != null)
            {
                if (down)
                {
                    k.Body.linearVelocity = new Vector2(
                        k.Body.linearVelocity.x * Mathf.Pow(0.85f, Time.deltaTime * 50f),
                        k.Body.linearVelocity.y);
                }

                return;
            }

            // A knockLeft at or below zero means the drift has already been stopped, so the
            // velocity is zeroed only once, on the frame the time runs out.
            if (knockLeft <= 0)
            {
                return;
            }

            knockLeft -= Time.deltaTime;
            if (knockLeft <= 0)
            {
                k.Body.linearVelocity = new Vector2(0f, k.Body.linearVelocity.y);
            }
        }

        // Plays the landing once the boss has fallen and come to rest.
        void playLanding()
        {
            // playLanding runs in both Stun Start and Stunned. landed keeps the landing to one
            // play until start clears it.
            if (landed || k.Body == null)
            {
                return;
            }

            float v = k.Body.linearVelocity.y;
            // A downward speed beyond 1 marks the boss as falling. The landing plays on the first
            // update after that in which the vertical speed is above -0.1, which covers resting on
            // the ground and bouncing up.
            if (v < -1)
            {
                fell = true;
            }

            if (fell && v > -0.1f)
            {
                landed = true;

                // The feet sound plays when StandingLand is on or there is no copied landing
                // effect. The copied effect plays only when StandingLand is off and the effect
                // exists.
                if (standingLand.Value || landFx == null)
                {
                    Sound.Play(Sound.Pick(FeetLand, null), k.Self.transform.position);
                }
                else
                {
                    landFx.Play();
                }
            }
        }

        // Whether there is terrain just under the boss and it is not rising.
        bool onGround()
        {
            // With no body or no collider the boss counts as on the ground, so the fall ends as
            // soon as the 0.05 seconds have passed.
            if (k.Body == null || k.Self.GetComponent<Collider2D>() is not { } collider)
            {
                return true;
            }

            var bounds = collider.bounds;
            // Otherwise the boss must not be rising faster than 0.1, and a 0.3-long ray cast down
            // from 0.1 above the bottom centre of the collider must hit something on layer mask
            // 256.
            return k.Body.linearVelocity.y <= 0.1f
                && Physics2D.Raycast(
                    new Vector2(bounds.center.x, bounds.min.y + 0.1f),
                    Vector2.down,
                    0.3f,
                    256).collider != null;
        }
    }

    // ------------------------------------------------------------------
    // how it looks while it happens
    // ------------------------------------------------------------------

    /// <summary>How the stagger looks: the clip names and effects used.</summary>
    internal sealed class Look
    {
        /// <summary>The clip played each time the boss is hit while down.</summary>
        public string? Hit { get; set; }

        /// <summary>The fall clip, when the boss has one: without it the boss
        /// goes straight from the knock into the dazed clip.</summary>
        public string? Air { get; set; }

        /// <summary>The clip it is put in once it has landed.</summary>
        public string? Land { get; set; }

        /// <summary>Given once, before anything else is made, for a boss that
        /// has to make what the graph wants itself.</summary>
        public Action<Rig>? Make { get; set; }

        /// <summary>The child of the boss that carries its own landing
        /// effects: copied, and played when the boss lands.</summary>
        public string? LandEffects { get; set; }

        /// <summary>
        /// Down is the clip played at the knock by a boss without a fall clip, and the landing clip
        /// where Land is not given.
        /// </summary>
        public string Down = "Stun Start";

        public string Dazed = "Stun";

        public string Rise = "Stun End";

        /// <summary>How long the rise runs before the boss is up.</summary>
        public float RiseSeconds = 0.33f;

        /// <summary>How long the fall may last before the boss counts as
        /// landed anyway.</summary>
        public float AirFailsafe = 1.5f;

        /// <summary>The gravity the boss falls with after the knock.</summary>
        public float KnockGravity = 1f;

        /// <summary>Where the dazed effect is spawned, relative to the boss.</summary>
        public Vector3 DazedAt = new Vector3(0f, 2f, -0.1f);

        /// <summary>How far above the floor the landing effects are placed.</summary>
        public float SlamAboveFloor = 1.125f;

        /// <summary>Taken off the landing effects' position.</summary>
        public Vector3 SlamInComposite = Vector3.zero;

        /// <summary>The height of the floor the boss lands on. A function,
        /// so it is read when the landing plays.</summary>
        public Func<float> Floor = () => 0f;

        /// <summary>Where the copy of the landing effects is parented. A
        /// function rather than the value, so it is read when the copy is
        /// made.</summary>
        public Func<Transform> Parent = () => null!;
    }

    /// <summary>A copy of the boss's own landing effects, played where the
    /// boss lands.</summary>
    private sealed class LandFx
    {
        private readonly Rig k;

        private readonly Look look;

        /// <summary>
        /// copy is null when the named child was not found, and Play then does nothing.
        /// </summary>
        private readonly GameObject? copy;

        private readonly GameObject? slam;

        public LandFx(Rig k, Look look)
        {
            this.k = k;
            this.look = look;

            GameObject? source = look.LandEffects != null ? k.Child(look.LandEffects) : null;
            if (source == null)
            {
                Kit.Log.LogWarning($"stagger: {look.LandEffects} was not found on {k.Self.name}; the stagger lands without its beat");
                return;
            }

            // The copy is made once, under Parent() as it reads at construction, and kept switched
            // off until a landing plays it.
            copy = UnityEngine.Object.Instantiate(source, look.Parent());
            copy.name = "Stagger Land Effects";
            copy.SetActive(false);

            // The slam child is optional; where the copy has none, only the copy itself is
            // switched on.
            var slamAt = copy.transform.Find("Slam Effect");
            slam = slamAt != null ? slamAt.gameObject : null;
        }

        public void Play()
        {
            if (copy == null)
            {
                return;
            }

            Vector3 at = k.Self.transform.position;
            // Switching the copy off first means switching it on below starts it again, even if an
            // earlier landing left it active.
            copy.SetActive(false);
            // The copy takes x and z from the boss and y from the floor. For example, a Floor() of
            // 10 with the default SlamAboveFloor of 1.125 and a SlamInComposite of (0, 0.5, 0)
            // places it at y 10.625.
            copy.transform.position =
                new Vector3(at.x, look.Floor() + look.SlamAboveFloor, at.z) - look.SlamInComposite;

            if (slam != null)
            {
                slam.SetActive(true);
            }

            copy.SetActive(true);
        }
    }
}

/// <summary>
/// How much stun the game has put into a tracked boss: counted where the
/// game applies stun damage, against the limit the boss registered, and sent
/// to its machine as the stun event once the limit is passed.
///
/// The count is stopped while a stagger runs and reset and started again
/// when the boss rises, so hits landing while it is down do not count
/// towards the next stagger.
/// </summary>
[HarmonyLib.HarmonyPatch]
internal static class StunCounter
{
    // A boss with a stagger registers itself here – by its object's name and
    // the limit its own stagger runs on – rather than being hard-coded.
    // The limit and the switch are functions, asked fresh on each hit.
    private sealed class Tracked
    {
        /// <summary>
        /// These defaults apply only to a Tracked made without Track. Track always replaces all
        /// four.
        /// </summary>
        public Func<int> HitMax = () => 14;
        public Func<bool> On = () => true;
        public string Fsm = "Control";
        public string Event = "STUN";
    }

    /// <summary>
    /// Keyed by the GameObject's name, which the patch matches exactly. A second Track under the
    /// same name replaces the first.
    /// </summary>
    private static readonly Dictionary<string, Tracked> tracked = new();

    /// <summary>Counts the stun put into the object of this name, against
    /// its own limit, and sends the event to its machine when passed.</summary>
    public static void Track(
        string objectName,
        Func<int> hitMax,
        Func<bool> on,
        string fsm = "Control",
        string evt = "STUN")
    {
        tracked[objectName] = new Tracked { HitMax = hitMax, On = on, Fsm = fsm, Event = evt };
    }

    /// <summary>The count for one boss, keyed on its object.</summary>
    private sealed class Count
    {
        public float Total;

        public bool Stopped;
    }

    /// <summary>
    /// Counts are keyed by instance ID, so two bosses with the same name share one entry in tracked
    /// but keep separate totals. An entry is created on first use and is never removed here.
    /// </summary>
    private static readonly Dictionary<int, Count> counts = new();

    private static Count Of(GameObject boss)
    {
        int id = boss.GetInstanceID();
        if (!counts.TryGetValue(id, out var count))
        {
            counts[id] = count = new Count();
        }

        return count;
    }

    /// <summary>The boss is staggered: no new stagger is started until it
    /// has risen.</summary>
    public static void Stop(GameObject boss) => Of(boss).Stopped = true;

    /// <summary>The boss has risen: the count is live again.</summary>
    public static void Start(GameObject boss) => Of(boss).Stopped = false;

    /// <summary>
    /// Zeroes the total but leaves Stopped as it is, so a stopped count stays stopped.
    /// </summary>
    public static void Reset(GameObject boss) => Of(boss).Total = 0;

    /// <summary>The stun counted for a boss so far.</summary>
    public static float Total(GameObject boss) => Of(boss).Total;

    /// <summary>Whether a hit that carries no stun counts as one point.</summary>
    public static Func<bool> AnyHitStuns = () => false;

    /// <summary>Counts the stun the game applies to a tracked boss.</summary>
    [HarmonyLib.HarmonyPrefix, HarmonyLib.HarmonyPatch(typeof(HealthManager), "ApplyStunDamage")]
    private static void ApplyStunDamage(HealthManager __instance, float stunDamage)
    {
        if (__instance == null
            || !tracked.TryGetValue(__instance.gameObject.name, out var entry))
        {
            return;
        }

        // A hit without stun counts as one point where any hit stuns.
        float add = stunDamage <= Mathf.Epsilon && AnyHitStuns()
            ? 1
            : stunDamage;

        // A hit with no stun counts as one point only while AnyHitStuns returns true; otherwise it
        // is ignored, and so is any stun that is zero or negative.
        if (add <= Mathf.Epsilon)
        {
            return;
        }

        var count = Of(__instance.gameObject);
        int hitMax = entry.HitMax();

        // A count that was already over the limit staggers on the next hit.
        bool over = count.Total > hitMax;

        // The stun is added even while stopped or off, which is why the rise resets the total
        // before starting it again.
        count.Total += add;

        // The method returns nothing, so the game's own stun handling still runs after this
        // prefix.
        if (count.Stopped || !entry.On())
        {
            return;
        }

        // The limit must be passed, not just reached. With HitMax 14 and one point per hit, the
        // total after the 14th hit is 14 and nothing happens; after the 15th it is 15, the event
        // is sent and the total goes back to 0. The total is zeroed even when the named machine is
        // not found.
        if (count.Total > hitMax || over)
        {
            count.Total = 0;
            var fsm = PlayMakerFSM.FindFsmOnGameObject(
                __instance.gameObject,
                entry.Fsm);
            if (fsm != null)
            {
                fsm.SendEvent(entry.Event);
            }
        }
    }

}

/// <summary>
/// The big card the game draws for a boss's entry – the name across the
/// middle of the screen – and the smaller area title as the fallback, both
/// given the boss's own registered lines.
/// </summary>
[HarmonyLib.HarmonyPatch]
internal static class Title
{
    /// <summary>
    /// The path of the large card inside BigRoom, the scene it is taken from.
    /// </summary>
    private const string BigPath = "Boss Control/Boss Title";

    private const string BigRoom = "Abyss_Cocoon";

    private const string BigUp = "TITLE UP";
    private const string BigFlash = "Flash Effect";
    private const float BigSeconds = 5f;

    /// <summary>Have the big card on the shelf, taken from the scene that
    /// holds it.</summary>
    public static void WantBig()
    {
        // Only asks for the object. Shelf.Get returns null until the shelf holds it, and ShowBig
        // then falls back to the small card.
        Shelf.WantObject(BigPath, BigRoom);
    }

    /// <summary>The big card, played rather than the small one: a copy of
    /// the shelf's object, given the boss's lines and sent "TITLE UP", then
    /// destroyed once it has run. Where the card is not on the shelf or
    /// cannot be shown, the small one is played instead and this returns
    /// false.</summary>
    public static bool ShowBig(string key)
    {
        GameObject? source = Shelf.Get(BigPath);
        if (source == null)
        {
            Kit.Log.LogWarning("title: the big card is not on the shelf; the small one instead");
            Show(key, false);
            return false;
        }

        try
        {
            var card = UnityEngine.Object.Instantiate(source);
            card.name = $"{Kit.Tag} Title";

            // Each text whose key ends in _MAIN, _SUPER or _SUB is given the
            // registered line directly, with its localising component off.
            var entry = titles.TryGetValue(key, out var given) ? given : default;
            int drawn = 0;
            foreach (var component in card.GetComponentsInChildren<SetTextMeshProGameText>(true))
            {
                string? text =
                    component.Text.Key is { } t && t.EndsWith("_MAIN", StringComparison.Ordinal) ? entry.Main
                    : component.Text.Key is { } s && s.EndsWith("_SUPER", StringComparison.Ordinal) ? entry.Super
                    : component.Text.Key is { } b && b.EndsWith("_SUB", StringComparison.Ordinal) ? entry.Sub
                    : null;
                if (text == null)
                {
                    continue;
                }

                // The localising component is disabled only when a TMP_Text sits beside it, so a
                // text without one keeps its localised line.
                if (component.GetComponent<TMProOld.TMP_Text>() is { } target)
                {
                    component.enabled = false;
                    target.text = text;
                    drawn++;
                }
            }

            var fsm = card.GetComponent<PlayMakerFSM>();
            if (fsm == null)
            {
                Kit.Log.LogWarning("title: the big card has no machine; the small one instead");
                UnityEngine.Object.Destroy(card);
                Show(key, false);
                return false;
            }

            // The flash state's music cue and audio snapshot are switched off,
            // so the card leaves the room's music alone.
            foreach (var state in fsm.Fsm.States)
            {
                // Only actions in the Flash Effect state are switched off; the rest of the machine
                // runs as it is.
                if (state.Name != BigFlash)
                {
                    continue;
                }

                foreach (var action in state.Actions)
                {
                    if (action is HutongGames.PlayMaker.Actions.ApplyMusicCue
                        or HutongGames.PlayMaker.Actions.TransitionToAudioSnapshot)
                        action.Enabled = false;
                }
            }

            // The card is started through World.Runner, because this static class has no object of
            // its own to run a coroutine.
            Runner.Run(Up(fsm, card));
            return true;
        }
        catch (Exception e)
        {
            Kit.Log.LogWarning($"title: the big card could not be shown ({e.Message}); the small one instead");
            Show(key, false);
            return false;
        }
    }

    /// <summary>
    /// The card is never shown in the same frame it is made: TITLE UP is sent two frames later, and
    /// the card is destroyed BigSeconds, five seconds, after that.
    /// </summary>
    private static IEnumerator Up(PlayMakerFSM fsm, GameObject card)
    {
        // Let the machine come up before the event is sent.
        yield return null;
        yield return null;

        // Unity's null check also catches a machine or card destroyed while the coroutine waited.
        if (fsm != null)
        {
            fsm.SendEvent(BigUp);
        }

        yield return new WaitForSeconds(BigSeconds);

        // The clip has run by then.
        if (card != null)
        {
            UnityEngine.Object.Destroy(card);
        }
    }

    /// <summary>Registers a boss's title lines under a key: the game's reader
    /// hands them back for the key plus "_SUPER", "_MAIN" and "_SUB".
    /// </summary>
    public static void Set(string key, string super, string main, string sub = "") =>
        titles[key] = (super, main, sub);

    /// <summary>
    /// Lines are stored by key; Set replaces what was registered earlier under the same key.
    /// </summary>
    private static readonly Dictionary<string, (string Super, string Main, string Sub)> titles = new();

    /// <summary>
    /// The game's own reader, with a boss's registered lines given back for
    /// any key that starts with its registered key.
    /// </summary>
    [HarmonyLib.HarmonyPostfix,
     HarmonyLib.HarmonyPatch(
        typeof(TeamCherry.Localization.Language),
        nameof(TeamCherry.Localization.Language.Get),
        new Type[] { typeof(string), typeof(string) })]
    private static void Get(string? key, ref string __result)
    {
        // Nothing is changed for a null key or when no titles are registered, so the game's own
        // result stands.
        if (key == null || titles.Count == 0)
        {
            return;
        }

        // The presenter asks for each line as the key plus a suffix; any
        // other suffix on a registered key reads as empty.
        foreach (var (stem, (super, main, sub)) in titles)
        {
            // Any key that begins with a registered stem is answered here in place of the game's
            // text. A key equal to the stem, or one with another suffix, gives an empty string.
            if (key.StartsWith(stem, StringComparison.Ordinal))
            {
                string suffix = key[stem.Length..];
                if (suffix == "_SUPER")
                {
                    __result = super;
                    return;
                }

                if (suffix == "_MAIN")
                {
                    __result = main;
                    return;
                }

                __result = suffix == "_SUB" ? sub : "";
                return;
            }
        }
    }

    /// <summary>
    /// Shows the title through the game's area title presenter; right sets its Display Right
    /// variable. Failures are logged and swallowed, so a caller gets no error back.
    /// </summary>
    public static void Show(string key, bool right = false)
    {
        // This boss's name, put up the way the game puts up an area's title:
        // through the same presenter, restarted with the key as its area event.

        try
        {
            var singleton = ManagerSingleton<AreaTitle>.Instance;
            var area = singleton.gameObject;
            var fsm = PlayMakerFSM.FindFsmOnGameObject(area, "Area Title Control")
                      ?? area.GetComponent<PlayMakerFSM>();
            // Finding the Area Event string is the check that this is the expected machine, since
            // the writes below assume its variables exist.
            if (fsm == null || fsm.FsmVariables.FindFsmString("Area Event") == null)
            {
                Kit.Log.LogWarning(
                    $"title: the area title's machine was not found ({fsm?.FsmName ?? "none"}); no title card");
                return;
            }

            // The variables are written while the object is switched off, so the presenter runs
            // with the key as its area event when the object is switched on again.
            area.SetActive(false);
            fsm.FsmVariables.FindFsmBool("Visited").Value = true;
            fsm.FsmVariables.FindFsmBool("Display Right").Value = right;
            fsm.FsmVariables.FindFsmString("Area Event").Value = key;
            fsm.FsmVariables.FindFsmBool("NPC Title").Value = false;
            area.SetActive(true);
        }
        catch (Exception e)
        {
            Kit.Log.LogWarning($"title: the card could not be shown ({e.Message})");
        }
    }

}
