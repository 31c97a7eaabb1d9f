// Stand-in for the engine's audio and animation: an AudioSource plays for its clip's length and the
// host counts what played; an Animator plays the clip a trigger names and sends its events at the end.
using System;
using System.Collections.Generic;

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

    public class AudioListener : Behaviour { }

    public class AudioSource : Behaviour, ITicking
    {
        // Names of the clips played since the host last took them.
        public static readonly List<string> Played = new List<string>();

        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool playOnAwake;
        [NonSerialized] float playTime = -1f;

        public bool isPlaying { get { return playTime >= 0; } }

        public void Play()
        {
            if (clip == null) return;
            playTime = 0;
            Played.Add(clip.name);
        }

        public void PlayOneShot(AudioClip oneShot)
        {
            if (oneShot == null)
            {
                Debug.LogWarning("PlayOneShot was called with a null AudioClip.");
                return;
            }
            Played.Add(oneShot.name);
        }

        internal override void Enabled() { if (playOnAwake) Play(); }

        void ITicking.Tick()
        {
            if (playTime < 0) return;
            playTime += Time.unscaledDeltaTime;
            if (clip == null || playTime >= clip.length) playTime = loop && clip != null ? 0 : -1f;
        }
    }

    [Serializable]
    public class AnimationEvent
    {
        public string functionName;
    }

    public class AnimationClip : Object
    {
        public float length;
        public List<AnimationEvent> events = new List<AnimationEvent>();
    }

    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }

    public class Animator : Behaviour, ITicking
    {
        public List<AnimationClip> clips = new List<AnimationClip>();
        public AnimatorUpdateMode updateMode;
        [NonSerialized] AnimationClip playing;
        [NonSerialized] float time;

        public void SetTrigger(string name)
        {
            // The trigger is looked up as a clip name and starts that clip, unlike Unity, where a
            // trigger is a controller parameter read by state transitions.
            var clip = clips.Find(c => c.name == name);
            if (clip == null) return;
            playing = clip;
            time = 0;
        }

        void ITicking.Tick()
        {
            if (playing == null) return;
            time += updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            if (time < playing.length) return;
            var ended = playing;
            playing = null;
            // Every event fires when the clip ends, unlike Unity, which fires each event at its
            // own time within the clip.
            foreach (var e in ended.events) gameObject.SendMessage(e.functionName);
        }
    }
}
