/*
 * Returns wrappers that log an exception escaping the given work and then rethrow it, so the task
 * still faults.
 */
using System;
using System.Threading.Tasks;
using NLog;

namespace RaldaLor.Utils
{
    /// <summary>
    /// Wraps work handed to Task.Run so that an exception leaving it is logged before it is rethrown.
    /// </summary>
    public static class TaskExceptionHelper
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static Action ExceptionBoundary(Action action)
        {
            return () =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Task failed");
                    // A bare throw keeps the original stack trace.
                    throw;
                }
            };
        }

        public static Func<Task> ExceptionBoundary(Func<Task> action)
        {
            return async () =>
            {
                try
                {
                    // Awaiting inside the try means exceptions from the asynchronous part are
                    // caught as well.
                    await action();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Task failed");
                    throw;
                }
            };
        }
    }
}
