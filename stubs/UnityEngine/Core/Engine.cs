// Stand-in of the Unity engine for headless runs: the engine's inner loop (object lists, lifecycle messages, deferred destroy).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>(); // live objects of scenes
        internal static readonly List<GameObject> assets = new List<GameObject>();  // prefab assets
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Component> updateList = new List<Component>();
        private static readonly List<Component> startQueue = new List<Component>();
        private static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();

        internal static int hold;              // > 0 while a scene or a clone is being built: messages wait
        internal static int prefabDepth;       // > 0 while the host builds a prefab asset
        internal static SceneData building;    // scene whose builder is running
        internal static bool inEndOfFrame;

        internal static void Register(GameObject g)
        {
            if (prefabDepth > 0)
            {
                g.isAsset = true;
                assets.Add(g);
                return;
            }
            g.sceneData = building ?? SceneManager.active;
            objects.Add(g);
        }

        internal static void MoveToScene(GameObject g, SceneData scene)
        {
            if (g.isAsset) return;
            g.sceneData = scene;
            foreach (Transform child in g.tf.children) MoveToScene(child.go, scene);
        }

        internal static List<GameObject> Roots(SceneData scene)
            => objects.FindAll(g => g.sceneData == scene && g.tf.parentT is null);

        // Objects (GameObjects or their components) of a type, in these lists.
        internal static IEnumerable<Object> Find(Type type, List<GameObject> list, bool includeInactive)
        {
            foreach (GameObject g in list.ToArray())
            {
                if (g.destroyed || !includeInactive && !g.activeInHierarchy) continue;
                if (type.IsInstanceOfType(g)) yield return g;
                foreach (Component c in g.components.ToArray())
                    if (type.IsInstanceOfType(c)) yield return c;
            }
        }

        // ---- lifecycle messages, found by reflection (any visibility, most derived declaration) ----
        private enum Msg { Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy }
        private static readonly Dictionary<Type, MethodInfo[]> messages = new Dictionary<Type, MethodInfo[]>();

        private static MethodInfo[] Messages(Type type)
        {
            if (messages.TryGetValue(type, out MethodInfo[] found)) return found;
            // Only these eight messages are looked up, so others that Unity sends, such as
            // OnApplicationQuit, OnValidate or collision and trigger messages, are never called
            // here.
            string[] names = Enum.GetNames(typeof(Msg));
            found = new MethodInfo[names.Length];
            for (int i = 0; i < names.Length; i++)
                for (Type t = type; t != null && found[i] == null; t = t.BaseType)
                    found[i] = t.GetMethod(names[i], BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return messages[type] = found;
        }

        private static bool Has(Component c, Msg m) => Messages(c.GetType())[(int)m] != null;

        // An exception in a message is logged and the loop goes on, like the engine.
        private static void Send(Component c, Msg m)
        {
            MethodInfo method = Messages(c.GetType())[(int)m];
            if (method == null) return;
            try { method.Invoke(c, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        // Brings one component in line with its object's state: Awake once when active, OnEnable/OnDisable on changes.
        internal static void UpdateState(Component c)
        {
            GameObject g = c.go;
            if (hold > 0 || c.destroyed || g is null || g.isAsset || c is Transform) return;
            bool active = g.activeInHierarchy;
            if (active && !c.awoken)
            {
                c.awoken = true;
                Send(c, Msg.Awake);
                active = g.activeInHierarchy;
            }
            bool want = active && !c.destroyed && (!(c is Behaviour b) || b.enabledField);
            if (want && !c.enabledState)
            {
                c.enabledState = true;
                if (!c.started) startQueue.Add(c);
                if (!c.inUpdateList && (Has(c, Msg.Update) || Has(c, Msg.LateUpdate) || Has(c, Msg.FixedUpdate)))
                {
                    c.inUpdateList = true;
                    updateList.Add(c);
                }
                Send(c, Msg.OnEnable);
            }
            else if (!want && c.enabledState)
            {
                c.enabledState = false;
                Send(c, Msg.OnDisable);
            }
            if (!active && c is MonoBehaviour mb) StopCoroutines(mb); // an inactive object runs no coroutines
        }

        internal static void Refresh(GameObject g)
        {
            if (hold > 0 || g.destroyed || g.isAsset) return;
            foreach (Component c in g.components.ToArray()) UpdateState(c);
            foreach (Transform child in g.tf.children.ToArray()) Refresh(child.go);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines)
                if (ReferenceEquals(co.owner, owner)) co.done = true;
        }

        // ---- the frame ----
        internal static void RunStarts()
        {
            for (int i = 0; i < startQueue.Count; i++)
            {
                Component c = startQueue[i];
                if (c.started || !c.enabledState || c.destroyed) continue;
                c.started = true;
                // The returned value is dropped, so an IEnumerator Start never runs its body here;
                // Unity starts such a Start as a coroutine.
                Send(c, Msg.Start);
            }
            startQueue.Clear();
        }

        /// <summary>
        /// FixedUpdate runs once per frame, whatever the frame's deltaTime; Unity runs it zero or
        /// more times per frame, once for each fixed time step that has passed.
        /// </summary>
        internal static void RunFixedUpdate() => RunUpdates(Msg.FixedUpdate);
        internal static void RunUpdate() => RunUpdates(Msg.Update);
        internal static void RunLateUpdate() => RunUpdates(Msg.LateUpdate);

        private static void RunUpdates(Msg m)
        {
            int n = updateList.Count;
            for (int i = 0; i < n; i++)
            {
                Component c = updateList[i];
                if (c.enabledState && c.started && !c.destroyed) Send(c, m);
            }
        }

        internal static void StepCoroutines(bool endOfFrame)
        {
            inEndOfFrame = endOfFrame;
            int n = coroutines.Count;
            for (int i = 0; i < n; i++)
            {
                Coroutine co = coroutines[i];
                if (!Object.IsAlive(co.owner) || !co.owner.go.activeInHierarchy) co.done = true;
                if (!co.done && co.Ready(endOfFrame)) co.Step();
            }
            coroutines.RemoveAll(co => co.done);
            inEndOfFrame = false;
        }

        internal static void EndFrame()
        {
            updateList.RemoveAll(c =>
            {
                bool drop = !c.enabledState || c.destroyed;
                if (drop) c.inUpdateList = false;
                return drop;
            });
        }

        // ---- destroy ----
        internal static void QueueDestroy(Object obj, float delay)
            => destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));

        internal static void ProcessDestroys()
        {
            var due = new List<Object>();
            destroyQueue.RemoveAll(p =>
            {
                if (p.Value > Time.time) return false;
                due.Add(p.Key);
                return true;
            });
            foreach (Object o in due) DestroyNow(o);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject g) DestroyGameObject(g);
            else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (obj is Component c) DestroyComponents(new List<Component> { c });
            else obj.destroyed = true;
        }

        // OnDisable for the whole hierarchy, then OnDestroy, then the objects are gone.
        private static void DestroyGameObject(GameObject g)
        {
            g.tf.parentT?.children.Remove(g.tf);
            var all = new List<GameObject>();
            Collect(g, all);
            var comps = new List<Component>();
            foreach (GameObject o in all) comps.AddRange(o.components);
            DestroyComponents(comps);
            foreach (GameObject o in all)
            {
                o.destroyed = true;
                if (o.isAsset) assets.Remove(o);
                else objects.Remove(o);
            }
        }

        private static void Collect(GameObject g, List<GameObject> all)
        {
            all.Add(g);
            foreach (Transform child in g.tf.children) Collect(child.go, all);
        }

        private static void DestroyComponents(List<Component> comps)
        {
            foreach (Component c in comps)
            {
                if (c.enabledState)
                {
                    c.enabledState = false;
                    Send(c, Msg.OnDisable);
                }
                if (c is MonoBehaviour mb) StopCoroutines(mb);
            }
            foreach (Component c in comps)
                if (c.awoken) Send(c, Msg.OnDestroy);
            foreach (Component c in comps)
            {
                c.destroyed = true;
                if (!(c is Transform)) c.go.components.Remove(c);
            }
        }

        internal static void Reset()
        {
            hold = 0;
            prefabDepth = 0;
            building = null;
            foreach (GameObject g in objects.ToArray())
                if (!g.destroyed && g.tf.parentT is null) DestroyNow(g);
            foreach (GameObject g in assets.ToArray()) g.destroyed = true;
            objects.Clear();
            assets.Clear();
            coroutines.Clear();
            updateList.Clear();
            startQueue.Clear();
            destroyQueue.Clear();
        }
    }
}
