// Stand-in for AiUnity's Target attribute: the name a target class is known by.
using System;

namespace AiUnity.NLog.Core.Targets
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TargetAttribute : Attribute
    {
        public TargetAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
