namespace ZenteVia.Presentation.Shapes;

/// <summary>
/// Describes a component editor tool and its toolbox presentation.
/// </summary>
/// <param name="ToolName">The unique tool name.</param>
/// <param name="Section">The toolbox section name.</param>
/// <param name="ToolTip">The tool description.</param>
/// <param name="Icon">The icon text.</param>
/// <param name="Order">The sort order within the toolbox.</param>
public sealed record ComponentEditorToolDefinition(
    string ToolName,
    string Section,
    string ToolTip,
    string Icon,
    int Order = 0);
