/*
 * Stand-in for the Unity engine: UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject>
    {
        public TObject Result { get => default; set { } }
        public AsyncOperationStatus Status { get => default; set { } }
        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> h) => default;
    }
}
