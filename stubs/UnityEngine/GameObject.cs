/*
 * Stand-in for the Unity engine: UnityEngine.GameObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class GameObject : Object
    {
        public Transform transform { get; set; }
        public void SetActive(bool value) {  }
        public T GetComponent<T>() => default;
        public T AddComponent<T>() where T : Component => default;
        public GameObject(string name) {  }
        public T[] GetComponentsInChildren<T>(bool includeInactive) => default;
        public T[] GetComponents<T>() => default;
        public int layer { get; set; }
        public bool activeSelf { get; set; }
        public Scene scene { get; set; }
        public T GetComponentInChildren<T>(bool includeInactive) => default;
        public T[] GetComponentsInChildren<T>() => default;
        public static GameObject CreatePrimitive(PrimitiveType type) => default;
        public bool activeInHierarchy { get; set; }
        public T GetComponentInChildren<T>() => default;
    }
}
