// Stand-in for the Unity engine (UnityEngine, UnityEngine.Audio): audio sources that keep their settings and play
// time (no sound is made), clips with a length, mixers that keep their exposed values.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        // Seconds; set by whoever builds the scene (no audio data exists here).
        public float length { get; set; }
    }

    public class AudioSource : Behaviour
    {
        static readonly List<AudioSource> s_Playing = new List<AudioSource>();

        [NonSerialized] bool m_Playing, m_Paused;
        [NonSerialized] float m_Delay, m_Time;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public float time { get => m_Time; set => m_Time = value; }
        public bool isPlaying => m_Playing && !m_Paused;

        // Starts the clip from `time` (0 after a Stop or the end of the clip); nothing plays without a clip or while
        // the source is disabled.
        public void Play() => PlayDelayed(0f);

        public void PlayDelayed(float delay)
        {
            m_Paused = false;
            m_Playing = clip != null && isActiveAndEnabled;
            m_Delay = delay;
            if (m_Playing && !s_Playing.Contains(this)) s_Playing.Add(this);
        }

        public void Stop() { m_Playing = false; m_Paused = false; m_Delay = 0f; m_Time = 0f; }
        public void Pause() { if (m_Playing) m_Paused = true; }
        public void UnPause() => m_Paused = false;

        // Called by the loop once a frame: play time runs in real time at the pitch; at the clip's end it wraps when
        // looping, else playback stops. A source disabled or deactivated meanwhile stops.
        internal static void StepAll()
        {
            foreach (AudioSource s in s_Playing.ToArray())
            {
                if (s == null || !s.m_Playing) { s_Playing.Remove(s); continue; }
                if (!s.isActiveAndEnabled || s.clip == null) { s.Stop(); s_Playing.Remove(s); continue; }
                if (!s.m_Paused) s.Advance(Time.unscaledDeltaTime);
                if (!s.m_Playing) s_Playing.Remove(s);
            }
        }

        internal static void ResetAll() => s_Playing.Clear();

        void Advance(float dt)
        {
            if (m_Delay > 0f)
            {
                float used = Math.Min(m_Delay, dt);
                m_Delay -= used;
                dt -= used;
            }
            m_Time += dt * Math.Abs(pitch);
            if (m_Time < clip.length) return;
            if (loop && clip.length > 0f) m_Time %= clip.length;
            else Stop();
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_Values = new Dictionary<string, float>();

        public bool SetFloat(string name, float value) { m_Values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => m_Values.TryGetValue(name, out value);

        // Stand-in: the snapshot last transitioned to.
        public AudioMixerSnapshot activeSnapshot { get; internal set; }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; set; }
    }

    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer { get; set; }

        // The mixer remembers the snapshot it was last moved to.
        public void TransitionTo(float timeToReach)
        {
            if (audioMixer != null) audioMixer.activeSnapshot = this;
        }
    }
}
