// Stand-in for AiUnity's AssertException: thrown by a target for an Assert-level event when NLogManager asks for it.
using System;

namespace AiUnity.NLog.Core.Common
{
    public class AssertException : Exception
    {
        public AssertException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
