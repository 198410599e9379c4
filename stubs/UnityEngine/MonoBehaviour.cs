// Stand-in for the engine (Unity): MonoBehaviour — the base of scripts; message methods (Awake,
// Start, Update, ...) are found by name by the engine core; Invoke / InvokeRepeating /
// CancelInvoke call methods by name.
namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        public void Invoke(string methodName, float time)
        {
            EngineCore.AddInvoke(this, methodName, time, -1f);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            EngineCore.AddInvoke(this, methodName, time, repeatRate);
        }

        public void CancelInvoke(string methodName) { EngineCore.CancelInvokes(this, methodName ?? ""); }
    }
}
