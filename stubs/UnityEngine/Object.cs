/*
 * Stand-in for the Unity engine: UnityEngine.Object — the base of every engine object. It keeps the
 * register of live objects, counts a destroyed object as null ("fake null"), destroys objects at the
 * end of the frame or at once, and copies objects (a GameObject with its children and components).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
namespace UnityEngine
{
    /// <summary>An engine object: named, registered while alive, and equal to null once destroyed.</summary>
    public class Object
    {
        private static int lastId;

        /// <summary>Every object not yet destroyed, in order of making.</summary>
        internal static readonly SortedDictionary<int, Object> Live = new SortedDictionary<int, Object>();

        /// <summary>Objects waiting to be destroyed at the end of a frame, with the time they are due.</summary>
        internal static readonly List<(Object target, float due)> Doomed = new List<(Object, float)>();

        [NonSerialized] internal int id;
        [NonSerialized] internal bool destroyed;
        private string ownName;

        /// <summary>Makes the object and registers it as live.</summary>
        public Object() => Register();

        private void Register()
        {
            id = ++lastId;
            Live[id] = this;
        }

        /// <summary>The object's name; a component's name is its GameObject's.</summary>
        public string name
        {
            get => this is Component c && c.gameObject is not null ? c.gameObject.name : ownName;
            set
            {
                if (this is Component c && c.gameObject is not null) c.gameObject.name = value;
                else ownName = value;
            }
        }

        /// <summary>How the object is kept or shown; a plain value here.</summary>
        public HideFlags hideFlags { get; set; }

        /// <summary>A number unique to this object.</summary>
        public int GetInstanceID() => id;

        /// <summary>True when the object is null or destroyed.</summary>
        internal static bool IsNull(Object o) => o is null || o.destroyed;

        /// <summary>Equal when both are null or destroyed, or when both are the same live object.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        /// <summary>The opposite of ==.</summary>
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>True for a live object, false for null or a destroyed one.</summary>
        public static implicit operator bool(Object o) => !IsNull(o);

        /// <summary>Destroys the object at the end of the current frame.</summary>
        public static void Destroy(Object obj) => Destroy(obj, 0f);

        /// <summary>Destroys the object at the end of the first frame at least t seconds (game time) from now.</summary>
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Doomed.Add((obj, Time.time + Math.Max(0f, t)));
        }

        /// <summary>Destroys the object now.</summary>
        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            switch (obj)
            {
                case GameObject go: go.Die(); break;
                case Transform: break;
                case Component c: c.Die(); break;
                default: obj.Forget(); break;
            }
        }

        /// <summary>Marks the object destroyed and takes it off the register.</summary>
        internal void Forget()
        {
            destroyed = true;
            Live.Remove(id);
        }

        /// <summary>Destroys the objects due by now; run at the end of each frame.</summary>
        internal static void DestroyDue()
        {
            while (true)
            {
                var due = Doomed.FindIndex(d => d.due <= Time.time);
                if (due < 0) return;
                var target = Doomed[due].target;
                Doomed.RemoveAt(due);
                DestroyImmediate(target);
            }
        }

        /// <summary>Moves a root GameObject (given itself or one of its components) to the scene kept across scene loads; a child stays where it is.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsNull(go) || go.transform.parent is not null) return;
            go.sceneHandle = SceneManager.Persistent.handle;
        }

        /// <summary>The live objects of a type; scene objects only when active unless inactive ones are included.</summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object =>
            Live.Values.OfType<T>().Where(o => findObjectsInactive == FindObjectsInactive.Include || Active(o)).ToArray();

        private static bool Active(Object o) => o switch
        {
            GameObject go => go.activeInHierarchy,
            Component c => c.gameObject.activeInHierarchy,
            _ => true,
        };

        /// <summary>A copy of the object, in the active scene; a GameObject is copied with its children and components.</summary>
        public static T Instantiate<T>(T original) where T : Object => Copy(original, null, false);

        /// <summary>A copy placed under the parent, keeping the original's local position, rotation and scale.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Copy(original, parent, false);

        /// <summary>A copy placed under the parent, keeping the original's world position if worldPositionStays.</summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            Copy(original, parent, worldPositionStays);

        /// <summary>A copy at the given world position and rotation.</summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Copy(original, null, false, t => t.SetPositionAndRotation(position, rotation));

        /// <summary>Copies the original; a GameObject's copy is placed, then woken if active.</summary>
        private static T Copy<T>(T original, Transform parent, bool worldPositionStays, Action<Transform> place = null) where T : Object
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var source = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (source is null)
            {
                var plain = (T)CopyValue(original, map, force: true);
                plain.ownName = original.name + "(Clone)";
                return plain;
            }
            var root = CopyHierarchy(source, map);
            root.name = source.name + "(Clone)";
            if (parent is not null) root.transform.Attach(parent);
            if (place is not null) place(root.transform);
            else if (parent is null ? source.transform.parent is not null : worldPositionStays)
                root.transform.SetPositionAndRotation(source.transform.position, source.transform.rotation);
            root.WakeTree();
            return (T)map[original];
        }

        /// <summary>Copies a GameObject and its children, none of them woken yet, filling the map of originals to copies.</summary>
        private static GameObject CopyHierarchy(GameObject source, Dictionary<object, object> map)
        {
            var pairs = new List<(Component from, Component to)>();
            GameObject MakeCopy(GameObject from, Transform under)
            {
                var to = new GameObject(from.name) { layer = from.layer, hideFlags = from.hideFlags };
                to.activeSelf = from.activeSelf;
                map[from] = to;
                map[from.transform] = to.transform;
                pairs.Add((from.transform, to.transform));
                foreach (var c in from.Components.Where(c => c is not Transform))
                {
                    var made = (Component)New(c.GetType());
                    map[c] = made;
                    to.Join(made);
                    pairs.Add((c, made));
                }
                if (under is not null) to.transform.Attach(under);
                foreach (var child in from.transform.Children) MakeCopy(child.gameObject, to.transform);
                return to;
            }
            var root = MakeCopy(source, null);
            foreach (var (from, to) in pairs) CopyFields(from, to, map);
            return root;
        }

        /// <summary>A new object of the type, made by its parameterless constructor when it has one (an engine object is registered either way).</summary>
        internal static object New(Type type)
        {
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) is not null)
                return Activator.CreateInstance(type, true);
            var made = RuntimeHelpers.GetUninitializedObject(type);
            if (made is Object o) o.Register();
            return made;
        }

        /// <summary>Copies every field not marked [NonSerialized], from the type down to Object.</summary>
        private static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (var type = from.GetType(); type is not null && type != typeof(object); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute), false)) f.SetValue(to, CopyValue(f.GetValue(from), map, force: false));
        }

        /// <summary>
        /// One field's value in a copy: references into the copied hierarchy go to their copies, other engine
        /// objects are shared, arrays, lists and the project's [Serializable] classes are copied (as the engine
        /// serialises them), anything else is shared.
        /// </summary>
        private static object CopyValue(object value, Dictionary<object, object> map, bool force)
        {
            if (value is null || value is string || value.GetType().IsValueType) return value;
            if (map.TryGetValue(value, out var done)) return done;
            if (value is Object && !force) return value;
            var type = value.GetType();
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                map[value] = copy;
                for (var i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, false), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (var item in (IList)value) copy.Add(CopyValue(item, map, false));
                return copy;
            }
            var serialised = type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type)
                && !(type.Namespace ?? "").StartsWith("System", StringComparison.Ordinal);
            if (!force && !serialised) return value;
            var made = New(type);
            map[value] = made;
            CopyFields(value, made, map);
            return made;
        }
    }
}
