/*
 * Stand-in for the Unity engine: UnityEngine.SceneManagement.LoadSceneMode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
    }
}
