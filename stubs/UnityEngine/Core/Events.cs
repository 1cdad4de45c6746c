// Stand-in for the engine's UnityEngine.Events: UnityEvent and UnityAction, holding runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent
    {
        [NonSerialized]
        private List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => Listeners().Add(call);

        public void RemoveListener(UnityAction call) => Listeners().Remove(call);

        public void RemoveAllListeners() => Listeners().Clear();

        public void Invoke()
        {
            foreach (UnityAction call in Listeners().ToArray())
            {
                call();
            }
        }

        private List<UnityAction> Listeners() => _listeners ??= new List<UnityAction>();
    }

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
