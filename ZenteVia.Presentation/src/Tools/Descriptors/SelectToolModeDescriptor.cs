using ZenteVia.Presentation.Models;

namespace ZenteVia.Presentation.Tools.Descriptors;

/// <summary>
/// Describes the select interaction mode.
/// </summary>
public sealed class SelectToolModeDescriptor : IToolModeDescriptor
{
    /// <inheritdoc />
    public InteractionMode Mode => InteractionMode.Select;

    /// <inheritdoc />
    public string ToolName => "Select";
}
