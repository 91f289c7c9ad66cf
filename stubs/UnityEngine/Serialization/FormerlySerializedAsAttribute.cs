// Stand-in for the Unity engine's FormerlySerializedAs: a caller imports the namespace but uses none of it.
using System;

namespace UnityEngine.Serialization
{
    public class FormerlySerializedAsAttribute : Attribute
    {
    }
}
