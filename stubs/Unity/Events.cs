// Part of the Unity stand-in (Unity can't be had here): UnityEvent with the listeners added from
// code, and the persistent ones a scene or prefab wires in the editor (copied by Instantiate).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>A listener wired in the editor: a method of an object, by name.</summary>
    [Serializable]
    public sealed class PersistentCall
    {
        public Object target;
        public string methodName;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        private List<PersistentCall> _persistent = new List<PersistentCall>();

        /// <summary>Wires a public method of target, as the editor's event list does.</summary>
        public void AddPersistentListener(Object target, string methodName)
        {
            // Unity's UnityEventBase has no such method. There, persistent listeners are added
            // through the editor's UnityEventTools.
            _persistent.Add(new PersistentCall { target = target, methodName = methodName });
        }

        public abstract void RemoveAllListeners();

        protected void InvokePersistent(object[] args)
        {
            foreach (PersistentCall call in _persistent.ToArray())
            {
                if (call.target == null) continue;
                // Unity stores each persistent call's argument mode. This stub stores none, so it
                // tries a public parameterless method first and only then one taking the event's
                // argument types.
                MethodInfo m = call.target.GetType().GetMethod(call.methodName, BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);
                object[] given = Array.Empty<object>();
                if (m == null && args.Length > 0)
                {
                    m = call.target.GetType().GetMethod(call.methodName, BindingFlags.Instance | BindingFlags.Public, null, Array.ConvertAll(args, a => a.GetType()), null);
                    given = args;
                }
                if (m == null)
                {
                    Debug.LogError("Missing method " + call.methodName + " on " + call.target.name);
                    continue;
                }
                try { m.Invoke(call.target, given); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }

        protected static void Safely(Action call)
        {
            try { call(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] private List<UnityAction> _calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => _calls.Add(call);
        public void RemoveListener(UnityAction call) => _calls.Remove(call);
        public override void RemoveAllListeners() => _calls.Clear();

        public void Invoke()
        {
            InvokePersistent(Array.Empty<object>());
            foreach (UnityAction call in _calls.ToArray()) Safely(() => call());
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] private List<UnityAction<T0>> _calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => _calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => _calls.Remove(call);
        public override void RemoveAllListeners() => _calls.Clear();

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (UnityAction<T0> call in _calls.ToArray()) Safely(() => call(arg0));
        }
    }
}
