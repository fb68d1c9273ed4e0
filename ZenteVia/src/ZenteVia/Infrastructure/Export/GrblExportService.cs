using ZenteVia.Application.Services.Interfaces;
using ZenteVia.Domain.Abstractions;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;
using ZenteVia.Application.Services;

namespace ZenteVia.Infrastructure.Export;


public sealed class GrblExportService : IGrblExportService
{
    /// <summary>Points per trace curve, as in the Gerber copper layer.</summary>
    private const int TraceSamples = 30;

    /// <summary>
    /// GRBL G-code in mm: each trace cut along its sampled Bézier from one pin to the other, then
    /// the board outline when one is set. Moves between cuts run at the safe height.
    /// </summary>
    public string ExportToGrbl(
        float boardWidth,
        float boardHeight,
        IEnumerable<PCBComponent> components,
        IEnumerable<Trace> traces,
        IFootprintFactory footprintFactory,
        IBezierCurveService bezierService,
        GrblExportOptions? options = null,
        string? boardOutlinePath = null)
    {
        options ??= new GrblExportOptions();
        var pinPositions = BuildPinPositionLookup(components.ToList(), footprintFactory);
        var sb = new StringBuilder();
        sb.AppendLine("G21");
        sb.AppendLine("G90");
        sb.AppendLine(FormattableString.Invariant($"M3 S{options.SpindleRpm}"));
        sb.AppendLine($"G0 Z{F(options.SafeZ)}");

        Vector2[] points = new Vector2[TraceSamples];
        foreach (Trace trace in traces)
        {
            // A trace whose pins are not both found is not cut.
            if (!pinPositions.TryGetValue(trace.FromPinId, out Vector2 start) ||
                !pinPositions.TryGetValue(trace.ToPinId, out Vector2 end))
                continue;
            bezierService.SampleCurve(start, end, trace, points);
            AppendCut(sb, points, options.CutZ, options);
        }

        if (!string.IsNullOrEmpty(boardOutlinePath))
        {
            foreach (List<Vector2> contour in new BoardOutlineParser().LinearizePath(boardOutlinePath, 0.05f))
            {
                if (contour.Count >= 2)
                    AppendCut(sb, contour, options.OutlineCutZ, options);
            }
        }

        sb.AppendLine("M5");
        sb.AppendLine("G0 X0 Y0");
        sb.AppendLine("M2");
        return sb.ToString();
    }

    public Task<string> ExportToGrblAsync(
        float boardWidth,
        float boardHeight,
        IEnumerable<PCBComponent> components,
        IEnumerable<Trace> traces,
        IFootprintFactory footprintFactory,
        IBezierCurveService bezierService,
        GrblExportOptions? options = null,
        string? boardOutlinePath = null,
        CancellationToken ct = default)
    {
        // As in IGerberExportService.ExportAsync: the sequences are copied on the caller's thread,
        // then the export runs in the background.
        PCBComponent[] componentArray = components.ToArray();
        Trace[] traceArray = traces.ToArray();
        return Task.Run(() => ExportToGrbl(boardWidth, boardHeight, componentArray, traceArray,
            footprintFactory, bezierService, options, boardOutlinePath), ct);
    }

    /// <summary>Rapid to the first point at safe height, plunge, cut through the rest, retract.</summary>
    private static void AppendCut(StringBuilder sb, IReadOnlyList<Vector2> points, float depth, GrblExportOptions options)
    {
        sb.AppendLine($"G0 X{F(points[0].X)} Y{F(points[0].Y)}");
        sb.AppendLine($"G1 Z{F(depth)} F{F(options.PlungeRate)}");
        sb.AppendLine($"G1 X{F(points[1].X)} Y{F(points[1].Y)} F{F(options.FeedRate)}");
        for (int i = 2; i < points.Count; i++)
            sb.AppendLine($"G1 X{F(points[i].X)} Y{F(points[i].Y)}");
        sb.AppendLine($"G0 Z{F(options.SafeZ)}");
    }

    private static string F(float value) => value.ToString("0.###", CultureInfo.InvariantCulture);

    /// <summary>
    /// Builds a case-insensitive map from "componentId.pinName" and "componentId.pinId" to board
    /// position, so callers can look a pin up by either form.
    /// </summary>
    internal static Dictionary<string, Vector2> BuildPinPositionLookup(List<PCBComponent> components, IFootprintFactory footprintFactory)
    {
        Dictionary<string, Vector2> pinPositions = new Dictionary<string, Vector2>(System.StringComparer.OrdinalIgnoreCase);
        foreach (PCBComponent component in components)
        {
            ComponentDefinition footprint = footprintFactory.GetFootprint(component.FootprintId);
            // Components whose footprint cannot be resolved contribute no pins.
            if (footprint == null)
                continue;
            foreach (Pin pin in footprint.Pins)
            {
                // The pin offset is rotated about the component origin before the placement is
                // added.
                Vector2 position = component.Position + pin.LocalPos.RotateDegrees(component.Rotation);
                pinPositions[component.Id + "." + pin.Name] = position;
                // Later writes overwrite earlier ones when keys collide, including name and id
                // colliding.
                pinPositions[component.Id + "." + pin.Id] = position;
            }
        }
        return pinPositions;
    }
}
