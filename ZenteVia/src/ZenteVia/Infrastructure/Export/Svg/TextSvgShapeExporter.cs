using System.Xml.Linq;
using ZenteVia.Domain.Models;

namespace ZenteVia.Infrastructure.Export.Svg;

/// <summary>
/// Text is centred horizontally on X with Y as the baseline, as on the canvas.
/// </summary>
public sealed class TextSvgShapeExporter : SvgShapeExporterBase
{
    public override DrawingShapeType SupportedType => DrawingShapeType.Text;

    protected override (float X, float Y) GetCenter(DrawingShape shape) => (shape.X, shape.Y);

    protected override XElement CreateElement(DrawingShape shape, XNamespace svgNs, Func<float, string> format)
        => new(svgNs + "text",
            new XAttribute("x", format(shape.X)), new XAttribute("y", format(shape.Y)),
            new XAttribute("font-size", format(shape.FontSize > 0 ? shape.FontSize : 1.2f)),
            new XAttribute("text-anchor", "middle"),
            shape.Text);

    /// <summary>Text is filled, not stroked.</summary>
    protected override void ApplyPaint(XElement element, DrawingShape shape, string? color, Func<float, string> format)
    {
        element.SetAttributeValue("stroke", "none");
        if (color is not null) element.SetAttributeValue("fill", color);
    }
}
