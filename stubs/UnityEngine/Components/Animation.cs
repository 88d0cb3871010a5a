// Stand-in of the Unity engine for headless runs: Animator, Animation and particle systems as plain state (nothing is animated or drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>An animator without a controller: parameters are stored, the current state is the one last played.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly Dictionary<string, bool> triggers = new Dictionary<string, bool>();
        [System.NonSerialized] string state = "";

        public float speed { get; set; } = 1f;

        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out var v) && v;
        public void SetTrigger(string name) => triggers[name] = true;

        public void Play(string stateName) => state = stateName;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(state);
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
