/*
 * Practice tools for a boss, bound as a config section and then built onto a Rig. Bind creates the
 * settings, limiting SpamMove to Off and the given move names. Hook inserts an entry action into
 * chosen states of the boss's machine that sends the picked move's event, adding a transition
 * where a state lacks one. Build attaches a Driver that, every frame, plays the configured recipe,
 * holds the locked phase and health values, and composes the status line that OnGUI draws. Forced
 * is counted by the hooked actions and shown by the driver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using BossKit.Core;
using Silksong.FsmUtil;
using UnityEngine;

namespace BossKit.Fight;

/// <summary>
/// For a boss author: practice settings in a config section. A boss's moves are given
/// as (name, event) pairs. SpamMove repeats one named move from the boss's decision
/// states, LockPhase holds a phase and clamps the boss's health to its band,
/// LockYourHealth and LockHisHealth keep either side's health up, and a status line
/// shows what is active.
/// </summary>
internal sealed class Practice(string section, params (string name, string move)[] moves) : Part
{
    /// <summary>
    /// Off means nothing is forced for both SpamMove and ForceRoute, and it is the first entry
    /// NextMove cycles through.
    /// </summary>
    public const string Off = "Off";

    private readonly (string name, string move)[] moves = moves ?? [];
    private readonly string section = section;

    public override string Name => "Practice";

    /// <summary>
    /// Same as the main constructor, using the section "0. Practice".
    /// </summary>
    public Practice(params (string name, string move)[] moves)
        : this("0. Practice", moves)
    {
    }

    /// <summary>Whether the move's event may be sent right now; a pick it refuses does
    /// nothing.</summary>
    public Func<string, bool> CanNow = _ => true;

    private ConfigEntry<string> spam = null!;
    private ConfigEntry<int> lockPhase = null!;
    private ConfigEntry<bool> lockHornet = null!;
    private ConfigEntry<bool> lockBoss = null!;
    private ConfigEntry<bool> status = null!;
    private ConfigEntry<KeyboardShortcut> nextMove = null!;
    private ConfigEntry<KeyboardShortcut> nextPhase = null!;
    private ConfigEntry<KeyboardShortcut> locks = null!;
    /// <summary>The recipe played on the boss every RecipeEvery seconds (empty: none).</summary>
    private ConfigEntry<string> playRecipe = null!;
    /// <summary>The fight's phase gates (null: 3 phases).</summary>
    public PhaseGates? Gates;
    /// <summary>The SpamMove setting (Off while unbound).</summary>
    public string Spamming => spam?.Value ?? Off;
    /// <summary>The locked phase (0: none).</summary>
    public int PhaseLock => lockPhase?.Value ?? 0;
    /// <summary>How many moves the practice has sent.</summary>
    public int Forced { get; private set; }
    /// <summary>
    /// The frame of the last sent event; -1 matches no frame, so the first send is never blocked.
    /// </summary>
    private int sentFrame = -1;
    /// <summary>The hooked states that have sent a move.</summary>
    private readonly HashSet<string> notedIn = [];
    private ConfigEntry<float> recipeEvery = null!;
    private ConfigEntry<string> forceRoute = null!;
    /// <summary>The forced route if it is among the outcomes, or null (automatic).</summary>
    public string? RouteOutcome(IReadOnlyCollection<string> outcomes)
    {
        var f = forceRoute?.Value;
        // Empty or Off means the route is chosen automatically, and so does a forced route that is
        // not among the given outcomes.
        if (string.IsNullOrEmpty(f) || f == Off) return null;
        foreach (var o in outcomes) if (o == f) return o;
        return null; // the boss's judge does not reach it in this fight
    }
    public override void Bind(ConfigFile config)
    {
        // Off is placed first so the config's list of allowed values always includes the unforced
        // choice.
        var names = new[] { Off }.Concat(moves.Select(m => m.name)).ToArray();
        // Without Gates the phase lock allows 0..3, where 0 means unlocked.
        var gateCount = Gates?.Count ?? 3;
        spam = config.Bind(section, "SpamMove", Off,
            new ConfigDescription("", new AcceptableValueList<string>(names)));
        lockPhase = config.Bind(section, "LockPhase", 0,
            new ConfigDescription("", new AcceptableValueRange<int>(0, gateCount)));
        lockHornet = config.Bind(section, "LockYourHealth", false, "");
        lockBoss = config.Bind(section, "LockHisHealth", false, "");
        status = config.Bind(section, "ShowStatus", true, "");
        nextMove = config.Bind(section, "NextMoveKey", new KeyboardShortcut(KeyCode.F7), "");
        nextPhase = config.Bind(section, "NextPhaseKey", new KeyboardShortcut(KeyCode.F8), "");
        locks = config.Bind(section, "HealthLocksKey", new KeyboardShortcut(KeyCode.F9), "");
        playRecipe = config.Bind(section, "PlayRecipe", "", "");
        recipeEvery = config.Bind(section, "RecipeEvery", 3f, "");
        forceRoute = config.Bind(section, "ForceRoute", Off, "");
    }

    public override void Build(Rig r)
    {
        // The Driver lives on the boss's own object and keeps references to the rig and to this
        // tool.
        var d = r.Self.AddComponent<Driver>(); d.Rig = r; d.Tool = this;
    }

    /// <summary>Hooks the given states, or else the boss's decision state and every state
    /// with a live stock picker, so that on entry they send the spammed move's event.
    /// Returns the states hooked.</summary>
    public List<string> Hook(Rig r, params string[] states)
    {
        var list = new List<string>();
        if (states != null && states.Length > 0) list.AddRange(states);
        else
        {
            // With no states given, the decision state is hooked unless it is also the move-end
            // state, and so is each state with a live stock picker, each only once.
            if (r.Decide != null && r.Decide != r.MoveEnd) list.Add(r.Decide.Name);
            foreach (var s in r.Fsm.Fsm.States)
                if (!list.Contains(s.Name) && StockPicker.AnyLive(s)) list.Add(s.Name);
        }
        // each move's target state: Rig.Entry's state for the event, else the state its
        // transitions lead to most often; global events need none
        var targetOf = new Dictionary<string, string>();
        // Global transitions fire from any state, so their events need neither a target state nor
        // an added transition.
        var global = new HashSet<string>((r.Fsm.Fsm.GlobalTransitions ?? []).Select(t => t.EventName)
            .Where(e => e != null)!);
        foreach (var m in moves)
        {
            // Moves that share an event are resolved only once.
            if (targetOf.ContainsKey(m.move) || global.Contains(m.move)) continue;
            if (r.Entry.TryGetValue(m.move, out var en) && r.Fsm.Fsm.GetState(en) != null)
                { targetOf[m.move] = en; continue; }
            var into = new Dictionary<string, int>();
            foreach (var s in r.Fsm.Fsm.States)
                foreach (var t in s.Transitions)
                    if (t.EventName == m.move && !string.IsNullOrEmpty(t.ToState))
                        into[t.ToState] = into.TryGetValue(t.ToState, out var c) ? c + 1 : 1;
            // The most frequent destination wins. If event X leads to Attack from two states and
            // to Dodge from one, Attack becomes its target.
            if (into.Count > 0) targetOf[m.move] = into.OrderByDescending(kv => kv.Value).First().Key;
            else Kit.Log.LogWarning($"{r.Self.name}: practice: {m.name}'s event {m.move} leads nowhere in its machine; give Rig.Entry[\"{m.move}\"] the move's first state");
        }
        var hooked = new List<string>();
        foreach (var hook in list)
        {
            var state = r.Fsm.Fsm.GetState(hook);
            if (state == null) { Kit.Log.LogWarning($"{r.Self.name}: practice: no state \"{hook}\" to hook"); continue; }
            var ways = new Dictionary<string, string>(); // event → target state from this state
            foreach (var (mv, evt) in moves)
            {
                // For this state the order is: its own transition for the event, then a global
                // one, then an added transition to the computed target. A move whose target is
                // this very state gets no way here.
                var own = Array.Find(state.Transitions, t => t.EventName == evt);
                if (own != null) ways[evt] = own.ToState;
                else if (global.Contains(evt)) ways[evt] = Array.Find(r.Fsm.Fsm.GlobalTransitions, t => t.EventName == evt).ToState;
                else if (targetOf.TryGetValue(evt, out var target) && target != hook)
                { state.AddTransition(evt, target); ways[evt] = target; }
            }
            // Inserted at index 0 so it runs before the state's other actions.
            state.InsertAction(0, new Do
            {
                // on entry: send the picked move's event, at most once a frame
                What = "",
                Enter = () =>
                {
                    // A null pick, no way from this state, a way back into this state, or a second
                    // send in the same frame all leave the state to run unchanged. The frame check
                    // stops a chain of hooked states entered in one frame from each forcing a
                    // move.
                    if (Pick() is not { } evt || !ways.TryGetValue(evt, out var to)
                        || to == hook || Time.frameCount == sentFrame) return;
                    // Forced feeds the status line's pick count; notedIn records which states have
                    // sent a move.
                    sentFrame = Time.frameCount; Forced++; notedIn.Add(hook);
                    r.Fsm.SendEvent(evt);
                }
            });
            hooked.Add(hook);
        }
        return hooked;
    }
    /// <summary>The spammed move's event, or null when SpamMove is off or the move may
    /// not be sent now.</summary>
    public string? Pick()
    {
        if (spam == null || spam.Value == Off) return null;
        // Matches on name, and the first move with that name decides. A name not in the list gives
        // null.
        foreach (var m in moves)
            if (m.name == spam.Value) return CanNow(m.move) ? m.move : null;
        return null;
    }

    private void NextMove()
    {
        var names = new List<string> { Off };
        names.AddRange(moves.Select(m => m.name));
        var i = names.IndexOf(spam.Value);
        // With moves A and B, the setting cycles Off, A, B, Off. A value not in the list has index
        // -1, so it goes to Off.
        spam.Value = names[(i + 1) % names.Count];
    }

    private sealed class Driver : MonoBehaviour
    {
        public Rig Rig = null!;
        public Practice Tool = null!;
        private int maxHp;
        private int heldHp = -1;
        private string line = "";
        private float recipeT;
        private GUIStyle? style;

        private void Start()
        {
            // The boss's health at Start, at least 1, is taken as full health for the phase bands.
            maxHp = Mathf.Max(1, Rig.Health != null ? Rig.Health.hp : 1);
        }

        // The in game hotkeys (F7/8/9 unless rebound in the settings), in every build.
        private static void Keys(Practice t)
        {
            var n = t.Gates?.Count ?? 3;
            if (t.nextMove.Value.IsDown()) t.NextMove();
            // With 3 phases the lock cycles 0, 1, 2, 3, 0.
            if (t.nextPhase.Value.IsDown()) t.lockPhase.Value = (t.lockPhase.Value + 1) % (n + 1);
            if (t.locks.Value.IsDown())
            {
                // If either lock is off, both turn on; only when both are already on do both turn
                // off.
                var on = !t.lockHornet.Value || !t.lockBoss.Value;
                t.lockHornet.Value = t.lockBoss.Value = on;
            }
        }

        private void Update()
        {
            var t = Tool;
            Keys(t);
            // the configured recipe, played on the boss every RecipeEvery seconds while it lives
            if (!string.IsNullOrEmpty(t.playRecipe.Value) && Rig.Health != null && Rig.Health.hp > 0)
            {
                recipeT += Time.deltaTime;
                // The timer resets to zero instead of subtracting the interval, and it does not
                // count while the recipe is empty or the boss is dead.
                if (recipeT >= t.recipeEvery.Value) { recipeT = 0; Recipe.Play(t.playRecipe.Value, Rig.Self.transform, Rig.FacingRight); }
            }
            var h = Rig.Health;
            if (h != null && h.hp > 0)
            {
                if (t.lockPhase.Value > 0)
                {
                    // hold the phase and keep the health within its band
                    _ = Rig.Phase;
                    // Written every frame, so any phase change the fight makes is undone on the
                    // next frame.
                    Rig.Phase = t.lockPhase.Value;
                    // With gates 0.66 and 0.33 and maxHp 300, locking phase 2 keeps hp between 100
                    // and 198.
                    if (t.Gates != null) { var (bmin, bmax) = t.Gates.Band(t.lockPhase.Value, maxHp); h.hp = Mathf.Clamp(h.hp, bmin, bmax); }
                }
                if (t.lockBoss.Value)
                {
                    // the boss holds its health, at least 100
                    if (heldHp < 0) heldHp = Mathf.Max(100, h.hp);
                    // The held value is captured on the first locked frame and cleared when the
                    // lock is released. If the lock turns on at 40 hp, the boss is raised to 100
                    // and held there.
                    if (h.hp < heldHp) h.hp = heldHp;
                }
                else heldHp = -1;
            }
            // Refills the hero whenever their health is below the current maximum.
            if (t.lockHornet.Value && HeroController.instance != null && PlayerData.HasInstance
                && PlayerData.instance.health < PlayerData.instance.CurrentMaxHealth)
                HeroController.instance.RefillHealthToMax();
            var bits = new List<string>();
            if (t.spam.Value != Off) bits.Add($"spam {t.spam.Value} ({t.Forced} picks)");
            if (t.lockPhase.Value > 0) bits.Add($"phase {t.lockPhase.Value} locked");
            if (t.lockHornet.Value) bits.Add("your health locked");
            if (t.lockBoss.Value) bits.Add("its health locked");
            // When nothing is active the line is empty, and OnGUI then draws nothing.
            line = bits.Count > 0 ? "PRACTICE: " + string.Join(" · ", bits) + "    (F7 move, F8 phase, F9 health locks; F1 menu)" : "";
        }

        private void OnGUI()
        {
            if (!Tool.status.Value || line.Length == 0) return;
            // The style is built once, on the first draw, since GUI.skin is only usable inside
            // OnGUI. The font scales with screen height: 1080 gives 21, never below 14.
            style ??= new GUIStyle(GUI.skin.label)
            {
                fontSize = Mathf.Max(14, Screen.height / 50),
                normal = { textColor = new Color(.95f, .88f, .7f) }
            };
            GUI.Label(new Rect(Screen.width * .25f, 8f, Screen.width * .7f, 40f), line, style);
        }
    }
}
