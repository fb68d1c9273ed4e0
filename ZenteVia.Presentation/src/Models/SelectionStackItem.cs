using ZenteVia.Domain.Models;

namespace ZenteVia.Presentation.Models;

/// <summary>
/// One row of the inspector's selection list: a selected part or trace with its display texts.
/// </summary>
public sealed class SelectionStackItem
{
    public string Id { get; init; } = string.Empty;

    public string Name { get; init; } = string.Empty;

    public string Type { get; init; } = string.Empty;

    public string Icon { get; init; } = string.Empty;

    public string Description { get; init; } = string.Empty;

    public string Details { get; init; } = string.Empty;

    public string Color { get; init; } = string.Empty;

    public bool IsComponent { get; init; }

    public bool IsTrace { get; init; }

    public PCBComponent? Component { get; init; }

    public Trace? Trace { get; init; }
}
