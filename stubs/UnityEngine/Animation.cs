/*
 * Part of the stand-in for the Unity engine: the legacy Animation component as bookkeeping. Clips
 * become states whose time runs at their speed each frame, with Play, CrossFade (weights fade over
 * the fade length), Stop, IsPlaying and the wrap modes' end of play. No bones are sampled, so
 * Sample leaves the pose as it is. Animator is a plain Behaviour.
 */
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
    public enum AnimationCullingType { AlwaysAnimate = 0, BasedOnRenderers = 1 }

    public sealed class AnimationClip : Object
    {
        public AnimationClip() { }
        /// <summary>A clip of a given length, as a model resource brings it.</summary>
        internal AnimationClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }

        public float length { get; private set; }
        public bool legacy { get; set; }
        public WrapMode wrapMode { get; set; }
    }

    public sealed class AnimationState
    {
        internal AnimationState(AnimationClip clip, string name)
        {
            this.clip = clip;
            this.name = name;
            wrapMode = clip.wrapMode;
        }

        // Weight fading: the weight moves toward fadeTarget at fadeRate per second; a state fading
        // out stops when its weight reaches 0.
        internal float fadeTarget, fadeRate;
        internal bool fadingOut;

        public AnimationClip clip { get; }
        public string name { get; set; }
        public bool enabled { get; set; }
        public float weight { get; set; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public WrapMode wrapMode { get; set; }
        public float length { get { return clip.length; } }
        public float normalizedTime
        {
            get { return length > 0f ? time / length : 0f; }
            set { time = value * length; }
        }

        internal AnimationState Copy() { return (AnimationState)MemberwiseClone(); }

        internal void Start(float startWeight)
        {
            enabled = true;
            weight = startWeight;
            fadeRate = 0f;
            fadingOut = false;
        }

        /// <summary>Stopping also rewinds, as in Unity.</summary>
        internal void Halt()
        {
            enabled = false;
            time = 0f;
            weight = 0f;
            fadeRate = 0f;
            fadingOut = false;
        }

        internal void Advance(float deltaTime)
        {
            if (!enabled) return;
            time += deltaTime * speed;
            if (fadeRate > 0f)
            {
                weight = Mathf.MoveTowards(weight, fadeTarget, fadeRate * deltaTime);
                if (weight == fadeTarget)
                {
                    fadeRate = 0f;
                    if (fadingOut) { Halt(); return; }
                }
            }
            // Once (and Default) stop at the end of the clip; Loop, PingPong and ClampForever run on.
            var once = wrapMode == WrapMode.Once || wrapMode == WrapMode.Default;
            if (once && (speed > 0f && time >= length || speed < 0f && time <= 0f)) Halt();
        }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        static readonly List<Animation> animations = new List<Animation>();
        static Animation() { Engine.Cleared += animations.Clear; }

        List<AnimationState> states = new List<AnimationState>();

        public AnimationCullingType cullingType { get; set; } = AnimationCullingType.AlwaysAnimate;

        public AnimationState this[string name] { get { return states.Find(s => s.name == name); } }

        /// <summary>Adds a state for the clip; a clip under an existing name replaces that state.</summary>
        public void AddClip(AnimationClip clip, string newName)
        {
            states.RemoveAll(s => s.name == newName);
            states.Add(new AnimationState(clip, newName));
        }

        public bool IsPlaying(string name)
        {
            var state = this[name];
            return state != null && state.enabled;
        }

        /// <summary>Plays the state at full weight at once and stops the others; a playing state keeps its time.</summary>
        public bool Play(string animation)
        {
            var state = this[animation];
            if (state == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
                return false;
            }
            foreach (var other in states) if (other != state) other.Halt();
            state.Start(1f);
            return true;
        }

        /// <summary>Fades the state in and the others out over fadeLength seconds; faded-out states stop.</summary>
        public void CrossFade(string animation, float fadeLength = .3f)
        {
            var state = this[animation];
            if (state == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
                return;
            }
            if (fadeLength <= 0f) { Play(animation); return; }
            if (!state.enabled) state.Start(0f);
            else state.fadingOut = false;
            Fade(state, 1f, fadeLength);
            foreach (var other in states)
            {
                if (other == state || !other.enabled) continue;
                Fade(other, 0f, fadeLength);
                other.fadingOut = true;
            }
        }

        static void Fade(AnimationState state, float target, float fadeLength)
        {
            state.fadeTarget = target;
            state.fadeRate = Mathf.Max(Mathf.Abs(target - state.weight) / fadeLength, 1e-6f);
        }

        public void Stop() { foreach (var state in states) state.Halt(); }

        /// <summary>Would apply the current pose to the bones; the stand-in samples no bones.</summary>
        public void Sample() { }

        public IEnumerator GetEnumerator() { return states.ToArray().GetEnumerator(); }

        internal override void OnAttached() { animations.Add(this); }
        internal override void OnDestroyed() { animations.Remove(this); }
        internal override void CopyState() { states = states.ConvertAll(s => s.Copy()); }

        /// <summary>Runs the enabled states of the enabled Animations on active objects; the frame loop calls it each frame.</summary>
        internal static void Advance(float deltaTime)
        {
            foreach (var animation in animations.ToArray())
            {
                if (!animation.isActiveAndEnabled) continue;
                foreach (var state in animation.states) state.Advance(deltaTime);
            }
        }
    }

    public sealed class Animator : Behaviour
    {
    }
}
