// Stand-in for UnityEngine's AudioSource and AudioListener: no sound is played. A source holds
// its clip and settings; Play makes it "playing" until the clip's length has passed on the frame
// loop's clock (or until Stop, when it loops).
using System;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        [NonSerialized] private bool m_Playing;
        [NonSerialized] private float m_StartedAt;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public int priority { get; set; } = 128;
        public float spatialBlend { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public bool ignoreListenerPause { get; set; }

        public bool isPlaying
        {
            get
            {
                if (!m_Playing || clip == null) return false;
                if (loop) return true;
                float p = Math.Abs(pitch) < 0.0001f ? 1f : Math.Abs(pitch);
                if (Time.unscaledTime - m_StartedAt >= clip.length / p) m_Playing = false;
                return m_Playing;
            }
        }

        public void Play()
        {
            m_Playing = true;
            m_StartedAt = Time.unscaledTime;
        }

        public void Stop() { m_Playing = false; }

        // A one-shot mixes over what plays; nothing to keep.
        public void PlayOneShot(AudioClip clip) { }

        public void PlayOneShot(AudioClip clip, float volumeScale) { }

        private void OnEnable()
        {
            if (playOnAwake && clip != null) Play();
        }
    }

    public class AudioListener : Behaviour
    {
        // The global pause of every source (nothing sounds here either way).
        public static bool pause { get; set; }
    }
}
