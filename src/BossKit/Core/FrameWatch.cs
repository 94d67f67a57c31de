/*
 * Watches one tk2d animator per body and serves three kinds of registration. Event hooks run from
 * the animator's event callback, which is subscribed lazily from OnEnable or Update. Frame hooks
 * and hitbox windows are driven from LateUpdate by comparing the current clip and frame with those
 * seen last. Update records the playing clip so a later event can be credited to it after a clip
 * switch. OnDisable unsubscribes, closes every window and resets frame tracking.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BossKit.Core;

/// <summary>
/// Callbacks on a body's animation clips: on frames that trigger an event, on frames that
/// are reached, and hitboxes that are active exactly while a clip is on a range of frames.
/// </summary>
[DefaultExecutionOrder(31500)]
sealed class FrameWatch : MonoBehaviour
{
    /// <summary>
    /// Frame -1 means any frame for event hooks; frame hooks run only on their exact index.
    /// </summary>
    sealed class Hook { public string Clip = "", Info; public int Frame = -1; public Action<tk2dSpriteAnimationFrame> OnEvent; public Action OnFrame; }
    sealed class Span { public string Clip = ""; public int From, To; public GameObject Box; public bool Open; }
    readonly List<Hook> hooks = new List<Hook>();
    readonly List<Span> spans = new List<Span>();
    tk2dSpriteAnimator animator;
    tk2dSpriteAnimationClip clip, pre;   // this frame, and what was playing before an event cut playingClip
    int frame = -1;
    bool hooked;

    /// <summary>
    /// One watcher per body; the registration methods return it so calls can be chained.
    /// </summary>
    public static FrameWatch On(GameObject body) => body.GetComponent<FrameWatch>() ?? body.AddComponent<FrameWatch>();

    // The callback gets the frame itself, optionally only where its eventInfo matches.
    public FrameWatch Event(string clipName, Action<tk2dSpriteAnimationFrame> then, string info = null)
    {
        hooks.Add(new Hook { Clip = clipName, Info = info, OnEvent = then }); return this;
    }

    /// <summary>Runs when the clip reaches the frame, whether or not it triggers an event.</summary>
    public FrameWatch Frame(string clipName, int index, Action then)
    {
        hooks.Add(new Hook { Clip = clipName, Frame = index, OnFrame = then }); return this;
    }

    public FrameWatch EventAt(string clipName, int index, Action then)
    {
        hooks.Add(new Hook { Clip = clipName, Frame = index, OnEvent = _ => then() }); return this;
    }

    /// <summary>A hitbox that exists exactly while the clip is on these frames.</summary>
    public FrameWatch Window(string clipName, int from, int to, GameObject hitbox)
    {
        // Starts closed; LateUpdate opens it when the clip and frame match.
        hitbox.SetActive(false);
        spans.Add(new Span { Clip = clipName, From = from, To = to, Box = hitbox }); return this;
    }

    void OnEnable() => Listen();

    // Also called every Update, in case the animator was not there on enable.
    void Listen()
    {
        if (animator == null) animator = GetComponent<tk2dSpriteAnimator>();
        // hooked keeps the handler from being added twice.
        if (animator == null || hooked) return;
        animator.AnimationEventTriggeredEvent += OnEvent;
        hooked = true;
    }

    void Update()
    {
        Listen();
        if (animator != null) pre = animator.CurrentClip;
    }

    void OnEvent(tk2dSpriteAnimator a, tk2dSpriteAnimationClip playing, int index)
    {
        // An event raised by the clip that was playing before a cut belongs to that clip.
        tk2dSpriteAnimationClip about = playing;
        // If the clip seen at Update has an event on this index but the animator now reports a
        // different clip, the event is credited to the earlier clip.
        if (pre != null && pre != playing && pre.frames != null && index < pre.frames.Length && pre.frames[index].triggerEvent)
            about = pre;
        if (about?.frames == null || index < 0 || index >= about.frames.Length) return;

        var f = about.frames[index];
        foreach (var h in hooks)
        {
            if (h.OnEvent == null || h.Clip != about.name) continue;
            if (h.Info != null && h.Info != f.eventInfo) continue;
            if (h.Frame >= 0 && h.Frame != index) continue;
            // A throwing hook is logged and the remaining hooks still run.
            try { h.OnEvent(f); }
            catch (Exception e) { Kit.Log.LogError($"frames: {name} {about.name} event on frame {index}: {e}"); }
        }
    }

    void LateUpdate()
    {
        if (animator == null) animator = GetComponent<tk2dSpriteAnimator>();
        if (animator == null) return;
        var now = animator.CurrentClip;
        int f = now != null ? animator.CurrentFrame : -1;

        // A new clip starts counting its frames from the beginning.
        if (now != clip) { clip = now; frame = -1; }

        // Frames from the last one seen up to the current one run in order: from 2 to 5 runs 3, 4
        // and 5, and after a wrap from 7 to 1 runs 0 and 1. A new clip starts at frame 0.
        if (now?.frames != null && f != frame)
        {
            // Every frame passed since the last update, or from the start after a wrap.
            for (int i = f > frame ? frame + 1 : 0; i <= f && i < now.frames.Length; i++)
            {
                foreach (var h in hooks)
                {
                    if (h.Clip != now.name) continue;
                    try
                    {
                        if (h.OnFrame != null && h.Frame == i) h.OnFrame();
                    }
                    catch (Exception e) { Kit.Log.LogError($"frames: {name} {now.name} frame {i}: {e}"); }
                }
            }
            frame = f;
        }

        foreach (var s in spans)
        {
            if (s.Box == null) continue;
            // Inclusive on both ends, so From 2 and To 4 open on frames 2, 3 and 4; SetActive is
            // called only when the state changes.
            bool open = now != null && now.name == s.Clip && f >= s.From && f <= s.To;
            if (open == s.Open) continue;
            s.Open = open; s.Box.SetActive(open);
        }
    }

    void OnDisable()
    {
        if (animator != null && hooked) animator.AnimationEventTriggeredEvent -= OnEvent;
        hooked = false;
        foreach (var s in spans) if (s.Box != null) { s.Box.SetActive(false); s.Open = false; }
        // Reset so that on re-enable the current clip's frames are counted from its start.
        clip = null; frame = -1;
    }
}
