/*
 * Stand-in for the Unity engine: UnityEngine.SceneManagement.SceneManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void MoveGameObjectToScene(GameObject go, Scene s) {  }
        public static int sceneCount { get; set; }
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static Scene GetActiveScene() => default;
        public static Scene GetSceneAt(int i) => default;
        public static event UnityAction<Scene> sceneUnloaded;
    }
}
