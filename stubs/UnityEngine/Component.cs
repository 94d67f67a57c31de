/*
 * Stand-in for the Unity engine: UnityEngine.Component — a part of a GameObject; finds its siblings,
 * children and parents by type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
namespace UnityEngine
{
    /// <summary>A part attached to a GameObject.</summary>
    public class Component : Object
    {
        /// <summary>The GameObject this component is attached to.</summary>
        public GameObject gameObject { get => owner; internal set => owner = value; }

        [NonSerialized] private GameObject owner;

        /// <summary>The Transform of the GameObject.</summary>
        public Transform transform => gameObject.transform;

        /// <summary>The first component of the type on the same GameObject, or null.</summary>
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>All components of the type on the same GameObject.</summary>
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();

        /// <summary>The first component of the type on the GameObject or a descendant, active ones only.</summary>
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        /// <summary>The first component of the type on the GameObject or a descendant.</summary>
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);

        /// <summary>The components of the type on the GameObject and its descendants, active ones only.</summary>
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();

        /// <summary>The components of the type on the GameObject and its descendants.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);

        /// <summary>The first component of the type on the GameObject or an ancestor, active ones only.</summary>
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        /// <summary>The first component of the type on the GameObject or an ancestor, nearest first.</summary>
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = transform; t is not null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var found = t.gameObject.GetComponent<T>();
                if (found is not null) return found;
            }
            return default;
        }

        /// <summary>Destroys the component now: a script is disabled and told of it, then the component leaves its GameObject.</summary>
        internal void Die()
        {
            if (this is MonoBehaviour mb)
            {
                if (gameObject.activeInHierarchy) mb.Sleep();
                mb.Bury();
            }
            gameObject.Components.Remove(this);
            Forget();
        }
    }
}
