/*
 * Builds a fixed set of inactive clones of a particle effect and replays them in rotation, each
 * play restarting one clone at a position, angle and scale. The constructor strips state machines,
 * mutes unwanted parts and records each kept part's base size, speed and gravity, which Play
 * always scales from. Static Find locates a template child in the loaded scenes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BossKit.Core
{
    /// <summary>
    /// A burst of one of the game's particle effects, played over and over from a few ready copies taken
    /// in turn, so two bursts close together draw both instead of one cut short. The copies lose their
    /// state machines, and parts whose names hold one of the given words are silenced.
    /// </summary>
    internal sealed class Puff
    {
        sealed class Copy
        {
            public GameObject Go;
            /// <summary>
            /// Base multipliers are read at build time, so scaling never compounds: a part sized 2
            /// plays at 3 with scale 1.5, then at 2 again with scale 1.
            /// </summary>
            public readonly List<(ParticleSystem ps, float size, float speed, float gravity)> Parts
                = new List<(ParticleSystem, float, float, float)>();
        }
        readonly List<Copy> copies = new List<Copy>();
        int next;

        public bool Ready => copies.Count > 0;

        public Puff(GameObject template, Transform parent, int count, string name, params string[] without)
        {
            // A null template, or a count of zero or less, leaves no copies, so Ready is false and
            // Play does nothing.
            if (template == null) return;
            // the copies are made under an inactive holder, so nothing on them wakes before their state
            // machines are taken off
            var building = new GameObject(name + " (building)");
            building.SetActive(false);
            for (int i = 0; i < count; i++)
            {
                var go = UnityEngine.Object.Instantiate(template, building.transform);
                go.name = name;
                foreach (var b in go.GetComponentsInChildren<Behaviour>(true))
                    if (b is PlayMakerFSM) UnityEngine.Object.Destroy(b);
                var copy = new Copy { Go = go };
                foreach (var ps in go.GetComponentsInChildren<ParticleSystem>(true))
                {
                    // A silenced part neither emits nor draws, and it is left out of Parts, so
                    // Play never rescales it.
                    if (Array.Exists(without, w => ps.name.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        var emission = ps.emission;
                        emission.enabled = false;
                        var renderer = ps.GetComponent<Renderer>();
                        if (renderer != null) renderer.enabled = false;
                        continue;
                    }
                    var m = ps.main;
                    m.playOnAwake = false;
                    copy.Parts.Add((ps, m.startSizeMultiplier, m.startSpeedMultiplier, m.gravityModifierMultiplier));
                }
                // Each copy is switched off before it leaves the inactive holder, so it stays
                // dormant under parent until played and is gone from the holder before the holder
                // is destroyed.
                go.SetActive(false);
                go.transform.SetParent(parent, false);
                copies.Add(copy);
            }
            UnityEngine.Object.Destroy(building);
        }

        /// <summary>scale multiplies the burst's size, speed and gravity; angle turns it</summary>
        public void Play(Vector3 at, float scale = 1f, float angle = 0f)
        {
            if (copies.Count == 0) return;
            // Copies are taken in turn: with three copies, plays use 0, 1, 2, 0 and so on.
            var p = copies[next++ % copies.Count];
            p.Go.SetActive(false);   // off and on again, so a copy still playing its last burst
            p.Go.transform.position = at; // starts over where it is asked for
            p.Go.transform.rotation = Quaternion.Euler(0f, 0f, angle);
            p.Go.SetActive(true);
            foreach (var (ps, size, speed, gravity) in p.Parts)
            {
                var m = ps.main;
                m.startSizeMultiplier = size * scale;
                m.startSpeedMultiplier = speed * scale;
                m.gravityModifierMultiplier = gravity * scale;
                // Clear then Play, both including children, drops particles left from an earlier
                // burst and starts the part again.
                ps.Clear(true);
                ps.Play(true);
            }
        }

        /// <summary>Turns every copy off.</summary>
        public void Quiet()
        {
            foreach (var c in copies)
                if (c.Go != null) c.Go.SetActive(false);
        }

        /// <summary>
        /// The named child of the first object in the loaded scenes whose name starts with owner and that
        /// has such a child.
        /// </summary>
        public static GameObject Find(string owner, string child)
        {
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                var scene = SceneManager.GetSceneAt(i);
                if (!scene.isLoaded) continue;
                foreach (var root in scene.GetRootGameObjects())
                    foreach (var t in root.GetComponentsInChildren<Transform>(true))
                        if (t.name.StartsWith(owner) && t.Find(child) is Transform c)
                            return c.gameObject;
            }
            return null;
        }
    }
}
