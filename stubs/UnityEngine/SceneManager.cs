/*
 * Stand-in for the Unity engine: UnityEngine.SceneManagement.SceneManager — the loaded scenes (one at a
 * time here, loaded by the host through Engine.LoadScene), the active one, the scene of objects kept
 * across loads, and the loaded/unloaded events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
namespace UnityEngine.SceneManagement
{
    /// <summary>The scenes and their events.</summary>
    public static class SceneManager
    {
        /// <summary>What the engine knows of a scene.</summary>
        internal sealed class SceneData
        {
            public int handle;
            public string name;
            public bool loaded;
        }

        private static readonly Dictionary<int, SceneData> known = new Dictionary<int, SceneData>();
        private static readonly List<SceneData> loaded = new List<SceneData>();
        private static SceneData active;
        private static int lastHandle;

        /// <summary>The scene of objects kept across scene loads.</summary>
        internal static SceneData Persistent { get; private set; }

        static SceneManager() => Reset();

        /// <summary>Raised once a scene has loaded.</summary>
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Raised once a scene has unloaded.</summary>
        public static event UnityAction<Scene> sceneUnloaded;

        /// <summary>How many scenes are loaded (not counting the one kept across loads).</summary>
        public static int sceneCount => loaded.Count;

        /// <summary>The loaded scene at the index.</summary>
        public static Scene GetSceneAt(int i) => new Scene(loaded[i].handle);

        /// <summary>The scene new objects go into.</summary>
        public static Scene GetActiveScene() => new Scene(active.handle);

        /// <summary>Moves a root object to a loaded scene.</summary>
        public static void MoveGameObjectToScene(GameObject go, Scene s)
        {
            if (Object.IsNull(go) || !s.isLoaded) throw new ArgumentException("The GameObject or the scene is not valid.");
            if (go.transform.parent is not null) throw new ArgumentException("Only root GameObjects can be moved to a scene.");
            go.sceneHandle = s.handle;
        }

        /// <summary>The scene with the handle, loaded or not, or null.</summary>
        internal static SceneData Find(int handle) => known.TryGetValue(handle, out var data) ? data : null;

        private static SceneData Make(string name)
        {
            var data = new SceneData { handle = ++lastHandle, name = name, loaded = true };
            known[data.handle] = data;
            return data;
        }

        /// <summary>
        /// Unloads every loaded scene (its objects destroyed, then sceneUnloaded), makes the named scene the
        /// active one, lets lay put objects into it, then raises sceneLoaded.
        /// </summary>
        internal static void Load(string name, Action<Scene> lay)
        {
            foreach (var old in loaded.ToList())
            {
                foreach (var go in new Scene(old.handle).GetRootGameObjects()) Object.DestroyImmediate(go);
                old.loaded = false;
                loaded.Remove(old);
                sceneUnloaded?.Invoke(new Scene(old.handle));
            }
            active = Make(name);
            loaded.Add(active);
            var scene = new Scene(active.handle);
            lay?.Invoke(scene);
            sceneLoaded?.Invoke(scene, default);
        }

        /// <summary>No scenes but an empty active one named "" and the one kept across loads; no event handlers.</summary>
        internal static void Reset()
        {
            known.Clear();
            loaded.Clear();
            sceneLoaded = null;
            sceneUnloaded = null;
            Persistent = Make("DontDestroyOnLoad");
            active = Make("");
            loaded.Add(active);
        }
    }
}
