// Stand-in for Unity's UnityEvent family (UnityEngine.Events): runtime listener lists invoked in order.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>Listeners are not serialized: a copy of a component starts with none, as in Unity.</summary>
    public abstract class UnityEventBase
    {
        private readonly List<System.Delegate> _calls = new List<System.Delegate>();

        public void RemoveAllListeners() => _calls.Clear();

        private protected void Add(System.Delegate call) => _calls.Add(call);

        private protected void Remove(System.Delegate call) => _calls.RemoveAll(c => c.Equals(call));

        /// <summary>A snapshot: listeners added or removed while invoking take effect on the next Invoke.</summary>
        private protected System.Delegate[] Calls => _calls.ToArray();
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);

        public void RemoveListener(UnityAction call) => Remove(call);

        public void Invoke()
        {
            foreach (UnityAction call in Calls)
                call();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);

        public void RemoveListener(UnityAction<T0> call) => Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Calls)
                call(arg0);
        }
    }
}
