// Stand-in for UnityEngine (Unity 3.5/4.0): legacy Animation with its named states and clips; states advance on the virtual clock, nothing is posed; see README.md.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    public enum AnimationBlendMode { Blend = 0, Additive = 1 }

    /// <summary>
    /// Empty in this stub, unlike Unity's AnimationCurve, which holds keyframes and evaluates them;
    /// here SetCurve only stores it.
    /// </summary>
    public class AnimationCurve { }

    public class AnimationEvent
    {
        public float time, floatParameter;
        public int intParameter;
        public string functionName, stringParameter;
        public Object objectReferenceParameter;
        public SendMessageOptions messageOptions = SendMessageOptions.RequireReceiver;
        public AnimationState animationState;
    }

    public class AnimationClip : Object
    {
        public float length, frameRate = 60f;
        public WrapMode wrapMode;
        [SerializeField] List<AnimationEvent> events = new List<AnimationEvent>();
        [SerializeField] List<string> curvePaths = new List<string>();
        [SerializeField] List<AnimationCurve> curves = new List<AnimationCurve>();
        public void AddEvent(AnimationEvent e)
        {
            events.Add(new AnimationEvent
            {
                time = e.time, floatParameter = e.floatParameter, intParameter = e.intParameter, functionName = e.functionName,
                stringParameter = e.stringParameter, objectReferenceParameter = e.objectReferenceParameter, messageOptions = e.messageOptions
            });
        }
        // Sets the curve of one property; null removes it.
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            string key = relativePath + "|" + type + "|" + propertyName;
            int i = curvePaths.IndexOf(key);
            if (i >= 0) { curvePaths.RemoveAt(i); curves.RemoveAt(i); }
            if (curve == null) return;
            curvePaths.Add(key); curves.Add(curve);
        }
    }

    public class AnimationState
    {
        [SerializeField] internal Animation owner;
        bool on;
        float t, spd = 1f, last;
        public string name;
        public AnimationClip clip;
        public float weight;
        public int layer;
        public WrapMode wrapMode;
        public AnimationBlendMode blendMode;
        public readonly List<Transform> mixingTransforms = new List<Transform>();
        public static implicit operator bool(AnimationState s) { return s is not null; }

        // Brings the state up to the virtual clock: a playing state runs at its speed and stops at its clip's end unless it loops.
        void Sync()
        {
            float now = Time.time;
            if (on && now > last)
            {
                t += (now - last) * spd;
                WrapMode w = wrapMode != WrapMode.Default ? wrapMode : clip != null && clip.wrapMode != WrapMode.Default ? clip.wrapMode : owner != null ? owner.wrapMode : WrapMode.Default;
                if ((w == WrapMode.Default || w == WrapMode.Once) && (spd >= 0 ? t >= length : t <= 0)) { on = false; t = 0; }
            }
            last = now;
        }
        public bool enabled { get { Sync(); return on; } set { Sync(); on = value; } }
        public float time { get { Sync(); return t; } set { Sync(); t = value; } }
        public float speed { get { return spd; } set { Sync(); spd = value; } }
        public float length { get { return clip != null ? clip.length : 0f; } }
        public float normalizedTime { get { return length > 0 ? time / length : 0f; } set { time = value * length; } }
        public void AddMixingTransform(Transform mix) { AddMixingTransform(mix, true); }
        /// <summary>
        /// The recursive flag is ignored in this stub; in Unity, true also mixes all children of
        /// the transform.
        /// </summary>
        public void AddMixingTransform(Transform mix, bool recursive) { mixingTransforms.Add(mix); }
        public void RemoveMixingTransform(Transform mix) { mixingTransforms.Remove(mix); }
    }

    public class Animation : Behaviour, IEnumerable
    {
        public AnimationClip clip;
        public bool playAutomatically = true, animatePhysics;
        public WrapMode wrapMode;
        [SerializeField] List<AnimationState> states = new List<AnimationState>();
        int autoPlayedFor;

        // A live Animation plays its default clip on first use when playAutomatically is set (a clone is a new instance and plays too).
        List<AnimationState> States()
        {
            if (autoPlayedFor != GetInstanceID() && enabled && gameObject.activeInHierarchy)
            {
                autoPlayedFor = GetInstanceID();
                if (playAutomatically && clip != null) Play();
            }
            return states;
        }
        AnimationState NewState(AnimationClip c, string n) { return new AnimationState { owner = this, clip = c, name = n, weight = 0 }; }

        public AnimationState this[string name] { get { foreach (var s in States()) if (s.name == name) return s; return null; } }
        public IEnumerator GetEnumerator() { return States().ToArray().GetEnumerator(); }
        public int GetClipCount() { return States().Count; }
        public bool isPlaying { get { foreach (var s in States()) if (s.enabled) return true; return false; } }
        public bool IsPlaying(string name) { var s = this[name]; return s != null && s.enabled; }

        public void AddClip(AnimationClip clip, string newName)
        {
            RemoveClip(newName);
            states.Add(NewState(clip, newName));
        }
        public void RemoveClip(string clipName) { states.RemoveAll(s => s.name == clipName); }
        public void RemoveClip(AnimationClip clip) { states.RemoveAll(s => s.clip == clip); }

        void StopOthers(AnimationState keep, PlayMode mode)
        {
            foreach (var s in States()) if (s != keep && (mode == PlayMode.StopAll || s.layer == keep.layer) && s.enabled) { s.enabled = false; s.time = 0; s.weight = 0; }
        }
        // Play and CrossFade start the state (from its current time: a stopped state was rewound) and stop the others of its layer; the fade is instant.
        public bool Play() { return clip != null && Play(clip.name); }
        public bool Play(PlayMode mode) { return clip != null && Play(clip.name, mode); }
        public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
        public bool Play(string animation, PlayMode mode)
        {
            var s = this[animation];
            if (s == null) { Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!"); return false; }
            StopOthers(s, mode);
            s.enabled = true; s.weight = 1;
            return true;
        }
        public void CrossFade(string animation) { Play(animation); }
        /// <summary>
        /// The fade length is ignored and the switch is instant, unlike Unity, which fades the
        /// weights over that time.
        /// </summary>
        public void CrossFade(string animation, float fadeLength) { Play(animation); }
        public void CrossFade(string animation, float fadeLength, PlayMode mode) { Play(animation, mode); }
        public void Blend(string animation) { Blend(animation, 1f, 0.3f); }
        public void Blend(string animation, float targetWeight) { Blend(animation, targetWeight, 0.3f); }
        /// <summary>
        /// The weight jumps to its target at once, and fadeLength is ignored, unlike Unity, which
        /// fades it in over that time.
        /// </summary>
        public void Blend(string animation, float targetWeight, float fadeLength)
        {
            var s = this[animation];
            if (s != null) { s.enabled = true; s.weight = targetWeight; }
        }
        public void Stop() { foreach (var s in States()) { s.enabled = false; s.time = 0; s.weight = 0; } }
        public void Stop(string name) { var s = this[name]; if (s != null) { s.enabled = false; s.time = 0; s.weight = 0; } }
        public void Rewind() { foreach (var s in States()) s.time = 0; }
        public void Rewind(string name) { var s = this[name]; if (s != null) s.time = 0; }
        /// <summary>
        /// Does nothing in this stub, unlike Unity, which poses the object from the current
        /// animation states.
        /// </summary>
        public void Sample() { }
    }
}
