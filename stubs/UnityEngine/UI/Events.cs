// Stand-in of the Unity engine for headless runs: UnityEngine.Events (UnityEvent and its listeners).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>Base of the events; holds the listeners added at run time.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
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
            foreach (Delegate call in CallsSnapshot())
                ((UnityAction<T0>)call)(arg0);
        }
    }
}
