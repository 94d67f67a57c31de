/*
 * Stand-in for the Unity engine: UnityEngine.GameObject — a named object in a scene with a Transform,
 * components and an active flag. Activating it wakes its scripts (Awake, OnEnable); deactivating it
 * disables them and stops their coroutines; destroying it destroys its children and components.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
namespace UnityEngine
{
    /// <summary>An object in a scene holding a Transform and other components.</summary>
    public class GameObject : Object
    {
        /// <summary>The components, the Transform first, in order of adding.</summary>
        internal readonly List<Component> Components = new List<Component>();

        /// <summary>The scene a root object belongs to (a child belongs to its root's).</summary>
        internal int sceneHandle;

        /// <summary>Makes an active root object with a Transform in the active scene.</summary>
        public GameObject(string name)
        {
            this.name = name;
            activeSelf = true;
            sceneHandle = SceneManager.GetActiveScene().handle;
            transform = new Transform();
            Join(transform);
        }

        /// <summary>The object's Transform.</summary>
        public Transform transform { get; }

        /// <summary>The object's layer; a plain number here.</summary>
        public int layer { get; set; }

        /// <summary>The object's own active flag.</summary>
        public bool activeSelf { get; internal set; }

        /// <summary>True when the object and all its parents are active.</summary>
        public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>The scene of the object's root.</summary>
        public Scene scene => new Scene(transform.root.gameObject.sceneHandle);

        /// <summary>Sets the active flag; scripts of objects that become active or inactive are enabled or disabled.</summary>
        public void SetActive(bool value)
        {
            if (destroyed || activeSelf == value) return;
            Reactivate(this, () => activeSelf = value);
        }

        /// <summary>
        /// Runs a change that may switch objects of the hierarchy on or off, then wakes the ones that came on
        /// and puts to sleep the ones that went off.
        /// </summary>
        internal static void Reactivate(GameObject root, Action change)
        {
            var before = root.Walk(true).Select(g => (g, on: g.activeInHierarchy)).ToList();
            change();
            foreach (var (g, on) in before)
            {
                if (g.destroyed || g.activeInHierarchy == on) continue;
                foreach (var mb in g.Components.OfType<MonoBehaviour>().ToList())
                {
                    if (g.activeInHierarchy) mb.Wake();
                    else mb.Sleep();
                }
            }
        }

        /// <summary>Wakes the scripts of every active object of the hierarchy; used once a copy is built.</summary>
        internal void WakeTree()
        {
            foreach (var g in Walk(false).ToList())
                foreach (var mb in g.Components.OfType<MonoBehaviour>().ToList())
                    if (g.activeInHierarchy) mb.Wake();
        }

        /// <summary>The object and its descendants, parents first; inactive ones (and theirs) left out unless asked for.</summary>
        internal IEnumerable<GameObject> Walk(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in transform.Children.ToList())
                foreach (var g in child.gameObject.Walk(includeInactive))
                    yield return g;
        }

        /// <summary>Adds a component of the type; its Awake and OnEnable run now if the object is active.</summary>
        public T AddComponent<T>() where T : Component
        {
            var c = (T)New(typeof(T));
            Join(c);
            if (c is MonoBehaviour mb && activeInHierarchy) mb.Wake();
            return c;
        }

        /// <summary>Attaches a made component to this object without waking it.</summary>
        internal void Join(Component c)
        {
            c.gameObject = this;
            Components.Add(c);
            if (c is MonoBehaviour mb) MonoBehaviour.All.Add(mb);
        }

        /// <summary>The first component of the type, or null.</summary>
        public T GetComponent<T>()
        {
            foreach (var c in Components)
                if (c is T t) return t;
            return default;
        }

        /// <summary>All components of the type on this object.</summary>
        public T[] GetComponents<T>() => Components.OfType<T>().ToArray();

        /// <summary>The first component of the type on this active object or an active descendant.</summary>
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        /// <summary>The first component of the type on this object or a descendant, parents first.</summary>
        public T GetComponentInChildren<T>(bool includeInactive) =>
            Walk(includeInactive).SelectMany(g => g.Components.OfType<T>()).FirstOrDefault();

        /// <summary>The components of the type on this active object and its active descendants.</summary>
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        /// <summary>The components of the type on this object and its descendants, parents first.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            Walk(includeInactive).SelectMany(g => g.Components.OfType<T>()).ToArray();

        /// <summary>A plain object named after the primitive, with a MeshFilter holding an empty mesh and a MeshRenderer.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
            go.AddComponent<MeshRenderer>();
            return go;
        }

        /// <summary>Destroys the object now: its scripts are disabled and told of it, then it, its children and components go.</summary>
        internal void Die()
        {
            if (destroyed) return;
            var all = Walk(true).ToList();
            foreach (var g in all)
                if (g.activeInHierarchy)
                    foreach (var mb in g.Components.OfType<MonoBehaviour>().ToList()) mb.Sleep();
            foreach (var g in all)
                foreach (var mb in g.Components.OfType<MonoBehaviour>().ToList()) mb.Bury();
            transform.Detach();
            foreach (var g in all)
            {
                foreach (var c in g.Components) c.Forget();
                g.Forget();
            }
        }
    }
}
