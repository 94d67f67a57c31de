/*
 * Stand-in for the Unity engine: UnityEngine.CustomYieldInstruction — a wait that lasts while its
 * condition holds; a coroutine yielding it checks the condition each frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>A wait that goes on while keepWaiting is true.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        /// <summary>True while the coroutine should go on waiting.</summary>
        internal abstract bool keepWaiting { get; }

        object IEnumerator.Current => null;

        bool IEnumerator.MoveNext() => keepWaiting;

        void IEnumerator.Reset() {  }
    }
}
