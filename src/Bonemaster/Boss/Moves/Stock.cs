/*
 * Reworks the boss's stock state machine: it retimes his idle wait by phase, replaces the
 * backstep's push with a hop and braked slide of configurable length that can chain into further
 * hops, and adds backstep and chase offers to his move menu. Bind must run before Build, because
 * Build's closures read the config entries at run time. Inside BackstepLength, the antic, hop and
 * skid states share captured variables (length, cut, speed, away, dashesLeft), so they rely on
 * running in that order. Interrupt handlers undo invincibility, dust trails and hitbox states that
 * a cut-short move may leave behind.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx.Configuration;
using BossKit.Core;
using BossKit.Fight;
using BossKit.World;
using Silksong.FsmUtil;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using UnityEngine.Events;

namespace Bonemaster.Boss.Moves
{
    internal sealed class Stock : Part<Kit>
    {
        public override string Name => "Stock";

        /// <summary>
        /// Config entries filled by Bind and read live by Build's closures, so a changed value
        /// takes effect the next time a state is entered.
        /// </summary>
        ConfigEntry<float> idleMin;
        ConfigEntry<float> idleMax;
        ConfigEntry<float> backstep;
        ConfigEntry<float> chase;
        ConfigEntry<float> backstepLength;
        ConfigEntry<float> bandLength;
        ConfigEntry<float> chainCut;
        ConfigEntry<int> chain;
        ConfigEntry<int> bandChain;
        ConfigEntry<string> idle2;
        ConfigEntry<string> backstepTrial;
        ConfigEntry<bool> backstepSafe;

        const float SkidVolume = 0.6f;
        const int SkidPuff = 4;

        const string Hop = "Evade";
        const string Slide = "Skid";

        /// <summary>
        /// Backstep length used wherever a configured length of zero or less means to keep the
        /// stock value.
        /// </summary>
        const float StockLength = 4.79f;
        /// <summary>
        /// Share of the length covered during the hop; the skid covers the rest (1 − AirShare).
        /// </summary>
        const float AirShare = 0.6263048f;
        /// <summary>
        /// The skid lasts this many hop durations, counted in physics ticks.
        /// </summary>
        const float SkidTimes = 2.4f;

        /// <summary>
        /// Event sent from a skid state to jump back into its hop state for a chained backstep.
        /// </summary>
        const string Chain = "CHAIN";

        public const float WallMargin = 0.5f;
        public const float DashLeast = 1.5f;

        /// <summary>
        /// Passed to both added menu offers as forcedAfter.
        /// </summary>
        const int MoveForcedAfter = 14;

        /// <summary>
        /// Distance from the arena's inner left wall at which a trial backstep is started.
        /// </summary>
        const float TrialFromWall = 3f;

        /// <summary>
        /// Hitbox children that get clash caps in Build; each must carry a DamageHero to be used.
        /// </summary>
        static readonly string[] Blades =
        {
            "TripleSlashHit 1", "TripleSlashHit 2", "TripleSlashHit 3", "SlashHit 1", "SlashHit 2", "SlashHit 3",
            "DashSlashHit", "Dash Stab Hit", "AirDash Stab Hit", "AirDiveStab Hit", "AirDiveSlash Hit 1", "AirDiveSlash Hit 2",
        };
        /// <summary>
        /// Clash cap centre and size in the boss's local units; ClashCap converts them into each
        /// blade's space.
        /// </summary>
        static readonly Vector2 CapMiddle = new Vector2(-0.25f, 0.95f);
        static readonly Vector2 CapSize = new Vector2(1.5f, 0.9f);

        public override void Bind(ConfigFile config)
        {
            idleMin = config.Bind("5. Brain", "IdleMinSeconds", 0.35f, new ConfigDescription("", new AcceptableValueRange<float>(0.1f, 2.0f)));
            idleMax = config.Bind("5. Brain", "IdleMaxSeconds", 0.42f, new ConfigDescription("", new AcceptableValueRange<float>(0.1f, 2.0f)));
            // Read by Pair as "low, high"; a malformed value falls back to 0.22–0.27.
            idle2 = config.Bind("5. Brain", "IdlePhase2Seconds", "0.22, 0.27", "");
            backstepSafe = config.Bind("5. Brain", "BackstepInvincible", false, "");
            backstep = config.Bind("5. Brain", "BackstepWeight", 1f, new ConfigDescription("", new AcceptableValueRange<float>(0.1f, 5f)));
            chase = config.Bind("5. Brain", "ChaseWeight", 1f, new ConfigDescription("", new AcceptableValueRange<float>(0.1f, 5f)));

            backstepLength = config.Bind("5. Brain", "BackstepLength", 7.185f, new ConfigDescription("", new AcceptableValueRange<float>(0f, 20f)));
            bandLength = config.Bind("5. Brain", "BandBackstepLength", StockLength, new ConfigDescription("", new AcceptableValueRange<float>(0f, 20f)));
            bandChain = config.Bind("5. Brain", "BandBackstepChain", 3, new ConfigDescription("", new AcceptableValueRange<int>(1, 5)));
            chain = config.Bind("5. Brain", "BackstepChain", 3, new ConfigDescription("", new AcceptableValueRange<int>(1, 5)));
            chainCut = config.Bind("5. Brain", "BackstepChainCut", 0.25f, new ConfigDescription("", new AcceptableValueRange<float>(0.05f, 0.95f)));

            backstepTrial = config.Bind("9. Development", "BackstepTrial", "", "");
        }

        public override void Build(Kit k)
        {
            // Only states that exist are adopted; a missing name is logged and skipped by Adopt.
            Adopt(k, "Hub", "Idle", "Check Range", "Close Range", "Far Range", "Above Range",
                  "Recover", "Sing", "Sing End");
            Adopt(k, "Backstep", "Evade Antic", Hop, "Evade Skid", "Evade End",
                  "Evade Edge");
            Adopt(k, "Chase", "Chase");
            k.MarkBegin("Backstep", "Evade Antic");
            k.MarkBegin("Chase", "Chase");

            FsmState idle = k.Fsm.MustGetState("Idle");
            WaitRandom wait = idle.GetFirstActionOfType<WaitRandom>();
            if (wait != null)
            {
                // Inserted at index 0 so the wait range is written before WaitRandom picks its
                // time on the same entry.
                idle.InsertAction(0, new Do
                {
                    What = "",
                    Enter = () =>
                    {
                        float lo, hi;
                        // Phases below 2 use the two float entries; later phases use the idle2
                        // string. Min and Max make the order free, so "0.3, 0.2" still gives
                        // 0.2–0.3.
                        if (k.Phase < 2)        { lo = idleMin.Value; hi = idleMax.Value; }
                        else                    { (lo, hi) = Pair(idle2, 0.22f, 0.27f); }
                        wait.timeMin.Value = Mathf.Min(lo, hi);
                        wait.timeMax.Value = Mathf.Max(lo, hi);

                        // Each return to Idle resets the lunge chain count.
                        k.LungesInChain = 0;
                    },
                });
            }
            else
            {
                BonemasterPlugin.Log.LogWarning("stock: no WaitRandom in Idle; the hub idle keeps the stock wait");
            }

            ParticleSystem skidDust = k.Child("Pt LandDust")?.GetComponent<ParticleSystem>();
            ParticleSystem trail = k.Child("Pt DashDust")?.GetComponent<ParticleSystem>();
            // Matches both the plain evade states and every state ending in " Back", " Back Antic"
            // or " Back Skid", which BackstepLength treats as band variants.
            foreach (FsmState s in k.Fsm.Fsm.States)
            {
                if (s.Name == "Evade Antic" || s.Name.EndsWith(" Back Antic"))
                {
                    // Invincibility starts at the antic; Invincible does nothing unless
                    // BackstepInvincible is on.
                    s.InsertAction(0, new Do { What = "", Enter = () => { Invincible(true); } });
                }
                if (s.Name == Hop || s.Name.EndsWith(" Back"))
                {
                    s.InsertAction(0, new Do
                    {
                        What = "",
                        Enter = () => { Invincible(true); },
                    });
                    // The hop's own emitters are turned off, and the skid plays its own dust
                    // instead.
                    foreach (PlayParticleEmitter emit in s.GetActionsOfType<PlayParticleEmitter>())
                    {
                        emit.Enabled = false;
                    }
                }
                if (s.Name == "Evade Skid" || s.Name.EndsWith(" Back Skid"))
                {
                    s.InsertAction(0, new Do
                    {
                        What = "",
                        Enter = () =>
                        {
                            Invincible(true);
                            Picks.Play("backstep-land", k.Self.transform.position, SkidVolume, "bone_hunter_land", k.PitchScale, k.Self);
                            if (skidDust != null)
                            {
                                skidDust.Play(true);
                                skidDust.Emit(SkidPuff);
                            }
                            if (trail != null) trail.Play(true);
                        },
                        Exit = () => { Invincible(false); if (trail != null) trail.Stop(true, ParticleSystemStopBehavior.StopEmitting); },
                    });
                }
            }
            // Covers moves cut short before the skid's Exit runs, which would otherwise leave him
            // invincible and his trail emitting.
            k.OnInterrupt(() =>
            {
                Invincible(false);
                if (trail != null) trail.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            });

            BackstepLength(k);

            FsmState end = k.Fsm.MustGetState("Evade End");
            // The stock random follow-ups are disabled, so the only way out of Evade End is REPICK
            // back to the decision state.
            foreach (FsmStateAction a in end.Actions.Where(a => a is SendRandomEventV2 or SendRandomEventV3 or SendRandomEventV4))
            {
                a.Enabled = false;
            }
            end.AddAction(new Do { What = "", Enter = () => { k.Fsm.SendEvent("REPICK"); } });
            end.AddTransition("REPICK", k.Decide.Name);

            // Added entry point for the backstep offer, which goes through a retreat check before
            // dashing.
            FsmState stand = k.New("Backstep", "Backstep Back Off");
            stand.AddAction(new Do { What = "", Enter = () =>
            {
                // Dashes straight to Evade Antic when retreating is off or Evades(k, 0) returns
                // true; otherwise it retreats and comes back to the decision state.
                if (!Brain.Retreating.On || Brain.Retreating.Evades(k, 0))
                {
                    k.Fsm.SendEvent("DASHES");
                    return;
                }
                k.RetreatThen = k.Decide.Name;
                k.Fsm.SendEvent("RETREAT");
            } });
            stand.AddTransition("DASHES", "Evade Antic");
            stand.AddTransition("RETREAT", Retreat.First);

            k.MarkBegin("Backstep", stand.Name);

            // Weight is zero after he has moved or when there isn't room for a full backstep: with
            // 6 units behind him, 6 − 0.5 = 5.5 is less than the default reach of 7.185, so the
            // backstep isn't offered.
            k.Menus.Add(new Offer("Backstep", "EVADE", stand.Name, Ranges.Close | Ranges.Above,
                _ => k.Moved || k.RoomBehind() - WallMargin < Reach() ? 0f : backstep.Value,
                forcedAfter: MoveForcedAfter));
            k.Menus.Add(new Offer("Chase", "CHASE", "Chase", Ranges.Far,
                _ => k.Moved ? 0f : chase.Value, forcedAfter: MoveForcedAfter));
            k.Owed.Forced = (evt, skipped) =>
            {
            };

            // Blades without a DamageHero are skipped. "Dash Stab Hit" keeps its own canClashTink
            // setting but still gets a cap.
            foreach (string name in Blades)
            {
                if (k.Child(name) is GameObject blade && blade.GetComponent<DamageHero>() is DamageHero hurt)
                {
                    if (name != "Dash Stab Hit") hurt.canClashTink = true;
                    ClashCap(k, blade);
                }
            }

            Collider2D body = k.Self.GetComponent<Collider2D>();
            // Resets the body collider, the listed attack hitboxes, the body damager and gravity,
            // so an interrupted attack leaves none of them in a mid-attack state.
            k.OnInterrupt(() =>
            {
                if (body != null) body.enabled = true;
                foreach (string name in new[]
                {
                    "TripleSlashHit 1", "TripleSlashHit 2", "TripleSlashHit 3", "Dash Stab Hit", "DashCollider", "DashSlashHit",
                    "SlashHit 3", "AirDash Stab Hit", "AirDiveStab Hit", "AirDiveSlash Hit 1", "AirDiveSlash Hit 2", "Body Damager AirDive",
                })
                {
                    GameObject part = k.Child(name);
                    if (part != null) part.SetActive(false);
                }
                GameObject damager = k.Child("Body Damager");
                if (damager != null) damager.SetActive(true);
                if (k.Body != null) k.Body.gravityScale = 2f;
            });

            void Invincible(bool on)
            {
                // This is a no-op when the option is off or there is no health component;
                // InvincibleFromDirection is zeroed only when turning invincibility on.
                if (!backstepSafe.Value || k.Health == null) return;
                k.Health.IsInvincible = on;
                if (on) k.Health.InvincibleFromDirection = 0;
            }

            // Zero or less means the stock length, the same rule BackstepLength uses.
            float Reach() => backstepLength.Value > 0f ? backstepLength.Value : StockLength;
        }

        void BackstepLength(Kit k)
        {
            tk2dSpriteAnimationClip hop = k.Anim.GetClipByName(Hop);
            tk2dSpriteAnimationClip slideClip = k.Anim.GetClipByName(Slide);
            // Both clips are needed, because the hop clip sets the timing and the skid clip is
            // replayed at the slide's rate.
            if (hop is null || slideClip is null)
            {
                BonemasterPlugin.Log.LogWarning("stock: no hop or skid drawings; his backstep keeps its stock length");
                return;
            }

            // Falls back to a sixth of a second when the clip reports no fps. For example, with 6
            // frames at 12 fps and a 0.02 s tick, hopSeconds is 0.5 and skidSteps is round(2.4 ×
            // 0.5 / 0.02) = 60.
            float hopSeconds = hop.fps > 0f ? hop.frames.Length / hop.fps : 1f / 6f;
            float step = Time.fixedDeltaTime;
            int skidSteps = Mathf.Max(1, Mathf.RoundToInt(SkidTimes * hopSeconds / step));
            // The per-tick brake whose slide covers the rest of the length in skidSteps ticks.
            float target = (1f - AirShare) * hopSeconds / (AirShare * step);
            // The slide distance factor r(1 − r^N)/(1 − r) grows with r, so 40 bisection steps
            // over [0.5, 0.999] find the brake. A target beyond what 0.999 gives settles near
            // 0.999.
            float lo = 0.5f, hi = 0.999f;
            for (int i = 0; i < 40; i++)
            {
                float mid = 0.5f * (lo + hi);
                if (mid * (1f - Mathf.Pow(mid, skidSteps)) / (1f - mid) < target) lo = mid;
                else hi = mid;
            }
            float skidBrake = 0.5f * (lo + hi);

            ParticleSystem trail = k.Child("Pt DashDust")?.GetComponent<ParticleSystem>();
            // State shared across the antic, hop and skid closures of every matched state. trialAt
            // lasts for the whole fight, so trial entries rotate.
            int trialAt = 0, dashesLeft = 0;
            float length = 0f, cut = 0f, speed = 0f, away = 0f;
            CultureInfo inv = CultureInfo.InvariantCulture;

            // Read once here at build time, while Pick reads the same entries again at each antic.
            k.BandDash = bandLength.Value > 0f ? bandLength.Value : StockLength;
            k.BandDashes = bandChain.Value;
            k.EvadeLength = backstepLength.Value > 0f ? backstepLength.Value : StockLength;

            foreach (FsmState s in k.Fsm.Fsm.States)
            {
                bool menu = s.Name == "Evade Antic";
                if (menu || s.Name.EndsWith(" Back Antic"))
                {
                    s.AddAction(new Do
                    {
                        What = "",
                        Enter = () =>
                        {
                            k.Say(k.Lines?.Quick, 1f);
                            var pick = Pick(menu);
                            length = pick.Length;
                            cut = pick.Cut;
                            // Hops counts the first hop, so 3 hops leave 2 chained hops. A length
                            // of zero keeps the stock backstep with no chaining.
                            dashesLeft = length > 0f ? pick.Hops - 1 : 0;
                            // Trial backsteps from the menu teleport him a fixed distance off the
                            // left wall, so every trial starts from the same spot.
                            if (menu && Trialling() && k.Arena is Arena arena)
                            {
                                Vector3 at = k.Self.transform.position;
                                k.Self.transform.position = new Vector3(arena.InnerLeft + TrialFromWall, at.y, at.z);
                                if (k.Body != null) k.Body.position = new Vector2(arena.InnerLeft + TrialFromWall, at.y);
                            }
                            // Room behind him, since a backstep moves against his facing. With 3
                            // units of room and a length of 7.185, the length becomes max(1.5, 3)
                            // = 3 and chaining is cancelled. With 1 unit it becomes 1.5.
                            float room = k.RoomTo(k.FacingRight ? -1f : 1f) - WallMargin;
                            if (length > 0f && room < length)
                            {
                                length = Mathf.Max(DashLeast, room);
                                dashesLeft = 0;
                            }
                        },
                    });
                }
                else if (s.Name == Hop || s.Name.EndsWith(" Back"))
                {
                    SetVelocityByScale push = s.GetFirstActionOfType<SetVelocityByScale>();
                    Wait wait = s.GetFirstActionOfType<Wait>();
                    if (push != null && wait != null)
                    {
                        // The stock wait is captured at build time so that a zero-length backstep
                        // can restore it.
                        float stockWait = wait.time.Value;
                        s.InsertAction(0, new Do
                        {
                            What = "",
                            Enter = () =>
                            {
                                // A custom length replaces the stock velocity action and times the
                                // hop to the clip; with zero length the stock hop runs unchanged.
                                push.Enabled = length <= 0f;
                                wait.time.Value = length > 0f ? hopSeconds : stockWait;
                                away = k.FacingRight ? -1f : 1f;
                                // Constant hop speed, so the hop covers AirShare × length. For
                                // example, with length 7.185 it covers about 4.5 units.
                                speed = AirShare * length / hopSeconds;
                                if (trail != null && trail.isEmitting) trail.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                            },
                            FixedUpdate = () =>
                            {
                                // Horizontal velocity is rewritten every physics tick so that
                                // nothing else slows the hop; vertical velocity is kept.
                                if (length > 0f && k.Body != null)
                                    k.Body.linearVelocity = new Vector2(away * speed, k.Body.linearVelocity.y);
                            },
                        });
                    }
                }
                else if (s.Name == "Evade Skid" || s.Name.EndsWith(" Back Skid"))
                {
                    Tk2dPlayAnimationWithEvents crouch = s.GetFirstActionOfType<Tk2dPlayAnimationWithEvents>();
                    DecelerateXY brake = s.GetFirstActionOfType<DecelerateXY>();
                    if (crouch != null && brake != null)
                    {
                        // Removing the " Skid" suffix gives the matching hop state, for example
                        // "Evade Skid" → "Evade", so CHAIN replays the hop.
                        s.AddTransition(Chain, s.Name.Substring(0, s.Name.Length - " Skid".Length));
                        bool band = s.Name != "Evade Skid";
                        bool sliding = false;
                        int slid = 0;
                        s.InsertAction(0, new Do
                        {
                            What = "",
                            Enter = () =>
                            {
                                sliding = length > 0f;
                                slid = 0;
                                // The stock crouch animation and deceleration are turned off while
                                // the custom slide runs and turned back on when the length is
                                // zero.
                                crouch.Enabled = brake.Enabled = !sliding;
                                // The playback rate is set so the skid clip's frames span exactly
                                // skidSteps ticks.
                                if (sliding) k.Anim.Play(slideClip, 0f, slideClip.frames.Length / (skidSteps * step));
                            },
                            FixedUpdate = () =>
                            {
                                if (!sliding || k.Body == null) return;
                                // A chain fires once cut of the slide has passed. With cut 0.25
                                // and 60 steps, that is after 15 ticks.
                                if (dashesLeft > 0 && slid >= Mathf.CeilToInt(cut * skidSteps))
                                {
                                    float room = k.RoomTo(away) - WallMargin;
                                    // Band chains stop once the horizontal gap reaches BandFrom. A
                                    // menu chain needs room for a full length, while a band chain
                                    // needs only DashLeast.
                                    if (band && Mathf.Abs(k.DX) >= k.BandFrom)
                                    {
                                        dashesLeft = 0;
                                    }
                                    else if (room < (band ? DashLeast : length))
                                    {
                                        dashesLeft = 0;
                                    }
                                    else
                                    {
                                        // If room is short, the next hop shrinks to fit and is
                                        // forced to be the last one, since dashesLeft becomes 1
                                        // and is then decremented to 0.
                                        if (room < length)
                                        {
                                            length = room;
                                            dashesLeft = 1;
                                        }
                                        dashesLeft--;
                                        sliding = false;
                                        k.Fsm.SendEvent(Chain);
                                        return;
                                    }
                                }
                                // Braking runs skidSteps times and the slide ends on the next
                                // tick, which matches the sum the brake was solved for.
                                if (++slid > skidSteps)
                                {
                                    sliding = false;
                                    k.Body.linearVelocity = new Vector2(0f, k.Body.linearVelocity.y);
                                    k.Fsm.SendEvent("FINISHED");
                                    return;
                                }
                                speed *= skidBrake;
                                k.Body.linearVelocity = new Vector2(away * speed, k.Body.linearVelocity.y);
                            },
                        });
                    }
                }
            }

            (float Length, int Hops, float Cut)? Parse(string entry)
            {
                Match match = Regex.Match(entry.Trim(), @"^([\d.]+)(?:\s*x\s*(\d+)(?:\s*@\s*([\d.]+))?)?$");
                if (!match.Success || !float.TryParse(match.Groups[1].Value, NumberStyles.Float, inv, out float len)) return null;
                int hops = match.Groups[2].Success ? int.Parse(match.Groups[2].Value, inv) : 1;
                float at = match.Groups[3].Success && float.TryParse(match.Groups[3].Value, NumberStyles.Float, inv, out float given)
                    ? given
                    : chainCut.Value;
                // Length is floored at 0, hops at 1, and the cut is clamped to 0.05–0.95.
                return (Mathf.Max(0f, len), Mathf.Max(1, hops), Mathf.Clamp(at, 0.05f, 0.95f));
            }

            (float Length, int Hops, float Cut) Pick(bool forMenu)
            {
                // In single-retreat mode, every backstep is a single hop unless it is a menu
                // backstep during a trial.
                if (Brain.Retreating.Single && (!forMenu || !Trialling()))
                    return (backstepLength.Value, 1, chainCut.Value);
                // Band backsteps (the " Back" states) always use the band length and chain.
                if (!forMenu)
                    return (bandLength.Value, bandChain.Value, chainCut.Value);
                var trials = new List<(float Length, int Hops, float Cut)>();
                foreach (string entry in (backstepTrial.Value ?? "").Split(','))
                {
                    var parsed = Parse(entry);
                    if (parsed.HasValue) trials.Add(parsed.Value);
                }
                // Valid trial entries are used in turn; "4, 6x2" alternates between them.
                if (trials.Count != 0)
                    return trials[trialAt++ % trials.Count];
                return (backstepLength.Value, chain.Value, chainCut.Value);
            }

            // Blank or whitespace-only text counts as no trial.
            bool Trialling() => (backstepTrial.Value ?? "").Trim().Length > 0;
        }

        static void ClashCap(Kit k, GameObject blade)
        {
            // The cap is built inactive and switched on only after its collider and DamageHero are
            // fully set up.
            GameObject cap = new GameObject("Clash Cap") { layer = 22 };
            cap.SetActive(false);
            cap.transform.SetParent(blade.transform, false);
            // Placed in world space from the boss's local offset, so it sits at the same spot on
            // the body whichever blade owns it.
            cap.transform.position = k.Self.transform.TransformPoint(CapMiddle);
            cap.transform.rotation = k.Self.transform.rotation;
            BoxCollider2D box = cap.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            Vector3 self = k.Self.transform.lossyScale;
            Vector3 scale = blade.transform.lossyScale;
            // Divides by the blade's world scale so the box ends up as CapSize times the boss's
            // scale. The 0.0001 floor keeps a zero scale from dividing by zero.
            box.size = new Vector2(
                CapSize.x * Mathf.Abs(self.x / Mathf.Max(0.0001f, Mathf.Abs(scale.x))),
                CapSize.y * Mathf.Abs(self.y / Mathf.Max(0.0001f, Mathf.Abs(scale.y))));
            DamageHero hurt = cap.AddComponent<DamageHero>();
            // It deals no damage, so the cap only clashes with the player's attacks.
            hurt.damageDealt = 0;
            hurt.canClashTink = true;
            hurt.noTerrainThunk = true;
            hurt.noTerrainRecoil = true;
            // Every clash event and OnDamagedHero is given an empty UnityEvent where none was set,
            // so all of them exist once the cap is live.
            hurt.ClashEvents ??= new DamageHero.ClashEventsWrapper();
            hurt.ClashEvents.OnClashUp ??= new UnityEvent();
            hurt.ClashEvents.OnClashDown ??= new UnityEvent();
            hurt.ClashEvents.OnClashLeft ??= new UnityEvent();
            hurt.ClashEvents.OnClashRight ??= new UnityEvent();
            hurt.OnDamagedHero ??= new UnityEvent();
            cap.SetActive(true);
        }

        static (float, float) Pair(ConfigEntry<string> entry, float lo, float hi)
        {
            string[] parts = (entry.Value ?? "").Split(',');
            CultureInfo inv = CultureInfo.InvariantCulture;
            // Falls back to the given defaults when there are fewer than two parts or either part
            // fails to parse; parts after the second are ignored. Parsing uses the invariant
            // culture, so "0.22" reads the same in every locale.
            if (parts.Length >= 2
                && float.TryParse(parts[0].Trim(), NumberStyles.Float, inv, out float a)
                && float.TryParse(parts[1].Trim(), NumberStyles.Float, inv, out float b))
            {
                return (a, b);
            }
            return (lo, hi);
        }

        public static void Adopt(Kit k, string move, params string[] states)
        {
            foreach (string state in states)
            {
                // States are adopted only if they exist.
                if (k.Fsm.Fsm.GetState(state) != null)
                {
                    k.Adopt(move, state);
                }
                else
                {
                    BonemasterPlugin.Log.LogWarning("stock: no stock state \"" + state + "\" for " + move);
                }
            }
        }
    }
}
