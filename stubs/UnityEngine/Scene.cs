/*
 * Stand-in for the Unity engine: UnityEngine.SceneManagement.Scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get => default; set { } }
        public GameObject[] GetRootGameObjects() => default;
        public bool IsValid() => default;
        public bool isLoaded { get => default; set { } }
        public int handle { get => default; set { } }
    }
}
