/*
 * Stand-in for the game's own types: TeamCherry.NestedFadeGroup.NestedFadeGroupBase — a group's
 * own alpha, faded over time on the frame step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace TeamCherry.NestedFadeGroup
{
    /// <summary>A group of drawn things faded together.</summary>
    public class NestedFadeGroupBase : MonoBehaviour
    {
        private int fade;
        /// <summary>The group's own alpha.</summary>
        public float AlphaSelf { get; set; }

        /// <summary>Fades AlphaSelf to alpha over time seconds, then calls onComplete; a later fade replaces this one.</summary>
        public void FadeTo(float alpha, float time, Action onComplete) => StartCoroutine(Fade(alpha, time, onComplete, ++fade));

        private IEnumerator Fade(float alpha, float time, Action onComplete, int id)
        {
            float from = AlphaSelf;
            for (float t = 0f; t < time; t += Time.deltaTime)
            {
                AlphaSelf = Mathf.Lerp(from, alpha, t / time);
                yield return null;
                if (id != fade) yield break;
            }
            AlphaSelf = alpha;
            onComplete?.Invoke();
        }
    }
}
