/*
 * Keeps one handler per ModalType in a concurrent dictionary, filled at construction and later
 * through Register, and looked up by GetHandler.
 */
using ZenteVia.Domain.Common;
using ZenteVia.Presentation.Messages;
using System.Collections.Concurrent;

namespace ZenteVia.Presentation.Modals;

public sealed class ModalRegistry : IModalRegistry
{
    /// <summary>
    /// Lazy&lt;T&gt; in its default mode builds the shared instance once, on first access, using
    /// the parameterless constructor.
    /// </summary>
    private static readonly Lazy<ModalRegistry> _defaultInstance = new(
        () => new ModalRegistry());

    public static ModalRegistry Instance => _defaultInstance.Value;

    private readonly ConcurrentDictionary<ModalType, IModalHandler> _handlers = new();

    public ModalRegistry(IEnumerable<IModalHandler>? handlers = null)
    {
        // Registers the supplied handlers, or, when null, whatever TypeDiscovery resolves from
        // this assembly.
        foreach (var handler in TypeDiscovery.ResolveOrDiscover<IModalHandler>(handlers, typeof(ModalRegistry).Assembly))
            Register(handler);
    }

    public void Register(IModalHandler handler)
    {
        ArgumentNullException.ThrowIfNull(handler);
        // A second handler for the same Type overwrites the first, so the last registration wins.
        _handlers[handler.Type] = handler;
    }

    public IModalHandler GetHandler(ModalType type)
    {
        if (_handlers.TryGetValue(type, out var handler))
            return handler;

        // Unregistered types fail here instead of returning null.
        throw new NotSupportedException($"No modal handler registered for {type}");
    }
}
