/*
 * A single record holds the fields of every drawing shape kind, and Type decides which fields
 * count: lines use X1..Y2, circles use Cx, Cy and R, and boxes use X, Y, W and H. TryGetCenter and
 * TryGetBounds branch on Type to derive geometry from those fields, and return null for a type
 * they don't handle, so callers must expect no result.
 */
using ZenteVia.Domain.ValueObjects;
using System.Text.Json.Serialization;

namespace ZenteVia.Domain.Models;

public record DrawingShape
{
    /// <summary>
    /// Serializes Type as its enum member name rather than its number.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter<DrawingShapeType>))]
    public DrawingShapeType Type { get; init; } = DrawingShapeType.Line;
    public float X1 { get; init; }
    public float Y1 { get; init; }
    public float X2 { get; init; }
    public float Y2 { get; init; }
    public float Cx { get; init; }
    public float Cy { get; init; }
    public float R { get; init; }
    public float X { get; init; }
    public float Y { get; init; }
    public float W { get; init; }
    public float H { get; init; }
    public float StartAngle { get; init; }
    public float SweepAngle { get; init; }
    public string Text { get; init; } = String.Empty;
    public float FontSize { get; init; } = 1f;
    public bool Fill { get; init; } = false;
    public string Points { get; init; } = String.Empty;
    public float StrokeWidth { get; init; } = 0.2f;
    public string Color { get; init; }  = String.Empty;
    public float Rotation { get; init; }

    public float C1X { get; init; }
    public float C1Y { get; init; }

    public float C2X { get; init; }
    public float C2Y { get; init; }


    /// <summary>
    /// Only circles and rectangles have a center here; for example, a Rect with X=2 and W=4 gives
    /// x=4.
    /// </summary>
    public (float x, float y)? TryGetCenter()
    {
        if (Type == DrawingShapeType.Circle)
            return (Cx, Cy);
        if (Type == DrawingShapeType.Rect)
            return (X + W / 2f, Y + H / 2f);
        return null;
    }

    public (float minX, float maxX, float minY, float maxY)? TryGetBounds()
    {
        // An Arc is bounded by the same X, Y, W, H box as a Rect, whatever its start and sweep
        // angles.
        if (Type is DrawingShapeType.Arc or DrawingShapeType.Rect)
            return (X, X + W, Y, Y + H);
        if (Type == DrawingShapeType.Circle)
            return (Cx - R, Cx + R, Cy - R, Cy + R);
        if (Type == DrawingShapeType.Line)
            return (Math.Min(X1, X2), Math.Max(X1, X2),
                    Math.Min(Y1, Y2), Math.Max(Y1, Y2));
        // Text collapses to its anchor point, since neither Text nor FontSize is measured.
        if (Type == DrawingShapeType.Text)
            return (X, X, Y, Y);
        // Control points are stored as offsets, C1 from (X1,Y1) and C2 from (X2,Y2), so X1=1 with
        // C1X=3 puts the first control point at x=4; the box covers both endpoints and both
        // control points.
        if (Type == DrawingShapeType.Bezier)
            return (
                Math.Min(X1, Math.Min(X2, Math.Min(X1 + C1X, X2 + C2X))),
                Math.Max(X1, Math.Max(X2, Math.Max(X1 + C1X, X2 + C2X))),
                Math.Min(Y1, Math.Min(Y2, Math.Min(Y1 + C1Y, Y2 + C2Y))),
                Math.Max(Y1, Math.Max(Y2, Math.Max(Y1 + C1Y, Y2 + C2Y)))
            );
        // Any other type has no bounds, and callers get null.
        return null;
    }
}
