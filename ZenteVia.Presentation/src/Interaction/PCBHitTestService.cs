using ZenteVia.Domain.Models;
using ZenteVia.Domain.Settings;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Presentation.Helpers;
using SkiaSharp;

namespace ZenteVia.Presentation.Interaction;

/// <summary>
/// Service for hit testing PCB items (pins, components, traces).
/// Determines what element is at a given world coordinate for interaction purposes.
/// </summary>
public class PCBHitTestService : IPCBHitTestService
{
    public const float DefaultPinHitRadius = 1.5f;
    public const float DefaultHandleHitRadius = 1.2f;

    /// <summary>
    /// Performs hit test to find a pin at the given world coordinate.
    /// Pins are tested first as they have higher interaction priority.
    /// Junction pads have a larger effective hit area so smaller junctions can be selected easily.
    /// </summary>
    /// <param name="worldPoint">World coordinates to test</param>
    /// <param name="pins">Pins to test against</param>
    /// <param name="hitRadius">Base hit radius</param>
    /// <returns>Pin ID of hit pin, or null if none found</returns>
    public string? HitTestPin(Vector2 worldPoint, System.Collections.Generic.IEnumerable<Pin> pins, float hitRadius = DefaultPinHitRadius)
    {
        foreach (var pin in pins)
        {
            if (!pin.GlobalPos.HasValue)
                continue;

            float dist = Vector2.Distance(worldPoint, pin.GlobalPos.Value);

            // Effective pad size: use the larger of pad diameter/width/height
            double effectivePadSize = Math.Max(pin.PadDiameter, Math.Max(pin.PadWidth, pin.PadHeight));
            // Radius is the largest of the base radius, half the hole plus 0.5 and half the widest
            // pad dimension plus 0.3. Example: base 1.5 and a 4.0 pad give max(1.5, 2.3) = 2.3.
            float effectiveHitRadius = Math.Max(hitRadius, (float)Math.Max(
                (pin.HoleDiameter ?? 0) / 2.0 + 0.5,
                effectivePadSize / 2.0 + 0.3
            ));

            // The first pin within range wins, not the nearest, so with overlapping pads the
            // enumeration order decides.
            if (dist <= effectiveHitRadius)
                return pin.Id;
        }

        return null;
    }

    /// <summary>
    /// Performs hit test to find a component at the given world coordinate.
    /// Checks bounding box of each component.
    /// </summary>
    /// <param name="worldPoint">World coordinates to test</param>
    /// <param name="components">Components to test against</param>
    /// <param name="getFootprint">Footprint lookup for bounds calculation</param>
    /// <returns>Component ID of hit component, or null if none found</returns>
    public string? HitTestComponent(Vector2 worldPoint, System.Collections.Generic.IEnumerable<PCBComponent> components, Func<string, ComponentDefinition?> getFootprint)
    {
        // Walked in reverse so the item drawn last, which sits on top, is hit first.
        foreach (var comp in components.Reverse())
        {
            var footprint = getFootprint(comp.FootprintId);
            if (footprint == null) continue;

            // Junction footprints get 1.8 units of slack on every side so small junctions stay
            // easy to grab.
            float junctionExtra = footprint.IsJunction() ? 1.8f : 0f;
            // A stored size of zero or less falls back to the footprint's own size.
            float width = comp.Width > 0 ? comp.Width : (float)footprint.Size.Width;
            float height = comp.Height > 0 ? comp.Height : (float)footprint.Size.Height;

            SKRect footprintBounds = PinRenderingHelper.CalculateFootprintBounds(footprint, width, height);
            Vector2 relativePos = worldPoint - comp.Position;

            if (comp.Rotation != 0)
            {
                // Negative angle rotates the point into the component's unrotated frame so the
                // axis-aligned footprint bounds can be used.
                float angle = -comp.Rotation * (float)(Math.PI / 180.0);
                float cos = (float)System.Math.Cos(angle);
                float sin = (float)System.Math.Sin(angle);
                relativePos = new Vector2(
                    relativePos.X * cos - relativePos.Y * sin,
                    relativePos.X * sin + relativePos.Y * cos
                );
            }

            if (relativePos.X >= footprintBounds.Left - junctionExtra &&
                relativePos.X <= footprintBounds.Right + junctionExtra &&
                relativePos.Y >= footprintBounds.Top - junctionExtra &&
                relativePos.Y <= footprintBounds.Bottom + junctionExtra)
            {
                return comp.Id;
            }
        }

        return null;
    }

