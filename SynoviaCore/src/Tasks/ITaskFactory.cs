/*
 * Wraps task creation. The StartNew overload for a Func<Task> yields a nested Task<Task>, while
 * Run takes the same delegate type and is declared to return a plain Task.
 */
using System;
using System.Threading.Tasks;

namespace Synovia.Core.Tasks
{
    public interface ITaskFactory
    {
        Task StartNew(Action action);
        Task<TResult> StartNew<TResult>(Func<TResult> function);
        Task<Task> StartNew(Func<Task> function);
        Task Run(Func<Task> function);
    }
}
