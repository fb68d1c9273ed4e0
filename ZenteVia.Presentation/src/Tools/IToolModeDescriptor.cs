using ZenteVia.Presentation.Models;

namespace ZenteVia.Presentation.Tools;

/// <summary>
/// Unified interaction tool descriptor.
/// </summary>
public interface IToolModeDescriptor
{
    InteractionMode Mode { get; }

    string ToolName { get; }
}

/// <summary>
/// Central registry for interaction tool descriptors.
/// </summary>
public interface IToolModeRegistry
{
    /// <summary>
    /// Each descriptor maps one interaction mode to its display name.
    /// </summary>
    void Register(IToolModeDescriptor descriptor);

    /// <summary>
    /// Looks up the display name registered for the given mode.
    /// </summary>
    string GetToolName(InteractionMode mode);
}
