/*
 * Tests of the world's jobs and the kit's: the corpse, the message, the heart death, the theatre,
 * live recipes and the hitch clock, then the kit's own sounds, rows of props and the withered
 * look, each through the project's own code on a scene laid out here with the game's objects it
 * looks up by name.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Bonemaster;
using BepInEx.Configuration;
using BossKit;
using BossKit.Core;
using BossKit.Fight;
using BossKit.World;
using Bonemaster.World;
using HarmonyLib;
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Bonemaster.Tests;

[Collection("Engine")]
public sealed class WorldTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own folder under the temp
    /// path; Dispose deletes it with everything written inside.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), "bonemaster-world-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Console output is sent here from the constructor on, so the hitch test can read what the
    /// clock logged.
    /// </summary>
    private readonly StringWriter log = new();
    /// <summary>
    /// The console writer in place before the tests redirect it; Dispose puts it back so later
    /// tests write to the real console.
    /// </summary>
    private readonly TextWriter console = Console.Out;

    /// <summary>
    /// Clears the kit and the engine before binding settings, so no object or hook from an earlier
    /// test survives. Settings must be bound here because every test reads or sets Settings values.
    /// </summary>
    public WorldTests()
    {
        Kit.Teardown();
        Engine.Reset();
        Directory.CreateDirectory(dir);
        // Assigned afresh each time rather than only when null, so each test has a log source.
        BonemasterPlugin.Log = BepInEx.Logging.Logger.CreateLogSource("Bonemaster");
        Settings.Bind(new ConfigFile(Path.Combine(dir, "main.cfg"), false), new ConfigFile(Path.Combine(dir, "tuning.cfg"), false));
        Console.SetOut(log);
    }

    /// <summary>
    /// Puts back every static a test here may change (console, live-recipe hook, clock, tag, player
    /// data) before tearing the kit down, so the next test in the "Engine" collection starts from
    /// them.
    /// </summary>
    public void Dispose()
    {
        Console.SetOut(console);
        Kit.LiveRecipes = () => false;
        Clock.On = false;
        Kit.Tag = "BossKit";
        PlayerData.instance = null;
        Kit.Teardown();
        Directory.Delete(dir, true);
    }

    [Fact]
    public void HisCorpseAndACopyOfHerEntryLieInHerRoomOnceSheIsBeaten()
    {
        // She counts as beaten, with the memory power-up held, so the corpse and her copied entry
        // are laid out.
        PlayerData.instance = new PlayerData { defeatedAntQueen = true, hasNeedolinMemoryPowerup = true };
        var harmony = new Harmony("test.world.words");
        // The Words patches apply only inside this test; the finally block removes them again,
        // even when an assert fails.
        harmony.PatchAll(typeof(Words));
        try
        {
            // He is shelved before the corpse is set up and her room loads, so his drawing exists
            // to be copied.
            ShelveHim();
            var corpse = new Bonemaster.World.Corpse();
            corpse.Init();
            GameObject hers = null;
            // The builder lays out her entry: "here" at x 10 under "Memory Group", and
            // "thread_memory" 2 to its right, at x 12. It also gives the entry an "FSM" machine
            // with the two states and two variables that the copy is checked for.
            Engine.LoadScene(Bonemaster.World.Corpse.RealRoom, _ =>
            {
                var here = new GameObject("here");
                here.transform.SetParent(new GameObject("Memory Group").transform, false);
                here.transform.position = new Vector3(10f, 5f, 0f);
                hers = new GameObject("thread_memory");
                hers.transform.SetParent(here.transform, false);
                hers.transform.localPosition = new Vector3(2f, 0f, 0f);
                var fsm = hers.AddComponent<PlayMakerFSM>();
                fsm.FsmName = "FSM";
                fsm.Fsm.States = new[] { new FsmState { Name = "Idle" }, new FsmState { Name = "Deep Memory Enter" } };
                fsm.FsmVariables.StringVariables = new[] { new FsmString { Name = "Song Cell" } };
                fsm.FsmVariables.BoolVariables = new[] { new FsmBool { Name = "Allow Memory Enter" } };
            });
            // Two frames let the room be set up after the load.
            Engine.Steps(2);

            Assert.NotNull(At("Bonemaster Corpse").GetComponent<tk2dSprite>());
            Assert.Equal("withered", At("Bonemaster Corpse").GetComponent<Repaint>().Look);
            var copy = At("Bonemaster Entry/thread_memory");
            // The copy sits at x 35 while hers stays at 12, so her entry is copied and moved, not
            // moved itself.
            Assert.Equal(35f, copy.transform.position.x, 3);
            Assert.Equal(12f, hers.transform.position.x, 3);
            var machine = PlayMakerFSM.FindFsmOnGameObject(copy, "FSM");
            Assert.Equal("THREAD_MEMORY_BONEMASTER", machine.FsmVariables.FindFsmString("Song Cell").Value);
            Assert.True(machine.FsmVariables.FindFsmBool("Allow Memory Enter").Value);
            Assert.Equal("A hunter is easy prey", TeamCherry.Localization.Language.Get("THREAD_MEMORY_BONEMASTER", "Song"));

            // Entering her memory does not count as being by the corpse; only entering through the
            // copy does.
            PlayMakerFSM.FindFsmOnGameObject(hers, "FSM").Fsm.SetState("Deep Memory Enter");
            Engine.Step();
            Assert.False(corpse.ByCorpse);
            machine.Fsm.SetState("Deep Memory Enter");
            Engine.Step();
            Assert.True(corpse.ByCorpse);
        }
        finally { harmony.UnpatchSelf(); }
    }

    [Fact]
    public void TheMessageBeforeHisSeatIsAPickupThatReadsAsTwoPages()
    {
        PlayerData.instance = new PlayerData { defeatedAntQueen = true };
        // The pickup is kept across loads and given a body, a saved-item component and a "Shine"
        // child. The asserts below check that the message made from it has none of these.
        var pickup = new GameObject("Collectable Item Pickup Instant");
        UnityEngine.Object.DontDestroyOnLoad(pickup);
        pickup.AddComponent<SpriteRenderer>();
        pickup.AddComponent<Rigidbody2D>();
        pickup.AddComponent<PersistentBoolItem>();
        new GameObject("Shine").transform.SetParent(pickup.transform, false);
        var harmony = new Harmony("test.world.message");
        // A Harmony prefix binds its arguments by parameter name, so Heard's "text" receives the
        // conversation text, and the real method still runs.
        harmony.Patch(AccessTools.Method(typeof(DialogueBox), nameof(DialogueBox.StartConversation)), prefix: new HarmonyMethod(typeof(WorldTests), nameof(Heard)));
        try
        {
            Message.Want();
            new Bonemaster.World.Corpse().Init();
            Engine.LoadScene(Bonemaster.World.Corpse.RealRoom);
            Engine.Steps(2);

            var item = At("Bonemaster Message");
            Assert.Equal(new Vector3(31f, 20.17f, 0f), item.transform.position);
            Assert.Equal(0, item.transform.childCount);
            Assert.Null(item.GetComponent<Rigidbody2D>());
            Assert.Null(item.GetComponent<PersistentBoolItem>());
            At("Bonemaster Message Prompt").GetComponent<NPCControlBase>().OnStartDialogue();
            // One "<page>" marker splits the text into two parts, so the message reads as two
            // pages.
            Assert.Equal(2, heard.Split("<page>").Length);
        }
        finally { harmony.UnpatchSelf(); }
    }

    /// <summary>
    /// Harmony prefixes must be static, so what they record is kept in static fields. Stage clears
    /// travelled for each test that stages the room.
    /// </summary>
    private static string heard = "";
    private static GameManager.SceneLoadInfo travelled;

    private static void Travelling(GameManager.SceneLoadInfo info) => travelled = info;

    private static void Heard(string text) => heard = text;

    [Fact]
    public void HisDeathPlaysTheHeartDeathAndWakesHerInAntQueen()
    {
        // The travel patch goes on the same Harmony instance as the staging, so the one
        // UnpatchSelf removes both.
        var harmony = Stage(abandoned: false);
        harmony.Patch(AccessTools.Method(typeof(GameManager), nameof(GameManager.BeginSceneTransition)), prefix: new HarmonyMethod(typeof(WorldTests), nameof(Travelling)));
        try
        {
            var him = At("Boss Scene/Arena Bonemaster/Bonemaster").GetComponent<HealthManager>();
            // A single hit for all of his health.
            him.Hit(new HitInstance { DamageDealt = him.hp, Multiplier = 1f });
            // After 480 frames no scene change has begun yet. After 120 more, the game has set out
            // for Ant_Queen at door_wakeOnGround.
            Engine.Steps(60 * 8);
            Assert.Null(travelled);
            Engine.Steps(60 * 2);
            Assert.Equal(("Ant_Queen", "door_wakeOnGround"), (travelled.SceneName, travelled.EntryGateName));
        }
        finally { harmony.UnpatchSelf(); }
    }

    [Fact]
    public void TheAbandonedTheatreIsDarkAndPlaysHisRecording()
    {
        var harmony = Stage(abandoned: true);
        try
        {
            // The lamps, the light, the crowd, the glow, the singing and her boss object are all
            // switched off. Only the recording plays, looping, with a Cylinder on it.
            Assert.False(At("Boss Scene/ant_lamp_cluster_large/shop_lamp_bug").activeSelf);
            Assert.False(At("Boss Scene/ant_lamp_cluster_large/haze2").activeSelf);
            Assert.False(At("Boss Scene/white_light_donut").activeSelf);
            Assert.False(At("Boss Scene/ant_theatre_crowd_1").activeSelf);
            Assert.False(At("Boss Scene/Glow").activeSelf);
            Assert.False(At("Boss Scene/Audio Loop Carmelita Singing").activeSelf);
            Assert.False(At("Boss Scene/Hunter Queen Boss").activeSelf);
            var record = At("Boss Scene/Audio Loop Bonemaster Recording").GetComponent<AudioSource>();
            Assert.True(record.loop && record.isPlaying);
            Assert.NotNull(record.GetComponent<Cylinder>());
        }
        finally { harmony.UnpatchSelf(); }
    }

    [Fact]
    public void NothingIsStagedUntilTheShelfHoldsHim()
    {
        var harmony = Stage(abandoned: false, shelved: false);
        // Without ShelveHim the shelf never holds him, and the arena root is never made.
        try { Assert.Null(At("Boss Scene/Arena Bonemaster")); }
        finally { harmony.UnpatchSelf(); }
    }

    /// <summary>
    /// Her memory laid out and staged as the plug-in joins it, once Karmelita is beaten.
    /// </summary>
    private static Harmony Stage(bool abandoned, bool shelved = true)
    {
        // Cleared so that a scene change from an earlier test cannot pass the null check at the
        // heart death.
        travelled = null;
        PlayerData.instance = new PlayerData { defeatedAntQueen = true };
        new GameObject("Game Manager").AddComponent<GameManager>();
        Kit.Init(BonemasterPlugin.Log, "Bonemaster");
        // AlwaysHis makes the room his; Abandoned chooses the dark theatre.
        Settings.AlwaysHis.Value = true;
        Settings.Abandoned.Value = abandoned;
        if (shelved) ShelveHim();
        // Returned to the caller, which must call UnpatchSelf; ResidentRoom patches through this
        // instance.
        var harmony = new Harmony("test.world.room");
        ResidentRoom.Init(harmony);
        ResidentRoom.Add(Room.Make(new Bonemaster.World.Corpse()));
        // The builder lays out the stage root and the children that the staging switches off,
        // including the lamp cluster nested one level deeper. The singing loop gets a clip of one
        // sample on one channel.
        Engine.LoadScene(Room.Name, _ =>
        {
            var stage = new GameObject(Room.BossScene).transform;
            foreach (var name in new[] { "Hunter Queen Boss", "Battle Scene", "Gates", "CamLock Boss", "Challenge Region", "Glow", "white_light_donut", "ant_theatre_crowd_1" })
                new GameObject(name).transform.SetParent(stage, false);
            var singing = new GameObject("Audio Loop Carmelita Singing");
            singing.transform.SetParent(stage, false);
            singing.AddComponent<AudioSource>().clip = AudioClip.Create("carmelita singing", 1, 1, 48000, false);
            var lamp = new GameObject("ant_lamp_cluster_large").transform;
            lamp.SetParent(stage, false);
            new GameObject("shop_lamp_bug").transform.SetParent(lamp, false);
            new GameObject("haze2").transform.SetParent(lamp, false);
        });
        // One frame lets the room be staged before the caller asserts on it.
        Engine.Step();
        return harmony;
    }

    [Fact]
    public void TheSoundsShippedBesideThePlugInHoldHisPogoBuzzAndOtherCuesFallBack()
    {
        var beside = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(beside, "src", "Bonemaster", "Beside"))) beside = Path.GetDirectoryName(beside);
        Recipe.Load(Path.Combine(beside, "src", "Bonemaster", "Beside"));
        // A game clip by this name, for the slam-land cue to fall back on, since no shipped file
        // holds that cue.
        AudioClip.Create("bone_hunter_land", 1, 1, 48000, false);

        Assert.Equal("pogo-buzz", Picks.Start("pogo-buzz", Vector3.zero, 1f, null, 1f, 0f).Player.clip.name);
        Assert.False(Picks.Has("slam-land"));
        Assert.Equal("bone_hunter_land", Picks.Start("slam-land", Vector3.zero, 1f, "bone_hunter_land", 1f, 0f).Player.clip.name);
    }

    [Fact]
    public void ARowLeavesOutPlacesPastTheWallMarginAndKeepsSoundsToEveryThirdBone()
    {
        var owner = RowOwner();
        // Five places 2 apart from 100 run to 108. The right bound is 107, and with a margin of 1
        // the last place kept is 106. Bones 0 and 3 keep their sound (every third), and only bone
        // 0 keeps its shake (every ninth).
        var row = new PropRow.Spec { Name = "row", Count = 5, Spacing = 2f, At = i => i, WallMargin = 1f, SoundEvery = 3, ShakeEvery = 9 };

        PropRow.Raise(Bonemaster.Boss.Bones.Spear, row, 100f, 18f, 1, owner, 90f, 107f);

        var bones = Prop.Of(owner);
        Assert.Equal(new[] { 100f, 102f, 104f, 106f }, bones.Select(b => b.transform.position.x));
        Assert.Equal(new[] { false, true, true, false }, bones.Select(b => b.S.Quiet));
        Assert.Equal(new[] { true, false, false, false }, bones.Select(b => b.S.KeepShakes));
    }

    [Fact]
    public void APacedRowStopsRaisingWhenItsOwnerIsCleared()
    {
        var owner = RowOwner();
        // Three bones raised 0.5 apart, facing -1; after one frame only the first stands.
        PropRow.Raise(Bonemaster.Boss.Bones.Spear, new PropRow.Spec { Name = "row", Count = 3, Delay = 0.5f }, 100f, 18f, -1, owner, 90f, 110f);
        Engine.Step();
        Assert.Equal(1, Prop.Count(owner));

        // Clearing the owner also stops the bones still waiting, so none appear during the next 90
        // frames.
        Prop.ClearAll(owner);
        Engine.Steps(90);

        Assert.Equal(0, Prop.Count(owner));
    }

    /// <summary>Her memory loaded, the spear set in its pool; the row's owner.</summary>
    private static GameObject RowOwner()
    {
        // The spear is set only after her room loads, and the owner is made in that room.
        Engine.LoadScene(Room.Name);
        BossLayout.SpearSet();
        return new GameObject("Owner");
    }

    [Fact]
    public void WitheringChangesOnlyTheDrawnPixelsInsideTheBox()
    {
        // A 4 by 2 buffer of one colour. px[1] is made fully transparent, so it is not a drawn
        // pixel.
        var px = new Color32[4 * 2];
        for (var i = 0; i < px.Length; i++) px[i] = new Color32(200, 60, 40, 255);
        px[1].a = 0;
        Withered.Paint(px, 4, 2, -5, 2, 1, 9);
        // px[0] and px[6] lie outside the box and stay as they were, while px[4] and px[5] inside
        // it take the withered colour.
        Assert.Equal(new Color32(200, 60, 40, 255), px[0]);
        Assert.Equal(new Color32(200, 60, 40, 255), px[6]);
        Assert.Equal(new Color32(84, 60, 49, 255), px[4]);
        Assert.Equal(new Color32(84, 60, 49, 255), px[5]);
    }

    [Fact]
    public void ASavedRecipeFileIsReadWithLiveRecipesOn()
    {
        Settings.LiveRecipes.Value = true;
        // Kit reads the setting through this hook; Dispose resets it to false.
        Kit.LiveRecipes = () => Settings.LiveRecipes.Value;
        // File.WriteAllText creates no folders, so the write below needs Load to have left a
        // recipes folder in dir.
        Recipe.Load(dir);
        foreach (var built in new[] { "wave.charge", "wave.charged", "slam.charge", "slam.glint", "slam.charged", "slam.impact" })
            Assert.True(Recipe.Has("bonemaster." + built));

        // The smallest recipe file: a name and no layers.
        File.WriteAllText(Path.Combine(dir, "recipes", "probe.json"), "{ \"name\": \"probe\", \"layers\": [] }");
        TickUntil(() => Recipe.Has("probe"));
        Assert.True(Recipe.Has("probe"));

        // A deleted file takes its recipe out of the book.
        File.Delete(Path.Combine(dir, "recipes", "probe.json"));
        TickUntil(() => !Recipe.Has("probe"));
        Assert.False(Recipe.Has("probe"));

        // The book ticked until the watcher's news is read, for at most five seconds.
        static void TickUntil(Func<bool> done)
        {
            // Polls every 20 ms, calling Recipe.Tick so the watcher's changes are applied. It
            // stops early once done holds, and after 5000 ms (about 250 ticks) it gives up and
            // leaves the assert to fail.
            for (var waited = 0; waited < 5000 && !done(); waited += 20)
            {
                Thread.Sleep(20);
                Recipe.Tick();
            }
        }
    }

    [Fact]
    public void TimingsAreLoggedWithLogHitchesOn()
    {
        // The clock's hitch logger needs an object to run on, like the plug-in's.
        new GameObject("Plug-in").AddComponent<Clock.Hitches>();
        Settings.LogHitches.Value = true;
        // An empty timed section is enough to be logged with LogHitches on.
        using (Clock.Time("probe section")) { }
        // One frame of 0.1 s; the log is read from the redirected console.
        Engine.Step(0.1f);
        Assert.Contains("probe section took", log.ToString());
        Assert.Contains("ms (last timed: probe section)", log.ToString());
    }

    /// <summary>
    /// Bone Hunter, with his health, his machine and his seated drawing, laid out in a room of
    /// his, which the shelf is asked to take him from as the plug-in asks; his sheet is an asset,
    /// so it outlives the room.
    /// </summary>
    private static void ShelveHim()
    {
        // Asked for before his room loads, so the shelf can take him when that room is built.
        Shelf.Want("Bone Hunter", Bonemaster.Boss.Body.SourceRooms);
        Engine.LoadScene(Bonemaster.Boss.Body.SourceRooms[0], _ =>
        {
            var sheet = new GameObject("Bone Hunter Sheet");
            // Kept across loads, so his sheet outlives the room he is taken from.
            UnityEngine.Object.DontDestroyOnLoad(sheet);
            var collection = sheet.AddComponent<tk2dSpriteCollectionData>();
            // A single sprite: a quad 2 wide and 2 tall, drawn as two triangles over one quarter
            // of a 64 by 64 texture.
            collection.spriteDefinitions = new[]
            {
                new tk2dSpriteDefinition
                {
                    name = "BH_rest_front000",
                    positions = new[] { new Vector3(-1f, 0f), new Vector3(1f, 0f), new Vector3(-1f, 2f), new Vector3(1f, 2f) },
                    uvs = new[] { new Vector2(0.25f, 0f), new Vector2(0.5f, 0f), new Vector2(0.25f, 0.5f), new Vector2(0.5f, 0.5f) },
                    indices = new[] { 0, 2, 1, 2, 3, 1 },
                    material = new Material(Shader.Find("Sprites/Default")) { mainTexture = new Texture2D(64, 64, TextureFormat.RGBA32, false) },
                },
            };
            var hunter = new GameObject("Bone Hunter");
            tk2dBaseSprite.AddComponent<tk2dSprite>(hunter, collection, 0);
            hunter.AddComponent<HealthManager>();
            // His machine bears the name "Control".
            hunter.AddComponent<PlayMakerFSM>().FsmName = "Control";
        });
    }

    /// <summary>An object of the active scene by its path: a root's name, then children.</summary>
    private static GameObject At(string path)
    {
        // Splits at the first slash: the root's name before it, and the path below that root after
        // it.
        var slash = path.IndexOf('/');
        foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects())
        {
            // Several roots can share a name, so each one with a matching name is tried until one
            // holds the child path.
            if (root.name != (slash < 0 ? path : path[..slash])) continue;
            if (slash < 0) return root;
            // Transform.Find takes a slash path, so "Boss Scene/ant_lamp_cluster_large/haze2"
            // looks up "ant_lamp_cluster_large/haze2" under the root "Boss Scene".
            var child = root.transform.Find(path[(slash + 1)..]);
            if (child != null) return child.gameObject;
        }
        // Null when no root matches, or none holds the path; the staging test asserts on exactly
        // this.
        return null;
    }
}
