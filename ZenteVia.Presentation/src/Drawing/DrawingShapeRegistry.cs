/*
 * Maps each drawing shape type to the handler that draws it. At construction it registers either
 * the handlers passed in or those TypeDiscovery finds in this assembly. Register can add or
 * replace handlers later, and the dictionary is concurrent. Instance builds a separate
 * discovery-filled registry lazily on first use.
 */
using System.Collections.Concurrent;
using ZenteVia.Domain.Common;
using ZenteVia.Domain.Models;

namespace ZenteVia.Presentation.Drawing;

/// <summary>
/// Concurrent, extensible registry mapping each <see cref="DrawingShapeType"/> to its
/// <see cref="IDrawingShapeHandler"/>.
/// </summary>
public sealed class DrawingShapeRegistry : IDrawingShapeRegistry
{
    private readonly ConcurrentDictionary<DrawingShapeType, IDrawingShapeHandler> _handlers = new();

    public DrawingShapeRegistry(IEnumerable<IDrawingShapeHandler>? handlers = null)
    {
        foreach (var handler in TypeDiscovery.ResolveOrDiscover(handlers, typeof(DrawingShapeRegistry).Assembly))
        {
            Register(handler);
        }
    }

    public void Register(IDrawingShapeHandler handler)
    {
        ArgumentNullException.ThrowIfNull(handler);
        // Registering a second handler for the same type replaces the first, so the last
        // registration wins.
        _handlers[handler.Type] = handler;
    }

    /// <summary>
    /// An unregistered type throws NotSupportedException rather than returning null, so callers
    /// need no null check.
    /// </summary>
    public IDrawingShapeHandler GetHandler(DrawingShapeType type)
        => _handlers.TryGetValue(type, out var handler) ? handler : throw new NotSupportedException($"Зображення типу {type} не підтримується.");

    /// <summary>
    /// The Lazy default mode is thread-safe, so the discovery registry is built at most once, on
    /// first access to Instance.
    /// </summary>
    private static readonly Lazy<DrawingShapeRegistry> _instance = new(() => new DrawingShapeRegistry());
    
    /// <summary>
    /// Global singleton instance for non-DI contexts.
    /// </summary>
    public static DrawingShapeRegistry Instance => _instance.Value;
}
