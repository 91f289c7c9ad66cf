using System.Threading.Tasks;

namespace PeldaRia.Utils
{
    public static class TaskUtils
    {
        /// <summary>
        /// Blocks until the task ends and returns its result; a failure rethrows the task's own
        /// exception rather than an AggregateException.
        /// </summary>
        public static T WaitAndUnwrapException<T>(this Task<T> task)
        {
            return task.GetAwaiter().GetResult();
        }
    }
}
