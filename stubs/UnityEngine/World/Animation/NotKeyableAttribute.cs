// Stand-in for the UnityEngine.Animations namespace, which src/ imports (PlayerBrain); it holds Unity's NotKeyable attribute only.
using System;

namespace UnityEngine.Animations
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class NotKeyableAttribute : Attribute
    {
    }
}
