/*
 * Turns a footprint ID into a short label. An exact ID match wins first, then the first registered
 * prefix the ID starts with, and otherwise "CMP". Exact entries live in a case-insensitive
 * concurrent dictionary. Prefixes live in a list guarded by a lock, are stored lowercased and are
 * checked in registration order. The constructor seeds both tables with the built-in labels.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using ZenteVia.Application.Services.Interfaces;

namespace ZenteVia.Presentation.Services;

/// <summary>
/// Resolves footprint IDs to short glyph/icon labels.
/// Can be registered via DI or used as a fallback static default.
/// </summary>
public sealed class ComponentIconResolver : IComponentIconResolver
{
    private static readonly Lazy<ComponentIconResolver> _defaultInstance = new(() => new ComponentIconResolver());

    /// <summary>
    /// Provides access to a default shared instance for backward compatibility or unconfigured scenarios.
    /// </summary>
    public static ComponentIconResolver Instance => _defaultInstance.Value;

    private readonly ConcurrentDictionary<string, string> _exactMatches = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Order matters here: earlier prefixes win, and registering an existing prefix again appends a
    /// new entry without replacing the earlier one, so the first label keeps winning.
    /// </summary>
    private readonly List<(string Prefix, string Icon)> _prefixMatches = new();
    /// <summary>
    /// Guards the prefix list, which is read and appended from any thread, unlike the concurrent
    /// exact table.
    /// </summary>
    private readonly object _syncRoot = new();

    public ComponentIconResolver()
    {
        RegisterExact("resistor", "R");
        RegisterExact("capacitor_electrolytic", "C");
        RegisterExact("capacitor_ceramic", "C");
        RegisterExact("led", "LED");
        RegisterExact("diode", "D");
        RegisterExact("transistor", "Q");
        RegisterExact("inductor", "L");
        RegisterExact("arduino_nano", "MCU");
        RegisterExact("dip", "IC");
        RegisterExact("header", "HDR");
        RegisterExact("pin", "P");
        RegisterExact("junction", "J");
        RegisterPrefix("dip", "IC");
        RegisterPrefix("header", "HDR");
        RegisterPrefix("capacitor", "C");
    }

    public void RegisterExact(string footprintId, string icon)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(footprintId);
        ArgumentException.ThrowIfNullOrWhiteSpace(icon);
        // Registering the same ID again, in any letter case, replaces its label.
        _exactMatches[footprintId] = icon;
    }

    public void RegisterPrefix(string prefix, string icon)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(prefix);
        ArgumentException.ThrowIfNullOrWhiteSpace(icon);
        
        lock (_syncRoot)
        {
            _prefixMatches.Add((prefix.ToLowerInvariant(), icon));
        }
    }

    public string ResolveIcon(string footprintId)
    {
        // Null, empty or whitespace IDs get the generic "CMP" label.
        if (string.IsNullOrWhiteSpace(footprintId))
            return "CMP";

        var lowerId = footprintId.ToLowerInvariant();

        if (_exactMatches.TryGetValue(lowerId, out var exactIcon))
            return exactIcon;

        lock (_syncRoot)
        {
            // For example, "dip8" misses the exact table and matches the prefix "dip", giving
            // "IC"; "capacitor_film" gives "C".
            foreach (var (prefix, icon) in _prefixMatches)
            {
                if (lowerId.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    return icon;
            }
        }

        return "CMP";
    }
}
