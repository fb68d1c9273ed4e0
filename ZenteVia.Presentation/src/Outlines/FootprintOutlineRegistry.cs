using ZenteVia.Domain.Common;
using ZenteVia.Presentation.Constants;
using ZenteVia.Presentation.Outlines.Strategies;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace ZenteVia.Presentation.Outlines;

/// <summary>
/// Registry of <see cref="IFootprintOutlineStrategy"/> implementations keyed by <c>OutlineKey</c>
/// (case-insensitive). Strategies are either supplied or auto-discovered in this assembly; a later
/// registration with the same key replaces the earlier one.
/// Empty or unregistered tokens fall back to <see cref="RectOutlineStrategy"/>.
/// </summary>
public sealed class FootprintOutlineRegistry : IFootprintOutlineRegistry
{
    /// <summary>
    /// This is a lazily built, process-wide registry of the discovered strategies. Instances built
    /// through the constructor are separate from it.
    /// </summary>
    public static FootprintOutlineRegistry Instance => _instance.Value;

    private readonly ConcurrentDictionary<string, IFootprintOutlineStrategy> _byKey = new(StringComparer.OrdinalIgnoreCase);
    private readonly IFootprintOutlineStrategy _fallback = new RectOutlineStrategy();

    public FootprintOutlineRegistry(IEnumerable<IFootprintOutlineStrategy>? strategies = null)
    {
        foreach (var strategy in TypeDiscovery.ResolveOrDiscover<IFootprintOutlineStrategy>(strategies, typeof(FootprintOutlineRegistry).Assembly))
        {
            Register(strategy);
        }
    }

    public void Register(IFootprintOutlineStrategy strategy)
    {
        ArgumentNullException.ThrowIfNull(strategy, nameof(strategy));
        // Setting by indexer means a later strategy with the same key silently replaces the
        // earlier one, and no error is raised.
        _byKey[strategy.OutlineKey] = strategy;
    }

    public IFootprintOutlineStrategy GetStrategy(string? outlineKey)
    {
        // Null, empty and whitespace keys all fall back to the rectangle outline.
        if (string.IsNullOrWhiteSpace(outlineKey))
        {
            return _fallback;
        }

        // Unknown keys fall back to the rectangle, so a mistyped token shows a rectangle rather
        // than failing.
        return _byKey.TryGetValue(outlineKey, out var strategy) ? strategy : _fallback;
    }

    private static readonly Lazy<FootprintOutlineRegistry> _instance = new(() => new FootprintOutlineRegistry());
}
