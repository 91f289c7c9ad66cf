using System;
using fastJSON;

namespace Sydenor.Backend.Utils
{
    public static class FastJsonUtils
    {
        /// <summary>
        /// A copy of the parameters changed by the action, so the shared parameters stay as they
        /// are; a null action gives a plain copy.
        /// </summary>
        public static JSONParameters MakeCopy(JSONParameters parameters, Action<JSONParameters> setup)
        {
            var copy = parameters.MakeCopy();
            setup?.Invoke(copy);
            return copy;
        }
    }
}
