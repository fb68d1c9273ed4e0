using System.Xml.Linq;
using ZenteVia.Domain.Models;

namespace ZenteVia.Infrastructure.Export.Svg;

public sealed class RectSvgShapeExporter : SvgShapeExporterBase
{
    public override DrawingShapeType SupportedType => DrawingShapeType.Rect;

    /// <summary>
    /// X, Y is the top-left corner, as in SVG rect, so the pivot is the middle of the box.
    /// </summary>
    protected override (float X, float Y) GetCenter(DrawingShape shape)
        => (shape.X + shape.W / 2f, shape.Y + shape.H / 2f);

    protected override XElement CreateElement(DrawingShape shape, XNamespace svgNs, Func<float, string> format)
        => new(svgNs + "rect",
            new XAttribute("x", format(shape.X)), new XAttribute("y", format(shape.Y)),
            new XAttribute("width", format(shape.W)), new XAttribute("height", format(shape.H)));
}
