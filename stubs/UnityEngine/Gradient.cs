/*
 * Stand-in for the Unity engine: UnityEngine.Gradient.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class Gradient
    {
        public Gradient() {  }
        public void SetKeys(GradientColorKey[] c, GradientAlphaKey[] a) {  }
    }
}
