using ZenteVia.Application.Services.Interfaces;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;

namespace ZenteVia.Application.Services;

/// <summary>
/// Samples trace curves with the same control points the canvas draws and hit-tests
/// (PCBCanvasRenderer / PCBHitTestService), so checks and exports follow the drawn wire.
/// </summary>
public sealed class BezierCurveService : IBezierCurveService
{
    public void SampleCurve(Vector2 start, Vector2 end, Trace trace, Span<Vector2> points)
    {
        int n = points.Length;
        if (n == 0)
        {
            return;
        }

        if (n == 1)
        {
            points[0] = start;
            return;
        }

        bool straight = IsStraight(trace);
        var (c1, c2) = GetControlPoints(start, end, trace);

        for (int i = 0; i < n; i++)
        {
            float t = i / (float)(n - 1);
            float u = 1f - t;
            points[i] = straight
                ? start + (end - start) * t
                : u * u * u * start + 3f * u * u * t * c1 + 3f * u * t * t * c2 + t * t * t * end;
        }
    }

    /// <summary>
    /// C1 = start + C1Offset, else 45 % of the dominant-axis span (at least 3 mm) along that axis
    /// toward the end; C2 likewise from the end, mirrored.
    /// </summary>
    public (Vector2 C1, Vector2 C2) GetControlPoints(Vector2 start, Vector2 end, Trace trace)
    {
        var delta = end - start;
        if (IsStraight(trace))
        {
            return (start + delta / 3f, end - delta / 3f);
        }

        bool isHorizontal = Math.Abs(delta.X) >= Math.Abs(delta.Y);
        int dir = Math.Sign(isHorizontal ? delta.X : delta.Y);
        if (dir == 0) dir = 1;
        float reach = dir * Math.Max(Math.Abs((isHorizontal ? delta.X : delta.Y) * 0.45f), 3f);
        var handle = isHorizontal ? new Vector2(reach, 0) : new Vector2(0, reach);

        var c1 = trace.C1Offset is { } o1 ? start + o1 : start + handle;
        var c2 = trace.C2Offset is { } o2 ? end + o2 : end - handle;
        return (c1, c2);
    }

    /// <summary>Both offsets exactly zero draw a straight segment.</summary>
    private static bool IsStraight(Trace trace) => trace.C1Offset == Vector2.Zero && trace.C2Offset == Vector2.Zero;
}
