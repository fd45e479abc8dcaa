// Stand-in for the Unity engine's audio (AudioSource, AudioListener, and the mixer in UnityEngine.Audio): it keeps
// what it is told to play; no sound is made. Written for this project from its callers.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float time { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool isPlaying { get; private set; }
        public bool IsPaused { get; private set; }
        /// <summary>The clips played with PlayOneShot, in order.</summary>
        public readonly List<AudioClip> OneShots = new List<AudioClip>();

        /// <summary>
        /// Starts at once, ignoring any delay, and isPlaying stays true until Stop or Pause; Unity
        /// turns it false when a non-looping clip ends.
        /// </summary>
        public void Play() { isPlaying = true; IsPaused = false; }
        public void Play(ulong delay) { Play(); }
        public void PlayOneShot(AudioClip clip) { OneShots.Add(clip); }
        public void PlayOneShot(AudioClip clip, float volumeScale) { OneShots.Add(clip); }
        public void Stop() { isPlaying = false; IsPaused = false; }
        public void Pause() { if (isPlaying) { isPlaying = false; IsPaused = true; } }
        public void UnPause() { if (IsPaused) { isPlaying = true; IsPaused = false; } }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; internal set; }
    }

    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        public bool SetFloat(string name, float value) { _floats[name] = value; return true; }
        public bool GetFloat(string name, out float value) { return _floats.TryGetValue(name, out value); }
        public AudioMixerGroup[] FindMatchingGroups(string subPath) { return new[] { new AudioMixerGroup { name = subPath, audioMixer = this } }; }
    }
}
