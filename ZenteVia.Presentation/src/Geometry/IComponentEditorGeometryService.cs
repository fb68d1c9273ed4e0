/*
 * Declares the editor's world-space geometry: hit testing of shapes and curve handles, Bezier
 * control points and distances, rotation, grid snapping, bounds and box selection. Defaults: hit
 * slop 0.6, handle radius 1.5, 16 Bezier steps, grid 2.54 world units.
 */
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Presentation.Models;
using SkiaSharp;
using System.Collections.Generic;

namespace ZenteVia.Presentation.Geometry;

public enum CurveHandle { None, Start, End, StartPoint, EndPoint }

public interface IComponentEditorGeometryService
{
    /// <summary>
    /// A null result means no shape was hit at this world point.
    /// </summary>
    ComponentEditorShape? HitTest(IReadOnlyList<ComponentEditorShape> shapes, Vector2 world, float hitSlop = 0.6f);
    (ComponentEditorShape Shape, CurveHandle Handle)? HitTestCurveHandle(IReadOnlyList<ComponentEditorShape> shapes, Vector2 world, float hitRadius = 1.5f);
    (Vector2 C1, Vector2 C2) GetBezierControlPoints(Vector2 start, Vector2 end, ComponentEditorShape curve);
    float DistanceToSegment(Vector2 point, float x1, float y1, float x2, float y2);
    /// <summary>
    /// p0 to p3 are the four points of a cubic curve, and steps sets how finely it is sampled.
    /// </summary>
    float DistanceToBezier(Vector2 point, Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, int steps = 16);
    Vector2 RotatePoint(Vector2 point, Vector2 center, float angleDegrees);
    Vector2 GetShapeCenter(ComponentEditorShape shape);
    Vector2 Snap(Vector2 point, float gridSize = 2.54f);
    SKRect GetShapeBounds(ComponentEditorShape shape);
    /// <summary>
    /// requireFullContainment picks a stricter test that needs the whole shape inside the box; it
    /// defaults to false.
    /// </summary>
    bool IsShapeSelectedByBox(ComponentEditorShape shape, SKRect box, bool requireFullContainment = false);
    List<ComponentEditorShape> FindShapesInBox(IEnumerable<ComponentEditorShape> shapes, SKRect box);
}
