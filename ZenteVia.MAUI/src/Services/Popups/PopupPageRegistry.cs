/*
 * Maps each ModalType to the popup definition that creates its page. It is filled at construction
 * with the definitions that TypeDiscovery.ResolveOrDiscover yields for the given list and this
 * assembly. A shared lazy Instance sits alongside public construction, and definitions are stored
 * in a concurrent dictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using ZenteVia.Domain.Common;
using ZenteVia.Presentation.Messages;

namespace ZenteVia.MAUI.Services.Popups;

public sealed class PopupPageRegistry : IPopupPageRegistry
{
    /// <summary>
    /// Lazy in its default thread-safe mode builds the shared registry once, passing no
    /// definitions.
    /// </summary>
    private static readonly Lazy<PopupPageRegistry> _instance = new(static () => new PopupPageRegistry());
    private readonly ConcurrentDictionary<ModalType, IPopupPageDefinition> _definitions = new();

    public static PopupPageRegistry Instance => _instance.Value;

    public PopupPageRegistry(IEnumerable<IPopupPageDefinition>? definitions = null)
    {
        foreach (var definition in TypeDiscovery.ResolveOrDiscover(definitions, typeof(PopupPageRegistry).Assembly))
        {
            Register(definition);
        }
    }

    public void Register(IPopupPageDefinition definition)
    {
        ArgumentNullException.ThrowIfNull(definition);
        // Indexer assignment: a later definition with the same Type replaces the earlier one
        // instead of throwing.
        _definitions[definition.Type] = definition;
    }

    public bool TryGetDefinition(ModalType type, [NotNullWhen(true)] out IPopupPageDefinition? definition)
    {
        return _definitions.TryGetValue(type, out definition);
    }
}
