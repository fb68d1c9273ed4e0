using System.Xml.Linq;
using ZenteVia.Domain.Models;

namespace ZenteVia.Infrastructure.Export.Svg;

/// <summary>
/// The arc is inscribed in the X, Y, W, H box; angles in degrees, clockwise from +X as on the
/// canvas (SVG's y axis points down as well).
/// </summary>
public sealed class ArcSvgShapeExporter : SvgShapeExporterBase
{
    public override DrawingShapeType SupportedType => DrawingShapeType.Arc;

    protected override (float X, float Y) GetCenter(DrawingShape shape)
        => (shape.X + shape.W / 2f, shape.Y + shape.H / 2f);

    protected override XElement CreateElement(DrawingShape shape, XNamespace svgNs, Func<float, string> format)
    {
        var (cx, cy) = GetCenter(shape);
        float rx = shape.W / 2f;
        float ry = shape.H / 2f;
        float startRad = shape.StartAngle * MathF.PI / 180f;
        float endRad = (shape.StartAngle + shape.SweepAngle) * MathF.PI / 180f;
        int largeArc = MathF.Abs(shape.SweepAngle) > 180f ? 1 : 0;
        int sweep = shape.SweepAngle > 0 ? 1 : 0;
        string d = $"M {format(cx + rx * MathF.Cos(startRad))} {format(cy + ry * MathF.Sin(startRad))} " +
                   $"A {format(rx)} {format(ry)} 0 {largeArc} {sweep} " +
                   $"{format(cx + rx * MathF.Cos(endRad))} {format(cy + ry * MathF.Sin(endRad))}";
        return new XElement(svgNs + "path", new XAttribute("d", d));
    }

    /// <summary>Only the open arc is stroked, as on the canvas.</summary>
    protected override void ApplyPaint(XElement element, DrawingShape shape, string? color, Func<float, string> format)
        => base.ApplyPaint(element, shape with { Fill = false }, color, format);
}
