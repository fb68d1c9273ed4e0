using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;

namespace ZenteVia.Presentation.Models;

/// <summary>
/// The trace shown while a route is dragged from a pin: from the start pin to the pointer or the
/// pin under it, drawn with the offsets of Trace.
/// </summary>
public sealed record RoutingPreview
{
    public Vector2 Start { get; init; }

    public Vector2 End { get; init; }

    public Trace? Trace { get; init; }
}
