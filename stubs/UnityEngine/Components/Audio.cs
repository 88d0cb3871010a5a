// Stand-in of the Unity engine for headless runs: audio sources, clips and mixers as plain state (nothing is played or heard).
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    /// <summary>A clip without sample data (what a placeholder asset is): 0 seconds long.</summary>
    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    /// <summary>Keeps the playback position in real time, as the engine's audio does: a clip that is not looped
    /// stops playing once its length has passed.</summary>
    public class AudioSource : Behaviour
    {
        [NonSerialized] float m_Time;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        [field: NonSerialized] public bool isPlaying { get; private set; }

        /// <summary>The playback position in seconds.</summary>
        public float time
        {
            get => m_Time;
            set => m_Time = Math.Max(0f, value);
        }

        public void Play()
        {
            isPlaying = clip != null;
        }

        public void Stop()
        {
            isPlaying = false;
            m_Time = 0f;
        }

        void Update()
        {
            if (!isPlaying) return;
            if (clip == null) { Stop(); return; }
            m_Time += Time.unscaledDeltaTime;
            if (m_Time < clip.length) return;
            if (!loop) Stop();
            else m_Time = clip.length > 0f ? m_Time % clip.length : 0f;
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }

    public class AudioMixerGroup : Object { }
}
