using System.Xml.Linq;
using ZenteVia.Domain.Models;

namespace ZenteVia.Infrastructure.Export.Svg;

public sealed class CircleSvgShapeExporter : SvgShapeExporterBase
{
    public override DrawingShapeType SupportedType => DrawingShapeType.Circle;

    /// <summary>
    /// Rotating about its own centre leaves the circle's outline in place.
    /// </summary>
    protected override (float X, float Y) GetCenter(DrawingShape shape) => (shape.Cx, shape.Cy);

    protected override XElement CreateElement(DrawingShape shape, XNamespace svgNs, Func<float, string> format)
        => new(svgNs + "circle",
            new XAttribute("cx", format(shape.Cx)), new XAttribute("cy", format(shape.Cy)),
            new XAttribute("r", format(shape.R)));
}
