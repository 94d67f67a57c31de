/*
 * Stand-in for the Unity engine: UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        Succeeded,
    }
}
