/*
 * Stand-in for the Unity engine: UnityEngine.Component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class Component : Object
    {
        public Transform transform { get; set; }
        public GameObject gameObject { get; set; }
        public T GetComponent<T>() => default;
        public T[] GetComponentsInChildren<T>(bool includeInactive) => default;
        public T GetComponentInChildren<T>(bool includeInactive) => default;
        public T[] GetComponents<T>() => default;
        public T[] GetComponentsInChildren<T>() => default;
        public T GetComponentInChildren<T>() => default;
        public T GetComponentInParent<T>(bool includeInactive) => default;
        public T GetComponentInParent<T>() => default;
    }
}
