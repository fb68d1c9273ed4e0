namespace ZenteVia.Domain.Models;

/// <summary>The drawing of a component's body, in the component's local mm frame.</summary>
public sealed record SymbolDefinition
{
    public List<DrawingShape> Shapes { get; init; } = new();
}
