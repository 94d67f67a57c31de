/*
 * Builds new voice tables for him and swaps them into his state machine. Want asks for the Scout's
 * cries to be loaded. Prepare then takes the clips of the voice table on his T Slash Antic state,
 * drops the counter line and adds whichever Scout cries loaded. It sorts them by name into quick,
 * large and wind-up sets and clones his table once per set. Build runs after Prepare and points
 * every action still on the stock table at the wind-up copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BossKit.Core;
using BossKit.Fight;
using BossKit.World;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Silksong.FsmUtil;
using UnityEngine;
using FsmFind = HutongGames.PlayMaker.Actions.FindChild;

namespace Bonemaster.Boss
{
    /// <summary>
    /// His voice. His stock yelp lines, bar the counter line, and the Scout's
    /// cries are sorted into quick, wind-up and large tables, with a table of
    /// wound cries beside them. Every action that played the stock yelp table
    /// plays the wind-up one instead.
    /// </summary>
    internal sealed class Voices : Part<Kit>
    {
        /// <summary>
        /// The tables Prepare hands out. A size whose set came out empty holds his own stock table,
        /// and Wound is null when no wound cry loaded.
        /// </summary>
        public sealed class Sizes
        {
            public RandomAudioClipTable Quick;
            public RandomAudioClipTable WindUp;
            public RandomAudioClipTable Large;
            public RandomAudioClipTable Wound;
        }

        /// <summary>
        /// Build matches this against table names. The copies are renamed, so they never match it.
        /// </summary>
        private const string Stock = "bone_hunter_yelp";

        private static readonly string[] WoundLines = { "bone_hunter_sharp_02", "bone_hunter_sharp_03", "bone_hunter_sharp_07" };
        /// <summary>
        /// The format pads to two digits, so i = 1 gives bone_hunter_child_cry_01 and i = 18 gives
        /// bone_hunter_child_cry_18.
        /// </summary>
        private static readonly string[] Scout = Enumerable.Range(1, 18).Select(i => $"bone_hunter_child_cry_{i:00}").ToArray();
        private const string ScoutFile = "audiocuesstatic_assets_areaant";

        /// <summary>
        /// His stock line that is kept out of his new tables.
        /// </summary>
        public const string CounterLine = "bone_hunter_yelp_01";

        /// <summary>
        /// Ask for the Scout's cries to be loaded.
        /// </summary>
        public static void Want()
        {
            // This only asks for the cries. Prepare checks each one with Sound.Pick and leaves out
            // any that did not load.
            foreach (var c in Scout) Borrow.Ask<AudioClip>(c, ScoutFile);
        }

        public override string Name => "Voices";

        public override void Prepare(Kit k)
        {
            var his = k.Fsm.Fsm.GetState("T Slash Antic")
                ?.GetFirstActionOfType<AudioPlayRandomVoiceFromTable>()?.audioClipTable;
            // Without his table, k.Lines is not touched and no Owner is added.
            if (his == null)
            {
                BonemasterPlugin.Log.LogWarning(
                    "voices: no bone_hunter_yelp table on T Slash Antic; his stock lines stay as they are");
                return;
            }

            // his stock lines bar the counter line, then the Scout's cries
            var all = new List<AudioClip>(Lines(his).Where(c => c.name != CounterLine));
            foreach (var cue in Scout)
            {
                var clip = Sound.Pick(cue);
                if (clip != null) all.Add(clip);
                else BonemasterPlugin.Log.LogWarning($"voices: the Scout's {cue} is not loaded; left out");
            }

            // Sorting is by clip name alone: yelp_02 goes to quick, child_cry_17 to large, and a
            // name on neither list, such as yelp_05, goes to wind-up.
            var quick = all.Where(c => QuickLines.Contains(c.name)).ToArray();
            var large = all.Where(c => LargeLines.Contains(c.name)).ToArray();
            var windUp = all.Where(c => !QuickLines.Contains(c.name) && !LargeLines.Contains(c.name)).ToArray();
            var made = new List<UnityEngine.Object>();
            RandomAudioClipTable Size(string name, AudioClip[] clips)
            {
                // An empty set reuses his own table instead of getting an empty copy. Only real
                // copies go into made, so Owner never destroys his table.
                if (clips.Length == 0) return his;
                var table = Copy(his, name, clips);
                made.Add(table);
                return table;
            }

            // the wound cries that are loaded; any that are not are left out
            var wound = WoundLines.Select(n => Sound.Pick(n)).Where(c => c != null).ToArray();
            if (wound.Length < WoundLines.Length)
                BonemasterPlugin.Log.LogWarning(
                    $"voices: {WoundLines.Length - wound.Length} of his wound cries are not loaded; " +
                    $"his stagger cries with {wound.Length}");
            k.Lines = new Sizes
            {
                Quick = Size("bonemaster_quick", quick),
                WindUp = Size("bonemaster_windup", windUp),
                Large = Size("bonemaster_large", large),
                Wound = wound.Length == 0 ? null : Size("bonemaster_wound", wound),
            };
            // Ties the copies to his object: when it is destroyed, Owner destroys every table in
            // made.
            k.Self.AddComponent<Owner>().Tables = made.ToArray();
        }

        public override void Build(Kit k)
        {
            // When Prepare set no wind-up table, his actions keep the stock one.
            var t = k.Lines?.WindUp;
            if (t == null) return;
            // Every state is searched, so each action that named the stock table now plays wind-up
            // cries, not only the one on T Slash Antic.
            foreach (var state in k.Fsm.FsmStates)
            foreach (var voice in state.GetActionsOfType<AudioPlayRandomVoiceFromTable>())
            {
                if (voice.audioClipTable == null || voice.audioClipTable.name != Stock) continue;
                voice.audioClipTable = t;
            }
        }

        private static readonly string[] QuickLines =
        {
            "bone_hunter_yelp_02", "bone_hunter_yelp_03", "bone_hunter_yelp_04",
            "bone_hunter_yelp_06", "bone_hunter_yelp_07", "bone_hunter_yelp_08",
            "bone_hunter_child_cry_08", "bone_hunter_child_cry_12", "bone_hunter_child_cry_14",
        };
        private static readonly string[] LargeLines =
        {
            "bone_hunter_yelp_11", "bone_hunter_yelp_13", "bone_hunter_yelp_16",
            "bone_hunter_child_cry_01", "bone_hunter_child_cry_07", "bone_hunter_child_cry_17",
        };

        /// <summary>
        /// The clips behind a table, read through its private clips field.
        /// </summary>
        private static IEnumerable<AudioClip> Lines(RandomAudioClipTable table)
        {
            // Reads the private array by reflection. If the field is missing or is not an array,
            // no clips are yielded.
            if (!(ClipsField?.GetValue(table) is Array entries)) yield break;
            var clip = ClipsField.FieldType.GetElementType()?.GetField("Clip");
            foreach (var entry in entries)
                if (clip?.GetValue(entry) is AudioClip c) yield return c;
        }

        private static readonly FieldInfo ClipsField =
            typeof(RandomAudioClipTable).GetField("clips", BindingFlags.Instance | BindingFlags.NonPublic);

        private static RandomAudioClipTable Copy(RandomAudioClipTable his, string name, AudioClip[] clips)
        {
            // Cloning his table keeps all his other settings. Only the clip entries are replaced,
            // one new entry per clip, and Activator may use a non-public constructor to make them.
            var table = UnityEngine.Object.Instantiate(his);
            table.name = name;
            var kind = ClipsField.FieldType.GetElementType();
            var clipField = kind.GetField("Clip");
            var entries = Array.CreateInstance(kind, clips.Length);
            for (int i = 0; i < clips.Length; i++)
            {
                var e = Activator.CreateInstance(kind, true);
                clipField.SetValue(e, clips[i]);
                entries.SetValue(e, i);
            }
            ClipsField.SetValue(table, entries);
            return table;
        }

        private sealed class Owner : MonoBehaviour
        {
            public UnityEngine.Object[] Tables = Array.Empty<UnityEngine.Object>();
            private void OnDestroy()
            {
                foreach (var t in Tables) if (t != null) Destroy(t);
            }
        }
    }
}
