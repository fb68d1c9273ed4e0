using ZenteVia.Domain.ValueObjects;

namespace ZenteVia.Domain.Models;

/// <summary>
/// Represents the visual canvas transform (pan/zoom state).
/// Immutable value object that defines how the canvas is rendered.
/// </summary>
public record ViewportState
{
    /// <summary>
    /// Horizontal pan offset (pixels).
    /// </summary>
    public required float X { get; init; }

    /// <summary>
    /// Vertical pan offset (pixels).
    /// </summary>
    public required float Y { get; init; }

    /// <summary>
    /// Zoom scale multiplier (1.0 = 100%).
    /// </summary>
    public required float Scale { get; init; }
}
