using System;
using System.Threading.Tasks;

namespace ZenteVia.Presentation.Services;

/// <summary>
/// Abstraction over main-thread dispatching for testability.
/// </summary>
public interface IDispatcherService
{
    /// <summary>
    /// Queues or runs the action on the main thread without waiting for any result.
    /// </summary>
    void RunOnMainThread(Action action);
    Task RunOnMainThreadAsync(Action action);
    Task<T> RunOnMainThreadAsync<T>(Func<T> function);
}
