using System.Collections.Generic;
using ZenteVia.Domain.ValueObjects;

namespace ZenteVia.Presentation.Interaction.Drag
{
    /// <summary>
    /// Represents the current drag operation on the canvas.
    /// </summary>
    public sealed record CanvasDragState(
        CanvasDragKind Kind,
        Vector2 StartWorld,
        string? Id = null,
        int HandleIndex = 0,
        Vector2 Offset = default,
        Dictionary<string, Vector2>? InitialComponentPositions = null,
        bool HasMoved = false);
}
