// Stand-in for AiUnity's LayoutRenderer attribute: the ${name} a layout renderer class is registered under.
using System;

namespace AiUnity.NLog.Core.LayoutRenderers
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class LayoutRendererAttribute : Attribute
    {
        public LayoutRendererAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
