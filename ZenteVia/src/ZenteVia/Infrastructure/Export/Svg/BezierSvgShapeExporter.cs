using System.Xml.Linq;
using ZenteVia.Domain.Models;

namespace ZenteVia.Infrastructure.Export.Svg;

/// <summary>
/// Control offsets are relative to their own endpoint: C1 to (X1, Y1), C2 to (X2, Y2).
/// </summary>
public sealed class BezierSvgShapeExporter : SvgShapeExporterBase
{
    public override DrawingShapeType SupportedType => DrawingShapeType.Bezier;

    protected override (float X, float Y) GetCenter(DrawingShape shape)
        => ((shape.X1 + shape.X2) / 2f, (shape.Y1 + shape.Y2) / 2f);

    protected override XElement CreateElement(DrawingShape shape, XNamespace svgNs, Func<float, string> format)
        => new(svgNs + "path", new XAttribute("d",
            $"M {format(shape.X1)} {format(shape.Y1)} " +
            $"C {format(shape.X1 + shape.C1X)} {format(shape.Y1 + shape.C1Y)} " +
            $"{format(shape.X2 + shape.C2X)} {format(shape.Y2 + shape.C2Y)} " +
            $"{format(shape.X2)} {format(shape.Y2)}"));
}
