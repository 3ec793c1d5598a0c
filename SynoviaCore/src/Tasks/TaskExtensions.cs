using System;
using System.Threading.Tasks;
using Common.Logging;

namespace Synovia.Core.Tasks
{
    public static class TaskExtensions
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(TaskExtensions));

        /// <summary>
        /// Awaits the task; a fault is logged and the original exception rethrown.
        /// </summary>
        public static async Task RethrowExceptions(this Task task)
        {
            try
            {
                await task.ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                Log.Error($"Task failed: {exception}");
                throw;
            }
        }

        /// <summary>
        /// Lets the task run on unawaited; a fault is observed and logged.
        /// </summary>
        public static void Forget(this Task task)
        {
            task.ContinueWith(t => Log.Error($"Task failed: {t.Exception}"), TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
