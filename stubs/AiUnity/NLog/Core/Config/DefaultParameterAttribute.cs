// Stand-in for AiUnity's DefaultParameter attribute: the layout renderer option given without a name, as in ${name:value}.
using System;

namespace AiUnity.NLog.Core.Config
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DefaultParameterAttribute : Attribute
    {
    }
}
