/*
 * Maps shape kinds and tool names to their handlers and keeps handlers in registration order for
 * listing. Tool-name lookup ignores case. Registering a kind again replaces the earlier handler in
 * both the dictionary and the list, keeping its list position. A non-empty custom handler set is
 * used instead of the defaults, which are found by scanning this assembly. Lookups by kind or tool
 * name read concurrent dictionaries without locking, while writes and list snapshots go through
 * one lock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using ZenteVia.Domain.Common;
using ZenteVia.Presentation.Models;

namespace ZenteVia.Presentation.Shapes;

public sealed class ComponentEditorShapeRegistry : IComponentEditorShapeRegistry
{
    private static readonly Lazy<ComponentEditorShapeRegistry> _instance = new(() => new ComponentEditorShapeRegistry());
    public static ComponentEditorShapeRegistry Instance => _instance.Value;

    private readonly ConcurrentDictionary<ComponentEditorShapeKind, IComponentEditorShapeHandler> _handlers = new();
    private readonly ConcurrentDictionary<string, IComponentEditorShapeHandler> _handlersByToolName = new(StringComparer.OrdinalIgnoreCase);
    private readonly List<IComponentEditorShapeHandler> _orderedHandlers = new();
    private readonly object _syncRoot = new();

    public ComponentEditorShapeRegistry(bool includeDefaults = true, IEnumerable<IComponentEditorShapeHandler>? customHandlers = null)
    {
        // Materializes a plain enumerable once, so it is not enumerated twice by the count check
        // and the loop.
        var handlerList = customHandlers as IReadOnlyCollection<IComponentEditorShapeHandler> ?? customHandlers?.ToList();
        // A null or empty custom set falls through to the defaults, but only when includeDefaults
        // is true. Otherwise the registry starts empty.
        if (handlerList is { Count: > 0 })
        {
            foreach (var handler in handlerList)
                Register(handler);
        }
        else if (includeDefaults)
        {
            LoadDefaults();
        }
    }

    public void Register(IComponentEditorShapeHandler handler)
    {
        ArgumentNullException.ThrowIfNull(handler);
        lock (_syncRoot)
        {
            // The last registration of a kind wins.
            _handlers[handler.Kind] = handler;
            if (handler.ToolDefinition is { } definition && !string.IsNullOrWhiteSpace(definition.ToolName))
                _handlersByToolName[definition.ToolName] = handler;

            // Replacing in place keeps the kind's original position for AllHandlers and for ties
            // in ToolDefinitions ordering.
            var index = _orderedHandlers.FindIndex(p => p.Kind == handler.Kind);
            if (index >= 0) _orderedHandlers[index] = handler;
            else _orderedHandlers.Add(handler);
        }
    }

    public IComponentEditorShapeHandler GetHandler(ComponentEditorShapeKind kind)
    {
        if (_handlers.TryGetValue(kind, out var handler)) return handler;
        // An unregistered kind is an error rather than a null result, unlike FindByToolName.
        throw new KeyNotFoundException($"Nie zarejestrowano obsługi dla kształtu {kind}.");
    }

    /// <summary>
    /// A null or blank name returns null before the lookup, which also avoids passing a null key to
    /// the dictionary.
    /// </summary>
    public IComponentEditorShapeHandler? FindByToolName(string toolName)
        => string.IsNullOrWhiteSpace(toolName) ? null : _handlersByToolName.TryGetValue(toolName, out var handler) ? handler : null;

    public IReadOnlyList<IComponentEditorShapeHandler> AllHandlers
    {
        // Returns a copy, so callers can enumerate while other threads register handlers.
        get { lock (_syncRoot) return _orderedHandlers.ToArray(); }
    }

    public IReadOnlyList<ComponentEditorToolDefinition> ToolDefinitions
    {
        get
        {
            // Handlers with no tool definition are dropped. OrderBy and ThenBy are stable, so
            // tools with equal Section and Order keep registration order.
            lock (_syncRoot)
                return _orderedHandlers
                    .Select(p => p.ToolDefinition)
                    .Where(p => p is not null)
                    .Select(p => p!)
                    .OrderBy(p => p.Section)
                    .ThenBy(p => p.Order)
                    .ToArray();
        }
    }

    private void LoadDefaults()
    {
        // Each discovered handler goes through Register, so duplicate kinds resolve as last-wins.
        var handlers = TypeDiscovery.CreateInstances<IComponentEditorShapeHandler>(typeof(ComponentEditorShapeRegistry).Assembly);
        foreach (var handler in handlers)
            Register(handler);
    }
}
