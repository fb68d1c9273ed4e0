using System.Globalization;
using System.Xml.Linq;
using ZenteVia.Application.Services;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;

namespace ZenteVia.Infrastructure.Export.Svg;

/// <summary>
/// Points hold SVG path data, or a legacy "x1 y1 x2 y2 ..." list drawn as a polyline. As on the
/// canvas, a path whose bounds are not centred on the shape's X, Y (by more than 0.1) is moved
/// there.
/// </summary>
public sealed class PathSvgShapeExporter : SvgShapeExporterBase
{
    private static readonly char[] PathCommands = ['M', 'm', 'L', 'l', 'A', 'a', 'C', 'c', 'Z', 'z'];
    private readonly BoardOutlineParser _pathParser = new();

    public override DrawingShapeType SupportedType => DrawingShapeType.Path;

    protected override (float X, float Y) GetCenter(DrawingShape shape) => (shape.X, shape.Y);

    protected override XElement CreateElement(DrawingShape shape, XNamespace svgNs, Func<float, string> format)
    {
        string points = shape.Points ?? string.Empty;
        XElement element;
        List<Vector2> vertices;
        // Any command letter marks SVG path data. Otherwise the string is read as number pairs.
        if (points.IndexOfAny(PathCommands) >= 0)
        {
            element = new XElement(svgNs + "path", new XAttribute("d", points));
            // All contours are flattened into one vertex list, used only for the bounds check.
            vertices = _pathParser.LinearizePath(points).SelectMany(c => c).ToList();
        }
        else
        {
            vertices = ParseVertices(points);
            element = new XElement(svgNs + "polyline", new XAttribute("points",
                string.Join(" ", vertices.Select(v => format(v.X) + "," + format(v.Y)))));
        }

        // With no vertices, no translate is added.
        if (vertices.Count > 0)
        {
            float midX = (vertices.Min(v => v.X) + vertices.Max(v => v.X)) / 2f;
            float midY = (vertices.Min(v => v.Y) + vertices.Max(v => v.Y)) / 2f;
            // For example, bounds with their middle at (5, 5) on a shape at (0, 0) give
            // translate(-5 -5).
            if (MathF.Abs(midX - shape.X) > 0.1f || MathF.Abs(midY - shape.Y) > 0.1f)
                element.SetAttributeValue("transform", $"translate({format(shape.X - midX)} {format(shape.Y - midY)})");
        }

        return element;
    }

    private static List<Vector2> ParseVertices(string points)
    {
        // Commas and spaces both split the list. An odd trailing number is dropped, and a pair
        // with an unparsable member is skipped.
        var parts = points.Split([' ', ','], StringSplitOptions.RemoveEmptyEntries);
        var vertices = new List<Vector2>();
        for (int i = 0; i + 1 < parts.Length; i += 2)
        {
            if (float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out float x) &&
                float.TryParse(parts[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
                vertices.Add(new Vector2(x, y));
        }
        return vertices;
    }
}
