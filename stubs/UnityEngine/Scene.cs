/*
 * Stand-in for the Unity engine: UnityEngine.SceneManagement.Scene — a handle on a scene kept by the
 * SceneManager stand-in: its name, whether it is loaded, and its root objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
namespace UnityEngine.SceneManagement
{
    /// <summary>A scene, known by its handle; the default one is not valid.</summary>
    public struct Scene
    {
        private readonly int id;

        internal Scene(int handle) => id = handle;

        /// <summary>The number that tells the scene apart (0 for none).</summary>
        public int handle => id;

        private SceneManager.SceneData Data => SceneManager.Find(id);

        /// <summary>The scene's name, kept after it is unloaded.</summary>
        public string name => Data?.name;

        /// <summary>True while the scene is loaded.</summary>
        public bool isLoaded => Data?.loaded ?? false;

        /// <summary>True for a scene that is loaded.</summary>
        public bool IsValid() => isLoaded;

        /// <summary>The live root objects of the scene, in order of making.</summary>
        public GameObject[] GetRootGameObjects()
        {
            var handle = id;
            return Object.Live.Values.OfType<GameObject>().Where(g => g.transform.parent is null && g.sceneHandle == handle).ToArray();
        }
    }
}
