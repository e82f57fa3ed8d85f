// Stand-in for the Unity engine: legacy animation, particle systems, audio sources, curves and
// gradients. Nothing moves or sounds; clips, particles and sounds are timed against Time.time.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Its length is set by the host (Unity reads it from the asset).</summary>
    public sealed class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public sealed class AnimationState
    {
        readonly AnimationClip clip;
        float baseTime, since, rate = 1;
        bool on;

        internal AnimationState(AnimationClip clip) { this.clip = clip; }

        public float length => clip.length;
        public int layer { get; set; }
        public float weight { get; set; }
        public bool enabled { get { Tick(); return on; } }
        public float time
        {
            get { Tick(); return Raw; }
            set { baseTime = value; since = Time.time; }
        }
        public float speed
        {
            get { return rate; }
            set { time = time; rate = value; }
        }
        public float normalizedTime { get { return length > 0 ? time / length : 0; } set { time = value * length; } }
        public float normalizedSpeed { get { return length > 0 ? rate / length : 0; } set { speed = value * length; } }

        float Raw => on ? baseTime + (Time.time - since) * rate : baseTime;
        /// <summary>Once past either end, the clip stops and rewinds (Unity's default wrap mode).</summary>
        void Tick()
        {
            if (on && (rate > 0 ? Raw > length : rate < 0 && Raw < 0)) Stop();
        }
        internal void Play()
        {
            if (enabled) return;
            since = Time.time;
            on = true;
        }
        internal void Stop()
        {
            on = false;
            baseTime = 0;
        }
    }

    public sealed class Animation : Behaviour
    {
        [SerializeField] List<AnimationClip> clips = new List<AnimationClip>();
        [SerializeField] List<string> clipNames = new List<string>();
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

        /// <summary>The default clip, played by Play() and, when playAutomatically, on enable.</summary>
        [field: SerializeField] public AnimationClip clip { get; set; }
        [field: SerializeField] public bool playAutomatically { get; set; } = true;

        public void AddClip(AnimationClip clip, string newName)
        {
            clips.Add(clip);
            clipNames.Add(newName);
        }

        /// <summary>Null for a name that has no clip, as in Unity.</summary>
        public AnimationState this[string name]
        {
            get
            {
                int i = clipNames.IndexOf(name);
                if (i < 0) return null;
                if (!states.TryGetValue(name, out AnimationState s)) states[name] = s = new AnimationState(clips[i]);
                return s;
            }
        }

        public bool Play()
        {
            if (clip == null) return false;
            int i = clips.IndexOf(clip);
            if (i < 0) AddClip(clip, clip.name);
            return Play(i < 0 ? clip.name : clipNames[i]);
        }
        /// <summary>Stops the other clips of its layer; a clip already playing goes on.</summary>
        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            if (state == null) return false;
            foreach (AnimationState s in states.Values) { if (s != state && s.layer == state.layer) s.Stop(); }
            state.Play();
            return true;
        }
        public void Stop() { foreach (AnimationState s in states.Values) s.Stop(); }
        /// <summary>
        /// Does nothing in this stub; in Unity, Sample applies the current state of the playing
        /// clips to the object at once.
        /// </summary>
        public void Sample() { }
        public bool isPlaying { get { foreach (AnimationState s in states.Values) { if (s.enabled) return true; } return false; } }
        public bool IsPlaying(string name) => states.TryGetValue(name, out AnimationState s) && s.enabled;

        internal override void OnEnabled() { if (playAutomatically && clip != null) Play(); }
    }

    /// <summary>Plays for its duration (set by the host) from Play, or from enable when playOnAwake.</summary>
    public sealed class ParticleSystem : Component
    {
        float startTime;
        bool on;

        [field: SerializeField] public float duration { get; set; } = 5;
        [field: SerializeField] public bool playOnAwake { get; set; } = true;
        [field: SerializeField] public Color startColor { get; set; } = Color.white;

        public bool isPlaying => on && Time.time - startTime <= duration;
        /// <summary>
        /// In this stub, IsAlive is the same as isPlaying; in Unity, a system stays alive after
        /// Stop for as long as any of its particles remain.
        /// </summary>
        public bool IsAlive() => isPlaying;
        public void Play()
        {
            if (isPlaying) return;
            on = true;
            startTime = Time.time;
        }
        public void Stop() => on = false;

        internal override void OnEnabled() { if (playOnAwake) Play(); }
        internal override void OnDisabled() => Stop();
    }

    /// <summary>Its length is set by the host (Unity reads it from the asset).</summary>
    public sealed class AudioClip : Object
    {
        public float length { get; set; }
    }

    public sealed class AudioSource : Behaviour
    {
        float startTime;
        bool on;

        [field: SerializeField] public AudioClip clip { get; set; }
        [field: SerializeField] public float volume { get; set; } = 1;
        [field: SerializeField] public bool loop { get; set; }

        public bool isPlaying => on && clip != null && (loop || Time.time - startTime <= clip.length);
        public void Play()
        {
            on = true;
            startTime = Time.time;
        }
        public void Stop() => on = false;
    }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    /// <summary>Evaluates linearly between keys, holding the end values outside them.</summary>
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] Keyframe[] keyframes;

        public AnimationCurve(params Keyframe[] keys)
        {
            keyframes = (Keyframe[])keys.Clone();
            Array.Sort(keyframes, (a, b) => a.time.CompareTo(b.time));
        }

        /// <summary>
        /// Unity interpolates between keys with each key's tangents, so between keys this stub's
        /// straight-line values can differ from Unity's.
        /// </summary>
        public float Evaluate(float time)
        {
            if (keyframes.Length == 0) return 0;
            (int a, int b, float f) = Span(Array.ConvertAll(keyframes, k => k.time), time);
            return Mathf.Lerp(keyframes[a].value, keyframes[b].value, f);
        }

        /// <summary>The keys around a time and the fraction between them; the end key outside the range.</summary>
        internal static (int, int, float) Span(float[] times, float t)
        {
            if (t <= times[0]) return (0, 0, 0);
            for (int i = 1; i < times.Length; i++)
            {
                if (t < times[i]) return (i - 1, i, (t - times[i - 1]) / (times[i] - times[i - 1]));
            }
            return (times.Length - 1, times.Length - 1, 0);
        }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color color, float time) { this.color = color; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    /// <summary>Colour and alpha each evaluate linearly between their keys, held at the ends.</summary>
    [Serializable]
    public class Gradient
    {
        [SerializeField] GradientColorKey[] colors = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        [SerializeField] GradientAlphaKey[] alphas = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            colors = (GradientColorKey[])colorKeys.Clone();
            alphas = (GradientAlphaKey[])alphaKeys.Clone();
            Array.Sort(colors, (a, b) => a.time.CompareTo(b.time));
            Array.Sort(alphas, (a, b) => a.time.CompareTo(b.time));
        }

        public Color Evaluate(float time)
        {
            (int a, int b, float f) = AnimationCurve.Span(Array.ConvertAll(colors, k => k.time), time);
            Color c = Color.Lerp(colors[a].color, colors[b].color, f);
            (a, b, f) = AnimationCurve.Span(Array.ConvertAll(alphas, k => k.time), time);
            c.a = Mathf.Lerp(alphas[a].alpha, alphas[b].alpha, f);
            return c;
        }
    }
}
