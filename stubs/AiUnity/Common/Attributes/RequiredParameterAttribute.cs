// Stand-in for AiUnity's RequiredParameter attribute: marks a layout renderer option that must be given.
using System;

namespace AiUnity.Common.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class RequiredParameterAttribute : Attribute
    {
    }
}
