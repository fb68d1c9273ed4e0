using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using ZenteVia.Domain.Common;
using ZenteVia.Presentation.Models;

namespace ZenteVia.Presentation.Tools;

/// <summary>
/// Provides metadata lookup for editor tool modes.
/// </summary>
public sealed class ToolModeRegistry : IToolModeRegistry
{
    /// <summary>
    /// Lazy creation lets the default registry run its type discovery once, on first use, and not
    /// at type load.
    /// </summary>
    private static readonly Lazy<ToolModeRegistry> _defaultInstance = new(() => new ToolModeRegistry());

    /// <summary>
    /// Gets the shared default tool-mode metadata registry.
    /// </summary>
    public static ToolModeRegistry Instance => _defaultInstance.Value;

    private readonly ConcurrentDictionary<InteractionMode, IToolModeDescriptor> _descriptors = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="ToolModeRegistry"/> class.
    /// </summary>
    /// <param name="descriptors">Optional initial descriptors.</param>
    public ToolModeRegistry(IEnumerable<IToolModeDescriptor>? descriptors = null)
    {
        // When descriptors are supplied they are used as given; otherwise descriptor types are
        // discovered in this assembly.
        foreach (var descriptor in TypeDiscovery.ResolveOrDiscover(descriptors, typeof(ToolModeRegistry).Assembly))
        {
            Register(descriptor);
        }
    }

    /// <summary>
    /// Registers descriptor metadata for a mode.
    /// </summary>
    /// <param name="descriptor">The descriptor to register.</param>
    public void Register(IToolModeDescriptor descriptor)
    {
        ArgumentNullException.ThrowIfNull(descriptor);
        // Registering a second descriptor for the same mode replaces the first, so the last
        // registration wins.
        _descriptors[descriptor.Mode] = descriptor;
    }

    /// <summary>
    /// Gets the display name for a mode.
    /// </summary>
    /// <param name="mode">The interaction mode.</param>
    /// <returns>The tool display name.</returns>
    public string GetToolName(InteractionMode mode) =>
        _descriptors.TryGetValue(mode, out var descriptor)
            ? descriptor.ToolName
            : "Select";
}
