// Stand-in of the Unity engine for headless runs: Animator (parameters, its controller's states and transitions), Animation and particle systems as plain state (nothing is animated or drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorUpdateMode
    {
        Normal = 0,
        AnimatePhysics = 1,
        UnscaledTime = 2,
    }

    /// <summary>
    /// An animator controller asset as plain data: its states with their clips' lengths (the first is the default
    /// state) and its transitions, each taken on a trigger or, without one, when the state's clip has played.
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
        internal readonly List<string> states = new List<string>();
        internal readonly Dictionary<string, float> lengths = new Dictionary<string, float>();
        internal readonly List<(string from, string to, string trigger)> transitions = new List<(string, string, string)>();

        public void AddState(string name, float length)
        {
            states.Add(name);
            lengths[name] = length;
        }

        public void AddTransition(string from, string to, string trigger = null) => transitions.Add((from, to, trigger));
    }

    /// <summary>
    /// An animator: parameters are stored; with a controller it starts in the default state and each frame takes the
    /// transition a set trigger (consumed) or the played clip asks for; Play moves to a state at once.
    /// </summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly Dictionary<string, bool> triggers = new Dictionary<string, bool>();
        [System.NonSerialized] string state = "";
        [System.NonSerialized] float stateTime;
        RuntimeAnimatorController controller;

        public float speed { get; set; } = 1f;
        public AnimatorUpdateMode updateMode { get; set; }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => controller;
            set
            {
                controller = value;
                Play(value != null && value.states.Count > 0 ? value.states[0] : "");
            }
        }

        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out var v) && v;
        public void SetTrigger(string name) => triggers[name] = true;

        public void Play(string stateName)
        {
            state = stateName;
            stateTime = 0f;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(state);

        void Update()
        {
            if (controller == null) return;
            stateTime += (updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) * speed;
            foreach (var t in controller.transitions)
            {
                if (t.from != state) continue;
                if (t.trigger != null ? triggers.TryGetValue(t.trigger, out var set) && set
                    : controller.lengths.TryGetValue(state, out var length) && stateTime >= length)
                {
                    if (t.trigger != null) triggers[t.trigger] = false;
                    Play(t.to);
                    return;
                }
            }
        }
    }

    public struct AnimatorStateInfo
    {
        readonly string name;

        internal AnimatorStateInfo(string name) { this.name = name; }

        /// <summary>The state's name, or its name with the layer ("Base Layer.idle").</summary>
        public bool IsName(string name)
        {
            if (string.IsNullOrEmpty(this.name) || name == null) return false;
            return name == this.name || name == "Base Layer." + this.name;
        }
    }

    public class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

        public AnimationState this[string name]
        {
            get
            {
                if (!states.TryGetValue(name, out var s)) states[name] = s = new AnimationState { name = name };
                return s;
            }
        }

        public bool Play(string animation)
        {
            this[animation].enabled = true;
            return true;
        }

        public void Stop(string name)
        {
            if (states.TryGetValue(name, out var s)) s.enabled = false;
        }
    }

    public class AnimationState
    {
        public string name { get; set; }
        public bool enabled { get; set; }
        public float speed { get; set; } = 1f;
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1,
    }

    public class ParticleSystem : Component
    {
        [field: System.NonSerialized] public bool isPlaying { get; private set; }
        [field: System.NonSerialized] public bool isPaused { get; private set; }

        public void Play() { isPlaying = true; isPaused = false; }
        public void Pause() { isPlaying = false; isPaused = true; }
        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { isPlaying = false; isPaused = false; }
    }
}
