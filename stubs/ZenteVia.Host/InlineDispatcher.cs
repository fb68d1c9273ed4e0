// Stand-in for the MAUI platform host (see README "Stand-ins (stubs/)"): part of the console host that starts the program without a screen.
using Microsoft.Maui.Dispatching;

namespace ZenteVia.Host;

/// <summary>
/// The host's dispatcher: the host has one thread of work and no message loop, so dispatched work
/// runs at once on the calling thread. It has no timers.
/// </summary>
internal sealed class InlineDispatcher : IDispatcher, IDispatcherProvider
{
    public static InlineDispatcher Instance { get; } = new();

    public bool IsDispatchRequired => false;

    public bool Dispatch(Action action)
    {
        action();
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action) =>
        throw new NotSupportedException("The host stand-in has no message loop to run delayed work on.");

    public IDispatcherTimer CreateTimer() =>
        throw new NotSupportedException("The host stand-in has no message loop to run timers on.");

    public IDispatcher? GetForCurrentThread() => this;
}
