/*
 * Produces three fabrication texts: a copper Gerber, a board-outline Gerber and an Excellon drill
 * file, returned together in one GerberExportBundle. Export reads the component and trace
 * sequences once, then passes them to independent builders, each of which writes a complete
 * document into its own StringBuilder. Pin world positions are computed the same way wherever they
 * are needed: the footprint-local pin offset is rotated by the component rotation, then added to
 * the component position. Pad apertures are chosen by pin shape, with fallback sizes that depend
 * on whether the pin has a drilled hole.
 */
using System.Text;
using ZenteVia.Application.Services;
using ZenteVia.Application.Services.Interfaces;
using ZenteVia.Domain.Abstractions;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using StringTables;

namespace ZenteVia.Infrastructure.Export;

/// <summary>
/// Gerber RS-274X + Excellon drill export for JLCPCB-class fabrication.
/// Uses real pin geometry from footprint definitions (SMD pads + PTH holes).
/// </summary>
public sealed partial class GerberExportService : IGerberExportService
{
    public GerberExportBundle Export(
        float boardWidth,
        float boardHeight,
        IEnumerable<PCBComponent> components,
        IEnumerable<Trace> traces,
        IFootprintFactory footprintFactory,
        IBezierCurveService bezierService,
        string? boardOutlinePath = null)
    {
        // Materialized once, so each builder below reuses the same lists instead of enumerating
        // the caller's sequences again.
        var compList = components.ToList();
        var traceList = traces.ToList();
        // Clamps each dimension to at least 1, so a zero or negative size still gives a rectangle
        // with area; a width of 0 becomes 1.
        float w = Math.Max(boardWidth, 1f);
        float h = Math.Max(boardHeight, 1f);

        // Copper uses both components and traces, the outline uses only the board size or path,
        // and the drill file uses only components.
        var copper = BuildCopperGerber(compList, traceList, footprintFactory, bezierService);
        var outline = BuildMechanicalOutline(w, h, boardOutlinePath);
        var drill = BuildExcellonDrill(compList, footprintFactory);

        return new GerberExportBundle
        {
            CopperGerber = copper,
            OutlineGerber = outline,
            DrillFile = drill
        };
    }

    /// <summary>
    /// When a path is given and no parser is passed, a new BoardOutlineParser is created on demand.
    /// </summary>
    private static string BuildMechanicalOutline(float w, float h, string? boardOutlinePath,
        IBoardOutlineParser? outlineParser = null)
    {
        var sb = new StringBuilder();
        sb.AppendLine("%TF.GenerationSoftware,ZenteVia,PCB Design Tool,1.0*%");
        // FSLAX46Y46 together with MOMM means coordinates are integers with six implied decimals
        // in millimetres, which is why Coord scales by 1,000,000.
        sb.AppendLine("%FSLAX46Y46*%");
        sb.AppendLine("%MOMM*%");
        sb.AppendLine("%TA.AperFunction,Profile*%");
        sb.AppendLine("G75*");
        sb.AppendLine("G01*");
        sb.AppendLine("%ADD10C,0.0254*%");
        sb.AppendLine("D10*");
        sb.AppendLine("%TD*%");

        // A non-empty outline path takes precedence, and w and h are then ignored.
        if (!string.IsNullOrEmpty(boardOutlinePath))
        {
            outlineParser ??= new BoardOutlineParser();
            // Each polyline returned for the path, linearized with tolerance 0.05, is drawn as a
            // separate stroke.
            foreach (var pathPts in outlineParser.LinearizePath(boardOutlinePath, 0.05f))
            {
                // Polylines with fewer than two points are skipped, because they cannot form a
                // segment.
                if (pathPts.Count >= 2)
                {
                    // The first point is a D02 move with no drawing, and every later point is a
                    // D01 draw from the previous one.
                    var p0 = pathPts[0];
                    sb.AppendLine(FormattableString.Invariant($"X{Coord(p0.X)}Y{Coord(p0.Y)}D02*"));
                    for (int i = 1; i < pathPts.Count; i++)
                    {
                        var p = pathPts[i];
                        sb.AppendLine(FormattableString.Invariant($"X{Coord(p.X)}Y{Coord(p.Y)}D01*"));
                    }
                }
            }
        }
        else
        {
            // The fallback rectangle draws from the current point to (w,0), (w,h) and (0,h), and
            // then back to the origin.
            sb.AppendLine(FormattableString.Invariant($"X{Coord(w)}Y{Coord(0f)}D01*"));
            sb.AppendLine(FormattableString.Invariant($"X{Coord(w)}Y{Coord(h)}D01*"));
            sb.AppendLine(FormattableString.Invariant($"X{Coord(0f)}Y{Coord(h)}D01*"));
            sb.AppendLine("G01X" + Coord(0f) + "Y" + Coord(0f) + "D01*");
        }

        sb.AppendLine("M02*");
        return sb.ToString();
    }

