/*
 * Sets the mod up when BepInEx loads it. Awake binds the main config and a separate tuning file
 * and hands the kit its settings as delegates. It then requests the fight's assets, state machine,
 * stun tracking, title and room, applies the Harmony patches and adds a clock component. Update
 * ticks Recipe every frame, and OnDestroy removes the patches and takes back what the kit put in.
 */
using System;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using BossKit;
using BossKit.Core;
using BossKit.Fight;
using BossKit.World;
using HarmonyLib;
using UnityEngine;

namespace Bonemaster
{
    [BepInPlugin(Id, "Bonemaster", "1.0.6")]
    [BepInDependency("org.silksong-modding.fsmutil", BepInDependency.DependencyFlags.HardDependency)]
    public class BonemasterPlugin : BaseUnityPlugin
    {
        public const string Id = "io.github.garlero.bonemaster";
        public static string Name { get { return "Bonemaster"; } }
        public static string Version { get { return "1.0.6"; } }

        internal static BepInEx.Logging.ManualLogSource Log;
        private Harmony harmony;

        void Awake()
        {
            Log = Logger;
            Kit.Init(Logger, "Bonemaster");
            // The tuning file is opened first because Settings.Bind receives both it and the main
            // Config.
            ConfigFile tuning = Tuning();
            Settings.Bind(Config, tuning);
            // The kit gets delegates rather than values, so it reads the current setting each time
            // it asks.
            Kit.Enabled = () => Settings.Enabled.Value;
            Kit.LiveRecipes = () => Settings.LiveRecipes.Value;
            Kit.LogNotes = () => Settings.LogNotes.Value;
            Boss.Brain.Bind(tuning);
            Marks.Bind(tuning);
            // Falls back to the BepInEx plugin folder when the plugin's location has no directory
            // part.
            Recipe.Load(Path.GetDirectoryName(Info.Location) ?? Paths.PluginPath);
            Shelf.Want("Bone Hunter", Boss.Body.SourceRooms);
            Boss.Bones.Want();
            Boss.Jaws.Want();
            Boss.Voices.Want();
            World.Lamps.Want();
            Machines.On("Bonemaster", "Control", Boss.Brain.Build);
            StunCounter.Track("Bonemaster", () => Boss.Brain.Stagger.HitMax, () => Boss.Brain.Stagger.On, "Control", "STUN");
            StunCounter.AnyHitStuns = () => Settings.AnyHitStuns.Value;
            Title.Set("BONEMASTER", "Bonemaster", "Skarr");
            Title.WantBig();
            var corpse = new World.Corpse();
            corpse.Init();
            World.Message.Want();
            World.HeartDeath.Want();
            World.Recording.Want();
            var room = World.Room.Make(corpse);
            ResidentRoom.Add(room);
            // When Boss.Brain.Death raises Blown, the room's Won is called.
            Boss.Brain.Death.Blown += _ => room.Won();

            // The Harmony instance is keyed by the plugin Id, and only the listed types are
            // patched.
            harmony = new Harmony(Id);
            harmony.PatchAll(typeof(Machines));
            harmony.PatchAll(typeof(StunCounter));
            harmony.PatchAll(typeof(Title));
            harmony.PatchAll(typeof(Words));
            ResidentRoom.Init(harmony);
            gameObject.AddComponent<Clock.Hitches>();
            Log.LogInfo(Name + " " + Version + " loaded");
        }

        // Tuning lives in its own config file, not saved on each set.
        ConfigFile Tuning()
        {
            // saveOnInit is false and SaveOnConfigSet is off, so neither opening the file nor
            // setting an entry writes it.
            return new ConfigFile(Path.Combine(Paths.ConfigPath, Id + ".tuning.cfg"), false) { SaveOnConfigSet = false };
        }

        void Update()
        {
            // Recipe.Tick runs once per frame.
            Recipe.Tick();
        }

        void OnDestroy()
        {
            // Removes every patch made under this plugin's Harmony Id.
            harmony.UnpatchSelf();
            Kit.Teardown();
        }
    }
}
