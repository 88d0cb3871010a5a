// Stand-in of the Unity engine for headless runs: Component, Behaviour and MonoBehaviour (coroutines).
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;
        // Lifecycle state kept by the engine loop (Engine.UpdateState).
        internal bool awoken, enabledState, started, inUpdateList;

        public GameObject gameObject => go;
        public Transform transform => go?.tf;
        /// <summary>
        /// Read-only here; Unity's Component.tag can also be set, which changes the GameObject's
        /// tag.
        /// </summary>
        public string tag => go.tag;

        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive) => go.GetComponentsInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true;

        // Toggling calls OnEnable/OnDisable when the object is active.
        public bool enabled
        {
            get { return enabledField; }
            set
            {
                if (enabledField == value) return;
                enabledField = value;
                Engine.UpdateState(this);
            }
        }

        // True once OnEnable has run and until OnDisable.
        public bool isActiveAndEnabled => enabledState;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!Object.IsAlive(this) || !go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            Engine.coroutines.Add(co);
            co.Step();
            return co;
        }

        // By name: the method (any visibility, most derived) must return IEnumerator and take no arguments.
        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo m = null;
            for (Type t = GetType(); t != null && m == null; t = t.BaseType)
                m = t.GetMethod(methodName, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            IEnumerator routine;
            try { routine = (IEnumerator)m.Invoke(this, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
            Coroutine co = StartCoroutine(routine);
            if (co != null) co.methodName = methodName;
            return co;
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine co in Engine.coroutines)
                if (ReferenceEquals(co.owner, this) && co.methodName == methodName) co.done = true;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && ReferenceEquals(routine.owner, this)) routine.done = true;
        }

        public void StopAllCoroutines() => Engine.StopCoroutines(this);

        public static void print(object message) => Debug.Log(message);
    }
}
