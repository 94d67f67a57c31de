// Guard: the arms come up when a hit lands on him, and a hit spent on the arms is a
// hit that did not reach the body.
using BepInEx.Configuration;
using BossKit.Core;
using BossKit.Fight;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Silksong.FsmUtil;
namespace Bonemaster.Boss.Moves;

/// <summary>
/// Inserts Do actions into existing FSM states instead of adding a guard state. The locals captured
/// in Build (from, quick, hitAt) record which guarded state was entered last and whether the next
/// wind-up entry is a quick replay.
/// </summary>
internal sealed class Block : Part<Kit>
{
    private const string Section = "Move: Block";
    public const float QuickBy = 0.167f;

    private const string After = "After Block";

    private const string Choose = "Check Range";
    private ConfigEntry<bool>? on, chase, everyOther;
    private ConfigEntry<float>? blockFor, slashGuard, lungeGuard;
    public override string Name => "Block";

    public override void Bind(ConfigFile config)
    {
        on = config.Bind(Section, "Enabled", true, "");
        blockFor = config.Bind(Section, "BlockSeconds", 0.286f,
            new ConfigDescription("", new AcceptableValueRange<float>(0.15f, 0.6f)));
        // Which hits get the guard:
        // slashes and the lunges.
        slashGuard = config.Bind(Section, "SlashGuardSeconds", 0.1f,
            new ConfigDescription("", new AcceptableValueRange<float>(0f, 0.5f)));
        lungeGuard = config.Bind(Section, "LungeGuardSeconds", 0.2f,
            new ConfigDescription("", new AcceptableValueRange<float>(0f, 0.5f)));
        chase = config.Bind(Section, "GuardChase", true, "");
        // Of the idles between his turns, every other one is the guard.
        everyOther = config.Bind(Section, "GuardEveryOtherIdle", true, "");
    }

