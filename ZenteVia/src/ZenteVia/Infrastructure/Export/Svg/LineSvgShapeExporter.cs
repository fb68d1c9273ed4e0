using System.Xml.Linq;
using ZenteVia.Domain.Models;

namespace ZenteVia.Infrastructure.Export.Svg;

public sealed class LineSvgShapeExporter : SvgShapeExporterBase
{
    public override DrawingShapeType SupportedType => DrawingShapeType.Line;

    /// <summary>
    /// Rotation pivots on the midpoint, so a rotated line keeps its midpoint fixed.
    /// </summary>
    protected override (float X, float Y) GetCenter(DrawingShape shape)
        => ((shape.X1 + shape.X2) / 2f, (shape.Y1 + shape.Y2) / 2f);

    /// <summary>
    /// The endpoints are absolute. Any rotation is added later by Export.
    /// </summary>
    protected override XElement CreateElement(DrawingShape shape, XNamespace svgNs, Func<float, string> format)
        => new(svgNs + "line",
            new XAttribute("x1", format(shape.X1)), new XAttribute("y1", format(shape.Y1)),
            new XAttribute("x2", format(shape.X2)), new XAttribute("y2", format(shape.Y2)));
}
