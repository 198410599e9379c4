// Stand-in for the engine (Unity): UnityEngine.Events — the UnityAction delegates and UnityEvent /
// UnityEvent<T0>, which hold listeners added at run time and call them in the order added. A
// listener added or removed while the event is being invoked takes effect from the next Invoke.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            if (call != null) calls.Add(call);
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

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            if (call != null) calls.Add(call);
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
