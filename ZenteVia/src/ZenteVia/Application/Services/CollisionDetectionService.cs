/*
 * Answers geometric questions about a PCB layout: whether component boxes, trace segments and
 * points overlap, touch, or come too close. A component's box comes from PCBComponent.GetBounds
 * using a size the caller supplies, and trace geometry is passed in as separate start and end
 * points. Trace-versus-box checks reuse the segment crossing test by trying each edge of the box.
 * The class holds no fields, so its calls can be made in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenteVia.Application.Services.Interfaces;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;

namespace ZenteVia.Application.Services
{
    /// <summary>
    /// Service implementation for PCB collision detection and geometric calculations
    /// </summary>
    public sealed class CollisionDetectionService : ICollisionDetectionService
    {
        public bool CheckComponentCollision(PCBComponent comp1, Vector2 size1,
                                           PCBComponent comp2, Vector2 size2)
        {
            return comp1.IntersectsWith(comp2, size1, size2);
        }

        public bool IsPointInComponent(Vector2 point, PCBComponent component, Vector2 componentSize)
        {
            // Bounds are inclusive, so a point lying exactly on an edge counts as inside.
            var (min, max) = component.GetBounds(componentSize.X, componentSize.Y);

            return point.X >= min.X && point.X <= max.X &&
                   point.Y >= min.Y && point.Y <= max.Y;
        }

        public bool CheckTraceComponentCollision(Trace trace, Vector2 traceStart, Vector2 traceEnd,
                                                PCBComponent component, Vector2 componentSize)
        {
            var (min, max) = component.GetBounds(componentSize.X, componentSize.Y);

            // Check if trace starts or ends inside component
            if (IsPointInComponent(traceStart, component, componentSize) ||
                IsPointInComponent(traceEnd, component, componentSize))
            {
                // This endpoint test is needed because a segment lying wholly inside the box
                // crosses none of its edges, so the edge test alone would return false.
                return true;
            }

            // Check if trace line intersects component rectangle
            return LineIntersectsRectangle(traceStart, traceEnd, min, max);
        }

        public bool CheckTraceCollision(Trace trace1, Vector2 start1, Vector2 end1,
                                       Trace trace2, Vector2 start2, Vector2 end2)
        {
            // Don't check collision between connected traces
            if (trace1.ConnectsToPin(trace2.FromPinId) || trace1.ConnectsToPin(trace2.ToPinId))
            {
                return false;
            }

            // Check line segment intersection
            return LineSegmentsIntersect(start1, end1, start2, end2);
        }

        public Vector2 GetClosestPointOnTrace(Vector2 point, Vector2 traceStart, Vector2 traceEnd)
        {
            var traceVector = traceEnd - traceStart;
            float traceLength = traceVector.Length;

            // A zero-length trace would make the division below produce NaN, so the start point is
            // returned instead.
            if (traceLength == 0)
                return traceStart;

            // Project point onto line segment
            var traceDirection = traceVector / traceLength;
            var pointToStart = point - traceStart;
            // Worked example: for start (0,0), end (10,0) and point (4,3), the direction is (1,0)
            // and the projection is 4, giving (4,0). For point (-2,5) the projection is -2, which
            // is clamped to 0, giving the start point.
            float projectionLength = Vector2.Dot(ref pointToStart, ref traceDirection);

            // Clamp to segment bounds
            projectionLength = Math.Max(0, Math.Min(traceLength, projectionLength));

            return traceStart + traceDirection * projectionLength;
        }

        public float GetDistanceToTrace(Vector2 point, Vector2 traceStart, Vector2 traceEnd)
        {
            var closestPoint = GetClosestPointOnTrace(point, traceStart, traceEnd);
            // In the first example above, the distance from (4,3) to (4,0) is 3.
            return Vector2.Distance(ref point, ref closestPoint);
        }

        public bool IsPointNearTrace(Vector2 point, Vector2 traceStart, Vector2 traceEnd, float tolerance)
        {
            // A distance exactly equal to the tolerance still counts as near.
            return GetDistanceToTrace(point, traceStart, traceEnd) <= tolerance;
        }

        public IEnumerable<PCBComponent> GetComponentsInArea(IEnumerable<PCBComponent> components,
                                                           Vector2 areaMin, Vector2 areaMax,
                                                           Func<string, Vector2> getSizeFunc)
        {
            foreach (var component in components)
            {
                // Results are produced lazily, so getSizeFunc runs once per component, only as the
                // caller enumerates.
                var size = getSizeFunc(component.FootprintId);
                var (compMin, compMax) = component.GetBounds(size.X, size.Y);

                // Check if component bounds intersect with area
                if (compMin.X < areaMax.X && compMax.X > areaMin.X &&
                    compMin.Y < areaMax.Y && compMax.Y > areaMin.Y)
                {
                    // The overlap test is strict, so a component whose box only touches the area's
                    // edge is not returned, unlike the inclusive point test.
                    yield return component;
                }
            }
        }

        public bool CheckClearanceViolation(Vector2 traceStart, Vector2 traceEnd, float traceWidth,
                                          PCBComponent component, Vector2 componentSize, float requiredClearance)
        {
            // Worked example: a width of 0.4 with a clearance of 0.2 gives 0.4, and the box is
            // grown by 0.4 on every side. Its corners stay square, so points diagonally past a
            // corner can be flagged even when they are farther than 0.4 from it.
            float traceRadius = traceWidth / 2 + requiredClearance;

            var (compMin, compMax) = component.GetBounds(componentSize.X, componentSize.Y);

            // Expand component bounds by clearance
            var expandedMin = new Vector2(compMin.X - traceRadius, compMin.Y - traceRadius);
            var expandedMax = new Vector2(compMax.X + traceRadius, compMax.Y + traceRadius);

            // Check if trace passes too close to component
            if (traceStart.X >= expandedMin.X && traceStart.X <= expandedMax.X &&
                traceStart.Y >= expandedMin.Y && traceStart.Y <= expandedMax.Y)
            {
                return true;
            }

            if (traceEnd.X >= expandedMin.X && traceEnd.X <= expandedMax.X &&
                traceEnd.Y >= expandedMin.Y && traceEnd.Y <= expandedMax.Y)
            {
                // Either endpoint inside the grown box is a violation. A segment lying wholly
                // inside it would cross no edge below.
                return true;
            }

            // Check if line intersects expanded component bounds
            return LineIntersectsRectangle(traceStart, traceEnd, expandedMin, expandedMax);
        }

        public IEnumerable<Vector2> FindRoutingPath(Vector2 start, Vector2 end,
                                                  IEnumerable<PCBComponent> obstacles,
                                                  Func<string, Vector2> getSizeFunc)
        {
            // Simple direct path
            yield return start;
            // Yields exactly two points, start then end. This describes a single straight segment.
            yield return end;
        }

        // === Private helper methods ===

        private static bool LineIntersectsRectangle(Vector2 lineStart, Vector2 lineEnd,
                                                  Vector2 rectMin, Vector2 rectMax)
        {
            // Check intersection with each rectangle edge
            var topLeft = rectMin;
            var topRight = new Vector2(rectMax.X, rectMin.Y);
            var bottomLeft = new Vector2(rectMin.X, rectMax.Y);
            var bottomRight = rectMax;

            // The four edges are tested in turn, closing the loop, and the check stops at the
            // first one that is crossed.
            return LineSegmentsIntersect(lineStart, lineEnd, topLeft, topRight) ||
                   LineSegmentsIntersect(lineStart, lineEnd, topRight, bottomRight) ||
                   LineSegmentsIntersect(lineStart, lineEnd, bottomRight, bottomLeft) ||
                   LineSegmentsIntersect(lineStart, lineEnd, bottomLeft, topLeft);
        }

        private static bool LineSegmentsIntersect(Vector2 p1, Vector2 q1, Vector2 p2, Vector2 q2)
        {
            // o1 and o2 tell which side of line p1-q1 the points p2 and q2 lie on. o3 and o4 do
            // the same for p1 and q1 against line p2-q2. Opposite sides in both pairs means the
            // segments cross.
            int o1 = Orientation(p1, q1, p2);
            int o2 = Orientation(p1, q1, q2);
            int o3 = Orientation(p2, q2, p1);
            int o4 = Orientation(p2, q2, q1);

            // General case
            if (o1 != o2 && o3 != o4)
                return true;

            // Special cases (collinear points)
            if (o1 == 0 && OnSegment(p1, p2, q1)) return true;
            if (o2 == 0 && OnSegment(p1, q2, q1)) return true;
            if (o3 == 0 && OnSegment(p2, p1, q2)) return true;
            if (o4 == 0 && OnSegment(p2, q1, q2)) return true;

            // Reached when the segments are parallel, or collinear but not overlapping.
            return false;
        }

        private static int Orientation(Vector2 p, Vector2 q, Vector2 r)
        {
            // This is the sign of a cross product. Worked example: p (0,0), q (1,0), r (1,1) gives
            // 0*0 - 1*1 = -1, so the result is 2.
            float val = (q.Y - p.Y) * (r.X - q.X) - (q.X - p.X) * (r.Y - q.Y);

            // The tolerance is absolute, so whether nearly collinear points count as collinear
            // depends on the scale of the coordinates.
            if (Math.Abs(val) < 1e-6f) return 0;  // Collinear
            return (val > 0) ? 1 : 2; // Clockwise or counterclockwise
        }

        private static bool OnSegment(Vector2 p, Vector2 q, Vector2 r)
        {
            // This only checks that q lies inside the bounding box of p and r. That is enough
            // because callers use it only after an orientation of 0 shows the three points are
            // collinear.
            return q.X <= Math.Max(p.X, r.X) && q.X >= Math.Min(p.X, r.X) &&
                   q.Y <= Math.Max(p.Y, r.Y) && q.Y >= Math.Min(p.Y, r.Y);
        }
    }
}
