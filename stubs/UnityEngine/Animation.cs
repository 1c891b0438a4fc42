// Stand-in for the Unity engine: animation that plays no curves. Animation keeps its named states;
// Animator keeps its parameters and reports no transition; AnimationCurve evaluates its keys
// linearly.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
    }

    public class AnimationState
    {
        public string name { get; internal set; }
        public float speed { get; set; }
    }

    public class Animation : Behaviour
    {
        [NonSerialized] Dictionary<string, AnimationState> _states = new Dictionary<string, AnimationState>();
        List<string> _clipNames = new List<string>();

        Dictionary<string, AnimationState> States
        {
            get
            {
                if (_states.Count != _clipNames.Count)
                {
                    // Each rebuild gives every state speed 1 again, so a speed set before a later
                    // AddClip is lost; Unity keeps each state's speed.
                    _states = _clipNames.Select((n, i) => new AnimationState { name = n, speed = 1f }).ToDictionary(s => s.name);
                }

                return _states;
            }
        }

        public AnimationState this[string name]
        {
            get
            {
                AnimationState state;
                return States.TryGetValue(name, out state) ? state : null;
            }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            // The clip argument is ignored and only the name is kept, whereas Unity adds the clip
            // as a state called newName.
            _clipNames.Add(newName);
        }

        public bool Play(string name)
        {
            return this[name] != null;
        }

        public void CrossFade(string name) { Play(name); }
        /// <summary>
        /// fadeLength is ignored and nothing fades; Unity blends into the state over that many
        /// seconds.
        /// </summary>
        public void CrossFade(string name, float fadeLength) { Play(name); }
    }

    public struct AnimatorTransitionInfo
    {
        public float normalizedTime { get; internal set; }
        public int userNameHash { get; internal set; }
    }

    public class Animator : Behaviour
    {
        [NonSerialized] readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();

        public void SetBool(int id, bool value) { _bools[id] = value; }

        /// <summary>No transitions play here, so this reports none.</summary>
        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) { return new AnimatorTransitionInfo(); }

        public static int StringToHash(string name)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (char c in name)
                {
                    hash = (hash ^ c) * 16777619;
                }

                return hash;
            }
        }
    }

    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    public class AnimationCurve
    {
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys.OrderBy(k => k.time).ToArray(); }

        public Keyframe[] keys { get; set; }

        /// <summary>Linear between the keys, held at the first and last values beyond them.</summary>
        public float Evaluate(float time)
        {
            if (keys.Length == 0)
            {
                return 0f;
            }

            if (time <= keys[0].time)
            {
                return keys[0].value;
            }

            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                {
                    Keyframe a = keys[i - 1], b = keys[i];
                    return a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time);
                }
            }

            return keys[keys.Length - 1].value;
        }
    }
}
