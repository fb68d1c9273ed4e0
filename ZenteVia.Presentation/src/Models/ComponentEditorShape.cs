/*
 * An immutable record describes one shape in a component editor: its kind, position, size, label
 * and styling. Static factories build each kind and set its geometry conventions. Lines and Bezier
 * curves keep their end point as a Width/Height offset from X,Y. Circles put one diameter into
 * both Width and Height. Three name properties turn Kind and Label into text for different views.
 * A collection extension removes the shapes that match a predicate.
 */
using System.Collections.ObjectModel;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;

namespace ZenteVia.Presentation.Models;

/// <summary>
/// What Width and Height mean depends on Kind: Line and BezierCurve store signed offsets to the end
/// point, which may be negative. CustomSvgPath stores its path data in Label.
/// </summary>
public sealed record ComponentEditorShape(
    ComponentEditorShapeKind Kind,
    float X,
    float Y,
    float Width,
    float Height,
    string Label = "",
    float Rotation = 0f,
    string Color = "#10B981",
    float StrokeWidth = 2f,
    float HoleDiameter = 1f)
{
    /// <summary>
    /// Both offsets default to null; BezierCurve is the only factory that sets them.
    /// </summary>
    public Vector2? C1Offset { get; init; }
    public Vector2? C2Offset { get; init; }

    /// <summary>
    /// Pad copper of a pin or pad. SMD pads start as rounded rectangles, as their ghost is drawn;
    /// every other kind starts round.
    /// </summary>
    public float PadDiameter { get; init; }
    /// <summary>
    /// Defaults to 0 and no factory here sets it.
    /// </summary>
    public float PadCornerRadius { get; init; }
    /// <summary>
    /// The initializer reads the primary-constructor parameter Kind once, at construction. A `with`
    /// expression copies the existing PadShape and does not run this again, so changing Kind that
    /// way leaves the old pad shape.
    /// </summary>
    public PinShape PadShape { get; init; } = Kind == ComponentEditorShapeKind.SmdPad ? PinShape.RoundRect : PinShape.Circle;

    public string DisplayName
    {
        get
        {
            return Kind switch
            {
                ComponentEditorShapeKind.BodyRect => "Body Rect",
                ComponentEditorShapeKind.BodyCircle => "Body Circle",
                ComponentEditorShapeKind.BodyCutCircle => "Body (Cut Out) Circle",
                ComponentEditorShapeKind.ThroughHolePin => string.IsNullOrWhiteSpace(Label) ? "Through-Hole Pad" : $"Pin {Label}",
                ComponentEditorShapeKind.SmdPad => string.IsNullOrWhiteSpace(Label) ? "SMD Pad" : $"SMD {Label}",
                ComponentEditorShapeKind.Line => FormattableString.Invariant($"Line {Math.Abs(Width):0.##}"),
                ComponentEditorShapeKind.Curve => "Curve",
                ComponentEditorShapeKind.IcNotch => "IC Notch",
                ComponentEditorShapeKind.NamePlaceholder => string.IsNullOrWhiteSpace(Label) ? "Name Ref" : $"Name {Label}",
                ComponentEditorShapeKind.CustomSvgPath => "Custom SVG",
                _ => Kind.ToString()
            };
        }
    }

    /// <summary>
    /// Pin labels that already start with "Pin" (any case) are only prefixed, e.g. "Pin1" gives
    /// "Pin Pin1". Other labels are wrapped, e.g. "A" on a through-hole pin gives "From THT A Pin".
    /// Because factories set "Default", a factory-made BodyRect reads "Body Rect Default".
    /// </summary>
    public string FullDisplayName
    {
        get
        {
            return Kind switch
            {
                ComponentEditorShapeKind.ThroughHolePin => string.IsNullOrWhiteSpace(Label) ? "Through-Hole Pad" : (Label.StartsWith("Pin", StringComparison.OrdinalIgnoreCase) ? "Pin " + Label : "From THT " + Label + " Pin"),
                ComponentEditorShapeKind.SmdPad => string.IsNullOrWhiteSpace(Label) ? "SMD Pad" : (Label.StartsWith("Pin", StringComparison.OrdinalIgnoreCase) ? "SMD " + Label : "From SMD " + Label + " Pin"),
                ComponentEditorShapeKind.BodyRect => string.IsNullOrWhiteSpace(Label) ? "Body Rect" : "Body Rect " + Label,
                ComponentEditorShapeKind.BodyCircle => string.IsNullOrWhiteSpace(Label) ? "Body Circle" : "Body Circle " + Label,
                ComponentEditorShapeKind.BodyCutCircle => string.IsNullOrWhiteSpace(Label) ? "Body (Cut Out) Circle" : "Body (Cut Out) " + Label,
                ComponentEditorShapeKind.Line => string.IsNullOrWhiteSpace(Label) ? FormattableString.Invariant($"Line {Math.Abs(Width):0.##}") : "Line " + Label,
                ComponentEditorShapeKind.Curve => string.IsNullOrWhiteSpace(Label) ? "Curve" : "Curve " + Label,
                ComponentEditorShapeKind.IcNotch => string.IsNullOrWhiteSpace(Label) ? "IC Notch" : "IC Notch " + Label,
                ComponentEditorShapeKind.NamePlaceholder => string.IsNullOrWhiteSpace(Label) ? "Name Ref" : "Name " + Label,
                ComponentEditorShapeKind.CustomSvgPath => "Custom SVG",
                _ => Kind.ToString()
            };
        }
    }

    /// <summary>
    /// Name used on the canvas. A pin label produces "Pin " plus the label whether or not it starts
    /// with "Pin", so "3" gives "Pin 3". An unlabelled BodyRect reads "Component", and a
    /// NamePlaceholder shows its bare label.
    /// </summary>
    public string CanvasLabel
    {
        get
        {
            return Kind switch
            {
                ComponentEditorShapeKind.ThroughHolePin => string.IsNullOrWhiteSpace(Label) ? "Through-Hole Pad" : (Label.StartsWith("Pin", StringComparison.OrdinalIgnoreCase) ? $"Pin {Label}" : $"Pin {Label}"),
                ComponentEditorShapeKind.SmdPad => string.IsNullOrWhiteSpace(Label) ? "SMD Pad" : (Label.StartsWith("Pin", StringComparison.OrdinalIgnoreCase) ? $"SMD {Label}" : $"SMD {Label}"),
                ComponentEditorShapeKind.BodyRect => string.IsNullOrWhiteSpace(Label) ? "Component" : "Body Rect " + Label,
                ComponentEditorShapeKind.BodyCircle => string.IsNullOrWhiteSpace(Label) ? "Body Circle" : "Body Circle " + Label,
                ComponentEditorShapeKind.BodyCutCircle => string.IsNullOrWhiteSpace(Label) ? "Body Cut Circle" : "Body Cut " + Label,
                ComponentEditorShapeKind.Line => string.IsNullOrWhiteSpace(Label) ? "Line" : "Line " + Label,
                ComponentEditorShapeKind.Curve => string.IsNullOrWhiteSpace(Label) ? "Curve" : "Curve " + Label,
                ComponentEditorShapeKind.IcNotch => string.IsNullOrWhiteSpace(Label) ? "IC Notch" : "IC Notch " + Label,
                ComponentEditorShapeKind.NamePlaceholder => string.IsNullOrWhiteSpace(Label) ? "Name" : Label,
                ComponentEditorShapeKind.CustomSvgPath => "Custom SVG",
                _ => Kind.ToString()
            };
        }
    }

    /// <summary>
    /// Invariant format that trims trailing zeros, e.g. X 3.5 and Y 10 give "X 3.5px, Y 10px".
    /// </summary>
    public string FormattedPosition => FormattableString.Invariant($"X {X:0.##}px, Y {Y:0.##}px");

    /// <summary>
    /// HoleDiameter is 0 here, unlike the record default of 1.
    /// </summary>
    public static ComponentEditorShape BodyRect(float x, float y, float width, float height, float rotation = 0, string color = "#10B981", float strokeWidth = 2)
        => new(ComponentEditorShapeKind.BodyRect, x, y, width, height, "Default", rotation, color, strokeWidth, 0f);

    /// <summary>
    /// A hole diameter of zero or less falls back to the full diameter, e.g. diameter 8 with hole 0
    /// stores HoleDiameter 8.
    /// </summary>
    public static ComponentEditorShape BodyCircle(float x, float y, float diameter, float rotation = 0, string color = "#10B981", float strokeWidth = 2, float holeDiameter = 0)
        => new(ComponentEditorShapeKind.BodyCircle, x, y, diameter, diameter, "Default", rotation, color, strokeWidth, holeDiameter > 0 ? holeDiameter : diameter);

    /// <summary>
    /// Same diameter and hole fallback as BodyCircle, differing only in Kind.
    /// </summary>
    public static ComponentEditorShape BodyCutCircle(float x, float y, float diameter, float rotation = 0, string color = "#10B981", float strokeWidth = 2, float holeDiameter = 0)
        => new(ComponentEditorShapeKind.BodyCutCircle, x, y, diameter, diameter, "Default", rotation, color, strokeWidth, holeDiameter > 0 ? holeDiameter : diameter);

    /// <summary>
    /// Stroke defaults to 0. PadShape becomes RoundRect through the property initializer, and
    /// PadDiameter stays 0.
    /// </summary>
    public static ComponentEditorShape SmdPad(float x, float y, float width, float height, string label, float rotation = 0, string color = "#F59E0B", float strokeWidth = 0)
        => new(ComponentEditorShapeKind.SmdPad, x, y, width, height, label, rotation, color, strokeWidth, 0f);

    /// <summary>
    /// Width, Height and PadDiameter all take the diameter. A hole diameter of zero or less becomes 1.
    /// </summary>
    public static ComponentEditorShape ThroughHolePin(float x, float y, float diameter, string label, float rotation = 0, string color = "#10B981", float strokeWidth = 2, float holeDiameter = 1)
        => new(ComponentEditorShapeKind.ThroughHolePin, x, y, diameter, diameter, label, rotation, color, strokeWidth, holeDiameter > 0 ? holeDiameter : 1) { PadDiameter = diameter };

    /// <summary>
    /// Stores the second point as an offset, e.g. Line(2, 3, 10, 1) gives X 2, Y 3, Width 8, Height
    /// -2. LineEndX and LineEndY recover (10, 1).
    /// </summary>
    public static ComponentEditorShape Line(float x1, float y1, float x2, float y2, float rotation = 0, string color = "#10B981", float strokeWidth = 2)
        => new(ComponentEditorShapeKind.Line, x1, y1, x2 - x1, y2 - y1, "Default", rotation, color, strokeWidth, 0f);

    /// <summary>
    /// For Line and BezierCurve this is the end point; for box-shaped kinds it is the right and
    /// bottom edge.
    /// </summary>
    public float LineEndX => X + Width;
    public float LineEndY => Y + Height;

    /// <summary>
    /// Leaves both control offsets null, unlike BezierCurve.
    /// </summary>
    public static ComponentEditorShape Curve(float x, float y, float width, float height, float rotation = 0, string color = "#10B981", float strokeWidth = 2)
        => new(ComponentEditorShapeKind.Curve, x, y, width, height, "Default", rotation, color, strokeWidth, 0f);

    /// <summary>
    /// Produces Kind Curve with rotation fixed at 0. Endpoints are stored like Line, e.g. (0, 0) to
    /// (5, -5) gives Width 5 and Height -5. Its default color differs from the plain Curve factory.
    /// </summary>
    public static ComponentEditorShape BezierCurve(float startX, float startY, float endX, float endY,
        Vector2? c1Offset = null, Vector2? c2Offset = null, string color = "#FCD34D", float strokeWidth = 2)
    {
        return new ComponentEditorShape(ComponentEditorShapeKind.Curve, startX, startY,
            endX - startX, endY - startY, "Default", 0, color, strokeWidth, 0f)
        {
            C1Offset = c1Offset,
            C2Offset = c2Offset
        };
    }

    /// <summary>
    /// Same defaults as BodyRect apart from Kind.
    /// </summary>
    public static ComponentEditorShape IcNotch(float x, float y, float width, float height, float rotation = 0, string color = "#10B981", float strokeWidth = 2)
        => new(ComponentEditorShapeKind.IcNotch, x, y, width, height, "Default", rotation, color, strokeWidth, 0f);

    /// <summary>
    /// A zero-size shape positioned only by X and Y, with a stroke width of 1.
    /// </summary>
    public static ComponentEditorShape NamePlaceholder(float x, float y, string label, float rotation = 0, string color = "#10B981", float strokeWidth = 1)
        => new(ComponentEditorShapeKind.NamePlaceholder, x, y, 0, 0, label, rotation, color, strokeWidth, 0f);

    /// <summary>
    /// The path data goes into Label, so all three name properties still show just "Custom SVG".
    /// </summary>
    public static ComponentEditorShape CustomSvgPath(string pathData, float x, float y, float width, float height, string color = "#10B981", float strokeWidth = 2)
        => new(ComponentEditorShapeKind.CustomSvgPath, x, y, width, height, pathData, 0, color, strokeWidth, 0f);
}

public static class ComponentEditorShapeCollectionExtensions
{
    /// <summary>
    /// Matches are copied with ToList before any removal, because removing items while enumerating
    /// the collection itself would throw. Each Remove raises its own change notification. Records
    /// compare by value, so Remove takes the first equal shape, and duplicates in the snapshot are
    /// removed one per entry.
    /// </summary>
    public static void RemoveWhere(this ObservableCollection<ComponentEditorShape> shapes, Func<ComponentEditorShape, bool> predicate)
    {
        foreach (var shape in shapes.Where(predicate).ToList())
        {
            shapes.Remove(shape);
        }
    }
}
