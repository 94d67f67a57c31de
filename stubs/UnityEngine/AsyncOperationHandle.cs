/*
 * Stand-in for the Unity engine: UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle — an
 * operation without its result's type (always finished here); a coroutine yielding it goes straight on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine.ResourceManagement.AsyncOperations
{
    /// <summary>An operation, always finished here.</summary>
    public struct AsyncOperationHandle : IEnumerator
    {
        object IEnumerator.Current => null;

        bool IEnumerator.MoveNext() => false;

        void IEnumerator.Reset() {  }
    }
}
