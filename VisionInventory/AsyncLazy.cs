using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace VisionInventory
{
    /// <summary>
    /// Runs the factory once, on the first await, and hands every caller the same result.
    /// </summary>
    public class AsyncLazy<T> : Lazy<Task<T>>
    {
        public AsyncLazy(Func<Task<T>> taskFactory) : base(() => Task.Run(taskFactory))
        {
        }

        public TaskAwaiter<T> GetAwaiter()
        {
            return Value.GetAwaiter();
        }
    }
}
