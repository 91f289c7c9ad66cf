// Stand-in for AiUnity's LogLevels: one flag per level, combinable for rules.
using System;

namespace AiUnity.Common.Log
{
    [Flags]
    public enum LogLevels
    {
        Trace = 1,
        Debug = 2,
        Info = 4,
        Warn = 8,
        Error = 16,
        Fatal = 32,
        Assert = 64,
        Everything = Trace | Debug | Info | Warn | Error | Fatal | Assert
    }
}
