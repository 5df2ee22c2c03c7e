// Stand-in for the Unity engine (UnityEngine): Animator, RuntimeAnimatorController, AnimatorStateInfo.
// Written from the callers in src/. A plain holder: no state machine runs; parameters and the state played are kept.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
    }

    public struct AnimatorStateInfo
    {
        internal int shortNameHash;

        public float normalizedTime { get; internal set; }
        public bool IsName(string name) { return Animator.StringToHash(name) == shortNameHash; }
    }

    public class Animator : Behaviour
    {
        // One parameter, found by the hash of its name. Triggers are bools that stay set until reset.
        [System.Serializable]
        class Parameter
        {
            public int hash;
            public bool boolValue;
            public float floatValue;
        }

        List<Parameter> parameters = new List<Parameter>();
        AnimatorStateInfo currentState;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        // A CRC-32 of the name, so that a name and its hash reach the same parameter.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return (int)~crc;
        }

        Parameter Find(int hash)
        {
            foreach (Parameter p in parameters) if (p.hash == hash) return p;
            return null;
        }
        Parameter FindOrAdd(int hash)
        {
            Parameter p = Find(hash);
            if (p == null) parameters.Add(p = new Parameter { hash = hash });
            return p;
        }

        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id) { FindOrAdd(id).boolValue = true; }
        public void ResetTrigger(string name) { FindOrAdd(StringToHash(name)).boolValue = false; }
        public bool GetBool(string name) { return Find(StringToHash(name))?.boolValue ?? false; }
        public void SetFloat(string name, float value) { FindOrAdd(StringToHash(name)).floatValue = value; }
        public float GetFloat(string name) { return Find(StringToHash(name))?.floatValue ?? 0f; }

        // Records the state; without a normalized time a state starts from its beginning.
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            currentState.shortNameHash = StringToHash(stateName);
            currentState.normalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
        }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return currentState; }
    }
}
