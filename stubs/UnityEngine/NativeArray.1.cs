/*
 * Stand-in for the Unity engine: Unity.Collections.NativeArray.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace Unity.Collections
{
    public struct NativeArray<T>
    {
        public T[] ToArray() => default;
    }
}
