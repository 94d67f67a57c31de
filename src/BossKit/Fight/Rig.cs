/*
 * What every part of a boss's fight builds on: the boss's object, its PlayMaker machine and the
 * components the parts reach for, which move each state belongs to, and the handlers that put the
 * boss back when a move is cut short. The rig is made when the machine starts, before any part
 * builds; the builder sets Decide and MoveEnd. States, transitions and actions added while the
 * machine is rewritten are made live by Relink, which the builder runs once everything is added
 * and which may run again.
 */
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using Silksong.FsmUtil;
using UnityEngine;

namespace BossKit.Fight;

/// <summary>
/// A boss as its parts see it: its object and machine, the states where it decides and where its
/// moves end, its phase, and the bookkeeping of which move owns which state.
/// </summary>
internal class Rig
{
    /// <summary>
    /// The boss's own voice sources start with this name.
    /// </summary>
    private const string VoiceName = "Audio Loop Voice";

    public readonly GameObject Self;
    public readonly PlayMakerFSM Fsm;
    public readonly Rigidbody2D Body;
    public readonly tk2dSpriteAnimator Anim;
    public readonly HealthManager Health;
    /// <summary>The damage the boss's body deals on contact.</summary>
    public readonly DamageHero Touch;

    /// <summary>Where the boss decides on its next move.</summary>
    public FsmState Decide;
    /// <summary>The state a finished move hands back to.</summary>
    public FsmState MoveEnd;
    /// <summary>A move's event to the first state it leads to.</summary>
    public readonly Dictionary<string, string> Entry = new();
    /// <summary>A state's name to the move it belongs to.</summary>
    public readonly Dictionary<string, string> MoveOf = new();
    /// <summary>
    /// The fight's phase. It starts at 1: phase gates name the phases from 2, and at 0 the first
    /// phase would be counted as still to come.
    /// </summary>
    public int Phase = 1;

    private readonly List<Action> interrupts = new();

    public Rig(PlayMakerFSM fsm)
    {
        Fsm = fsm;
        Self = fsm.gameObject;
        Body = Self.GetComponent<Rigidbody2D>();
        Anim = Self.GetComponent<tk2dSpriteAnimator>();
        Health = Self.GetComponent<HealthManager>();
        Touch = Self.GetComponent<DamageHero>();
    }

    /// <summary>His drawings face left, so a negative x scale faces him right.</summary>
    public bool FacingRight => Self.transform.localScale.x < 0;

    /// <summary>The hero's x less his; 0 without a hero.</summary>
    public float DX => HeroController.instance != null
        ? HeroController.instance.transform.position.x - Self.transform.position.x
        : 0f;

    /// <summary>The first object of this name under the boss, inactive ones included; null if none.</summary>
    public GameObject Child(string name)
    {
        foreach (var t in Self.GetComponentsInChildren<Transform>(true))
            if (t != Self.transform && t.name == name)
                return t.gameObject;
        return null;
    }

    /// <summary>Plays one of the boss's clips by name.</summary>
    public void Play(string clip)
    {
        if (Anim != null) Anim.Play(clip);
    }

    /// <summary>Adds a state of this name to the machine, belonging to the move.</summary>
    public FsmState New(string move, string name)
    {
        var state = Fsm.AddState(name);
        MoveOf[name] = move;
        return state;
    }

    /// <summary>An event that leads to the state from wherever the machine is.</summary>
    public void Global(string evt, FsmState to) => Fsm.AddGlobalTransition(evt, to.Name);

    /// <summary>Registers what to put back when a move is cut short.</summary>
    public void OnInterrupt(Action a) => interrupts.Add(a);

    /// <summary>
    /// Cuts short whatever runs: every handler runs, in the order given, and one that throws is
    /// logged without stopping the rest.
    /// </summary>
    public void Interrupt()
    {
        foreach (var a in interrupts)
        {
            try { a(); }
            catch (Exception e) { Kit.Log.LogError($"{Self.name}: an interrupt handler failed: {e}"); }
        }
    }

    /// <summary>The boss's own voice source, or null when it has none.</summary>
    public AudioSource Voice()
    {
        foreach (var source in Self.GetComponentsInChildren<AudioSource>(true))
            if (source.name.StartsWith(VoiceName, StringComparison.Ordinal))
                return source;
        return null;
    }

    /// <summary>See <see cref="Relink(PlayMakerFSM)"/>.</summary>
    public void Relink() => Relink(Fsm);

    /// <summary>
    /// Makes what was added to a running machine live: every action knows its state and machine,
    /// every transition, global ones included, points at its state object, and every event they
    /// name is among the machine's events. Running it again changes nothing.
    /// </summary>
    public static void Relink(PlayMakerFSM fsm)
    {
        var f = fsm.Fsm;
        var events = new List<FsmEvent>(f.Events ?? Array.Empty<FsmEvent>());
        foreach (var s in f.States)
        {
            foreach (var a in s.Actions)
            {
                a.Fsm = f;
                a.State = s;
            }
            foreach (var t in s.Transitions) Link(t);
        }
        foreach (var t in f.GlobalTransitions ?? Array.Empty<FsmTransition>()) Link(t);
        f.Events = events.ToArray();

        void Link(FsmTransition t)
        {
            t.ToFsmState = f.GetState(t.ToState);
            if (t.FsmEvent != null && !events.Contains(t.FsmEvent)) events.Add(t.FsmEvent);
        }
    }
}
