/*
 * Runs each action or function at once on the calling thread and wraps the outcome in an already
 * completed task.
 */
using System;
using System.Threading.Tasks;

namespace ZenteVia.Presentation.Services;

public sealed class DefaultDispatcherService : IDispatcherService
{
    public static DefaultDispatcherService Instance { get; } = new DefaultDispatcherService();

    public void RunOnMainThread(Action action)
    {
        action();
    }

    public Task RunOnMainThreadAsync(Action action)
    {
        // An exception from the action is thrown directly by this call rather than carried in the
        // returned task.
        action();
        return Task.CompletedTask;
    }

    public Task<T> RunOnMainThreadAsync<T>(Func<T> function)
    {
        return Task.FromResult(function());
    }
}
