// Stand-in for the Unity engine: plain audio with no sound card. Sources keep their clip, volume and
// pitch, and play for the clip's length as time passes.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        [NonSerialized] double _startTime = double.NaN;

        public AudioSource()
        {
            volume = 1f;
            pitch = 1f;
        }

        public AudioClip clip { get; set; }
        float _volume;

        /// <summary>Kept within 0..1, as the engine does.</summary>
        public float volume { get { return _volume; } set { _volume = Mathf.Clamp01(value); } }
        public float pitch { get; set; }

        public bool isPlaying
        {
            get
            {
                if (double.IsNaN(_startTime) || clip == null || Time._unscaledTime < _startTime)
                {
                    return false;
                }

                return Time._unscaledTime - _startTime < clip.length;
            }
        }

        public float time { get { return isPlaying ? (float)(Time._unscaledTime - _startTime) : 0f; } }

        public void Play() { _startTime = Time._unscaledTime; }
        public void PlayDelayed(float delay) { _startTime = Time._unscaledTime + delay; }

        /// <summary>Plays the clip from a "One shot audio" object at the point, destroyed after the clip's length.</summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.Play();
            Object.Destroy(go, clip == null ? 0f : clip.length);
        }
    }

    public static class AudioListener
    {
        public static float volume { get; set; }
    }
}