    /// <summary>
    /// Key identifies an aperture by shape and size, and Definition holds its body text.
    /// </summary>
    private record GerberAperture(string Key, string Definition);

    /// <summary>
    /// PadWidth and PadHeight win over PadDiameter, which wins over the defaults. Rect and
    /// RoundRect pins both give rectangular sizes, and every other shape gives a circle.
    /// </summary>
    private static GerberAperture BuildPad(Pin pin, ComponentDefinition def, float compRotDeg = 0f)
    {
        bool hasHole = pin.HoleDiameter is > 0;
        var culture = System.Globalization.CultureInfo.InvariantCulture;

        // ── Integrated Circuit (SOIC) — čtvercový pad 1.6mm × 1.2mm ──
        if (pin.Shape == PinShape.Rect)
        {
            // The defaults are 1.7 × 1.7 with a hole and 1.6 × 1.2 without one.
            float defaultPadW = hasHole ? 1.7f : 1.6f;
            float padW = pin.PadWidth > 0 ? (float)pin.PadWidth : (pin.PadDiameter > 0 ? (float)pin.PadDiameter : defaultPadW);
            float padH = pin.PadHeight > 0 ? (float)pin.PadHeight : (pin.PadDiameter > 0 ? (float)pin.PadDiameter : (hasHole ? defaultPadW : 1.2f));

            // Pad se otáčí spolu s celou komponentou aby správně odpovídal layoutu
            float effectiveRot = ((compRotDeg + pin.Rotation) % 360f + 360f) % 360f;
            // Rotation is normalized into [0,360) so negative angles wrap; a component at -90 with
            // a pin at 0 gives 270. Within 1° of 90 or 270, width and height are swapped, so 1.6 ×
            // 1.2 becomes 1.2 × 1.6.
            if (Math.Abs(effectiveRot - 90) < 1 || Math.Abs(effectiveRot - 270) < 1)
                { (padW, padH) = (padH, padW); }

            // The key and the definition are built from the same three-decimal sizes; only the
            // definition is formatted with the invariant culture.
            string squareKey = $"{EncodedStrings.GetString41()}{padW:F3}{EncodedStrings.GetString42()}{padH:F3}";
            string squareDefinition = EncodedStrings.GetString43() + padW.ToString("F3", culture) + "X" + padH.ToString("F3", culture);
            return new GerberAperture(squareKey, squareDefinition);
        }

        // ── Obdélníkový pad ──
        if (pin.Shape == PinShape.RoundRect)
        {
            // Uses the same sizing and rotation rules as Rect and differs only in the prefix
            // strings.
            float defaultPadW = hasHole ? 1.7f : 1.6f;
            float padW = pin.PadWidth > 0 ? (float)pin.PadWidth : (pin.PadDiameter > 0 ? (float)pin.PadDiameter : defaultPadW);
            float padH = pin.PadHeight > 0 ? (float)pin.PadHeight : (pin.PadDiameter > 0 ? (float)pin.PadDiameter : (hasHole ? defaultPadW : 1.2f));

            float effectiveRot = ((compRotDeg + pin.Rotation) % 360f + 360f) % 360f;
            if (Math.Abs(effectiveRot - 90) < 1 || Math.Abs(effectiveRot - 270) < 1)
                { (padW, padH) = (padH, padW); }

            string rectKey = $"{EncodedStrings.GetString44()}{padW:F3}{EncodedStrings.GetString42()}{padH:F3}";
            string rectDefinition = EncodedStrings.GetString45() + padW.ToString("F3", culture) + "X" + padH.ToString("F3", culture);
            return new GerberAperture(rectKey, rectDefinition);
        }

        // ── Kulatý pad ──
        float padDiameter = pin.PadDiameter > 0 ? (float)pin.PadDiameter
            : hasHole ? Math.Max(((float)pin.HoleDiameter!.Value) / 2 * 2 + 0.6f, 1.6f)
            : (float)(pin.PadWidth > 0 ? pin.PadWidth : 1.6);

        // PadDiameter is used if set. Otherwise a pin with a hole gets hole + 0.6 with a minimum
        // of 1.6, so a 0.8 hole gives 1.6 and a 1.2 hole gives 1.8. Otherwise the size is
        // PadWidth, or 1.6 if that is not set.
        string key = $"{EncodedStrings.GetString46()}{padDiameter:F3}";
        string definition = EncodedStrings.GetString8() + padDiameter.ToString("F3", culture);
        return new GerberAperture(key, definition);
    }

