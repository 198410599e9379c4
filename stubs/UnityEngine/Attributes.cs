// Stand-in for the engine (Unity): the script attributes the code and the other stand-ins use
// (serialization and inspector hints; the inspector ones have no effect here).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field, Inherited = true)]
    public sealed class HideInInspector : Attribute { }
}
