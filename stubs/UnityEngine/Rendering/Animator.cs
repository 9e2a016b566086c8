// Stand-in for Unity's Animator and AnimatorStateInfo (UnityEngine): a parameter store with stable name hashes; no
// state machine runs, so the current state is always the default one.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        public int shortNameHash { get; internal set; }
        public int fullPathHash { get; internal set; }
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public bool IsName(string name) => Animator.StringToHash(name) == shortNameHash || Animator.StringToHash(name) == fullPathHash;
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<int, object> _parameters = new Dictionary<int, object>();

        /// <summary>A stable hash of the name (FNV-1a), the same for every run.</summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in name)
                    hash = (hash ^ c) * 16777619;
                return (int)hash;
            }
        }

        public void SetBool(int id, bool value) => _parameters[id] = value;
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public bool GetBool(int id) => _parameters.TryGetValue(id, out object v) && v is bool b && b;
        public void SetFloat(int id, float value) => _parameters[id] = value;
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public float GetFloat(int id) => _parameters.TryGetValue(id, out object v) && v is float f ? f : 0f;
        public void SetInteger(int id, int value) => _parameters[id] = value;
        public int GetInteger(int id) => _parameters.TryGetValue(id, out object v) && v is int i ? i : 0;
        public void SetTrigger(int id) => _parameters[id] = true;
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));

        /// <summary>Forgets every parameter value.</summary>
        public void WriteDefaultValues() => _parameters.Clear();

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => default;
    }
}
