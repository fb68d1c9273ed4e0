/*
 * Maps each CanvasDragKind to one drag strategy in a concurrent dictionary, filled at construction
 * from what TypeDiscovery.ResolveOrDiscover returns for the given strategies and this assembly;
 * Instance is a lazily built shared registry.
 */
using ZenteVia.Domain.Common;

namespace ZenteVia.Presentation.Interaction.Drag;

public sealed class CanvasDragRegistry : ICanvasDragRegistry
{
    public static CanvasDragRegistry Instance => _defaultInstance.Value;

    private readonly System.Collections.Concurrent.ConcurrentDictionary<CanvasDragKind, ICanvasDragStrategy> _strategies = new();

    public CanvasDragRegistry(IEnumerable<ICanvasDragStrategy>? strategies = null)
    {
        foreach (var strategy in TypeDiscovery.ResolveOrDiscover(strategies, typeof(CanvasDragRegistry).Assembly))
            Register(strategy);
    }

    public void Register(ICanvasDragStrategy strategy)
    {
        ArgumentNullException.ThrowIfNull(strategy);
        // The indexer overwrites, so a later strategy with the same Kind replaces the earlier one
        // instead of throwing.
        _strategies[strategy.Kind] = strategy;
    }

    public ICanvasDragStrategy GetStrategy(CanvasDragKind kind)
    {
        if (_strategies.TryGetValue(kind, out var strategy))
            return strategy;
        // Unregistered kinds throw rather than returning null.
        throw new NotSupportedException($"No canvas drag strategy registered for kind {kind}");
    }

    private static readonly Lazy<CanvasDragRegistry> _defaultInstance =
        new(() => new CanvasDragRegistry());
}
