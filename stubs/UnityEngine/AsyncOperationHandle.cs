/*
 * Stand-in for the Unity engine: UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle
    {
    }
}
