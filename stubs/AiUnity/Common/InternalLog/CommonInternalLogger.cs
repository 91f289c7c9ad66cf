// Stand-in for AiUnity's internal log: failures of the logging machinery itself, written to standard error.
using System;

namespace AiUnity.Common.InternalLog
{
    public static class CommonInternalLogger
    {
        public static void Error(Exception exception, string message)
        {
            Console.Error.WriteLine("[AiUnity] " + message + ": " + exception);
        }
    }
}
