// Part of the Unity stand-in (Unity can't be had here): an animator without clips. It keeps the
// parameters the scripts set and the state they play; bones are children named like the bone.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }

    public enum HumanBodyBones { Head = 10 }

    public class Animator : Behaviour
    {
        [NonSerialized] private readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        [NonSerialized] private readonly HashSet<string> _triggers = new HashSet<string>();

        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }

        /// <summary>Human when a child is named like a bone.</summary>
        public bool isHuman => GetBoneTransform(HumanBodyBones.Head) != null;

        public void SetBool(string name, bool value) => _bools[name] = value;
        public bool GetBool(string name) => _bools.TryGetValue(name, out bool v) ? v : _triggers.Contains(name);
        public void SetTrigger(string name) => _triggers.Add(name);
        public void ResetTrigger(string name) => _triggers.Remove(name);

        /// <summary>Plays the state; a trigger of the same name counts as consumed.</summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            CurrentState = stateName;
            _triggers.Remove(stateName);
        }

        public Transform GetBoneTransform(HumanBodyBones humanBoneId) => FindDeep(transform, humanBoneId.ToString());

        private static Transform FindDeep(Transform t, string name)
        {
            foreach (Transform child in t)
            {
                if (child.name == name) return child;
                Transform found = FindDeep(child, name);
                if (found != null) return found;
            }
            return null;
        }

        // Stand-in helpers, for the console and tests: the state last played and the parameters that are on.
        public string CurrentState { get; private set; }
        public string[] OnParameters() => _bools.Where(p => p.Value).Select(p => p.Key).Concat(_triggers).OrderBy(n => n).ToArray();
    }
}
