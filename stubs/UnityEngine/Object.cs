/*
 * Stand-in for the Unity engine: UnityEngine.Object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
        public static void Destroy(Object obj) {  }
        public static void DestroyImmediate(Object obj) {  }
        public static T Instantiate<T>(T original) where T : Object => default;
        public static void Destroy(Object obj, float t) {  }
        public static T Instantiate<T>(T original, Transform parent) where T : Object => default;
        public HideFlags hideFlags { get; set; }
        public static void DontDestroyOnLoad(Object target) {  }
        public int GetInstanceID() => default;
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => default;
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => default;
        public static implicit operator bool(Object o) => default;
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object => default;
    }
}
