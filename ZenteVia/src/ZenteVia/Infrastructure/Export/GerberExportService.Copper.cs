using System.Text;
using ZenteVia.Application.Services.Interfaces;
using ZenteVia.Domain.Abstractions;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;

namespace ZenteVia.Infrastructure.Export;

public sealed partial class GerberExportService
{
    /// <summary>Points per trace curve; the same count as the DRC's trace clearance check.</summary>
    private const int TraceSamples = 30;

    /// <summary>
    /// Top copper layer: each pad flashed at its rotated board position with the aperture
    /// <see cref="BuildPad"/> gives it, then each trace drawn along its sampled Bézier with a round
    /// aperture of the trace width. Apertures of the same key share one D code.
    /// </summary>
    private static string BuildCopperGerber(List<PCBComponent> components, List<Trace> traces,
        IFootprintFactory factory, IBezierCurveService bezierService)
    {
        var culture = System.Globalization.CultureInfo.InvariantCulture;
        var apertures = new StringBuilder();
        var body = new StringBuilder();
        var codes = new Dictionary<string, int>();
        int currentCode = 0;

        // Defines the aperture on first use (D codes start at 10) and selects it when it is not the
        // current one.
        void Select(string key, string definition)
        {
            if (!codes.TryGetValue(key, out int code))
            {
                code = 10 + codes.Count;
                codes[key] = code;
                apertures.AppendLine($"%ADD{code}{definition}*%");
            }
            if (code != currentCode)
            {
                body.AppendLine($"D{code}*");
                currentCode = code;
            }
        }

        foreach (var comp in components)
        {
            var def = factory.GetFootprint(comp.FootprintId);
            // Junctions are routing points, not physical pads.
            if (def is null || def.IsJunction()) continue;

            foreach (var pin in def.Pins)
            {
                var pad = BuildPad(pin, def, comp.Rotation);
                Select(pad.Key, pad.Definition);
                var pos = comp.Position + pin.LocalPos.RotateDegrees(comp.Rotation);
                body.AppendLine($"X{Coord(pos.X)}Y{Coord(pos.Y)}D03*");
            }
        }

        var pinLookup = BuildPinCoordinateLookup(components, factory);
        Span<Vector2> points = stackalloc Vector2[TraceSamples];
        foreach (var trace in traces)
        {
            // A trace whose pins are not both on the board has no copper.
            if (!pinLookup.TryGetValue(trace.FromPinId, out var start) ||
                !pinLookup.TryGetValue(trace.ToPinId, out var end))
                continue;

            string width = trace.Width.ToString("0.###", culture);
            Select("TRACE_" + width, "C," + width);
            bezierService.SampleCurve(start, end, trace, points);
            body.AppendLine($"X{Coord(points[0].X)}Y{Coord(points[0].Y)}D02*");
            for (int i = 1; i < points.Length; i++)
                body.AppendLine($"X{Coord(points[i].X)}Y{Coord(points[i].Y)}D01*");
        }

        var sb = new StringBuilder();
        sb.AppendLine("%TF.GenerationSoftware,ZenteVia,PCB Design Tool,1.0*%");
        sb.AppendLine("%TF.FileFunction,Copper,L1,Top*%");
        sb.AppendLine("%FSLAX46Y46*%");
        sb.AppendLine("%MOMM*%");
        sb.AppendLine("%LPD*%");
        sb.AppendLine("G75*");
        sb.AppendLine("G01*");
        sb.Append(apertures);
        sb.Append(body);
        sb.AppendLine("M02*");
        return sb.ToString();
    }
}