    public override void Build(Kit k)
    {
        // Adoption and the Neutral entry happen before the Enabled check, so they stay in place
        // even when the guard is switched off.
        Stock.Adopt(k, Name, "Block", "Block Hit", "Block End");
        k.Neutral.Add(Name);
        if (!on.Value) return;
        var hit = k.Fsm.Fsm.GetState("Block Hit");
        if (hit == null) { BonemasterPlugin.Log.LogWarning("block: no Block Hit state; he does not guard"); return; }
        // from holds the last guarded state entered. quick is set by the resume step to the
        // wind-up that should replay, and that state's next Enter consumes it.
        string from = "", quick = null;
        float hitAt = 0f;
        // Does nothing when Health is null. Raising the guard also resets InvincibleFromDirection
        // to 0; lowering it leaves that value alone.
        void Invincible(bool up)
        {
            if (k.Health == null) return;
            k.Health.IsInvincible = up;
            if (up) k.Health.InvincibleFromDirection = 0;
        }

        // from = the attack he came out of.
        void Guard(string state, float? seconds, string wantQuick, System.Func<bool> when = null)
        {
            var own = FsmUtil.MustGetState(k.Fsm, state);
            var play = FsmUtil.GetFirstActionOfType<Tk2dPlayAnimationWithEvents>(own);
            var yelp = FsmUtil.GetFirstActionOfType<AudioPlayRandomVoiceFromTable>(own);
            // The state's own clip is read once at build time, so a normal entry can restore it
            // after a quick entry swapped it out.
            string ownClip = play?.clipName.Value;
            bool up = false;
            float since = 0f;
            FsmUtil.InsertAction(own, 0, new Do
            {
                What = "",
                Enter = () =>
                {
                    // Every guarded entry clears quick, so a replay request lasts for one entry
                    // only and counts only if it names this state.
                    bool quicked = wantQuick != null && quick == state;
                    quick = null;
                    k.Replaying = quicked;
                    if (play != null && ownClip != null)
                        play.clipName = quicked ? wantQuick : ownClip;
                    if (yelp != null) yelp.Enabled = !quicked;
                    from = state;
                    since = 0f;
                    // A quick entry never guards and never calls the predicate. Otherwise the
                    // guard goes up when there is no predicate or the predicate returns true.
                    up = !quicked && (when == null || when());
                    Invincible(up);
                },
                Update = () =>
                {
                    since += UnityEngine.Time.deltaTime;
                    // With no seconds (Idle, Chase) the guard lasts until exit. With 0.1 it drops
                    // once the summed deltaTime reaches 0.1, and with 0 it drops on the first
                    // Update.
                    if (up && seconds is float s && since >= s) { up = false; Invincible(false); }
                },
                Exit = () => { if (up) Invincible(false); up = false; k.Replaying = false; },
            });
            FsmUtil.AddTransition(own, "BLOCKED HIT", hit.Name);
        }

        // The stance goes up on only some of his idles: exactly every other one, so never two
        // guarded ones back to back.
        bool guardThisIdle = false;
        // With GuardEveryOtherIdle on, the flag starts false and flips on each Idle entry: guard,
        // no guard, guard. With it off, every Idle guards.
        Guard("Idle", null, null, () => { guardThisIdle = !everyOther.Value || !guardThisIdle; return guardThisIdle; });
        if (chase.Value) Guard("Chase", null, null);
        Guard(TripleSlash.FirstState, slashGuard.Value,
            k.QuickWindUps.TryGetValue(TripleSlash.FirstState, out string slashQuick) ? slashQuick : null);
        Guard(Lunge.FirstState, lungeGuard.Value,
            k.QuickWindUps.TryGetValue(Lunge.FirstState, out string lungeQuick) ? lungeQuick : null);
        // Block Hit's movement actions are switched off and its x velocity is zeroed on entry, so
        // he holds his ground while blocking.
        foreach (var a in hit.Actions)
            if (a is DecelerateXY or SetVelocityByScale) a.Enabled = false;
        // With the animation's complete event removed, Block Hit leaves only through the timer in
        // its Update, once Time.time has moved BlockSeconds past entry. At 0.286 that is 0.286 s
        // whatever the clip length.
        foreach (var p in FsmUtil.GetActionsOfType<Tk2dPlayAnimationWithEvents>(hit))
            p.animationCompleteEvent = null;
        FsmUtil.InsertAction(hit, 0, new Do { What = "", Enter = () =>
        {
            hitAt = UnityEngine.Time.time;
            k.Began(Name);
            k.FaceHero();
            Invincible(true);
            if (k.Body != null) k.Body.linearVelocity = new UnityEngine.Vector2(0, k.Body.linearVelocity.y);
        },

        Update = () => { if (UnityEngine.Time.time - hitAt >= blockFor.Value) k.Fsm.SendEvent("FINISHED"); },
        Exit = () => Invincible(false),
        });
        FsmUtil.ChangeTransition(hit, "FINISHED", After);
        var resume = k.New(Name, After);

        // Coming out of his raised arms he may go straight back into the attack he was winding up
        // or hand the turn back through the range check.
        var replays = new System.Collections.Generic.List<string>();
        foreach (string move in new[] { TripleSlash.FirstState, Lunge.FirstState })
            if (k.QuickWindUps.ContainsKey(move))
            { replays.Add(move); FsmUtil.AddTransition(resume, "QUICK " + move, move); }
        // Example: a hit lands during T Slash Antic, which has a quick clip, so from is T Slash
        // Antic. Resume sets quick and sends that move's QUICK event, and the wind-up then enters
        // quick, unguarded and silent. A hit from Idle or Chase goes to CHOOSE.
        FsmUtil.AddAction(resume, new Do { What = "", Enter = () =>
            {
                if (replays.Contains(from))
                { quick = from; k.Fsm.SendEvent("QUICK " + from); return; }
                k.Fsm.SendEvent("CHOOSE");
            } });
        FsmUtil.AddTransition(resume, "CHOOSE", Choose);
        // A dropped chain: arms down, flags clear.
        k.OnInterrupt(() => { quick = null; k.Replaying = false; Invincible(false); });
    }
}
