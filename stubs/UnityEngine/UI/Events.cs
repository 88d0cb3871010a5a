// Stand-in of the Unity engine for headless runs: UnityEngine.Events (UnityEvent and its listeners, those set in a prefab included).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>Base of the events; holds the listeners added at run time and those a scene or prefab holds.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        // Listeners set in the editor (an object and its method's name) are serialized data: a copy of the object
        // keeps them, aimed at the copies of the objects inside it.
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        [Serializable]
        private class PersistentCall
        {
            public Object target;
            public string methodName;
            public bool hasIntArgument;
            public int intArgument;
        }

        // The editor's part (EngineHost.AddPersistentListener): a listener the scene or prefab file holds.
        internal void AddPersistentCall(Object target, string methodName)
        {
            m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName });
        }

        // A listener whose method the file gives a constant int argument instead of the event's.
        internal void AddPersistentCall(Object target, string methodName, int argument)
        {
            m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName, hasIntArgument = true, intArgument = argument });
        }

        // Listeners from the file run first, each with its constant argument or the event's if its method takes one.
        internal void InvokePersistent(params object[] args)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
            {
                if (!Object.IsAlive(call.target)) continue;
                System.Reflection.MethodInfo method = call.target.GetType().GetMethod(call.methodName,
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                method.Invoke(call.target, method.GetParameters().Length == 0 ? null : call.hasIntArgument ? new object[] { call.intArgument } : args);
            }
        }

        // Listeners added at run time are not serialized data, so a copied event starts without them.
        [NonSerialized] private List<Delegate> m_RuntimeCalls;

        internal List<Delegate> m_Calls
        {
            get { return m_RuntimeCalls ?? (m_RuntimeCalls = new List<Delegate>()); }
        }

        public void RemoveAllListeners()
        {
            m_Calls.Clear();
        }

        /// <summary>The listeners as they are when the invoke starts; listeners added or removed during it count from the next invoke.</summary>
        internal Delegate[] CallsSnapshot()
        {
            return m_Calls.ToArray();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public UnityEvent() { }

        public void AddListener(UnityAction call)
        {
            m_Calls.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            m_Calls.Remove(call);
        }

        public void Invoke()
        {
            InvokePersistent();
            foreach (Delegate call in CallsSnapshot())
                ((UnityAction)call)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public UnityEvent() { }

        public void AddListener(UnityAction<T0> call)
        {
            m_Calls.Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            m_Calls.Remove(call);
        }

        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            foreach (Delegate call in CallsSnapshot())
                ((UnityAction<T0>)call)(arg0);
        }
    }
}
