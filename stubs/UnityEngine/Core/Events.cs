// Stand-in for the engine's UnityEngine.Events: UnityEvent and UnityAction, holding runtime listeners;
// a UnityEvent also holds the persistent listeners that a view serializes (an object and the name of its
// public method without arguments), called before the runtime ones.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string method;
    }

    [Serializable]
    public class UnityEvent
    {
        [NonSerialized]
        private List<UnityAction> _listeners = new List<UnityAction>();

        [SerializeField]
        private List<PersistentCall> _persistentCalls = new List<PersistentCall>();

        public void AddListener(UnityAction call) => Listeners().Add(call);

        public void RemoveListener(UnityAction call) => Listeners().Remove(call);

        public void RemoveAllListeners() => Listeners().Clear();

        public void Invoke()
        {
            foreach (PersistentCall persistent in (_persistentCalls ?? new List<PersistentCall>()).ToArray())
            {
                if (persistent.target)
                {
                    persistent.target.GetType().GetMethod(persistent.method, BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null).Invoke(persistent.target, null);
                }
            }
            foreach (UnityAction call in Listeners().ToArray())
            {
                call();
            }
        }

        private List<UnityAction> Listeners() => _listeners ??= new List<UnityAction>();
    }

    /// <summary>
    /// This generic event holds no persistent calls, so Invoke runs only runtime listeners; Unity's
    /// UnityEvent&lt;T0&gt; also calls the persistent listeners that were set in the Inspector.
    /// </summary>
    [Serializable]
    public class UnityEvent<T0>
    {
        [NonSerialized]
        private List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => Listeners().Add(call);

        public void RemoveListener(UnityAction<T0> call) => Listeners().Remove(call);

        public void RemoveAllListeners() => Listeners().Clear();

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Listeners().ToArray())
            {
                call(arg0);
            }
        }

        private List<UnityAction<T0>> Listeners() => _listeners ??= new List<UnityAction<T0>>();
    }
}
