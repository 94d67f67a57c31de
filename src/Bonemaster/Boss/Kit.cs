/*
 * The Bonemaster's rig: what his moves share beyond the plain rig. It reads where the hero is
 * against him and his arena, plays his wind-ups, voice lines and streaks, keeps the books on his
 * moves (which state begins which move, the last one begun, whether he has moved since his move
 * end, the miss counts his menus share) and holds the fight's state that one move leaves for
 * another. Made by Brain.Build when his machine starts, after the settings are bound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Bonemaster.Boss.Moves;
using BossKit.Core;
using BossKit.Fight;
using BossKit.World;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Silksong.FsmUtil;
using UnityEngine;

namespace Bonemaster.Boss;

/// <summary>
/// Him, as his moves see him: the rig with his arena, his voice and pitch, the bookkeeping of his
/// moves and menus, and what the moves hand on to each other.
/// </summary>
internal sealed class Kit : Rig
{
    /// <summary>How far a ray looks for a wall when he has no arena.</summary>
    private const float NoArenaReach = 30f;
    private const int Terrain = 1 << 8;

    private static readonly MethodInfo CloneOf =
        typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
    /// <summary>The game keeps a body's stock recoil speed in this private field.</summary>
    private static readonly FieldInfo RecoilBase =
        typeof(Recoil).GetField("recoilSpeedBase", BindingFlags.Instance | BindingFlags.NonPublic);

    /// <summary>The arena he stands in, from his parents; null outside one.</summary>
    public readonly Arena Arena;
    /// <summary>His sounds' pitch: the square root of 1 / his scale, so a bigger him sounds lower.</summary>
    public readonly float PitchScale;
    public readonly Menus Menus = new();
    /// <summary>The misses of each move on his menus, shared by every menu.</summary>
    public readonly SharedCounts Owed = new();
    /// <summary>Moves whose begin does not count as his having moved.</summary>
    public readonly HashSet<string> Neutral = new();
    /// <summary>A wind-up state to its quick clip.</summary>
    public readonly Dictionary<string, string> QuickWindUps = new();
    public Voices.Sizes Lines;

    // What one move leaves for another.
    /// <summary>The phase a crossed gate owes a roar for; 0 when none is owed.</summary>
    public int RoarDue;
    /// <summary>Told the new phase when a gate is crossed.</summary>
    public Action<int> PhaseCrossed;
    public int LungesInChain;
    /// <summary>Set while a wind-up replays quick after a block.</summary>
    public bool Replaying;
    /// <summary>Whether he clings to the left wall.</summary>
    public bool ClingLeft;
    public float? DiveAim;
    /// <summary>The state a retreat hands on to; null for his decision.</summary>
    public string RetreatThen;
    /// <summary>Whether a retreat opens the gap to the distance given; null while retreats are off.</summary>
    public Func<float, bool?> RetreatClears;
    /// <summary>The distance the band dash in progress was taken from.</summary>
    public float BandFrom;
    /// <summary>The length of one band dash, and how many may chain.</summary>
    public float BandDash;
    public int BandDashes;
    /// <summary>The length of his menu backstep.</summary>
    public float EvadeLength;

    private float? stockShove;

    public Kit(PlayMakerFSM fsm) : base(fsm)
    {
        Arena = Self.transform.GetComponentInParent<Arena>();
        PitchScale = Mathf.Sqrt(1f / Brain.Scale.K);
    }

    /// <summary>The last move begun.</summary>
    public string LastMove { get; private set; }

    /// <summary>Whether a move that is not neutral has begun since he was last at his move end.</summary>
    public bool Moved { get; set; }

    /// <summary>The hero's y less his; 0 without a hero.</summary>
    public float DY => HeroController.instance != null
        ? HeroController.instance.transform.position.y - Self.transform.position.y
        : 0f;

    /// <summary>Whether the hero is on the side he faces.</summary>
    public bool HeroInFront => FacingRight ? DX >= 0 : DX <= 0;

    /// <summary>Whether the hero slides down or clings to a wall.</summary>
    public bool HeroOnWall => HeroController.instance != null
        && (HeroController.instance.cState.wallSliding || HeroController.instance.cState.wallClinging);

    /// <summary>The name of the drawing he shows; empty when none.</summary>
    public string Drawing => Self.GetComponent<tk2dSprite>() is { } sprite && sprite.CurrentSprite != null
        ? sprite.CurrentSprite.name
        : "";

    /// <summary>Turns him to the hero; without a hero, or level with one, he stays as he is.</summary>
    public void FaceHero()
    {
        var dx = DX;
        if (dx == 0) return;
        var s = Self.transform.localScale;
        Self.transform.localScale = new Vector3(dx > 0 ? -Mathf.Abs(s.x) : Mathf.Abs(s.x), s.y, s.z);
    }

    /// <summary>
    /// The room from him to the wall on the side of <paramref name="dir"/>: the arena's inner wall,
    /// or without an arena the terrain a ray finds.
    /// </summary>
    public float RoomTo(float dir)
    {
        var x = Self.transform.position.x;
        if (Arena != null) return dir > 0 ? Arena.InnerRight - x : x - Arena.InnerLeft;
        var hit = Physics2D.Raycast(Self.transform.position, new Vector2(dir > 0 ? 1 : -1, 0), NoArenaReach, Terrain);
        return hit.collider != null ? hit.distance : NoArenaReach;
    }

    /// <summary>The room behind him.</summary>
    public float RoomBehind() => RoomTo(FacingRight ? -1 : 1);

    /// <summary>
    /// Whether backing off opens the gap to the hero to <paramref name="inside"/>: a retreat's
    /// answer while retreats are on, or else whether his band dashes, as far as the room behind
    /// him lets them go, cover what is missing.
    /// </summary>
    public bool CanBackOut(float inside)
    {
        if (RetreatClears?.Invoke(inside) is bool clears) return clears;
        var room = RoomBehind() - Stock.WallMargin;
        return room >= Stock.DashLeast && Mathf.Min(room, BandDash * BandDashes) >= inside - Mathf.Abs(DX);
    }

    /// <summary>
    /// Makes the state's wind-up the clip of these drawings lasting the seconds given, and returns
    /// its length; 0 when the clip or the state's animation is missing.
    /// </summary>
    public float WindUp(string state, string clip, float seconds, params string[] drawings)
    {
        var made = Held(clip, seconds, drawings);
        var play = Fsm.Fsm.GetState(state)?.GetFirstActionOfType<Tk2dPlayAnimationWithEvents>();
        if (made == null || play == null) return 0;
        play.clipName = clip;
        return made.frames.Length / made.fps;
    }

    /// <summary>
    /// Makes the quick wind-up clip of the state, played in its place when it replays, and returns
    /// its length; 0 when it could not be made.
    /// </summary>
    public float QuickWindUp(string state, string clip, float seconds, params string[] drawings)
    {
        var made = Held(clip, seconds, drawings);
        if (made == null) return 0;
        QuickWindUps[state] = clip;
        return made.frames.Length / made.fps;
    }

    // The drawings spread evenly over the seconds.
    private tk2dSpriteAnimationClip Held(string clip, float seconds, string[] drawings)
    {
        if (!(seconds > 0) || drawings.Length == 0) return null;
        var fps = drawings.Length / seconds;
        return Clips.Splice(Self, clip, fps, false, new Clips.Segment { Drawings = drawings, Fps = fps });
    }

    /// <summary>
    /// Restarts a streak along a velocity, from <paramref name="at"/> (his position if not given)
    /// to half of <paramref name="length"/> ahead of it.
    /// </summary>
    public void StreakAlong(GameObject streak, Vector2 v, float length, Vector3? at = null)
    {
        if (streak == null || v == Vector2.zero) return;
        var along = v.normalized;
        var from = at ?? Self.transform.position;
        streak.transform.position = from + (Vector3)(along * (length * 0.5f));
        // Under his flip the streak's x is mirrored, so the angle is taken in his own space.
        var angle = Mathf.Atan2(along.y, FacingRight ? -along.x : along.x) * Mathf.Rad2Deg;
        streak.transform.localRotation = Quaternion.Euler(0f, 0f, angle);
        streak.SetActive(false);
        streak.SetActive(true);
    }

    /// <summary>A line from the table in his voice, at his pitch; nothing for a null table.</summary>
    public void Say(RandomAudioClipTable t, float volume = 1)
    {
        if (t == null || t.SelectClip(true) is not { } clip) return;
        var pitch = t.SelectPitch() * PitchScale;
        var voice = Voice();
        if (voice == null)
        {
            Sound.Play(clip, Self.transform.position, pitch, volume);
            return;
        }
        // A new line cuts off the one before.
        voice.Stop();
        voice.pitch = pitch;
        voice.PlayOneShot(clip, volume);
    }

    /// <summary>Whether hits knock him back.</summary>
    public void Shoveable(bool on)
    {
        var recoil = Self.GetComponent<Recoil>();
        if (recoil != null) recoil.enabled = on;
    }

    /// <summary>How fast hits knock him back; null puts back his stock speed.</summary>
    public void ShoveSpeed(float? speed)
    {
        var recoil = Self.GetComponent<Recoil>();
        if (recoil == null) return;
        stockShove ??= (float)RecoilBase.GetValue(recoil);
        recoil.SetRecoilSpeed(speed ?? stockShove.Value);
    }

    /// <summary>Counts the state as one of the move's.</summary>
    public void Adopt(string move, string state) => MoveOf[state] = move;

    /// <summary>
    /// A copy of a state under a new name, belonging to the move: its transitions, and its actions
    /// copied down to their variables, so setting one copy's values leaves the other's alone.
    /// </summary>
    public FsmState Copy(string move, string from, string to)
    {
        var source = Fsm.MustGetState(from);
        var copy = New(move, to);
        copy.Actions = source.Actions.Select(Clone).ToArray();
        foreach (var t in source.Transitions) copy.AddTransition(t.EventName, t.ToState);
        return copy;
    }

    private static FsmStateAction Clone(FsmStateAction action)
    {
        var copy = (FsmStateAction)CloneOf.Invoke(action, null);
        for (var type = action.GetType(); type != typeof(FsmStateAction); type = type.BaseType)
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public
                                                 | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                switch (field.GetValue(copy))
                {
                    case NamedVariable v:
                        field.SetValue(copy, CloneOf.Invoke(v, null));
                        break;
                    case NamedVariable[] vs:
                        var each = (NamedVariable[])vs.Clone();
                        for (var i = 0; i < each.Length; i++)
                            if (each[i] != null) each[i] = (NamedVariable)CloneOf.Invoke(each[i], null);
                        field.SetValue(copy, each);
                        break;
                }
        return copy;
    }

    /// <summary>
    /// Entering the state begins the move: he turns to the hero first unless
    /// <paramref name="face"/> is false.
    /// </summary>
    public void MarkBegin(string move, string state, bool face = true)
    {
        Fsm.MustGetState(state).InsertAction(0, new Do
        {
            What = "",
            Enter = () =>
            {
                if (face) FaceHero();
                Began(move);
            },
        });
    }

    /// <summary>
    /// The move has begun: its misses go back to zero, it is the last move, and unless it is
    /// neutral he has moved.
    /// </summary>
    public void Began(string move)
    {
        Owed.Began(move);
        LastMove = move;
        if (!Neutral.Contains(move)) Moved = true;
    }

    /// <summary>Writes each move and its states to the log, in debug builds.</summary>
    public void TellMoves()
    {
        foreach (var move in MoveOf.GroupBy(p => p.Value, p => p.Key))
            BossKit.Kit.Info($"{Self.name}: {move.Key}: {string.Join(", ", move)}");
    }
}
