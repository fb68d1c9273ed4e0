/*
 * Holds one trace's serializable state: the IDs of the two pins it joins, its width, color and
 * optional net name.
 */
namespace ZenteVia.Domain.Models;

/// <summary>
/// Trace data for JSON serialization.
/// </summary>
public sealed class TraceData
{
    public string Id { get; set; } = string.Empty;
    public string FromPinId { get; set; } = string.Empty;
    public string ToPinId { get; set; } = string.Empty;
    public float Width { get; set; } = 0.6f;
    public string Color { get; set; } = "#FCD34D";
    public string? NetName { get; set; }
    /// <summary>
    /// Each of these four offsets is nullable, so any of them can be absent independently of the
    /// others.
    /// </summary>
    public float? C1OffsetX { get; set; }
    public float? C1OffsetY { get; set; }
    public float? C2OffsetX { get; set; }
    public float? C2OffsetY { get; set; }
}
