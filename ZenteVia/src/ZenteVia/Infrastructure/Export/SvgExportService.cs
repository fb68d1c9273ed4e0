using System.Globalization;
using System.Xml.Linq;
using ZenteVia.Application.Services.Interfaces;
using ZenteVia.Domain.Abstractions;
using ZenteVia.Domain.Models;
using ZenteVia.Infrastructure.Export.Svg;

namespace ZenteVia.Infrastructure.Export;

/// <summary>
/// SVG export of the board in mm: the board rectangle (or its outline path), each component's
/// symbol shapes and its pins at their rotated board positions, and each trace as its cubic
/// Bézier path.
/// </summary>
public sealed class SvgExportService : ISvgExportService
{
    private static readonly XNamespace SvgNs = "http://www.w3.org/2000/svg";
    private const string DefaultComponentColor = "#10B981";

    private readonly ISvgShapeExportRegistry _shapeRegistry = new SvgShapeExportRegistry();
    private readonly IPinSvgCssClassResolver _cssResolver = new PinSvgCssClassResolver();

    public string ExportToSvg(
        float boardWidth,
        float boardHeight,
        IEnumerable<PCBComponent> components,
        IEnumerable<Trace> traces,
        IFootprintFactory footprintFactory,
        IBezierCurveService bezierService,
        string? boardOutlinePath = null)
    {
        // As in the Gerber export, the board is at least 1 mm in each direction.
        float w = Math.Max(boardWidth, 1f);
        float h = Math.Max(boardHeight, 1f);

        var root = new XElement(SvgNs + "svg",
            new XAttribute("width", F(w) + "mm"),
            new XAttribute("height", F(h) + "mm"),
            new XAttribute("viewBox", $"0 0 {F(w)} {F(h)}"),
            new XElement(SvgNs + "style", PinSvgCssClassResolver.StyleSheet),
            BuildBoard(w, h, boardOutlinePath));

        // Pins are found by "componentId.pinName" and "componentId.pinId", ignoring case, as in
        // the Gerber and GRBL exports.
        var componentList = components.ToList();
        var pinPositions = GrblExportService.BuildPinPositionLookup(componentList, footprintFactory);
        var componentGroup = new XElement(SvgNs + "g", new XAttribute("id", "components"));
        foreach (var comp in componentList)
        {
            var def = footprintFactory.GetFootprint(comp.FootprintId);
            // Junctions are routing points, not parts; the canvas hides them too.
            if (def is null || def.IsJunction()) continue;
            componentGroup.Add(BuildComponent(comp, def));
        }
        root.Add(componentGroup);

        var traceGroup = new XElement(SvgNs + "g", new XAttribute("id", "traces"), new XAttribute("fill", "none"),
            new XAttribute("stroke-linecap", "round"));
        foreach (var trace in traces)
        {
            // A trace is drawn only when both of its pins are found, as on the canvas.
            if (!pinPositions.TryGetValue(trace.FromPinId, out var start) ||
                !pinPositions.TryGetValue(trace.ToPinId, out var end))
                continue;

            var (c1, c2) = bezierService.GetControlPoints(start, end, trace);

            traceGroup.Add(new XElement(SvgNs + "path",
                new XAttribute("id", trace.Id),
                new XAttribute("d", $"M {F(start.X)} {F(start.Y)} C {F(c1.X)} {F(c1.Y)} {F(c2.X)} {F(c2.Y)} {F(end.X)} {F(end.Y)}"),
                new XAttribute("stroke", trace.Color),
                new XAttribute("stroke-width", F(trace.Width))));
        }
        root.Add(traceGroup);

        return root.ToString();
    }

    private static XElement BuildBoard(float w, float h, string? boardOutlinePath)
    {
        var board = string.IsNullOrEmpty(boardOutlinePath)
            ? new XElement(SvgNs + "rect",
                new XAttribute("x", "0"), new XAttribute("y", "0"),
                new XAttribute("width", F(w)), new XAttribute("height", F(h)))
            : new XElement(SvgNs + "path", new XAttribute("d", boardOutlinePath));
        board.Add(new XAttribute("id", "board"), new XAttribute("fill", "none"),
            new XAttribute("stroke", DefaultComponentColor), new XAttribute("stroke-width", "0.2"));
        return board;
    }

