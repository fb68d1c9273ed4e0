/*
 * Maps each ComponentKind to one painter. The painters come from TypeDiscovery.ResolveOrDiscover,
 * given any painters passed in and this assembly. For kinds with no entry it returns a generic
 * painter that draws nothing. The registry owns every painter it holds, and Dispose releases the
 * registered ones and the fallback. The shared Instance is built with the default constructor.
 */
using ZenteVia.Domain.Common;
using ZenteVia.Domain.Models;
using System.Collections.Concurrent;

namespace ZenteVia.Presentation.Rendering.Symbols;

/// <summary>
/// Factory registry to decouple symbol painters.
/// </summary>
public sealed class ComponentSymbolPainterRegistry : IComponentSymbolPainterRegistry, IDisposable
{
    private readonly ConcurrentDictionary<ComponentKind, IComponentSymbolPainter> _painters = new();
    private readonly IComponentSymbolPainter _fallbackPainter = new GenericSymbolPainter();
    private bool _disposed;

    /// <summary>
    /// Lazy&lt;T&gt; defaults to thread-safe initialization, so the shared registry is constructed
    /// only once.
    /// </summary>
    private static readonly Lazy<ComponentSymbolPainterRegistry> _defaultInstance = new(() => new ComponentSymbolPainterRegistry());
    public static ComponentSymbolPainterRegistry Instance => _defaultInstance.Value;

    public ComponentSymbolPainterRegistry(IEnumerable<IComponentSymbolPainter>? painters = null)
    {
        foreach (var painter in TypeDiscovery.ResolveOrDiscover(painters, typeof(ComponentSymbolPainterRegistry).Assembly))
        {
            Register(painter);
        }
    }

    public void Register(IComponentSymbolPainter painter)
    {
        ArgumentNullException.ThrowIfNull(painter);
        // The indexer overwrites on a duplicate Kind, so the last painter registered wins, and the
        // replaced painter is no longer reached by Dispose.
        _painters[painter.Kind] = painter;
    }

    public IComponentSymbolPainter GetPainter(ComponentKind kind)
    {
        if (_painters.TryGetValue(kind, out var painter))
        {
            return painter;
        }

        // The fallback is kept outside the dictionary, so any painter registered for
        // ComponentKind.Generic is returned first.
        return _fallbackPainter;
    }

    public void Dispose()
    {
        // A second Dispose returns early. Values are disposed before Clear so that none are
        // dropped undisposed.
        if (_disposed) return;
        foreach (var p in _painters.Values)
        {
            p.Dispose();
        }
        _painters.Clear();
        _fallbackPainter.Dispose();
        _disposed = true;
    }
}
