using ZenteVia.Presentation.Models;

namespace ZenteVia.Presentation.Tools.Descriptors;

/// <summary>
/// Describes the pan interaction mode.
/// </summary>
public sealed class PanToolModeDescriptor : IToolModeDescriptor
{
    /// <inheritdoc />
    public InteractionMode Mode => InteractionMode.Pan;

    /// <inheritdoc />
    public string ToolName => "Pan";
}
