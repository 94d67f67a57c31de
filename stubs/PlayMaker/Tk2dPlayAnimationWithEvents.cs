/*
 * Stand-in for the PlayMaker state machines: HutongGames.PlayMaker.Actions.Tk2dPlayAnimationWithEvents
 * — on entering, plays the clip named clipName on its object's sprite animator; when the clip
 * completes it finishes and sends animationCompleteEvent (if any). With no animator it finishes at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace HutongGames.PlayMaker.Actions
{
    /// <summary>Plays a clip and waits for it to complete.</summary>
    public class Tk2dPlayAnimationWithEvents : FsmStateAction
    {
        public FsmString clipName;
        public FsmEvent animationCompleteEvent;
        private tk2dSpriteAnimator animator;

        public override void OnEnter()
        {
            animator = Owner == null ? null : Owner.GetComponent<tk2dSpriteAnimator>();
            if (animator == null) { Finish(); return; }
            animator.AnimationCompleted = Completed;
            animator.Play(clipName.Value);
        }

        private void Completed(tk2dSpriteAnimator a, tk2dSpriteAnimationClip clip)
        {
            Finish();
            if (animationCompleteEvent != null) Fsm.Event(animationCompleteEvent);
        }

        /// <summary>Stops listening for the clip's end.</summary>
        public override void OnExit()
        {
            if (animator != null && animator.AnimationCompleted == (Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip>)Completed) animator.AnimationCompleted = null;
        }
    }
}
