/*
 * Stand-in for the Unity engine: UnityEngine.SortingLayer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public struct SortingLayer
    {
        public static SortingLayer[] layers { get; set; }
        public string name { get => default; set { } }
    }
}
