using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;

namespace ZenteVia.Application.Services.Interfaces;

public interface IBezierCurveService
{
    /// <summary>
    /// Fills <paramref name="points"/> with points.Length evenly spaced samples (t = i / (n - 1))
    /// of the trace's cubic curve from <paramref name="start"/> to <paramref name="end"/>.
    /// </summary>
    void SampleCurve(Vector2 start, Vector2 end, Trace trace, Span<Vector2> points);

    /// <summary>The control points of that curve (a straight trace: a third of the way from each end).</summary>
    (Vector2 C1, Vector2 C2) GetControlPoints(Vector2 start, Vector2 end, Trace trace);
}
