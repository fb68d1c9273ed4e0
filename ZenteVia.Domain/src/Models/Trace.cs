using ZenteVia.Domain.ValueObjects;

namespace ZenteVia.Domain.Models;

/// <summary>
/// Represents a routed Manhattan-style connection between two component pins.
/// Immutable record with value semantics.
/// </summary>
public record Trace
{
    /// <summary>Unique identifier.</summary>
    public required string Id { get; init; }

    /// <summary>Start node (e.g., 'R1.1').</summary>
    public required string FromPinId { get; init; }

    /// <summary>End node (e.g., 'LED1.2').</summary>
    public required string ToPinId { get; init; }

    /// <summary>Visual thickness multiplier (default: 0.6f).</summary>
    public float Width { get; init; } = 0.6f;

    /// <summary>Hex color (default: '#FCD34D' Tailwind Yellow-300).</summary>
    public string Color { get; init; } = "#FCD34D";

    /// <summary>Manual bezier tension offset for C1.</summary>
    public Vector2? C1Offset { get; init; }

    /// <summary>Manual bezier tension offset for C2.</summary>
    public Vector2? C2Offset { get; init; }

    /// <summary>
    /// Assigned network name/ID if elaborated (null if unassigned).
    /// </summary>
    public string? NetName { get; init; }

    /// <summary>
    /// Visual selection state for rendering.
    /// </summary>
    public bool IsSelected { get; init; }

    /// <summary>
    /// Whether this trace violates design rules (DRC/ERC).
    /// </summary>
    public bool HasViolations { get; init; }

    /// <summary>
    /// Creates a new Trace.
    /// </summary>
    public static Trace Create(string id, string fromPinId, string toPinId, float width = 0.6f, string color = "#FCD34D") =>
        new()
        {
            Id = id,
            FromPinId = fromPinId,
            ToPinId = toPinId,
            Width = width,
            Color = color,
            C1Offset = null,
            C2Offset = null,
            NetName = null,
            IsSelected = false,
            HasViolations = false
        };

    /// <summary>
    /// Returns a copy with updated width (immutable update).
    /// </summary>
    public Trace WithWidth(float newWidth) =>
        this with { Width = newWidth };

    /// <summary>
    /// Returns a copy with updated color (immutable update).
    /// </summary>
    public Trace WithColor(string newColor) =>
        this with { Color = newColor };

    /// <summary>
    /// Returns a copy with updated control points (immutable update).
    /// </summary>
    public Trace WithControlPoints(Vector2? c1Offset, Vector2? c2Offset) =>
        this with { C1Offset = c1Offset, C2Offset = c2Offset };

    /// <summary>
    /// Returns a copy with updated selection state (immutable update).
    /// </summary>
    public Trace WithSelected(bool isSelected) =>
        this with { IsSelected = isSelected };

    /// <summary>
    /// Returns a copy with updated violations state (immutable update).
    /// </summary>
    public Trace WithViolations(bool hasViolations) =>
        this with { HasViolations = hasViolations };

    /// <summary>
    /// Returns a copy with updated net name (immutable update).
    /// </summary>
    public Trace WithNetName(string? netName) =>
        this with { NetName = netName };

    /// <summary>
    /// Reset bezier control points (crisp 90-degree corners).
    /// </summary>
    public Trace ResetControlPoints() =>
        this with { C1Offset = null, C2Offset = null };

    /// <summary>
    /// Checks if this trace connects to a specific pin.
    /// </summary>
    public bool ConnectsToPin(string pinId) =>
        string.Equals(FromPinId, pinId, StringComparison.OrdinalIgnoreCase) ||
        string.Equals(ToPinId, pinId, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Checks if this trace connects to a specific component.
    /// </summary>
    public bool ConnectsToComponent(string componentId) =>
        FromPinId.StartsWith($"{componentId}.", StringComparison.OrdinalIgnoreCase) ||
        ToPinId.StartsWith($"{componentId}.", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Returns the other endpoint of this trace, given one endpoint.
    /// </summary>
    public string? GetOtherPin(string pinId)
    {
        // From is checked first, so a trace whose two ends are the same pin returns that same pin.
        // Matching ignores case, as in ConnectsToPin.
        if (string.Equals(FromPinId, pinId, StringComparison.OrdinalIgnoreCase))
            return ToPinId;
        if (string.Equals(ToPinId, pinId, StringComparison.OrdinalIgnoreCase))
            return FromPinId;
        // Null means pinId matches neither end. Callers must handle this rather than assume the
        // trace touches the pin.
        return null;
    }

    /// <summary>
    /// Checks if this trace is a self-loop (connects the same component pins).
    /// </summary>
    public bool IsLoop()
    {
        // A null or empty endpoint never counts as a loop. This check also keeps Split from being
        // called on null.
        if (string.IsNullOrEmpty(FromPinId) || string.IsNullOrEmpty(ToPinId))
            return false;

        // The component is the text before the first dot, so "R1.1" gives "R1". An id with no dot
        // counts as a whole component name here, though ConnectsToComponent needs the dot.
        var fromComponent = FromPinId.Split('.')[0];
        var toComponent = ToPinId.Split('.')[0];
        // Case is ignored, so "r1.1" to "R1.2" counts as a loop, as does a trace from one pin to
        // itself.
        return string.Equals(fromComponent, toComponent, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Calculates estimated trace length based on pin positions.
    /// </summary>
    public float EstimatedLength(Vector2 startPos, Vector2 endPos) =>
        Vector2.Distance(startPos, endPos);

    /// <summary>
    /// Debug representation of trace.
    /// </summary>
    public override string ToString()
    {
        // The net segment is left out only when NetName is null. An empty name still prints " |
        // Net: ".
        var netInfo = NetName != null ? $" | Net: {NetName}" : "";
        var stateInfo = HasViolations ? " | VIOLATION" : "";
        // Width is formatted with the current culture, so 0.6 may print as "0,6". Example:
        // "Trace[T1: R1.1 → LED1.2 | Width: 0.6] | Net: VCC".
        return $"Trace[{Id}: {FromPinId} → {ToPinId} | Width: {Width}]{netInfo}{stateInfo}";
    }
}
