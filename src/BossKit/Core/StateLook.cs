/*
 * Plays effect recipes on a GameObject whenever the named PlayMaker machine on it enters a new
 * state. Attach finds the machine, reuses or adds one component per machine, and the JSON overload
 * fills the state-to-recipe map through Map. Each Update compares the active state name with the
 * last one seen. On a change it releases the old state's held batches, then plays every recipe
 * mapped to the new state and keeps the batches of held entries. Disabling the component stops the
 * held batches and forgets the last state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace BossKit.Core;

/// <summary>
/// Makes a body wear a recipe for the state its own machine is in. Watches the active state
/// and plays whatever it was told to for it. Nothing in it knows which body it is on:
/// hand it any GameObject and the name of a machine on it.
///
/// Held recipes are released when the state changes, and stopped outright when the
/// component is disabled.
/// </summary>
[DefaultExecutionOrder(31000)]
internal sealed class StateLook : MonoBehaviour {
    /// <summary>
    /// Update does nothing while this is null, so a component added by hand stays idle until it is
    /// set.
    /// </summary>
    public PlayMakerFSM Fsm;
    /// <summary>
    /// Whether the body's sprites are drawn facing left. Together with the body's scale it
    /// decides which way the recipes face.
    /// </summary>
    public bool DrawnFacingLeft = true;

    public static StateLook Attach(GameObject body,
                                   string fsm = "Control", bool drawnFacingLeft = true) {
        PlayMakerFSM machine = PlayMakerFSM.FindFsmOnGameObject(body, fsm);
        if (machine == null) {
            Kit.Log.LogWarning($"look: {body.name} has no machine {fsm}");
            return null;
        }
        // There is one component per machine. Calling Attach again for the same machine returns
        // the existing component with only its facing updated, so its map is kept and added to.
        StateLook l = body.GetComponents<StateLook>().FirstOrDefault(l => l.Fsm == machine)
                      ?? body.AddComponent<StateLook>();
        l.Fsm = machine;
        l.DrawnFacingLeft = drawnFacingLeft;
        return l;
    }

    /// <summary>
    /// From the file: { "looks": { "fsm": "Control", "facingLeft": true,
    /// "states": { "Idle": ["rosary shells","drift of motes"], "Attack End": "after snap held" } } }.
    /// </summary>
    public static StateLook Attach(GameObject body, JObject file) {
        JObject cfg = file?["looks"] as JObject;
        if (cfg == null) {
            Kit.Log.LogWarning($"look: no \"looks\" for {body.name}");
            return null;
        }
        StateLook l = Attach(body, (string)cfg["fsm"] ?? "Control", (bool?)cfg["facingLeft"] ?? true);
        if (l == null || !(cfg["states"] is JObject states)) return l;
        foreach (JProperty p in states.Properties()) {
            // Each state may name one recipe, an array of them, or an object with "play" and
            // "held". Any other token type is skipped.
            switch (p.Value) {
                case JValue v when v.Type == JTokenType.String:
                    l.Map(p.Name, (string)v);
                    break;
                case JArray a:
                    foreach (JToken t in a) l.Map(p.Name, (string)t);
                    break;
                case JObject o: // { "play": ["name"], "held": true }
                    bool held = (bool?)o["held"] ?? false;
                    foreach (JToken t in o["play"] as JArray ?? new JArray())
                        l.Map(p.Name, (string)t, held);
                    break;
            }
        }
        return l;
    }

    /// <summary>The recipe, optionally held until the state ends.</summary>
    public StateLook Map(string state, string recipe, bool held = false) {
        if (!map.TryGetValue(state, out Entry e)) map[state] = e = new();
        e.Recipes.Add(recipe);
        // Mapping the same recipe twice adds it twice, so it plays twice. Held is OR-ed, so one
        // held mapping makes every recipe of that state held.
        e.Held |= held;
        if (!Recipe.Has(recipe))
            Kit.Log.LogWarning($"look: {name}'s {state} plays {recipe}, which is not a recipe (yet)");
        return this;
    }

    private readonly Dictionary<string, Entry> map = new();
    private readonly List<Recipe.Player> held = new();
    private string last = "";

    /// <summary>
    /// True when the sign of the x scale disagrees with the drawing. Drawn facing left, an x scale
    /// of -1 gives true and an x scale of 1 gives false.
    /// </summary>
    private bool FacingRight => transform.localScale.x < 0 == DrawnFacingLeft;

    private sealed class Entry {
        public readonly List<string> Recipes = new();
        public bool Held;
    }

    /// <summary>
    /// The high execution order runs this after components of lower order each frame, so a state
    /// entered earlier in the frame is seen in the same frame.
    /// </summary>
    private void Update() {
        if (Fsm == null) return;
        // A null state name reads as empty, which matches the initial last value, so a machine
        // with no active state triggers nothing.
        string state = Fsm.ActiveStateName ?? "";
        if (state == last) return;
        last = state;

        ReleaseHeld();
        if (!map.TryGetValue(state, out Entry e)) return;
        foreach (string r in e.Recipes) {
            Recipe.Player batch = Recipe.Play(r, transform, FacingRight);
            if (batch != null && e.Held) held.Add(batch);
        }
    }

    private void ReleaseHeld() {
        foreach (Recipe.Player batch in held)
            if (batch != null) batch.Release();
        held.Clear();
    }

    private void OnDisable() {
        foreach (Recipe.Player batch in held)
            if (batch != null) batch.Stop();
        held.Clear();
        // Clearing the remembered state makes the current state's recipes play again on the first
        // Update after re-enabling.
        last = "";
    }
}
