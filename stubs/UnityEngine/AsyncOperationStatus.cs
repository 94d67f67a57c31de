/*
 * Stand-in for the Unity engine: UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus —
 * how a finished operation ended.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine.ResourceManagement.AsyncOperations
{
    /// <summary>How an operation ended.</summary>
    public enum AsyncOperationStatus
    {
        Succeeded,
        Failed,
    }
}