    private XElement BuildComponent(PCBComponent comp, ComponentDefinition def)
    {
        string color = string.IsNullOrWhiteSpace(comp.Color) ? DefaultComponentColor : comp.Color.Trim();
        var group = new XElement(SvgNs + "g",
            new XAttribute("id", comp.Id),
            new XAttribute("class", "component"),
            new XAttribute("data-footprint", def.Id));

        if (def.Symbol is { Shapes.Count: > 0 } symbol)
        {
            // The symbol is drawn in the component's frame: centre at Position, turned by its
            // rotation, and scaled when the part's size overrides the footprint's, as on the
            // canvas.
            string transform = $"translate({F(comp.Position.X)} {F(comp.Position.Y)}) rotate({F(comp.Rotation)})";
            var (compW, compH) = comp.GetEffectiveDimensions(def);
            if (def.Size.Width > 0 && def.Size.Height > 0)
            {
                float sx = compW / (float)def.Size.Width;
                float sy = compH / (float)def.Size.Height;
                if (MathF.Abs(sx - 1f) > 0.001f || MathF.Abs(sy - 1f) > 0.001f)
                    transform += $" scale({F(sx)} {F(sy)})";
            }

            var symbolGroup = new XElement(SvgNs + "g",
                new XAttribute("class", "symbol"),
                new XAttribute("transform", transform),
                new XAttribute("stroke", color),
                new XAttribute("fill", color));
            foreach (var shape in symbol.Shapes)
            {
                if (_shapeRegistry.TryGetExporter(shape.Type, out var exporter))
                    symbolGroup.Add(exporter.Export(shape, SvgNs, F));
            }
            group.Add(symbolGroup);
        }

        foreach (var pin in def.Pins)
            group.Add(BuildPin(comp, pin));

        return group;
    }

    private XElement BuildPin(PCBComponent comp, Pin pin)
    {
        var worldPos = comp.Position + pin.LocalPos.RotateDegrees(comp.Rotation);
        var pinGroup = new XElement(SvgNs + "g",
            new XAttribute("id", comp.Id + "." + pin.Id),
            new XAttribute("transform", $"translate({F(worldPos.X)} {F(worldPos.Y)}) rotate({F(comp.Rotation + pin.Rotation)})"));
        // Without a class the group stays unstyled.
        string? cssClass = _cssResolver.ResolveCssClass(pin.Type);
        if (cssClass is not null) pinGroup.Add(new XAttribute("class", cssClass));

        // Pad sizes as in the Gerber pads: explicit sizes first, then the diameter, then 1.6 mm.
        float hole = pin.HoleDiameter is > 0 ? (float)pin.HoleDiameter.Value : 0f;
        float diameter = pin.PadDiameter > 0 ? (float)pin.PadDiameter
            : hole > 0 ? Math.Max(hole + 0.6f, 1.6f)
            : (float)(pin.PadWidth > 0 ? pin.PadWidth : 1.6);
        if (pin.Shape == PinShape.Circle)
        {
            pinGroup.Add(new XElement(SvgNs + "circle", new XAttribute("r", F(diameter / 2f))));
        }
        else
        {
            float pw = pin.PadWidth > 0 ? (float)pin.PadWidth : diameter;
            float ph = pin.PadHeight > 0 ? (float)pin.PadHeight : diameter;
            float corner = pin.Shape switch
            {
                PinShape.RoundRect => (float)(pin.PadCornerRadius > 0 ? pin.PadCornerRadius : 0.2),
                PinShape.Oblong => Math.Min(pw, ph) / 2f,
                _ => 0f
            };
            var rect = new XElement(SvgNs + "rect",
                new XAttribute("x", F(-pw / 2f)), new XAttribute("y", F(-ph / 2f)),
                new XAttribute("width", F(pw)), new XAttribute("height", F(ph)));
            if (corner > 0) rect.Add(new XAttribute("rx", F(corner)));
            pinGroup.Add(rect);
        }

        if (hole > 0)
            pinGroup.Add(new XElement(SvgNs + "circle", new XAttribute("r", F(hole / 2f)), new XAttribute("fill", "#0F1713")));

        return pinGroup;
    }

    private static string F(float value) => value.ToString("0.####", CultureInfo.InvariantCulture);
}
