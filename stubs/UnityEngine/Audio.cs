// Stand-in for the engine (Unity): audio without sound — AudioClip (length from samples and
// frequency), AudioSource (play state over game time: playing after Play until Stop or, when not
// looping, until the clip's length has passed) and AudioListener (global volume).
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private int m_Samples;
        private int m_Frequency = 44100;

        public float length { get { return m_Frequency <= 0 ? 0f : (float)m_Samples / m_Frequency; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples < 0 || channels <= 0 || frequency <= 0) throw new ArgumentException("AudioClip.Create: bad length, channels or frequency");
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.m_Samples = lengthSamples;
            clip.m_Frequency = frequency;
            return clip;
        }
    }

    public class AudioSource : Behaviour
    {
        private AudioClip m_Clip;
        private float m_Volume = 1f;
        private float m_Pitch = 1f;
        private bool m_Loop;
        private bool m_Mute;
        private bool m_PlayOnAwake = true;

        [NonSerialized] private bool playing;
        [NonSerialized] private float startedAt;     // Time.time when the current play (re)started at clip position 0

        public AudioClip clip { get { return m_Clip; } set { if (!ReferenceEquals(m_Clip, value)) { m_Clip = value; playing = false; } } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public bool mute { get { return m_Mute; } set { m_Mute = value; } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }

        private float Speed { get { return Math.Abs(m_Pitch) < 1e-6f ? 1e-6f : Math.Abs(m_Pitch); } }

        private float Elapsed
        {
            get { return (Time.time - startedAt) * Speed; }
        }

        /// <summary>True from Play until Stop, or until a non-looping clip has run its length.</summary>
        public bool isPlaying
        {
            get
            {
                if (!playing || !Object.IsAlive(m_Clip) || !isActiveAndEnabled) return false;
                if (m_Loop) return true;
                if (Elapsed >= m_Clip.length) { playing = false; return false; }
                return true;
            }
        }

        /// <summary>Playback position in seconds.</summary>
        public float time
        {
            get
            {
                if (!playing || !Object.IsAlive(m_Clip) || m_Clip.length <= 0f) return 0f;
                float e = Elapsed;
                return m_Loop ? e % m_Clip.length : Math.Min(e, m_Clip.length);
            }
            set { startedAt = Time.time - value / Speed; }
        }

        /// <summary>
        /// No sound is produced: Play only records that playback began at the current Time.time,
        /// and isPlaying and time are worked out from that moment; with a null clip, playing stays
        /// false.
        /// </summary>
        public void Play()
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            playing = m_Clip != null;
            startedAt = Time.time;
        }

        /// <summary>
        /// The delay is ignored here and playback starts at once, whereas Unity's Play(ulong) waits
        /// that many samples, counted at a 44.1 kHz reference rate, before starting.
        /// </summary>
        public void Play(ulong delay) { Play(); }

        public void Stop()
        {
            playing = false;
        }

        internal override void EngineOnEnable()
        {
            if (m_PlayOnAwake && m_Clip != null) Play();
        }

        internal override void EngineOnDisable()
        {
            playing = false;
        }
    }

    public class AudioListener : Behaviour
    {
        private static float globalVolume = 1f;
        public static float volume { get { return globalVolume; } set { globalVolume = value; } }
    }
}
