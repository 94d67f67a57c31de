/*
 * Stand-in for the Unity engine: UnityEngine.Gradient — colour and alpha keys over 0..1, held
 * only.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>A colour gradient by keys.</summary>
    public class Gradient
    {
        private GradientColorKey[] colorKeys = Array.Empty<GradientColorKey>();
        private GradientAlphaKey[] alphaKeys = Array.Empty<GradientAlphaKey>();

        /// <summary>A gradient with no keys.</summary>
        public Gradient() {  }
        /// <summary>Replaces the colour and alpha keys.</summary>
        public void SetKeys(GradientColorKey[] c, GradientAlphaKey[] a)
        {
            colorKeys = (GradientColorKey[])c.Clone();
            alphaKeys = (GradientAlphaKey[])a.Clone();
        }
    }
}
