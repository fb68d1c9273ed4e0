using ZenteVia.Presentation.Models;

namespace ZenteVia.Presentation.Tools.Descriptors;

/// <summary>
/// Describes the place interaction mode.
/// </summary>
public sealed class PlaceToolModeDescriptor : IToolModeDescriptor
{
    /// <inheritdoc />
    public InteractionMode Mode => InteractionMode.Place;

    /// <inheritdoc />
    public string ToolName => "Place";
}
