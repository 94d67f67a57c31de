/*
 * Sets up the boss arena in the Memory_Ant_Queen scene. Make builds a ResidentRoom with bounds,
 * gates, camera lock and callbacks, and hooks the spawned body's death into HeartDeath. When the
 * fight is staged, the challenge region is switched off. In abandoned mode, Abandon also collects
 * lamps into the shared Lights, hides haze, audience, glow and singing, and hides the resident so
 * Spotlight can bring her back. Begins fades her dance loop in the normal mode, Win leaves for
 * another scene, and InRoom finds objects by path in the loaded arena scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using BossKit.Core;
using BossKit.Fight;
using BossKit.Lab;
using BossKit.World;
using Bonemaster.Boss;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Bonemaster.World
{
    internal static class Room
    {
        public const string Name = "Memory_Ant_Queen";

        /// <summary>
        /// Right inner edge of the arena, and also the base of the default start line: 163.22 - 8
        /// gives 155.22.
        /// </summary>
        internal const float GateFace = 163.22f;
        const float WalkInDepth = 8f;
        internal const string ResidentPath = "Boss Scene/Hunter Queen Boss";
        const string Glow = "Boss Scene/Glow";
        internal const string BossScene = "Boss Scene";
        const string Singing = "Boss Scene/Audio Loop Carmelita Singing";
        const string HerMusic = "Music Start";
        const string DanceLoop = "Audio Loop BG Dance";
        const string ChallengePath = "Boss Scene/Challenge Region";
        const float DanceFade = 0.15f;
        static readonly string[] AudiencePrefixes =
        {
            "Bone Hunter Queen Audience profile",
            "Bone Hunter Fly Queen Audience profile",
            "ant_theatre_crowd_",
            "Audio Player Ant Audience",
        };
        static readonly string[] LampPrefixes = { "ant_lamp_cluster_large", "ant_lamp_large_breakable" };
        static readonly string[] LightPrefixes = { "white_light_donut", "haze3" };
        /// <summary>
        /// Shared with Spotlight: Abandon fills it through Darken and Out, and Spotlight later
        /// calls Up at her x.
        /// </summary>
        internal static readonly Lamps Lights = new Lamps();

        public static ResidentRoom Make(Corpse corpse)
        {
            var room = new ResidentRoom(Name);
            room.ResidentPath = ResidentPath;
            room.KeepResident = true;
            room.StandDown = new[] { "Boss Scene/Battle Scene" };
            room.Gates = "Boss Scene/Gates";
            room.CameraLock = "Boss Scene/CamLock Boss";
            room.ResidentMusic = Settings.Abandoned.Value ? null : HerMusic;
            room.DefeatedEvents = new[] { "HUNTER QUEEN DEFEATED" };
            room.InnerLeft = 133.83f;
            room.InnerRight = GateFace;
            room.Floor = 18f;
            room.Roof = 31.92f;
            room.EntersFromRight = () => true;
            room.PlaceAt = () => Settings.PlaceAt.Value;
            // A positive StartLineX setting wins; zero or a negative value falls back to GateFace
            // - WalkInDepth.
            room.StartLine = () => Settings.StartLineX.Value > 0f ? Settings.StartLineX.Value : GateFace - WalkInDepth;
            room.Live = () => Shelf.Ready("Bone Hunter") && !LabBridge.Sweeping
                && (corpse.ByCorpse || Settings.AlwaysHis.Value);
            room.Spawn = Body.Spawn;
            room.Started = arena => { if (!Settings.Abandoned.Value) Title.ShowBig("BONEMASTER"); };
            room.Ended = _ => Win(room);
            room.Begun = _ => Begins(room);
            room.Staged = arena =>
            {
                NoChallenge(room);
                var him = arena.Wave.GetComponentInChildren<HealthManager>(true);
                if (him != null)
                {
                    // The corpse arrives through a separate event, so it is kept in a captured
                    // variable. HeartDeath reads it through the lambda only when it needs it, so a
                    // corpse emitted after OnDeath fires can still be found.
                    GameObject fallen = null;
                    var deathEffects = him.GetComponent<EnemyDeathEffects>();
                    if (deathEffects != null) deathEffects.CorpseEmitted += gameObject => fallen = gameObject;
                    him.OnDeath += () =>
                    {
                        Recording.Stop();
                        Runner.Run(HeartDeath.Play(him.gameObject, () => fallen, room, text => Beat(arena, text)));
                    };
                }
                else BonemasterPlugin.Log.LogWarning("room: no body of his staged; his death will be the kit's");
                // The challenge switch-off and the death wiring above apply in both modes; only
                // what follows is for the abandoned theatre.
                if (!Settings.Abandoned.Value) return;
                Abandon(room);
                Recording.Play();
            };
            Settings.Abandoned.SettingChanged += (_, _) => room.ResidentMusic = Settings.Abandoned.Value ? null : HerMusic;
            return room;
        }

        static void NoChallenge(ResidentRoom room)
        {
            var challenge = room.Object(ChallengePath);
            if (challenge != null) challenge.SetActive(false);
            else BonemasterPlugin.Log.LogWarning("room: no \"" + ChallengePath + "\" to switch off");
        }

        internal static GameObject Her() => InRoom(ResidentPath);

        internal static GameObject InRoom(string path)
        {
            var scene = default(Scene);
            // Scans loaded scenes from last to first and stops at the first loaded one named Name.
            // If none is found, the method returns null.
            for (var i = SceneManager.sceneCount - 1; i >= 0 && !scene.IsValid(); i--)
            {
                var loaded = SceneManager.GetSceneAt(i);
                if (loaded.name == Name && loaded.isLoaded) scene = loaded;
            }
            if (!scene.IsValid()) return null;
            // The first path segment is matched against root names and the rest is found with
            // Transform.Find under that root. For example, "Boss Scene/Hunter Queen Boss" gives
            // root "Boss Scene" and child "Hunter Queen Boss". Every root with the same name is
            // tried, and a path with no slash returns the root itself.
            var slash = path.IndexOf('/');
            var first = slash < 0 ? path : path.Substring(0, slash);
            foreach (var root in scene.GetRootGameObjects())
            {
                if (root.name != first) continue;
                if (slash < 0) return root;
                var found = root.transform.Find(path.Substring(slash + 1));
                if (found != null) return found.gameObject;
            }
            return null;
        }

        static void Abandon(ResidentRoom room)
        {
            var stage = room.Object(BossScene);
            if (stage == null) { BonemasterPlugin.Log.LogWarning("room: no \"" + BossScene + "\"; her theatre is left as it is"); return; }
            var scene = stage.scene;
            // Starts the shared set afresh for this scene before collecting.
            Lights.Clear();
            foreach (var root in scene.GetRootGameObjects())
            {
                // Includes inactive descendants. The activeSelf check then skips objects that are
                // off themselves, but keeps active children under inactive parents.
                var all = root.GetComponentsInChildren<Transform>(true);
                for (var i = 0; i < all.Length; i++)
                {
                    Transform part = all[i];
                    if (!part.gameObject.activeSelf) continue;
                    // Lamp prefixes are checked first, then light prefixes, then audience, so a
                    // name that matches several lists is handled only by the first.
                    if (Array.Exists(LampPrefixes, p => part.name.StartsWith(p))) Lights.Darken(part);
                    else if (Array.Exists(LightPrefixes, p => part.name.StartsWith(p))) Lights.Out(part.gameObject);
                    else if (Array.Exists(AudiencePrefixes, p => part.name.StartsWith(p))) part.gameObject.SetActive(false);
                }
            }
            var glow = room.Object(Glow);
            if (glow != null) glow.SetActive(false);
            else BonemasterPlugin.Log.LogWarning("room: no \"" + Glow + "\" to switch off for the abandoned theatre");
            var singing = room.Object(Singing);
            if (singing != null) singing.SetActive(false);
            else BonemasterPlugin.Log.LogWarning("room: no \"" + Singing + "\" to switch off for the abandoned theatre");
            var her = Her();
            // Hidden rather than destroyed, because Spotlight.Due needs Her() to still find her
            // and Play turns her back on.
            if (her != null) her.SetActive(false);
        }

        static void Begins(ResidentRoom room)
        {
            // In abandoned mode nothing is singing or dancing, so there is nothing to end.
            if (Settings.Abandoned.Value) return;
            var singing = room.Object(Singing);
            if (singing != null) foreach (var machine in singing.GetComponents<PlayMakerFSM>()) machine.SendEvent("INTRO SING END");
            var her = room.Object(ResidentPath);
            if (her == null) return;
            foreach (var source in her.GetComponentsInChildren<AudioSource>(true))
            {
                // Only playing sources named DanceLoop are faded; silent ones are left alone.
                if (source.gameObject.name != DanceLoop || !source.isPlaying) continue;
                Runner.Run(FadeOut(source, DanceFade));
            }
        }

        static IEnumerator FadeOut(AudioSource source, float seconds)
        {
            // The fade is linear. With 0.15 s, volume is about half after 0.075 s. The loop stops
            // early if the source is destroyed.
            var from = source.volume;
            for (var t = 0f; t < seconds && source != null; t += Time.deltaTime)
            {
                source.volume = from * (1f - t / seconds);
                yield return null;
            }
            if (source == null) yield break;
            // Stops the source and then restores the starting volume, so a later play is not
            // silent.
            source.Stop();
            source.volume = from;
        }

        /// <summary>
        /// Outside DEBUG builds, calls to Beat and the evaluation of their arguments are removed.
        /// </summary>
        [Conditional("DEBUG")]
        internal static void Beat(Arena a, string text)
        {
            _ = a != null && a.Wave.GetComponentInChildren<HealthManager>(true) != null;
        }

        static void Win(ResidentRoom room)
        {
            // Win sends the player to the "Ant_Queen" scene at "door_wakeOnGround", with the delay
            // from LeaveAfter.
            room.Leave("Ant_Queen", "door_wakeOnGround", Settings.LeaveAfter.Value);
        }
    }
}
