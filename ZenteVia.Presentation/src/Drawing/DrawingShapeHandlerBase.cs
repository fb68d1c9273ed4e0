/*
 * Gives shape handlers a common base. The handler contract's type, bounds, drawing and
 * editor-shape members are left abstract. GetCenter defaults to the shape's origin. Static helpers
 * fill in a colour or stroke width when the shape lacks one. ParsePathVertices turns a point
 * string into vertices, and AddPathLines builds on it to add one editor line per consecutive
 * vertex pair.
 */
using System.Globalization;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Presentation.Models;

namespace ZenteVia.Presentation.Drawing;

/// <summary>
/// Small shared helpers for handlers: defaulting the colour/stroke and parsing the path
/// point string. Kept separate from the interface so the interface stays a pure contract.
/// </summary>
public abstract class DrawingShapeHandlerBase : IDrawingShapeHandler
{
    public abstract DrawingShapeType Type { get; }

    public abstract (float MinX, float MaxX, float MinY, float MaxY) GetBounds(DrawingShape shape);

    public abstract void Draw(
        SkiaSharp.SKCanvas canvas,
        DrawingShape shape,
        SkiaSharp.SKPaint strokePaint,
        SkiaSharp.SKPaint fillPaint,
        SkiaSharp.SKPaint textPaint,
        SkiaSharp.SKFont textFont);

    public abstract void AddToEditorShapes(
        DrawingShape shape,
        string outline,
        string componentName,
        List<ComponentEditorShape> targetList);

    /// <summary>
    /// Returns the raw X/Y origin. Handlers whose X/Y is a corner of a box, such as the arc
    /// handler, override this to return the box midpoint.
    /// </summary>
    public virtual (float X, float Y) GetCenter(DrawingShape shape) => (shape.X, shape.Y);

    protected static string ResolveColor(DrawingShape shape)
    {
        // A colour that is null, empty or only whitespace counts as unset and falls back to the
        // gray marker.
        return !string.IsNullOrWhiteSpace(shape.Color) ? shape.Color! : ZenteVia.Domain.ChangeMarkers.Gray;
    }

    protected static float ResolveStrokeWidth(DrawingShape shape)
    {
        // Zero or negative widths fall back to 0.2, so a stroke is never invisible or inverted.
        return shape.StrokeWidth > 0f ? shape.StrokeWidth : 0.2f;
    }

    /// <summary>
    /// Parses a path "x1 y1 x2 y2 ..." (whitespace/comma separated) into vertex pairs.
    /// </summary>
    protected static List<Vector2> ParsePathVertices(string? points)
    {
        var vertices = new List<Vector2>();
        if (string.IsNullOrWhiteSpace(points))
        {
            return vertices;
        }

        var tokens = points.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
        // Tokens are read in pairs at even indices, and an odd trailing token is ignored. For
        // example, "1 2 3" yields the single vertex (1,2). A pair where either token fails to
        // parse is dropped whole, so later pairs stay aligned.
        for (var i = 0; i < tokens.Length - 1; i += 2)
        {
            // Invariant culture means "1.5" parses the same under every locale. A decimal comma
            // can't be used, because commas are already separators.
            if (float.TryParse(tokens[i], NumberStyles.Float, CultureInfo.InvariantCulture, out var px) &&
                float.TryParse(tokens[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out var py))
            {
                vertices.Add(new Vector2(px, py));
            }
        }

        return vertices;
    }

    protected static void AddPathLines(string? points, bool closePath, List<ComponentEditorShape> targetList)
    {
        var vertices = ParsePathVertices(points);
        // Fewer than two vertices cannot form a segment, so nothing is added.
        if (vertices.Count < 2)
        {
            return;
        }

        for (var i = 1; i < vertices.Count; i++)
        {
            var prev = vertices[i - 1];
            var curr = vertices[i];
            // Every segment is emitted gray, 0.2 wide and unrotated, whatever the source shape's
            // colour or stroke.
            targetList.Add(ComponentEditorShape.Line(prev.X, prev.Y, curr.X, curr.Y, 0f, ZenteVia.Domain.ChangeMarkers.Gray, 0.2f));
        }

        // The closing segment needs at least three vertices. With two, it would just retrace the
        // only segment in reverse.
        if (closePath && vertices.Count >= 3)
        {
            var first = vertices[0];
            var last = vertices[^1];
            targetList.Add(ComponentEditorShape.Line(last.X, last.Y, first.X, first.Y, 0f, ZenteVia.Domain.ChangeMarkers.Gray, 0.2f));
        }
    }
}
