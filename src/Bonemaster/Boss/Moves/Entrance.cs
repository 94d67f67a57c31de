// The skeleton waits in his guard state until the gates close, the battle
// starts or he is hit, then stirs (Startle), screams while the camera
// rumbles, and settles into Idle.
using BepInEx.Configuration;
using BossKit.Core;
using BossKit.Fight;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Silksong.FsmUtil;
using UnityEngine;

namespace Bonemaster.Boss.Moves;

internal sealed class Entrance : Part<Kit>
{
    public const string Guard = "Bone Guard";
    const string Scream = "Start Scream";
    const string ScreamRest = "Start Scream Rest";
    const float ScreamSeconds = 0.75f;
    const string Rumble = "SmallRumble";

    public override string Name => "Entrance";

    public override void Build(Kit k)
    {
        // SetFlag writes a named bool on the boss's state machine when that variable exists. A missing
        // name only logs a warning and the build carries on, so each of the calls below is
        // independent of the others.
        void SetFlag(string name, bool value)
        {
            var b = k.Fsm.FsmVariables.FindFsmBool(name);
            if (b is not null) { b.Value = value; return; }
            BonemasterPlugin.Log.LogWarning(
                $"entrance: no flag \"{name}\" on {k.Self.name}'s machine");
        }

        // Of these flags only Battler is turned on. Each name that is absent from his machine
        // produces one warning.
        SetFlag("Camping", false);
        SetFlag("Ambusher", false);
        SetFlag("Battler", true);
        SetFlag("z Respawner", false);
        SetFlag("Chieftain Battle", false);

        // Startle plays the startle sign back to front, when the side idle exists.
        var sideStartle = Clips.Splice(k.Self, "Side Startle", 12, false,
                              new Clips.Segment { Clip = "Startle Sign", Reverse = true });
        // The side pose is used only when there is an animator, the "Camp Idle Side" clip exists
        // and the spliced reversed startle was built. The same flag later picks the guard pose, so
        // the side idle and the reversed startle are always used together.
        bool side = k.Anim != null && k.Anim.GetClipByName("Camp Idle Side") != null && sideStartle != null;
        if (side)
        {
            var wake = k.Fsm.Fsm.GetState("Startle");
            var play = wake?.GetFirstActionOfType<Tk2dPlayAnimationWithEvents>();
            // This points Startle's play action at the spliced clip. If the state or the action is
            // missing, Startle keeps its own clip.
            if (play is not null) play.clipName.Value = sideStartle.name;
        }

        var wait = k.New(Name, Guard);
        wait.AddAction(new Do
        {
            What = "",
            Enter = () =>
            {
                // On entering the guard state he faces the Knight and has his velocity zeroed so
                // he does not slide into it. His body damager is also switched on.
                k.FaceHero();
                k.Play(side ? "Camp Idle Side" : "Guard");
                if (k.Body != null) k.Body.linearVelocity = Vector2.zero;
                var damager = k.Child("Body Damager");
                if (damager != null) damager.SetActive(true);
            },
            Exit = () => k.Arena?.StartNow?.Invoke("the boss was hit first")
        });
        // This Exit runs on every exit from the guard state, whichever of these three events
        // caused it. The null-conditionals make it do nothing when there is no arena or no
        // StartNow callback.
        wait.AddTransition("GATES CLOSED", "Startle");
        wait.AddTransition("BATTLE START", "Startle");
        wait.AddTransition("TOOK DAMAGE", "Startle");
        // Init now finishes into the guard state instead of its earlier target, which puts the
        // guard between Init and Startle.
        k.Fsm.ChangeTransition("Init", "FINISHED", wait.Name);
        k.Adopt(Name, "Startle");
        k.Adopt(Name, "Init");

        var startle = k.Fsm.MustGetState("Startle");
        var vo = startle.GetFirstActionOfType<AudioPlayRandomVoiceFromTable>();
        // The random voice in Startle is switched off, so the scream state's call to k.Say
        // provides the only voice line.
        if (vo is not null) vo.Enabled = false;

        // The result of Stamp.Make decides whether the scream plays "Stamp Ready", whether the
        // rest plays "Stamp Off", and how long the rest lasts.
        bool raised = Stamp.Make(k);
        if (!raised) BonemasterPlugin.Log.LogWarning(
            "entrance: his crowd drawings are missing; the scream keeps his ready pose");
        // The profile may be null. Every use below checks for that before starting or stopping the
        // shake.
        var rumble = Shake.Profile(Rumble);
        var hold = k.New(Name, Scream);
        hold.AddAction(new Do
        {
            What = "",
            Enter = () =>
            {
                k.FaceHero();
                if (k.Body != null) k.Body.linearVelocity = Vector2.zero;
                if (raised) k.Play(Stamp.Ready);
                k.Say(k.Lines?.Large, 1f);
                // The shake starts on entry and stops on exit, so it lasts exactly as long as the
                // scream state.
                if (rumble != null) Shake.Do(rumble, k.Self);
            },
            Exit = () => { if (rumble != null) Shake.Stop(rumble); }
        });
        hold.AddAction(Steps.After(() => ScreamSeconds));
        var rest = k.New(Name, ScreamRest);
        rest.AddAction(new Do { What = "", Enter = () => { if (raised) k.Play(Stamp.Off); } });
        // Without the stamp drawings the wait is zero, so the rest hands straight on to Idle.
        rest.AddAction(Steps.After(() => raised ? Stamp.Tick : 0f));
        // The chain is now Startle, then the scream, then its rest, then Idle, each step taken on
        // FINISHED.
        k.Fsm.ChangeTransition("Startle", "FINISHED", hold.Name);
        hold.AddTransition("FINISHED", rest.Name);
        rest.AddTransition("FINISHED", "Idle");

        // The rumble may not be left running when the fight is interrupted.
        k.OnInterrupt(() => { if (rumble != null) Shake.Stop(rumble); });
    }
}
