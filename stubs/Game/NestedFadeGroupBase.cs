/*
 * Stand-in for the game's own types: TeamCherry.NestedFadeGroup.NestedFadeGroupBase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace TeamCherry.NestedFadeGroup
{
    public class NestedFadeGroupBase : MonoBehaviour
    {
        public float AlphaSelf { get; set; }
        public void FadeTo(float alpha, float time, Action onComplete) {  }
    }
}
