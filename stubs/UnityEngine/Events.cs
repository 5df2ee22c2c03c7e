// Stand-in for the Unity engine (UnityEngine.Events): UnityAction and UnityEvent with runtime listeners.
// Written from the callers in src/.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public abstract class UnityEventBase
    {
        // Runtime listeners. The list remembers the event that owns it: Instantiate copies an event's fields into the
        // clone, and a clone that finds a list owned by another event starts empty, as Unity does not copy runtime listeners.
        sealed class CallList
        {
            public UnityEventBase owner;
            public readonly List<Delegate> calls = new List<Delegate>();
        }
        CallList callList;

        internal List<Delegate> Calls
        {
            get
            {
                if (callList == null || callList.owner != this) callList = new CallList { owner = this };
                return callList.calls;
            }
        }

        public void RemoveAllListeners() { Calls.Clear(); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Calls.Add(call); }
        public void RemoveListener(UnityAction call) { Calls.Remove(call); }
        public void Invoke()
        {
            // A listener added or removed while invoking takes effect on the next Invoke, as in Unity.
            foreach (Delegate call in Calls.ToArray()) ((UnityAction)call)();
        }
    }
}
