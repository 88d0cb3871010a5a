// Stand-in of the Unity engine for headless runs: GameObject (components, activation, lookup by name).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform tf;
        internal SceneData sceneData;
        internal bool isAsset;        // part of a prefab asset: no messages, not found by Find*
        internal bool selfActive = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            Engine.Register(this);
            tf = new Transform();
            Attach(tf);
        }

        // new GameObject(name, typeof(RectTransform), ...) makes a UI object.
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components) AddComponent(t);
        }

        public GameObject gameObject => this;
        public Transform transform => tf;
        /// <summary>
        /// Any value is kept in this stub, while Unity rejects a layer outside 0 to 31 and logs an
        /// error instead.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted in this stub, while Unity throws when the tag is not defined in
        /// its tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf => selfActive;
        public bool activeInHierarchy => !destroyed && selfActive && (tf.parentT is null || tf.parentT.go.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            selfActive = value;
            Engine.Refresh(this);
        }

        internal void Attach(Component c)
        {
            c.go = this;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(tf is RectTransform)) return tf.ReplaceWith(new RectTransform());
                Debug.LogError("Can't add component '" + componentType.Name + "' to " + name + " because such a component is already added to the game object!");
                return null;
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            EngineSerializer.FillNulls(c, 0);
            Engine.UpdateState(c);
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>() => GetComponent(typeof(T)) is T c ? c : default(T);

        public T[] GetComponents<T>()
        {
            var result = new List<T>();
            foreach (Component c in components)
                if (c is T t) result.Add(t);
            return result.ToArray();
        }

        // Depth first from this object, which is always searched; without includeInactive only active children.
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            CollectInChildren(this, true, includeInactive, result);
            return result.ToArray();
        }

        private static void CollectInChildren<T>(GameObject g, bool root, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !root && !g.activeSelf) return;
            foreach (Component c in g.components)
                if (c is T t) result.Add(t);
            foreach (Transform child in g.tf.children.ToArray()) CollectInChildren(child.go, false, includeInactive, result);
        }

        public T GetComponentInChildren<T>()
        {
            T[] found = GetComponentsInChildren<T>();
            return found.Length > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            for (Transform t = tf; !(t is null); t = t.parentT)
            {
                if (!includeInactive && !t.go.activeInHierarchy) continue;
                foreach (Component c in t.go.components)
                    if (c is T found) result.Add(found);
            }
            return result.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            T[] found = GetComponentsInParent<T>();
            return found.Length > 0 ? found[0] : default(T);
        }

        // First object with that name that is active in the hierarchy.
        public static GameObject Find(string name)
        {
            // This stub matches the whole name only; unlike Unity, a name containing '/' is not
            // read as a path down the hierarchy.
            foreach (GameObject g in Engine.objects)
                if (g.name == name && g.activeInHierarchy) return g;
            return null;
        }
    }
}
