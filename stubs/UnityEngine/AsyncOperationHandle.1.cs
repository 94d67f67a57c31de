/*
 * Stand-in for the Unity engine: UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<TObject>
 * — a finished operation's result and status; a coroutine yielding it goes straight on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine.ResourceManagement.AsyncOperations
{
    /// <summary>An operation (always finished here) with its result.</summary>
    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        internal AsyncOperationHandle(TObject result, AsyncOperationStatus status)
        {
            Result = result;
            Status = status;
        }

        /// <summary>What the operation gave.</summary>
        public TObject Result { get; }

        /// <summary>How the operation ended.</summary>
        public AsyncOperationStatus Status { get; }

        object IEnumerator.Current => null;

        bool IEnumerator.MoveNext() => false;

        void IEnumerator.Reset() {  }

        /// <summary>The same operation without its result's type.</summary>
        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> h) => new AsyncOperationHandle();
    }
}
