/*
 * Replaces a room's scripted battle with a duel, driven entirely by Harmony patches on the game's
 * code. On every scene transition each registered room lends or hands back its beaten flag and
 * notes whether a Battle Scene is due. The conditional loader is then made to load the battle
 * scene when a duel is staged. When the Battle Scene wakes, TakeOver measures the arena from its
 * gates, floor raycasts and camera lock areas, adds an Arena and a new wave, calls Spawn, switches
 * off the game's waves and resizes the start trigger. Later patches on gate locking and wave start
 * forward to GatesClosed and Started, and Add and Init must run before any of this.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Collections;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BossKit.World
{
    /// <summary>
    /// A room whose battle is taken over by a staged duel.
    /// </summary>
    internal sealed class BattleRoom
    {
        // Every room this kit has to take over.
        private static readonly List<BattleRoom> rooms = new();

        // whether the game's code could be patched
        private static bool working;

        /// <summary>
        /// Room is matched against the scene a transition heads to. BattleSceneName is matched
        /// against the Unity scene a Battle Scene lives in and the scene the conditional loader is
        /// about to load, so both must be Unity scene names.
        /// </summary>
        public readonly string Room;
        public readonly string BattleSceneName;
        public readonly string BeatenFlag;

        /// <summary>
        /// The scene whose scene data carries the record of a win; the room's
        /// own by default.
        /// </summary>
        public string RecordScene;

        /// <summary>
        /// True for an empty or null flag, which the constructor makes of "none".
        /// </summary>
        private bool UsesSceneRecord => string.IsNullOrEmpty(BeatenFlag);

        /// <summary>
        /// The id the record is kept under in that scene's data.
        /// </summary>
        public string RecordId = "Battle Scene";

        public BattleRoom(string room, string battleScene, string beatenFlag)
        {
            Room = room;
            BattleSceneName = battleScene;
            // "none" means the win is kept in scene data rather than a player flag: such a room
            // reads its record from SceneData under (room, "Battle Scene") unless RecordScene or
            // RecordId are changed.
            BeatenFlag = beatenFlag == "none" ? "" : beatenFlag;
            RecordScene = room;
        }

        /// <summary>
        /// Whether the duel has been won.
        /// </summary>
        private bool Beaten => UsesSceneRecord
            ? SceneData.instance != null
                && SceneData.instance.PersistentBools.GetValueOrDefault(RecordScene, RecordId)
            : PlayerData.instance != null && PlayerData.instance.GetBool(BeatenFlag);

        /// <summary>
        /// The name of the Battle Scene's child whose box starts the battle.
        /// </summary>
        public string StartTrigger = "Start Range";

        /// <summary>
        /// Children to stand down, by path.
        /// </summary>
        public string[] StandDown = Array.Empty<string>();

        /// <summary>
        /// Whether the fight is to happen now.
        /// </summary>
        public Func<bool> Live = () => true;

        /// <summary>
        /// Rematch decides whether a duel already won is staged again; it is read on entry and in
        /// StagedNow.
        /// </summary>
        public Func<bool> Rematch = () => true;

        /// <summary>
        /// PlaceAt and GateLock are fractions of the arena's width counted from the side he came in
        /// at, clamped to 0..1 by Arena.Along: with walls at 10 and 30 and entry from the left, 0.7
        /// places the fighter at 24.
        /// </summary>
        public Func<float> PlaceAt = () => 0.7f;

        public Func<float> GateLock = () => 0.45f;

        /// <summary>
        /// The screen a fighter leaves showing, each side; NaN if he does not.
        /// </summary>
        public Func<float> CameraWallMargin = () => float.NaN;

        /// <summary>
        /// How the fighter is put into the arena, when the duel is staged.
        /// </summary>
        public Action<Arena> Spawn = _ => throw new InvalidOperationException(
            "BattleRoom.Spawn is not set");

        /// <summary>
        /// Called once the duel is staged, with the battle and its arena.
        /// </summary>
        public Action<BattleScene, Arena> Staged { get; set; }

        /// <summary>
        /// Invoked once per arena, on the first wave start the WaveStarted patch sees.
        /// </summary>
        public Action<Arena> Started { get; set; }

        /// <summary>
        /// The event sent to the fighter's FSM once the gates are shut.
        /// </summary>
        public string GatesClosedEvent = "GATES CLOSED";

        /// <summary>
        /// The name of the fighter's FSM the event is sent to.
        /// </summary>
        public string BossFsm = "Control";

        /// <summary>
        /// Only ever sets the Battle Scene's flag; when false, the Battle Scene keeps its own
        /// value.
        /// </summary>
        public bool NoEndSlomo = true;

        public static void Add(BattleRoom room)
        {
            // Lookups return the first room with a matching name, so they can only tell apart one
            // room per battle scene.
            rooms.Add(room);
        }

        public static void Init(Harmony harmony)
        {
            // PatchAll applies every attributed method in Patches. working turns true only if all
            // of them applied without throwing, and IsLive needs it, so a failure leaves every
            // room alone.
            try
            {
                harmony.PatchAll(typeof(Patches));
                working = true;
            }
            catch (Exception error)
            {
                Kit.Log.LogError(
                    $"battle room: the game's room code is not as expected, so every room keeps its battle: {error.Message}");
            }
        }

        /// <summary>
        /// Whether the take-over may run; false once the mod is revoked.
        /// </summary>
        private bool IsLive => working && Kit.Enabled() && Live();

        /// <summary>
        /// Bumped on every transition; WarnIfUnmet compares the value it started with, so a warning
        /// from an earlier trip is dropped.
        /// </summary>
        private int visit;   // separates this trip to a room from those around it

        /// <summary>
        /// Whether the duel is to be staged in place of the room's battle now.
        /// </summary>
        public bool StagedNow => IsLive && PlayerData.instance != null
            && (UsesSceneRecord ? !Beaten || Rematch() : Lent.IsLent(BeatenFlag) || !Beaten);

        /// <summary>
        /// Reset by every transition; Unmatched and WarnIfUnmet use expected and met to tell a
        /// missing battle from a misnamed one.
        /// </summary>
        private bool expected;   // a Battle Scene was due in the room
        private bool met;        // and one came when it was due
        /// <summary>
        /// The Battle Scenes that woke with no matching room during this trip, by scene name and
        /// object name.
        /// </summary>
        private readonly List<(string scene, string name)> strangers = new();

        /// <summary>
        /// The lend has to be set before the room's Battle Scene wakes, which is
        /// during the fade, and the flag must be read now.
        /// </summary>
        private void Travelling(string destination)
        {
            // Lend must come first. For a beaten room with a rematch, StagedNow counts the lend,
            // so without it expected would come out false.
            Lend(destination);

            // a Battle Scene with no match must be named, or one left in the
            // scene he is actually in is taken for the battle
            expected = destination == Room && StagedNow;
            // The tally from the previous trip is wiped here.
            met = false;
            strangers.Clear();
            visit++;
        }

        /// <summary>
        /// Lends the flag the whole of a visit, or hands it back the moment he
        /// leaves, so nothing of it outlives the room.
        /// </summary>
        private void Lend(string destination)
        {
            if (UsesSceneRecord)
            {
                // the record is the room's own, so there is nothing here to lend
                // or take back
                return;
            }

            // Only a trip into this room, while live, may lend. Any other trip, including one into
            // the room with the kit switched off, hands a lend back.
            if (destination == Room && IsLive)
            {
                // Stops the flag from being lent twice in one visit.
                if (Lent.IsLent(BeatenFlag))
                    return;                    // already his for this visit
                if (!PlayerData.instance.GetBool(BeatenFlag))
                    return;                    // not beaten: nothing to lend

                // Without a rematch nothing is lent, so StagedNow stays false and the room keeps
                // its beaten state.
                if (Rematch())
                {
                    // earned, so lent for the visit rather than set for good
                    Lent.Lend(BeatenFlag, false);
                }
            }
            else if (Lent.IsLent(BeatenFlag))
            {
                // leaving by any means hands it back
                Lent.Return(BeatenFlag);
            }
        }

        /// <summary>
        /// The Battle Scene as the game built it, put back into a fighter of our
        /// own.
        /// </summary>
        private void TakeOver(BattleScene battle)
        {
            // Checked before anything is added or changed, so an unexpected layout leaves the
            // battle as the game built it.
            if (battle.waves == null || battle.gates == null)
            {
                Kit.Log.LogWarning(
                    $"battle room: {BattleSceneName}'s Battle Scene is not built as expected; left alone");
                return;
            }

            // A mismatch is only reported; the take-over goes on.
            if (!UsesSceneRecord && battle.setPDBoolOnEnd != BeatenFlag)
                Kit.Log.LogWarning(
                    $"battle room: the Battle Scene marks \"{battle.setPDBoolOnEnd}\" when won, not \"{BeatenFlag}\"");

            // A record taken from the scene is taken off the object before the
            // Battle Scene is woken.
            PersistentBoolItem record = null;
            if (UsesSceneRecord && Beaten)
            {
                // DestroyImmediate, once the fighter exists, removes it then rather than at the end
                // of the frame, so the Battle Scene's own Awake, which runs after this patch, no
                // longer finds it.
                record = battle.GetComponent<PersistentBoolItem>();
            }

            // The walls of the game's own arena: where its gates stand, and at
            // what height.
            float gateLeft = float.MaxValue, gateRight = float.MinValue;
            // Starts at the battle's own height. Each gate overwrites it, so the last gate child
            // sets the height.
            var gateY = battle.transform.position.y;
            foreach (Transform gate in battle.gates.transform)
            {
                // Gates at x 12 and 40 give walls at 12 and 40, whatever order the children come
                // in.
                gateLeft = Mathf.Min(gateLeft, gate.position.x);
                gateRight = Mathf.Max(gateRight, gate.position.x);
                gateY = gate.position.y;
            }
            // The start values stay crossed only when there is no gate child at all.
            if (gateLeft > gateRight)
            {
                // no gates: the battle's own X for both walls
                gateLeft = gateRight = battle.transform.position.x;
            }

            // Cast from 2 above gate height, 30 units down, on Terrain only, at the midpoint
            // between the walls.
            var floorHit = Physics2D.Raycast(new Vector2((gateLeft + gateRight) / 2f, gateY + 2f),
                                             Vector2.down, 30f, LayerMask.GetMask("Terrain"));
            var onTerrain = floorHit.collider != null;

            // the wave the fighter is put into, under the Battle Scene
            var waveObject = new GameObject("Wave " + Kit.Tag);
            // With worldPositionStays false, the wave keeps a zero local position and sits on the
            // Battle Scene.
            waveObject.transform.SetParent(battle.transform, false);
            var newWave = waveObject.AddComponent<BattleWave>();
            newWave.startDelay = 0f;
            newWave.remainingEnemyToEnd = 0;
            // The new wave starts without delay and activates its enemies on start.
            newWave.activateEnemiesOnStart = true;

            // Added to the Battle Scene's own object, so the LockInBattle and WaveStarted patches
            // find it with GetComponent.
            var arena = battle.gameObject.AddComponent<Arena>();
            arena.Battle = battle;
            arena.Wave = waveObject.transform;
            arena.Left = gateLeft;
            arena.Right = gateRight;
            // With no floor hit, the floor is taken as 3 below gate height.
            arena.Floor = floorHit.collider != null ? floorHit.point.y
                : gateY - 3f;
            // Read once, so every lock area uses the same margin.
            var wallMargin = CameraWallMargin();

            // the camera may not look past the walls, less the margin the
            // fighter leaves showing
            foreach (var lockArea in battle.GetComponentsInChildren<CameraLockArea>(true))
            {
                // Areas with a negative bound are skipped entirely and add nothing to the arena's
                // camera span.
                if (lockArea.cameraXMin < 0f || lockArea.cameraXMax < 0f)
                    continue;                    // a floor-only area: no pan

                if (!float.IsNaN(wallMargin))
                {
                    // Each bound is pulled inward so that half a screen and half a gate fit inside
                    // the wall, less the margin: walls at 10 and 50 with margin 2 give
                    // 10+0.7+14.6-2 = 23.3 and 50-0.7-14.6+2 = 36.7.
                    lockArea.cameraXMin = Mathf.Max(lockArea.cameraXMin,
                        gateLeft + Arena.GateHalf + Arena.HalfScreen - wallMargin);
                    lockArea.cameraXMax = Mathf.Min(lockArea.cameraXMax,
                        gateRight - Arena.GateHalf - Arena.HalfScreen + wallMargin);
                    // When the arena is too narrow for the screen, both bounds meet at the centre,
                    // so the camera cannot pan there.
                    if (lockArea.cameraXMin > lockArea.cameraXMax)
                        lockArea.cameraXMin = lockArea.cameraXMax
                            = (gateLeft + gateRight) / 2f;
                }

                // Over several lock areas the arena keeps the widest span, starting from NaN for
                // the first.
                arena.CameraMinX = float.IsNaN(arena.CameraMinX)
                    ? lockArea.cameraXMin
                    : Mathf.Min(arena.CameraMinX, lockArea.cameraXMin);
                arena.CameraMaxX = float.IsNaN(arena.CameraMaxX)
                    ? lockArea.cameraXMax
                    : Mathf.Max(arena.CameraMaxX, lockArea.cameraXMax);
            }

            // An arena with next to no width between its walls is widened to
            // the screen the camera sees, on the side with more room.
            if (arena.Right - arena.Left < 2f && !float.IsNaN(arena.CameraMinX))
            {
                // The inverse of the camera clamp: a camera minimum of 20 puts the world's left at
                // 20-14.6+0.7 = 6.1.
                var worldLeft = arena.CameraMinX - Arena.HalfScreen + Arena.GateHalf;
                var worldRight = arena.CameraMaxX + Arena.HalfScreen - Arena.GateHalf;
                // Only one wall moves, the one with more room behind it; on a tie the right wall
                // moves.
                if (arena.Left - worldLeft > worldRight - arena.Right)
                    arena.Left = worldLeft;
                else
                    arena.Right = worldRight;

                // Cast again at the new centre; if this ray misses, the floor found before is
                // kept.
                var floorFor = Physics2D.Raycast(new Vector2(arena.Centre, gateY + 2f),
                                                 Vector2.down, 30f, LayerMask.GetMask("Terrain"));
                if (floorFor.collider != null)
                {
                    arena.Floor = floorFor.point.y;
                    Kit.Info(
                        $"battle room: {Room}: the demo's lock is wider than the room, so its floor is slid down under where he stands ({ForLog(gateLeft)}..{ForLog(gateRight)} -> {ForLog(arena.Left)}..{ForLog(arena.Right)}), and {StartTrigger} follows it");
                    onTerrain = true;
                }
            }

            var manager = GameManager.instance;
            var door = manager != null && manager.entryGateName != null ? manager.entryGateName : "";
            // The door's name decides first: a name starting with "right" means he came from the
            // right, one starting with "left" from the left. Any other name falls back to his
            // position against the centre, and with no hero at all he counts as from the right.
            var hero = HeroController.instance;

            // whence he walked in: told by the door's name, else by which side
            // of the arena he stands on
            arena.FromRight = door.StartsWith("right", StringComparison.Ordinal) || !door.StartsWith("left", StringComparison.Ordinal) && (
                hero == null
                || hero.transform.position.x > arena.Centre);

            // The walking bounds sit GateHalf inside each wall.
            arena.InnerLeft = arena.Left + Arena.GateHalf;
            arena.InnerRight = arena.Right - Arena.GateHalf;
            // Along reads FromRight, so this has to follow it.
            arena.PlaceX = arena.Along(PlaceAt());   // inside the walls, for good
            arena.GateY = gateY;

            // the floor under where the fighter stands
            arena.PlaceFloor = FloorUnder(arena.PlaceX, gateY + 2f);

            // True only when the first ray struck terrain right at its start and the floor it
            // gives sits at that start height.
            var placed = onTerrain && floorHit.distance < 0.01f
                && Mathf.Abs(arena.Floor - (gateY + 2f)) < 0.01f;

            Kit.Info(
                $"battle room: {Room}: looking at {BattleSceneName}: gates {ForLog(gateLeft)} to {ForLog(gateRight)}, gate height {ForLog(gateY)}, floor {ForLog(arena.Floor)}, the wall on the {(arena.FromRight ? "right" : "left")}, the wall margin {ForLog(wallMargin)}, the place {ForLog(arena.PlaceX)}, {(placed ? "on the level's floor" : "no floor found, so the level's own floor is going to be lent")}, camera {ForLog(arena.CameraMinX)} to {ForLog(arena.CameraMaxX)}");

            // Spawn must put a HealthManager somewhere under the new wave. If none is found or
            // Spawn throws, both additions are destroyed, and the game's own waves have not yet
            // been touched.
            HealthManager fight = null;
            try
            {
                Spawn(arena);
                fight = waveObject.GetComponentInChildren<HealthManager>(true);
                if (fight == null)
                    throw new InvalidOperationException("nothing to fight was put in the room");
            }
            catch (Exception error)
            {
                UnityEngine.Object.Destroy(waveObject);
                UnityEngine.Object.Destroy(arena);
                Kit.Log.LogError(
                    $"battle room: the duel could not be set up, so {Room} keeps its battle: {error}");
                return;
            }

            if (record != null)
                UnityEngine.Object.DestroyImmediate(record);

            // The game's waves are switched off only once a fighter exists.
            foreach (var wave in battle.waves)
                if (wave != null)
                    wave.gameObject.SetActive(false);

            // each named child is switched off whole
            foreach (var name in StandDown)
            {
                // Transform.Find takes a path, so "A/B" reaches a grandchild.
                var found = battle.transform.Find(name);
                if (found != null)
                    found.gameObject.SetActive(false);
                else
                    Kit.Log.LogWarning(
                        $"battle room: expected \"{name}\" under the Battle Scene, to stand it down; not found");
            }

            // only the new wave is left for the Battle Scene to run
            battle.waves = new List<BattleWave> { newWave };

            if (NoEndSlomo) battle.noEndSlomo = true;

            // Runs after the arena is fully measured, since the box's span comes from Along.
            MoveStart(battle, arena);

            try
            {
                // A failing Staged is logged; the take-over stays in place.
                Staged?.Invoke(battle, arena);
            }
            catch (Exception error)
            {
                Kit.Log.LogError(
                    $"battle room: staging failed: {error}");
            }

            // Logged only when the gate test did not place him and a floor under the fighter was
            // found.
            if (!placed && !float.IsNaN(arena.PlaceFloor))
                Kit.Info(
                    $"battle room: {Room}: he is placed on the level's floor, {ForLog(arena.PlaceFloor)}, {Mathf.Abs(arena.PlaceFloor - arena.Floor):0.00} from the floor under the Battle Scene's own trigger");
        }

        /// <summary>
        /// The height of the first floor below a point; NaN if there is none.
        /// </summary>
        private static float FloorUnder(float x, float fromY)
        {
            // Hits come nearest first. A hit at the ray's start, where the point sits in terrain,
            // is passed over, and so is a surface that faces more sideways or downward than up.
            foreach (var hit in Physics2D.RaycastAll(new Vector2(x, fromY), Vector2.down, 30f,
                                                     LayerMask.GetMask("Terrain")))
            {
                if (hit.collider == null || hit.distance <= 0.01f)
                    continue;
                // A normal y above 0.5 means the surface is within 60 degrees of facing straight
                // up.
                if (hit.normal.y > 0.5f)
                    return hit.point.y;
            }
            return float.NaN;
        }

        /// <summary>
        /// With the gates shut, each fighter in the wave is told so through its
        /// FSM, and the floor under him is noted once.
        /// </summary>
        private void GatesClosed(Arena arena)
        {
            if (arena.Wave == null)
                return;

            // only the fighters put straight into the wave
            foreach (var boss in arena.Wave.GetComponentsInChildren<HealthManager>(true))
            {
                // GetComponentsInChildren also reaches deeper; only direct children of the wave
                // are treated as fighters here.
                if (boss.transform.parent != arena.Wave)
                    continue;

                // Noted for the first fighter only, even when there are several.
                if (!arena.FloorNoted)
                {
                    arena.FloorNoted = true;

                    var underPlacer = FloorUnder(arena.PlaceX, arena.GateY + 2f);
                    if (!float.IsNaN(underPlacer) && !float.IsNaN(arena.PlaceFloor))
                        Kit.Info(
                            $"battle room: {Room}: the floor under the fighter is {ForLog(underPlacer)}, {(Mathf.Abs(underPlacer - arena.PlaceFloor) < 0.3f ? "the same as under him where he was put in" : $"{Mathf.Abs(underPlacer - arena.PlaceFloor):0.00} from where he was put in")}");
                }

                // A fighter without an FSM of that name gets no event.
                var fsm = PlayMakerFSM.FindFsmOnGameObject(boss.gameObject, BossFsm);
                if (fsm != null)
                    fsm.SendEvent(GatesClosedEvent);
            }
        }

        /// <summary>
        /// Moves the box that starts the battle so it spans from the gate lock
        /// inside the arena to beyond the far wall.
        /// </summary>
        private void MoveStart(BattleScene battle, Arena arena)
        {
            // Find takes a name or a path below the Battle Scene.
            var start = battle.transform.Find(StartTrigger);
            var box = start != null ? start.GetComponent<BoxCollider2D>() : null;
            if (box == null)
            {
                // no such box: the Battle Scene's own trigger, if it has one
                var own = battle.GetComponent<BoxCollider2D>();
                // Only a trigger box of its own is used; a solid box is left, and the start stays
                // as built.
                if (own != null && own.isTrigger)
                {
                    start = battle.transform;
                    box = own;
                }
                else
                {
                    Kit.Log.LogWarning(
                        $"battle room: no \"{StartTrigger}\" box under the Battle Scene and none of its own, so the battle starts where the room has it");
                    return;
                }
            }

            // Walls at 10 and 30, entered from the left, with GateLock 0.45: near is 19 and far is
            // 32, so the box spans 19 to 32, ending 2 past the far wall.
            var nearGate = arena.Along(GateLock());
            var otherGate = arena.FromRight
                ? arena.Left - 2f    // beyond the far wall
                : arena.Right + 2f;

            float near = Mathf.Min(nearGate, otherGate), far = Mathf.Max(nearGate, otherGate);

            var frame = start ?? battle.transform;
            // A scale near zero is taken as 1 so the division holds.
            var lossy = frame.lossyScale.x;
            lossy = Mathf.Abs(lossy) > 0.001f ? lossy : 1f;

            // the box's offset and size are local, so the scale is divided out
            box.offset = new Vector2(
                ((near + far) / 2f - frame.position.x) / lossy, box.offset.y);
            // With the frame at x 20 and scale 2, the offset is (25.5-20)/2 = 2.75 and the size
            // 13/2 = 6.5. The offset keeps the scale's sign, so a mirrored frame still centres the
            // box; the size does not.
            box.size = new Vector2((far - near) / Mathf.Abs(lossy), box.size.y);
        }

        /// <summary>
        /// The room instance registered for a battle scene, if any.
        /// </summary>
        private static BattleRoom For(BattleScene battle) =>
            battle == null ? null
            : rooms.Find(r => r.BattleSceneName == battle.gameObject.scene.name);

        /// <summary>
        /// A Battle Scene that no room claims is noted by every room that was
        /// expecting its own; such a room warns after a pause if its own never
        /// woke. Nothing is ever changed for a battle the mod was not expecting.
        /// </summary>
        private static void Unmatched(BattleScene battle)
        {
            // Only rooms expecting a battle this trip and not yet met note it.
            foreach (var room in rooms)
            {
                if (!room.expected || room.met)
                    continue;

                room.strangers.Add((battle.gameObject.scene.name, battle.gameObject.name));
                // The first stranger of a trip starts the one warning, handed to Runner.Run; later
                // strangers only add to its list.
                if (room.strangers.Count == 1)
                    Runner.Run(room.WarnIfUnmet(room.visit));
            }
        }

        private IEnumerator WarnIfUnmet(int thisVisit)
        {
            // Counted in real time, so a slowed or paused game does not stretch the wait.
            yield return new WaitForSecondsRealtime(6f);
            // Dropped if a newer trip began, the room's own battle woke late, or nothing was
            // expected.
            if (visit != thisVisit || !expected || met || strangers.Count == 0)
                yield break;

            var heard = string.Join(", ",
                strangers.ConvertAll(s => $"scene \"{s.scene}\" (its object \"{s.name}\")"));
            // With no match, Find gives the default tuple, whose name is null.
            var named = strangers.Find(s => s.name == BattleSceneName);
            var hint = named.name != null
                ? $": \"{BattleSceneName}\" is the object's name; its scene is \"{named.scene}\""
                : "";

            Kit.Log.LogWarning(
                $"battle room: {Room} was to be staged, but no Battle Scene woke in scene \"{BattleSceneName}\" (its BattleSceneName); a Battle Scene woke in {heard}, and nothing was staged. BattleSceneName is the room's Unity scene name, e.g. Ant_05b, not the Battle Scene object's name{hint}");
        }

        /// <summary>
        /// A number for log lines; "none" where there is none.
        /// </summary>
        internal static string ForLog(float y) => float.IsNaN(y)
            ? "none"
            : y.ToString("0.00", CultureInfo.InvariantCulture);

        /// <summary>
        /// The game's own code, retouched.
        /// </summary>
        private static class Patches
        {
            /// <summary>
            /// A prefix, so every room has lent or handed back its flag before the game starts the
            /// transition and the new scene's objects wake.
            /// </summary>
            [HarmonyPrefix]
            [HarmonyPatch(typeof(GameManager), nameof(GameManager.BeginSceneTransition))]
            private static void BeginSceneTransition(GameManager.SceneLoadInfo info)
            {
                if (info == null)
                    return;

                // Each room has its own try, so one room's failure does not stop the rest.
                foreach (var room in rooms)
                    try
                    {
                        room.Travelling(info.SceneName);
                    }
                    catch (Exception error)
                    {
                        Kit.Log.LogError($"battle room: travelling: {error}");
                    }
            }

            /// <summary>
            /// The game's choice of whether to load a battle scene: where a room
            /// stages its duel, the battle scene is loaded and not its
            /// alternative.
            /// </summary>
            [HarmonyPostfix]
            [HarmonyPatch(typeof(SceneAdditiveLoadConditional), nameof(SceneAdditiveLoadConditional.TryTestLoad))]
            private static void TryTestLoad(
                SceneAdditiveLoadConditional __instance, ref bool __result)
            {
                try
                {
                    // The conditional is already loading the battle itself, so it is left as it
                    // is.
                    if (__result && !__instance.loadAlt)
                        return;               // a natural win: go on as usual

                    // Matched on sceneNameToLoad, the additive battle scene.
                    var room = rooms.Find(r => r.BattleSceneName == __instance.sceneNameToLoad);
                    if (room == null || !room.StagedNow)
                        return;

                    __instance.loadAlt = false;   // both TryTestLoad branches read it
                    // Clearing the alternative and forcing the result makes the conditional load
                    // the battle scene.
                    __result = true;
                }
                catch (Exception error)
                {
                    Kit.Log.LogError($"battle room: loader: {error}");
                }
            }

            /// <summary>
            /// A prefix on Awake, because the take-over has to land before the Battle Scene's own
            /// Awake reads its waves and gates.
            /// </summary>
            [HarmonyPrefix]
            [HarmonyPatch(typeof(BattleScene), nameof(BattleScene.Awake))]
            private static void BattleSceneAwake(BattleScene __instance)
            {
                try
                {
                    var room = For(__instance);
                    if (room == null)
                    {
                        Unmatched(__instance);
                        return;
                    }
                    // The room's own battle woke, which keeps its warning from firing.
                    room.met = true;

                    // taken over before the Battle Scene's own Awake runs
                    if (room.StagedNow)
                        room.TakeOver(__instance);
                }
                catch (Exception error)
                {
                    Kit.Log.LogError($"battle room: taking over the battle: {error}");
                }
            }

            /// <summary>
            /// A postfix, so the gates have closed before the fighters are told.
            /// </summary>
            [HarmonyPostfix]
            [HarmonyPatch(typeof(BattleScene), nameof(BattleScene.LockInBattle))]
            private static void LockInBattle(BattleScene __instance)
            {
                try
                {
                    var arena = __instance.GetComponent<Arena>();
                    var room = For(__instance);
                    if (arena != null && room != null)
                        room.GatesClosed(arena);
                }
                catch (Exception error)
                {
                    Kit.Log.LogError($"battle room: gates closed: {error}");
                }
            }

            [HarmonyPrefix]
            [HarmonyPatch(typeof(BattleWave), nameof(BattleWave.WaveStarted))]
            private static void WaveStarted(BattleWave __instance)
            {
                // Only a wave whose parent carries an Arena, the one TakeOver made, is handled.
                var arena = __instance.transform.parent != null
                    ? __instance.transform.parent.GetComponent<Arena>() : null;
                if (arena == null || arena.Started)
                    return;
                // Set before the callback, so neither a second wave start nor a callback that
                // throws runs it again.
                arena.Started = true;

                var room = For(arena.Battle);
                try
                {
                    room?.Started?.Invoke(arena);
                }
                catch (Exception error)
                {
                    Kit.Log.LogError($"battle room: battle start: {error}");
                }
            }
        }
    }
}