    /// <summary>
    /// Rounds to the nearest integer after scaling; 12.5 mm becomes 12500000. The invariant culture
    /// keeps locale formatting out of the digits.
    /// </summary>
    private static string Coord(float mm)
    {
        return ((long)Math.Round((double)mm * 1_000_000L)).ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Maps both component id + separator + pin name and component id + separator + pin id to the
    /// same position, ignoring case. Components whose footprint is not found are skipped, and a
    /// later pin overwrites an earlier one with an equal key.
    /// </summary>
    private static Dictionary<string, Vector2> BuildPinCoordinateLookup(List<PCBComponent> components, IFootprintFactory factory)
    {
        var dict = new Dictionary<string, Vector2>(StringComparer.OrdinalIgnoreCase);

        foreach (var comp in components)
        {
            var def = factory.GetFootprint(comp.FootprintId);
            if (def is null) continue;

            foreach (var pin in def.Pins)
            {
                // A pin at local (1,0) on a component at (10,10) rotated 90° lands at (10,11),
                // provided RotateDegrees turns counter-clockwise.
                Vector2 worldPos = comp.Position + pin.LocalPos.RotateDegrees(comp.Rotation);
                string keyByName = comp.Id + EncodedStrings.GetString47() + pin.Name;
                string keyById = comp.Id + EncodedStrings.GetString47() + pin.Id;
                dict[keyByName] = worldPos;
                dict[keyById] = worldPos;
            }
        }

        return dict;
    }

    private static string BuildExcellonDrill(List<PCBComponent> components, IFootprintFactory factory)
    {
        var sb = new StringBuilder();
        var culture = System.Globalization.CultureInfo.InvariantCulture;

        sb.AppendLine("M48");
        sb.AppendLine("FMAT,2");
        sb.AppendLine("METRIC,0.0254");
        sb.AppendLine("%");

        // 1. Zjistit všechny unikální velikosti vrtacích otvorů
        var drillSizes = new Dictionary<float, List<Vector2>>();

        // Only pins with a positive HoleDiameter produce holes. Holes are grouped by exact float
        // value, so nearly equal diameters become separate tools.
        foreach (var comp in components)
        {
            var def = factory.GetFootprint(comp.FootprintId);
            if (def is null) continue;
            // Junctions are MST Steiner points — they are not physical components.
            if (def.IsJunction()) continue;

            foreach (var pin in def.Pins)
            {
                // The pattern is not > 0 also skips pins whose HoleDiameter is null.
                if (pin.HoleDiameter is not > 0) continue;
                float drill = (float)pin.HoleDiameter!.Value;

                if (!drillSizes.TryGetValue(drill, out var points))
                {
                    points = new List<Vector2>();
                    drillSizes[drill] = points;
                }
                
                var worldPos = comp.Position + pin.LocalPos.RotateDegrees(comp.Rotation);
                points.Add(worldPos);
            }
        }

        // 2. Vytisknout záhlaví deklarací unikálních průměrů vrtáků (T01, T02, ...)
        var sortedSizes = drillSizes.Keys.OrderBy(d => d).ToList();
        // Tools are numbered from T01 in ascending diameter order; holes of 0.8 and 1.0 give
        // T01C0.80 and T02C1.00.
        var toolIds = new Dictionary<float, string>();
        int toolNumber = 1;
        foreach (var size in sortedSizes)
        {
            string code = $"T{toolNumber:D2}";
            toolIds[size] = code;
            sb.AppendLine($"{code}C{size.ToString("0.00", culture)}");
            toolNumber++;
        }

        // These three fixed lines are written between the tool declarations and the per-tool
        // coordinate blocks.
        sb.AppendLine(EncodedStrings.GetString36());
        sb.AppendLine(EncodedStrings.GetString37());
        sb.AppendLine(EncodedStrings.GetString38());

        // 3. Vygenerovat souřadnice otvorů pro každý unikální průměr
        foreach (var size in sortedSizes)
        {
            // The tool code is written before its holes, so each coordinate below is drilled with
            // that tool.
            sb.AppendLine(toolIds[size]);

            foreach (var pt in drillSizes[size])
            {
                // Coordinates are scaled by 1000 and rounded; an X of 12.3456 becomes 12346.
                long absX = (long)Math.Round(pt.X * 1000d);
                long absY = (long)Math.Round(pt.Y * 1000d);
                sb.AppendLine($"X{absX.ToString(EncodedStrings.GetString39())}Y{absY.ToString(EncodedStrings.GetString39())}");
            }
        }

        // M30 ends the drill program after all tool blocks.
        sb.AppendLine("M30");
        return sb.ToString();
    }
}
