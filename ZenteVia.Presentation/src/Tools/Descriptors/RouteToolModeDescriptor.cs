using ZenteVia.Presentation.Models;

namespace ZenteVia.Presentation.Tools.Descriptors;

/// <summary>
/// Describes the route interaction mode.
/// </summary>
public sealed class RouteToolModeDescriptor : IToolModeDescriptor
{
    /// <inheritdoc />
    public InteractionMode Mode => InteractionMode.Route;

    /// <inheritdoc />
    public string ToolName => "Route";
}
