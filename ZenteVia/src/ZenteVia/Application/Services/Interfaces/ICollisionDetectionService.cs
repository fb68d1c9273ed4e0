/*
 * Contract for geometric tests between components, traces and points, plus a routing-path search
 * around component obstacles. Component sizes are passed separately from the components, either as
 * Vector2 arguments or through a string-keyed size lookup.
 */
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;

namespace ZenteVia.Application.Services.Interfaces;

public interface ICollisionDetectionService
{
    bool CheckComponentCollision(PCBComponent comp1, Vector2 size1, PCBComponent comp2, Vector2 size2);
    bool IsPointInComponent(Vector2 point, PCBComponent component, Vector2 componentSize);

    bool CheckTraceComponentCollision(Trace trace, Vector2 traceStart, Vector2 traceEnd, PCBComponent component, Vector2 componentSize);
    /// <summary>
    /// Each trace's endpoints are passed beside it rather than read from the trace.
    /// </summary>
    bool CheckTraceCollision(Trace trace1, Vector2 start1, Vector2 end1, Trace trace2, Vector2 start2, Vector2 end2);
    Vector2 GetClosestPointOnTrace(Vector2 point, Vector2 traceStart, Vector2 traceEnd);
    float GetDistanceToTrace(Vector2 point, Vector2 traceStart, Vector2 traceEnd);
    bool IsPointNearTrace(Vector2 point, Vector2 traceStart, Vector2 traceEnd, float tolerance);

    /// <summary>
    /// The area is given by its minimum and maximum corners, and getSizeFunc supplies each
    /// component's size from a string.
    /// </summary>
    IEnumerable<PCBComponent> GetComponentsInArea(IEnumerable<PCBComponent> components, Vector2 areaMin, Vector2 areaMax, Func<string, Vector2> getSizeFunc);
    bool CheckClearanceViolation(Vector2 traceStart, Vector2 traceEnd, float traceWidth, PCBComponent component, Vector2 componentSize, float requiredClearance);
    IEnumerable<Vector2> FindRoutingPath(Vector2 start, Vector2 end, IEnumerable<PCBComponent> obstacles, Func<string, Vector2> getSizeFunc);
}
