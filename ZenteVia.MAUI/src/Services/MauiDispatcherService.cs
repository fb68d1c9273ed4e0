/*
 * Runs delegates on the UI thread, inline when already on it, otherwise through the application's
 * dispatcher or MainThread marshalling. The synchronous method does not wait for the delegate to
 * run, and it logs and swallows failures. The async overloads await completion and rethrow after
 * logging. Without a current Application, the async overloads run the delegate directly on the
 * calling thread.
 */
using ZenteVia.Presentation.Services;

namespace ZenteVia.MAUI.Services;

public sealed class MauiDispatcherService : IDispatcherService
{
    public void RunOnMainThread(Action action)
    {
        // A null action is silently ignored here, whereas the generic overload throws
        // ArgumentNullException for null.
        if (action is null)
        {
            return;
        }

        try
        {
            if (MainThread.IsMainThread)
            {
                action();
                return;
            }

            if (Application.Current?.Dispatcher is { IsDispatchRequired: true } dispatcher)
            {
                dispatcher.Dispatch(action);
                return;
            }

            MainThread.BeginInvokeOnMainThread(action);
        }
        catch (Exception ex)
        {
            CompiledBindings.AppLogger.WriteLog(Localization.LookupTable.jd() + ex);

            // After a failure, the action is run inline only when no Application exists; otherwise
            // it is dropped after logging.
            if (Application.Current is null)
            {
                action();
            }
        }
    }

    public async Task RunOnMainThreadAsync(Action action)
    {
        if (action is null)
        {
            return;
        }

        if (MainThread.IsMainThread || Application.Current is null)
        {
            action();
            return;
        }

        try
        {
            // The dispatcher is used only when it reports that dispatch is required, and
            // MainThread handles every other case.
            if (Application.Current.Dispatcher is { IsDispatchRequired: true } dispatcher)
            {
                await dispatcher.DispatchAsync(action);
                return;
            }

            await MainThread.InvokeOnMainThreadAsync(action);
        }
        catch (Exception ex)
        {
            CompiledBindings.AppLogger.WriteLog(Localization.LookupTable.KO() + ex);
            throw;
        }
    }

    public async Task<T> RunOnMainThreadAsync<T>(Func<T> action)
    {
        ArgumentNullException.ThrowIfNull(action);

        if (MainThread.IsMainThread || Application.Current is null)
        {
            return action();
        }

        try
        {
            if (Application.Current.Dispatcher is { IsDispatchRequired: true } dispatcher)
            {
                // The awaited task completes with the delegate's return value once the dispatcher
                // has run it.
                return await dispatcher.DispatchAsync(action);
            }

            return await MainThread.InvokeOnMainThreadAsync(action);
        }
        catch (Exception ex)
        {
            CompiledBindings.AppLogger.WriteLog(Localization.LookupTable.KP() + ex);
            throw;
        }
    }
}
