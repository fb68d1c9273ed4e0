/*
 * Maps each curve handle value to a display label taken from ChangeMarkers. Both control handles
 * share the control-point label.
 */
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Presentation.Models;

namespace ZenteVia.Presentation.Geometry;

public static class CurveHandleExtensions
{
    private static readonly Dictionary<CurveHandle, string> Descriptions = new()
    {
        [CurveHandle.StartPoint] = ZenteVia.Domain.ChangeMarkers.StartPoint,
        [CurveHandle.EndPoint] = ZenteVia.Domain.ChangeMarkers.EndPoint,
        [CurveHandle.Start] = ZenteVia.Domain.ChangeMarkers.ControlPoint,
        [CurveHandle.End] = ZenteVia.Domain.ChangeMarkers.ControlPoint,
        [CurveHandle.None] = ZenteVia.Domain.ChangeMarkers.NoneSelected,
    };

    public static string GetDescription(this CurveHandle handle)
    {
        // A value missing from the table, such as an out-of-range cast, falls back to the
        // control-point label instead of throwing.
        return !Descriptions.TryGetValue(handle, out var desc) ? ZenteVia.Domain.ChangeMarkers.ControlPoint : desc;
    }
}
