// Stand-in for the engine (Unity): UnityEngine.Events — the UnityAction delegates and UnityEvent /
// UnityEvent<T0>, which hold listeners added at run time and call them in the order added. A
// listener added or removed while the event is being invoked takes effect from the next Invoke.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        /// <summary>Listeners wired in a scene file; this stand-in has none.</summary>
        public int GetPersistentEventCount()
        {
            return 0;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            if (call != null) calls.Add(call);
        }

        /// <summary>Removes every registration of this delegate.</summary>
        public void RemoveListener(UnityAction call)
        {
            calls.RemoveAll(c => c == call);
        }

        public void RemoveAllListeners()
        {
            calls.Clear();
        }

        public void Invoke()
        {
            UnityAction[] snapshot = calls.ToArray();
            for (int i = 0; i < snapshot.Length; i++)
            {
                snapshot[i]();
            }
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            if (call != null) calls.Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            calls.RemoveAll(c => c == call);
        }

        public void RemoveAllListeners()
        {
            calls.Clear();
        }

        public void Invoke(T0 arg0)
        {
            UnityAction<T0>[] snapshot = calls.ToArray();
            for (int i = 0; i < snapshot.Length; i++)
            {
                snapshot[i](arg0);
            }
        }
    }
}
