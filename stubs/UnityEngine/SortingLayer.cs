/*
 * Stand-in for the Unity engine: UnityEngine.SortingLayer — the sorting layers: only "Default" here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>A sorting layer.</summary>
    public struct SortingLayer
    {
        private SortingLayer(string name) => this.name = name;

        /// <summary>The layers, back to front: "Default" alone.</summary>
        public static SortingLayer[] layers => new[] { new SortingLayer("Default") };

        /// <summary>The layer's name.</summary>
        public string name { get; }
    }
}
