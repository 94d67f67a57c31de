/*
 * Stages a boss in a registered room each time its scene loads, as long as the room is live and
 * either truly unbeaten or offering a rematch. The resident is set aside, an Arena object is built
 * next to it, and Spawn fills the arena. A per-staging Watch checks every frame for the challenge
 * machine reaching its done state or the player crossing the start line. Either one calls Begin,
 * which shuts the gates and locks the camera, then starts the music and the boss after StartPause.
 * A visit counter, raised at each staging, lets delayed waits on Runner drop out once the room has
 * been staged again. A Harmony prefix on scene transitions lends or returns progress facts so that
 * a beaten fight can be played again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BossKit.World;

/// A boss fight staged in one of the game's own rooms: the room's resident is set aside, an arena
/// is built in its place, and the room's gates close when the challenge begins.
internal sealed class ResidentRoom {
    /// <summary>
    /// Scene name this room answers to; it is compared with loaded scene names and with transition
    /// destinations.
    /// </summary>
    public readonly string Room;

    /// <summary>
    /// Set only after the patch and both hooks succeed, and cleared at teardown; while false,
    /// IsLive is false, so no room stages or lends.
    /// </summary>
    private static bool working;

    public ResidentRoom(string room) {
        Room = room;
    }
    /// <summary>
    /// Rooms go into one static list, and Loaded stages every entry whose Room matches, so two
    /// rooms registered for one scene both stage.
    /// </summary>
    public static void Add(ResidentRoom room) => rooms.Add(room);

    /// <summary>
    /// Must run before the scene loads that should be staged.
    /// </summary>
    public static void Init(Harmony harmony) {
        try {
            harmony.PatchAll(typeof(Patches));
            Kit.OnSceneLoaded(Loaded);
            Kit.OnTeardown("resident room", () => {
                rooms.Clear();
                working = false;
            });
            // Set last, so that an exception from either hookup above leaves every room inert.
            working = true;
        } catch (Exception e) { Kit.Log.LogError("resident room: the game's room code is not as expected, so every room keeps its resident: " + e.Message); }
    }

    private bool IsLive => working && Kit.Enabled() && Live();
    /// <summary>
    /// Beaten with no rematch keeps the resident; unbeaten, or beaten with Rematch true, stages the
    /// boss.
    /// </summary>
    private bool StagedNow => IsLive && PlayerData.instance != null && (!RealBeaten() || Rematch());

    // The game's own victory flag, read with every lent fact returned for the question and lent again after it.
    private bool RealBeaten() {
        // With nothing to lend, the flag is read directly.
        if (Lend.Length == 0) return Beaten();
        // Facts currently lent are handed back for the read, so Beaten sees the game's real
        // progress rather than the lent values.
        var returned = new List<string>();
        foreach (var fact in Lend) {
            if (Lent.IsLent(fact)) {
                returned.Add(fact);
                Lent.Return(fact);
            }
        }
        bool beaten = Beaten();
        // Re-lends exactly the facts that were lent before, leaving the rest as they were.
        foreach (var fact in returned) Lent.Lend(fact, false);
        return beaten;
    }

    private Arena? arena;                // the arena we built
    private Scene staged;                // the scene the arena was built in
    private GameObject? gates;           // the game's own gates, closed at the fight
    private GameObject? cameraLock;      // the game's own lock, on from the first meeting

    public bool KeepResident { get; set; }     // leave the resident active beside the boss

    public string? Challenge { get; set; }      // existing object: the challenge that begins the fight
    public string ChallengeFsm = "Challenge";   // the existing object's machine
    public string ReceiverVariable = "Receiver"; // the machine's variable that is pointed at the boss
    public string ChallengeDone = "Challenge Complete"; // the machine's state once the challenge is accepted
    private PlayMakerFSM? challengeFsm;           // found at the staging: the challenge's machine
    public string? Gates { get; set; }          // existing object: the game's gates, shut at the meeting
    public string CloseEvent = "BG CLOSE";       // what the gates are sent to shut
    public string OpenEvent = "BG OPEN";         // and to open
    public string? CameraLock { get; set; }     // existing object: the camera lock, active from the meeting
    public string? ResidentMusic { get; set; }  // a machine on the resident: its first state, where the boss does not bring its own

    /// <summary>
    /// Inner wall faces in world x; Stage sets the arena's outer Left and Right 0.7 beyond them,
    /// and Check compares InnerLeft against the terrain.
    /// </summary>
    public float InnerLeft { get; set; }
    public float InnerRight { get; set; }
    /// <summary>
    /// World y of the arena floor; the arena's GateY is taken 2 above it.
    /// </summary>
    public float Floor { get; set; }
    /// <summary>
    /// When null, EntryFromRight guesses the side from the entry gate.
    /// </summary>
    public Func<bool>? EntersFromRight { get; set; }
    /// <summary>
    /// When set, this replaces the resident's music, which is then neither read nor played.
    /// </summary>
    public Action? Music { get; set; }

    private bool begun;            // the fight has begun
    private bool won;              // the doors stay open behind her
    private int visit;             // each staging, so a slow wait that wakes later knows its scene is gone

    /// <summary>
    /// Each of these four is called at most once per staging (after spawning, at the gate close,
    /// after the pause, and in Won), and any exception it throws is logged.
    /// </summary>
    public Action<Arena>? Staged { get; set; }

    public Action<Arena>? Begun { get; set; }

    public Action<Arena>? Started { get; set; }

    public Action<Arena>? Ended { get; set; }

    /// <summary>
    /// Root-name-then-child path of the resident; when it is not found, staging is skipped and the
    /// room stays as the game built it.
    /// </summary>
    public string ResidentPath = "";
    /// <summary>
    /// The machine, on each direct-child boss, that receives GatesClosedEvent and then
    /// BattleStartEvent.
    /// </summary>
    public string BossFsm = "Control";
    public string GatesClosedEvent = "GATES CLOSED";
    public string BattleStartEvent = "BATTLE START";

    public string[] StandDown = Array.Empty<string>();                     // scene objects to deactivate when the boss is staged
    public float StartPause = 0.75f;                                        // held before the battle starts
    public float Roof { get; set; } = float.NaN;                            // the staged arena's inner roof
    /// <summary>
    /// Passed through Arena.Along to give the arena's PlaceX.
    /// </summary>
    public Func<float> PlaceAt = () => 0.7f;                                // the boss's standing x within the arena
    public bool SilenceOnDeath = true;                                      // stop the game's own fight music on the boss's death
    public string[] DefeatedEvents = Array.Empty<string>();                 // game events sent at the boss's death
    public Func<float> StartLine = () => float.NaN;                         // NaN: challenge only
    public Func<bool> Live = () => true;
    public Func<bool> Beaten = () => false;     // the game's own victory flag
    public Func<bool> Rematch = () => true;     // whether the fight is offered again
    public string[] Lend = Array.Empty<string>();      // beaten facts lent as live while the rematch is staged
    public string[] LendIn = Array.Empty<string>();    // other rooms that take the lend
    private readonly List<MusicStep> residentMusic = new(); // the resident's own music, read at each staging, unless the boss brings its own

    /// <summary>
    /// Must be set: the default throws, which Stage catches by destroying the arena and keeping the
    /// resident.
    /// </summary>
    public Action<Arena> Spawn = _ => throw new InvalidOperationException("ResidentRoom.Spawn is not set");

    /// <summary>
    /// Runs for every room before every scene transition. Facts are lent only when heading into
    /// this room or a LendIn room while a rematch is live and the fight is truly beaten; any other
    /// destination returns them, so lent facts never stay lent outside those rooms.
    /// </summary>
    private void Travelling(string destination) {
        if ((destination == Room || Array.IndexOf(LendIn, destination) >= 0)
            && IsLive && Lend.Length > 0 && Rematch() && RealBeaten()) {
            // The IsLent check keeps a fact from being lent twice.
            foreach (var fact in Lend) if (!Lent.IsLent(fact)) Lent.Lend(fact, false);
        } else {
            foreach (var fact in Lend) if (Lent.IsLent(fact)) Lent.Return(fact);
        }
    }

/// <summary>
/// Runs on every scene load; each room's exception is logged on its own, so one failing room does
/// not stop the others.
/// </summary>
private static void Loaded(Scene scene, LoadSceneMode mode) {
        foreach (var room in rooms) {
            if (room.Room != scene.name) continue;
            try {
                if (room.StagedNow) room.Stage(scene);
            } catch (Exception e) { Kit.Log.LogError($"resident room: staging {room.Room}: {e}"); }
        }
    }

    private void Stage(Scene scene) {
        // A new visit makes the previous staging's pending pause, leave, music routine and
        // StartNow closure do nothing.
        visit++;
        arena = null; challengeFsm = null; begun = won = false;
        var resident = Find(scene, ResidentPath);
        // Returns before anything in the scene is changed.
        if (resident == null) { Kit.Log.LogWarning($"resident room: no \"{ResidentPath}\" in {Room}; left as the game has it"); return; }
        PlayMakerFSM? challenge = null;
        if (Challenge != null) {
            var holder = Find(scene, Challenge);
            challenge = holder != null ? PlayMakerFSM.FindFsmOnGameObject(holder, ChallengeFsm) : null;
            // The challenge must have both the receiver variable and the done state, or the whole
            // staging is abandoned before anything is built.
            if (challenge == null || challenge.FsmVariables.FindFsmGameObject(ReceiverVariable) == null
                || challenge.Fsm.GetState(ChallengeDone) == null) {
                Kit.Log.LogWarning($"resident room: {Room}'s challenge \"{Challenge}\" is not as expected (its {ChallengeFsm} machine, {ReceiverVariable}, {ChallengeDone}); left as the game has it"); return;
            }
        }
        // Gates and camera lock are optional; a missing one only logs a warning and the fight goes
        // on without it.
        gates = Gates != null ? Find(scene, Gates) : null;
        cameraLock = CameraLock != null ? Find(scene, CameraLock) : null;
        if (Gates != null && gates == null) Kit.Log.LogWarning($"resident room: no gates \"{Gates}\" in {Room}; the fight runs open");
        if (CameraLock != null && cameraLock == null) Kit.Log.LogWarning($"resident room: no camera lock \"{CameraLock}\" in {Room}; the camera stays free");
        residentMusic.Clear();
        if (Music == null && ResidentMusic != null) ReadResidentMusic(resident);

        // The arena shares the resident's parent, so it goes away with the scene; its world
        // position is set to the origin.
        var wave = new GameObject("Arena " + Kit.Tag);
        wave.transform.SetParent(resident.transform.parent, false);
        wave.transform.position = Vector3.zero;
        var a = wave.AddComponent<Arena>();
        a.Wave = wave.transform;
        a.InnerLeft = InnerLeft; a.InnerRight = InnerRight;
        // Outer bounds lie 0.7 outside the inner faces; for example, inner 10 to 40 gives outer
        // 9.3 to 40.7.
        a.Left = InnerLeft - Arena.GateHalf; a.Right = InnerRight + Arena.GateHalf;
        a.Roof = Roof; a.Floor = Floor; a.GateY = Floor + 2f;
        a.FromRight = EntersFromRight != null ? EntersFromRight() : EntryFromRight(scene, a.Centre);
        a.PlaceX = a.Along(PlaceAt());
        a.PlaceFloor = Floor;
        // Captured so that a StartNow call from an arena of an earlier staging is ignored.
        int thisVisit = visit;
        a.StartNow = why => { if (visit == thisVisit) Begin(a, why); };
        HealthManager health;
        try {
            Spawn(a);
            // Inactive children count; Spawn must leave at least one HealthManager under the
            // arena, or staging fails.
            health = wave.GetComponentInChildren<HealthManager>(true);
            if (health == null) throw new InvalidOperationException("nothing to fight was put in the room");
        } catch (Exception e) { UnityEngine.Object.Destroy(wave); Kit.Log.LogError($"resident room: the boss could not be put in {Room}, so it keeps its resident: {e}"); return; }
        // The resident is hidden only after a successful spawn, so a failed spawn leaves it in
        // place.
        if (!KeepResident) resident.SetActive(false);
        // From here on, Object looks up paths in this scene.
        staged = scene;
        foreach (var path in StandDown) {
            var obj = Find(scene, path);
            if (obj != null) obj.SetActive(false);
            else Kit.Log.LogWarning($"resident room: expected \"{path}\" in {Room}, to stand it down; not found");
        }
        if (challenge != null) {
            // Points the challenge's receiver at the boss's HealthManager object.
            challenge.FsmVariables.FindFsmGameObject(ReceiverVariable).Value = health.gameObject;
        }
        challengeFsm = challenge;
        // Fallen checks arena identity, so a death after a restaging does nothing.
        health.OnDeath += () => Fallen(a);
        // The watcher lives on the arena object and goes when the arena is destroyed.
        var watch = wave.AddComponent<Watch>();
        watch.Room = this; watch.Arena = a; watch.Challenge = challenge;
        this.arena = a;
        try { Staged?.Invoke(a); } catch (Exception e) { Kit.Log.LogError($"resident room: staging failed: {e}"); }
        // Brings physics up to date with the objects just placed, so the raycasts in Check see
        // them.
        Physics2D.SyncTransforms();
        Check(a);
    }

    /// <summary>
    /// Raises warnings only and changes nothing. It casts on the Terrain layer down from 4 above
    /// Floor over 10 units, and left from 1 above Floor over 40 units. A hit more than 0.5 from
    /// Floor or InnerLeft is reported; for example, Floor 12 hit at 12.3 passes, at 12.6 warns.
    /// </summary>
    private void Check(Arena a) {
        int terrain = LayerMask.GetMask("Terrain");
        var down = Physics2D.Raycast(new Vector2(a.Centre, Floor + 4), Vector2.down, 10, terrain);
        if (down.collider == null) Kit.Log.LogWarning($"resident room: no floor under x {a.Centre:0.0} near y {Floor:0.0}");
        else if (Mathf.Abs(down.point.y - Floor) > 0.5f) Kit.Log.LogWarning($"resident room: the floor at x {a.Centre:0.0} is y {down.point.y:0.00}, not {Floor:0.00}");
        var left = Physics2D.Raycast(new Vector2(a.Centre, Floor + 1), Vector2.left, 40, terrain);
        if (left.collider == null) Kit.Log.LogWarning($"resident room: no wall left of x {a.Centre:0.0}");
        else if (Mathf.Abs(left.point.x - InnerLeft) > 0.5f) Kit.Log.LogWarning($"resident room: the left wall's face is x {left.point.x:0.00}, not {InnerLeft:0.00}");
    }

    /// <summary>Which side she enters from: the transition point she came through, found in the
    /// live scene (x after centre). Unfound, the gate's own name decides.</summary>
    private static bool EntryFromRight(Scene scene, float centre) {
        // An empty name is used when there is no game manager or no entry gate name.
        var gate = GameManager.instance != null ? GameManager.instance.entryGateName ?? "" : "";
        foreach (var root in scene.GetRootGameObjects())
            foreach (var tp in root.GetComponentsInChildren<TransitionPoint>(true))
                if (tp.name == gate) return tp.transform.position.x > centre;
        // Fallback: an ordinal, case-sensitive prefix test on the gate name.
        return gate.StartsWith("right", StringComparison.Ordinal);
    }

    /// <summary>
    /// Entered from Watch or from StartNow; the begun flag and the arena identity check make it run
    /// once per staging.
    /// </summary>
    private void Begin(Arena a, string why) {
        if (begun || a == null || a != arena) return;
        begun = true;
        CloseChallenge();
        foreach (var fsm in Machines(gates)) fsm.SendEvent(CloseEvent);
        if (cameraLock != null) cameraLock.SetActive(true);
        try { Begun?.Invoke(a); } catch (Exception e) { Kit.Log.LogError($"resident room: the challenge beat: {e}"); }
        Beat(a, $"{why}: closing the gates and waiting a moment before the wave forms");
        SendBoss(a, GatesClosedEvent);
        // Passes the current visit, so the wait is abandoned if the room is staged again first.
        Runner.Run(StartAfterPause(a, visit));
    }

    private void CloseChallenge() {
        // Nothing to do without a challenge, or when the challenge has reached its done state
        // itself.
        if (challengeFsm == null || challengeFsm.ActiveStateName == ChallengeDone) return;
        var hero = HeroController.instance;
        var silk = hero != null ? PlayMakerFSM.FindFsmOnGameObject(hero.gameObject, "Silk Specials") : null;
        // Clears the hero machine's In Challenge Region flag when that machine and variable exist,
        // then deactivates the challenge holder.
        var inChallenge = silk != null ? silk.FsmVariables.FindFsmBool("In Challenge Region") : null;
        if (inChallenge != null) inChallenge.Value = false;
        challengeFsm.gameObject.SetActive(false);
    }

    private IEnumerator StartAfterPause(Arena a, int thisVisit) {
        yield return new WaitForSeconds(StartPause);
        // Stops if the room was staged again or the arena was destroyed during the pause.
        if (visit != thisVisit || a == null) yield break;
        if (Music != null) { try { Music(); } catch (Exception e) { Kit.Log.LogError($"resident room: the boss's music: {e}"); } }
        else if (residentMusic.Count > 0) { Runner.Run(PlayResidentMusic(thisVisit)); }
        // Set before Started is invoked, so handlers already see the arena as started.
        a.Started = true;
        try { Started?.Invoke(a); } catch (Exception e) { Kit.Log.LogError($"resident room: battle start: {e}"); }
        SendBoss(a, BattleStartEvent);
    }

    private void Fallen(Arena a) {
        if (a != arena) return; // stale: the arena was torn down
        if (SilenceOnDeath) GameManager.instance?.AudioManager.StopAndClearMusic();
        // Each event is sent through the game's EventRegister, in array order.
        foreach (var evt in DefeatedEvents) EventRegister.SendEvent(evt);
    }

    /// <summary>Leaves for another scene after a delay, unless the room was left first</summary>
    public void Leave(string scene, string door, float after, bool ownFade = false) {
        // The transition is dropped if this room is staged again before the wait ends, or if no
        // game manager exists then.
        Runner.Run(LeaveAfter(scene, door, after, ownFade, visit));
    }

    private IEnumerator LeaveAfter(string scene, string door, float after, bool ownFade, int thisVisit) {
        yield return new WaitForSeconds(after);
        if (visit != thisVisit || GameManager.instance == null) yield break;
        // ownFade sets PreventCameraFadeOut, for when the caller handles its own fade.
        GameManager.instance.BeginSceneTransition(new GameManager.SceneLoadInfo { SceneName = scene, EntryGateName = door, Visualization = GameManager.SceneLoadVisualizations.Default, PreventCameraFadeOut = ownFade });
    }

    /// <summary>The fight is won: the doors open</summary>
    public void Won() {
        var a = arena;
        // Runs once per staging, and only while an arena exists.
        if (a == null || won) return;
        won = true;
        // Every machine in the gate hierarchy is sent the open event.
        foreach (var fsm in Machines(gates)) fsm.SendEvent(OpenEvent);
        if (cameraLock != null) cameraLock.SetActive(false);
        Beat(a, "won: the doors open behind her");
        try { Ended?.Invoke(a); } catch (Exception e) { Kit.Log.LogError($"resident room: the room's end: {e}"); }
    }

    // THE RESIDENT'S MUSIC — the resident's own music machine's start state, in action order:
    // read when the scene loads, played when the battle starts.
    private void ReadResidentMusic(GameObject resident) {
        // Cleared here too, so a repeated read never appends to an earlier one.
        residentMusic.Clear();
        var fsm = Array.Find(resident.GetComponents<PlayMakerFSM>(),
            m => m.FsmName == ResidentMusic);
        // Only the start state's actions are read; later states are ignored.
        var start = fsm != null ? fsm.Fsm.GetState(fsm.Fsm.StartState) : null;
        if (start == null) {
            // Lists the resident's machines in the warning, with disabled ones marked.
            var machines = string.Join(", ", Array.ConvertAll(resident.GetComponents<PlayMakerFSM>(),
                m => "\"" + m.FsmName + "\"" + (m.enabled ? "" : " (off)")));
            Kit.Log.LogWarning($"resident room: no music machine \"{ResidentMusic}\" with a start state on {resident.name} (its machines: {machines}); the fight starts in silence"); return;
        }
        // Three action kinds are kept in order; a cue or snapshot step is kept only when its value
        // has the expected type, and every other action is skipped.
        foreach (var action in start.Actions) {
            if (action == null || !action.Enabled) continue;
            switch (action) {
                case HutongGames.PlayMaker.Actions.ApplyMusicCue apply when apply.musicCue.Value is MusicCue cue:
                    residentMusic.Add(new MusicStep { Cue = cue }); break;
                case HutongGames.PlayMaker.Actions.TransitionToAudioSnapshot mix when mix.snapshot.Value is UnityEngine.Audio.AudioMixerSnapshot snapshot:
                    residentMusic.Add(new MusicStep { Mix = snapshot, Seconds = mix.transitionTime.Value }); break;
                case HutongGames.PlayMaker.Actions.Wait wait:
                    residentMusic.Add(new MusicStep { Seconds = wait.time.Value }); break;
            }
        }
    }

    /// <summary>
    /// A cue is applied at once, a snapshot starts its blend without waiting, and a plain step
    /// pauses; for example, cue, wait 2, snapshot 1 applies the cue, pauses 2 seconds, then starts
    /// a 1-second blend.
    /// </summary>
    private IEnumerator PlayResidentMusic(int thisVisit) {
        foreach (var step in residentMusic.ToArray()) {
            if (visit != thisVisit || arena == null) yield break; // she left: the game's own music takes over
            if (step.Cue != null) GameManager.instance?.AudioManager.ApplyMusicCue(step.Cue, 0, 0, false);
            else if (step.Mix != null) step.Mix.TransitionTo(step.Seconds);
            else yield return new WaitForSeconds(step.Seconds);
        }
    }

    // An existing game object by its path, from the staged scene. Null while nothing is staged.
    public GameObject? Object(string path) => staged.IsValid() ? Find(staged, path) : null;

    /// <summary>
    /// The first path segment must match a root's name exactly, and the rest goes to Transform.Find
    /// under that root. Each root with that name is tried until one has the child; for example,
    /// "A/B/C" finds B/C under the first root A that has it.
    /// </summary>
    private static GameObject? Find(Scene scene, string path) {
        var slash = path.IndexOf('/');
        var root = slash < 0 ? path : path.Substring(0, slash);
        foreach (var r in scene.GetRootGameObjects()) {
            if (r.name != root) continue;
            if (slash < 0) return r;
            var child = r.transform.Find(path.Substring(slash + 1));
            if (child != null) return child.gameObject;
        }
        return null;
    }
    /// <summary>
    /// Every machine on the holder and its children, or none when there is no holder.
    /// </summary>
    private static IEnumerable<PlayMakerFSM> Machines(GameObject? holder)
        => holder != null ? holder.GetComponentsInChildren<PlayMakerFSM>() : Array.Empty<PlayMakerFSM>();

    /// <summary>
    /// Only HealthManagers directly under the arena root count as bosses, so deeper ones get no
    /// events.
    /// </summary>
    private void SendBoss(Arena a, string evt) {
        foreach (var boss in a.Wave.GetComponentsInChildren<HealthManager>(true)) {
            if (boss.transform.parent != a.Wave) continue;
            var fsm = PlayMakerFSM.FindFsmOnGameObject(boss.gameObject, BossFsm);
            if (fsm != null) fsm.SendEvent(evt);
        }
    }

    /// <summary>
    /// Calls to this method are kept only in builds that define DEBUG.
    /// </summary>
    [Conditional("DEBUG")]
    private static void Beat(Arena a, string text) {
        var health = a.Wave.GetComponentInChildren<HealthManager>(true);
    }

    private void NoteChallenge(Arena a, string state) {}

    /// <summary>
    /// Cleared at teardown.
    /// </summary>
    private static readonly List<ResidentRoom> rooms = new();

    /// <summary>
    /// A step is a cue, a snapshot with its blend Seconds, or, with neither set, a pause of
    /// Seconds.
    /// </summary>
    private sealed class MusicStep { public MusicCue? Cue; public UnityEngine.Audio.AudioMixerSnapshot? Mix; public float Seconds; }

    private sealed class Watch : MonoBehaviour {
        public ResidentRoom Room = null!;
        public Arena Arena = null!;
        public PlayMakerFSM? Challenge;
        /// <summary>
        /// Makes NoteChallenge run at most once per watcher.
        /// </summary>
        private bool challengeSeen;
        private void Update() {
            // Stops checking once the fight has begun or once a later staging has replaced this
            // arena.
            if (Room.begun || Room.arena != Arena) return;
            if (Challenge != null) {
                var state = Challenge.ActiveStateName;
                if (!challengeSeen && state != "Idle" && state != "Init") { challengeSeen = true; Room.NoteChallenge(Arena, state); }
                // The challenge reaching its done state begins the fight, ahead of any line check.
                if (state == Room.ChallengeDone) { Room.Begin(Arena, "Hornet's challenge"); return; }
            }
            float start = Room.StartLine();
            var hero = HeroController.instance;
            // A NaN start line turns off the walk-in trigger.
            if (float.IsNaN(start) || hero == null) return;
            // Ignored while the hero is dead, transitioning, or not accepting input, unless
            // sprinting.
            if (hero.cState.dead || hero.cState.transitioning || (!hero.acceptingInput && !hero.cState.isSprinting)) return;
            float x = hero.transform.position.x, y = hero.transform.position.y;
            // The hero must be inside the inner walls, above Floor minus 2, below Roof when it is
            // set, and past the line going away from the entry side; for example, entering from
            // the right with the line at 30 triggers at x 29.9.
            if (x > Arena.InnerLeft && x < Arena.InnerRight && y > Arena.Floor - 2
                && (float.IsNaN(Arena.Roof) || y < Arena.Roof)
                && (Arena.FromRight ? x < start : x > start)) {
                Room.Begin(Arena, $"Hornet past x {start:0.0}");
            }
        }
    }

    private static class Patches {
        // Lends or returns each room's facts before the game travels to a scene.
        [HarmonyPatch(typeof(GameManager), nameof(GameManager.BeginSceneTransition))]
        [HarmonyPrefix]
        private static void BeginSceneTransition(GameManager.SceneLoadInfo info) {
            // A transition with no load info lends and returns nothing.
            if (info == null) return;
            foreach (var room in rooms) {
                // One room's failure is logged and the other rooms are still processed.
                try { room.Travelling(info.SceneName); } catch (Exception e) { Kit.Log.LogError($"resident room: travelling: {e}"); }
            }
        }
    }
}
