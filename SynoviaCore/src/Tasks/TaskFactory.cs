/*
 * Starts work on the thread pool through Task.Factory.StartNew or Task.Run.
 */
using System;
using System.Threading.Tasks;

namespace Synovia.Core.Tasks
{
    /// <summary>
    /// Runs work on the thread pool.
    /// </summary>
    public class TaskFactory : ITaskFactory
    {
        public Task StartNew(Action action)
        {
            return Task.Factory.StartNew(action);
        }

        public Task<TResult> StartNew<TResult>(Func<TResult> function)
        {
            return Task.Factory.StartNew(function);
        }

        /// <summary>
        /// With an async delegate, StartNew returns the outer Task&lt;Task&gt;. It completes when
        /// the delegate hands back its task, not when that task finishes; Run unwraps this.
        /// </summary>
        public Task<Task> StartNew(Func<Task> function)
        {
            return Task.Factory.StartNew(function);
        }

        public Task Run(Func<Task> function)
        {
            return Task.Run(function);
        }
    }
}
