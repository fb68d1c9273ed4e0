using ZenteVia.Domain.ValueObjects;

namespace ZenteVia.Presentation.Models;

/// <summary>
/// The selection rectangle being dragged on the canvas, in world coordinates; Start is where the
/// drag began, End follows the pointer.
/// </summary>
public sealed record MarqueeSelection
{
    public Vector2 Start { get; init; }

    public Vector2 End { get; init; }
}
