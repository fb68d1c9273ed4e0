using System.Xml.Linq;
using ZenteVia.Domain.Models;

namespace ZenteVia.Infrastructure.Export.Svg;

/// <summary>
/// Shared paint and rotation for the shape exporters. A shape without its own colour sets no
/// stroke or fill colour, so it takes the component colour from the enclosing group, as the canvas
/// draws it in the component colour.
/// </summary>
public abstract class SvgShapeExporterBase : ISvgShapeExporter
{
    public abstract DrawingShapeType SupportedType { get; }

    public XElement Export(DrawingShape shape, XNamespace svgNs, Func<float, string> format)
    {
        var element = CreateElement(shape, svgNs, format);
        string? color = string.IsNullOrWhiteSpace(shape.Color) ? null : shape.Color.Trim();
        ApplyPaint(element, shape, color, format);

        if (shape.Rotation != 0f)
        {
            // The canvas rotates each shape about its handler's centre; the rotation comes before
            // any offset the element already carries.
            var (cx, cy) = GetCenter(shape);
            string rotate = $"rotate({format(shape.Rotation)} {format(cx)} {format(cy)})";
            string? existing = (string?)element.Attribute("transform");
            element.SetAttributeValue("transform", existing is null ? rotate : rotate + " " + existing);
        }

        return element;
    }

    protected abstract XElement CreateElement(DrawingShape shape, XNamespace svgNs, Func<float, string> format);

    protected abstract (float X, float Y) GetCenter(DrawingShape shape);

    protected virtual void ApplyPaint(XElement element, DrawingShape shape, string? color, Func<float, string> format)
    {
        if (color is not null) element.SetAttributeValue("stroke", color);
        element.SetAttributeValue("stroke-width", format(shape.StrokeWidth > 0f ? shape.StrokeWidth : 0.2f));
        if (!shape.Fill) element.SetAttributeValue("fill", "none");
        else if (color is not null) element.SetAttributeValue("fill", color);
    }
}
