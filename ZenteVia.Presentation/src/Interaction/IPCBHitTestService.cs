using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;

namespace ZenteVia.Presentation.Interaction;

/// <summary>
/// Finds the pin, trace, trace handle or part at a world point of the board.
/// </summary>
public interface IPCBHitTestService
{
    /// <summary>
    /// The default radii are the implementation's constants. A pin's pad or hole can enlarge the
    /// pin radius.
    /// </summary>
    string? HitTestPin(Vector2 worldPoint, IEnumerable<Pin> pins, float hitRadius = PCBHitTestService.DefaultPinHitRadius);

    /// <summary>
    /// Returns the Id of the hit item, or null when nothing is within range.
    /// </summary>
    string? HitTestComponent(Vector2 worldPoint, IEnumerable<PCBComponent> components, Func<string, ComponentDefinition?> getFootprint);

    string? HitTestTraceId(Vector2 worldPoint, IEnumerable<Trace> traces, IEnumerable<Pin> allPins, float? traceHitRadius = null);

    (string TraceId, int EndIndex)? HitTestSelectedTraceHandle(
        Vector2 worldPoint,
        IEnumerable<Trace> traces,
        IEnumerable<Pin> allPins,
        IReadOnlyCollection<string> selectedIds,
        Func<string, PCBComponent?> getComponent,
        float handleHitRadius = PCBHitTestService.DefaultHandleHitRadius);

    /// <summary>
    /// Tests a pin first, then a trace, then a component, and returns the first Id found.
    /// </summary>
    string? HitTest(
        Vector2 worldPoint,
        IEnumerable<Pin> pins,
        IEnumerable<Trace> traces,
        IEnumerable<PCBComponent> components,
        Func<string, ComponentDefinition?> getFootprint);

    (Vector2 controlStart, Vector2 controlEnd) GetBezierControlPoints(Vector2 start, Vector2 end, Trace? trace = null);

    Vector2 GetPointOnBezier(float t, Vector2 start, Vector2 end, Trace? trace = null);

    float DistanceToLineSegment(Vector2 point, Vector2 lineStart, Vector2 lineEnd);
}
