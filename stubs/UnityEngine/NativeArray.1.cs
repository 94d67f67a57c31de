/*
 * Stand-in for the Unity engine: Unity.Collections.NativeArray — an array of values handed out by
 * the engine (here, a texture's raw pixel data), copied out by ToArray.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace Unity.Collections
{
    /// <summary>Values held by the engine.</summary>
    public struct NativeArray<T>
    {
        private readonly T[] items;

        /// <summary>Holds the given values.</summary>
        internal NativeArray(T[] items) { this.items = items; }

        /// <summary>A copy of the values.</summary>
        public T[] ToArray() => items == null ? Array.Empty<T>() : (T[])items.Clone();
    }
}