    /// <summary>
    /// Performs hit test to find a trace at the given world coordinate.
    /// Tests along the bezier curve path with a small tolerance.
    /// </summary>
    /// <param name="worldPoint">World coordinates to test</param>
    /// <param name="traces">Traces to test against</param>
    /// <param name="allPins">All pins (used to determine trace endpoints)</param>
    /// <param name="traceHitRadius">Hit radius for traces</param>
    /// <returns>Trace ID of hit trace, or null if none found</returns>
    public string? HitTestTraceId(Vector2 worldPoint, System.Collections.Generic.IEnumerable<Trace> traces, System.Collections.Generic.IEnumerable<Pin> allPins, float? traceHitRadius = null)
    {
        // ToDictionary throws if two pins share an Id, compared without case.
        var pinLookup = allPins
            .Where(p => p.GlobalPos != null)
            .ToDictionary(p => p.Id, StringComparer.OrdinalIgnoreCase);

        float hitRadius = traceHitRadius ?? EditorSettings.TraceHitRadius;
        foreach (var trace in traces.Reverse())
        {
            if (HitTestTrace(trace, worldPoint, pinLookup, hitRadius))
                return trace.Id;
        }

        return null;
    }

    /// <summary>
    /// Tests if a point is near a trace's bezier curve.
    /// </summary>
    private bool HitTestTrace(Trace trace, Vector2 worldPoint, IReadOnlyDictionary<string, Pin> pinLookup, float traceHitRadius)
    {
        if (!pinLookup.TryGetValue(trace.FromPinId, out var fromPin) ||
            !pinLookup.TryGetValue(trace.ToPinId, out var toPin))
            return false;

        if (!fromPin.GlobalPos.HasValue || !toPin.GlobalPos.HasValue)
            return false;

        Vector2 start = fromPin.GlobalPos.Value;
        Vector2 end = toPin.GlobalPos.Value;

        var (controlStart, controlEnd) = GetBezierControlPoints(start, end, trace);

        // A cubic bezier lies inside the box of its four control points, so this cheap test
        // rejects far points before sampling.
        float minX = Math.Min(Math.Min(start.X, end.X), Math.Min(controlStart.X, controlEnd.X));
        float maxX = Math.Max(Math.Max(start.X, end.X), Math.Max(controlStart.X, controlEnd.X));
        float minY = Math.Min(Math.Min(start.Y, end.Y), Math.Min(controlStart.Y, controlEnd.Y));
        float maxY = Math.Max(Math.Max(start.Y, end.Y), Math.Max(controlStart.Y, controlEnd.Y));

        // Tolerance is never below half the trace width plus 0.5, so wide traces stay clickable
        // past their edge.
        float hitExtent = Math.Max(traceHitRadius, trace.Width / 2f + 0.5f);
        minX -= hitExtent;
        maxX += hitExtent;
        minY -= hitExtent;
        maxY += hitExtent;

        if (worldPoint.X < minX || worldPoint.X > maxX || worldPoint.Y < minY || worldPoint.Y > maxY)
            return false;

        // Sample along bezier curve
        const int samples = 24;
        // 25 samples, t = 0, 1/24 … 1, including both ends; a point between samples only hits if
        // it is within hitExtent of one.
        for (int i = 0; i <= samples; i++)
        {
            float t = i / (float)samples;
            Vector2 point = GetPointOnBezier(t, start, end, trace);
            if (Vector2.Distance(worldPoint, point) <= hitExtent)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Performs hit test on trace path handles of selected traces.
    /// Returns the trace ID and which end was hit (1 = start, 2 = end).
    /// </summary>
    public (string TraceId, int EndIndex)? HitTestSelectedTraceHandle(
        Vector2 worldPoint,
        System.Collections.Generic.IEnumerable<Trace> traces,
        System.Collections.Generic.IEnumerable<Pin> allPins,
        IReadOnlyCollection<string> selectedIds,
        Func<string, PCBComponent?> getComponent,
        float handleHitRadius = DefaultHandleHitRadius)
    {
        var pinLookup = allPins
            .Where(p => p.GlobalPos != null)
            .ToDictionary(p => p.Id, StringComparer.OrdinalIgnoreCase);

        foreach (var trace in traces)
        {
            if (!pinLookup.TryGetValue(trace.FromPinId, out var fromPin) ||
                !pinLookup.TryGetValue(trace.ToPinId, out var toPin) ||
                fromPin.GlobalPos == null || toPin.GlobalPos == null)
                continue;

            var isTraceSelected = selectedIds.Contains(trace.Id);
            // Selecting the trace shows both handles; otherwise a handle shows only on an end
            // whose pin belongs to a selected junction.
            var isFromJunctionSelected = isTraceSelected || IsSelectedJunctionPin(fromPin, selectedIds, getComponent);
            var isToJunctionSelected = isTraceSelected || IsSelectedJunctionPin(toPin, selectedIds, getComponent);

            if (!isFromJunctionSelected && !isToJunctionSelected)
                continue;

            var (controlStart, controlEnd) = GetBezierControlPoints(fromPin.GlobalPos.Value, toPin.GlobalPos.Value, trace);

            // The start handle is tested first, so where both handles overlap, EndIndex 1 wins.
            if (isFromJunctionSelected && Vector2.Distance(worldPoint, controlStart) <= handleHitRadius)
                return (trace.Id, 1);

            if (isToJunctionSelected && Vector2.Distance(worldPoint, controlEnd) <= handleHitRadius)
                return (trace.Id, 2);
        }

        return null;
    }

    private static bool IsSelectedJunctionPin(Pin pin, IReadOnlyCollection<string> selectedIds, Func<string, PCBComponent?> getComponent)
    {
        if (!selectedIds.Contains(pin.ComponentId))
            return false;

        // The null lookup result goes straight to IsJunction, so that extension decides what
        // happens on a missing component.
        return getComponent(pin.ComponentId).IsJunction();
    }

    /// <summary>
    /// Performs hit test to find pin, trace, or component at a given point.
    /// </summary>
    public string? HitTest(
        Vector2 worldPoint,
        System.Collections.Generic.IEnumerable<Pin> pins,
        System.Collections.Generic.IEnumerable<Trace> traces,
        System.Collections.Generic.IEnumerable<PCBComponent> components,
        Func<string, ComponentDefinition?> getFootprint)
    {
        // Priority order: pin, then trace, then component.
        string? hitId = HitTestPin(worldPoint, pins, DefaultPinHitRadius);
        if (hitId == null)
            hitId = HitTestTraceId(worldPoint, traces, pins) ?? HitTestComponent(worldPoint, components, getFootprint);
        return hitId;
    }

    /// <summary>
    /// Selectable for drill and selection: components only.
    /// </summary>
    public string? HitTestSelectableItem(
        Vector2 worldPoint,
        System.Collections.Generic.IEnumerable<Trace> traces,
        System.Collections.Generic.IEnumerable<PCBComponent> components,
        Func<string, ComponentDefinition?> getFootprint)
    {
        return HitTestComponent(worldPoint, components, getFootprint);
    }

    /// <summary>
    /// Generates control points for a bezier curve between two points.
    /// </summary>
    public (Vector2 controlStart, Vector2 controlEnd) GetBezierControlPoints(Vector2 start, Vector2 end, Trace? trace = null)
    {
        Vector2 delta = end - start;
        // A tie between X and Y spans counts as horizontal.
        bool isHorizontal = Math.Abs(delta.X) >= Math.Abs(delta.Y);
        int signX = Math.Sign(delta.X);
        // A zero sign becomes 1 so the 3.0 minimum still pushes the control point outward when the
        // endpoints line up.
        if (signX == 0) signX = 1;
        int signY = Math.Sign(delta.Y);
        if (signY == 0) signY = 1;

        // A stored offset replaces the automatic point. Otherwise it sits 45% of the main-axis
        // span from the endpoint, at least 3.0: span 20 gives 9, span 4 gives 3.
        Vector2 controlStart = (trace?.C1Offset != null)
            ? start + trace.C1Offset.Value
            : (isHorizontal
                ? start + new Vector2(signX * Math.Max(Math.Abs(delta.X * 0.45f), 3.0f), 0)
                : start + new Vector2(0, signY * Math.Max(Math.Abs(delta.Y * 0.45f), 3.0f)));

        // Mirrors the start control point, pulled back from the end toward the start.
        Vector2 controlEnd = (trace?.C2Offset != null)
            ? end + trace.C2Offset.Value
            : (isHorizontal
                ? end - new Vector2(signX * Math.Max(Math.Abs(delta.X * 0.45f), 3.0f), 0)
                : end - new Vector2(0, signY * Math.Max(Math.Abs(delta.Y * 0.45f), 3.0f)));

        return (controlStart, controlEnd);
    }

    /// <summary>
    /// Calculates a point on a cubic bezier curve at a given parameter t (0 to 1).
    /// </summary>
    public Vector2 GetPointOnBezier(float t, Vector2 start, Vector2 end, Trace? trace = null)
    {
        // Control points are rebuilt each call, so each sample in HitTestTrace recomputes them.
        var (controlStart, controlEnd) = GetBezierControlPoints(start, end, trace);

        float u = 1 - t;
        float tt = t * t;
        float uu = u * u;
        float uuu = uu * u;
        float ttt = tt * t;

        Vector2 result = start * uuu;
        result += controlStart * (3 * uu * t);
        result += controlEnd * (3 * u * tt);
        result += end * ttt;

        return result;
    }

    /// <summary>
    /// Calculates the distance from a point to a line segment.
    /// </summary>
    public float DistanceToLineSegment(Vector2 point, Vector2 lineStart, Vector2 lineEnd)
    {
        float lineLength = Vector2.Distance(lineStart, lineEnd);
        // A zero-length segment is a point, and this avoids dividing by zero.
        if (lineLength == 0)
            return Vector2.Distance(point, lineStart);

        // t is clamped to [0, 1] so the projection stays on the segment; outside it, the nearest
        // endpoint is used.
        float t = Math.Max(0, Math.Min(1, Vector2.Dot(point - lineStart, lineEnd - lineStart) / (lineLength * lineLength)));
        Vector2 projection = lineStart + t * (lineEnd - lineStart);

        return Vector2.Distance(point, projection);
    }
}
