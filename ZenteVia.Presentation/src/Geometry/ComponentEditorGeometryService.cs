/*
 * Answers the component editor's geometric questions in world coordinates: which shape or curve
 * handle lies under a point, distances to segments and cubic Béziers, rotation, grid snapping,
 * bounds and box selection. For rotated shapes, the query point is rotated backwards around
 * GetShapeCenter, so every test can work on unrotated geometry. GetBezierControlPoints is shared
 * by the shape hit test, the handle hit test and the bounds, so all three see the same curve. No
 * state is kept between calls.
 */
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Presentation.Models;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenteVia.Presentation.Geometry
{
    public class ComponentEditorGeometryService : IComponentEditorGeometryService
    {
        /// <summary>
        /// Walks the list from the end, so among overlapping matches the later entry wins. Every
        /// kind's tolerance is widened by hitSlop.
        /// </summary>
        public ComponentEditorShape? HitTest(IReadOnlyList<ComponentEditorShape> shapes, Vector2 world, float hitSlop = 0.6f)
        {
            // A null or empty list yields null instead of throwing.
            if (shapes == null || shapes.Count == 0)
                return null;

            for (int i = shapes.Count - 1; i >= 0; i--)
            {
                ComponentEditorShape s = shapes[i];
                Vector2 center = GetShapeCenter(s);
                Vector2 localWorld = world;
                
                if (s.Rotation != 0f)
                {
                    // Undoes the shape's rotation about its centre, so the checks below can use
                    // axis-aligned geometry.
                    localWorld = RotatePoint(world, center, -s.Rotation);
                }

                if (s.Kind == ComponentEditorShapeKind.Line)
                {
                    // The tolerance is slop plus half the stroke. With the default slop 0.6 and a
                    // 0.2 stroke, a click within 0.7 of the segment hits.
                    if (DistanceToSegment(localWorld, s.X, s.Y, s.LineEndX, s.LineEndY) <= hitSlop + s.StrokeWidth / 2f)
                        return s;
                }
                else if (s.Kind == ComponentEditorShapeKind.Curve)
                {
                    Vector2 p0 = new Vector2(s.X, s.Y);
                    Vector2 p3 = new Vector2(s.LineEndX, s.LineEndY);
                    // Uses the same control points as GetShapeBounds, so the clickable curve
                    // matches the curve used for bounds.
                    var (p1, p2) = GetBezierControlPoints(p0, p3, s);

                    if (DistanceToBezier(localWorld, p0, p1, p2, p3) <= hitSlop + s.StrokeWidth / 2f)
                        return s;
                }
                else if (s.Kind == ComponentEditorShapeKind.NamePlaceholder)
                {
                    // Simple AABB check for placeholder: width estimated from the text length. Centered at X, Y.
                    float estWidth = Math.Max((!string.IsNullOrWhiteSpace(s.Label) ? s.Label : ZenteVia.Domain.ChangeMarkers.NameToken).Length * 0.6f, 2f);
                    // Width is estimated at 0.6 per character with a floor of 2. A 5-character
                    // label gives 3, so halfW = 1.5 + 0.6 = 2.1. Vertically, the whole 0.6
                    // estimate is used as the half-extent, giving halfH = 1.2 with the default
                    // slop.
                    float estHeight = 0.6f;
                    float halfW = estWidth / 2f + hitSlop;
                    float halfH = estHeight + hitSlop;
                    if (Math.Abs(localWorld.X - s.X) <= halfW && Math.Abs(localWorld.Y - s.Y) <= halfH)
                        return s;
                }
                else if (s.Kind == ComponentEditorShapeKind.BodyCircle ||
                         s.Kind == ComponentEditorShapeKind.ThroughHolePin)
                {
                    // Circular hit test using the shape's diameter (Width).
                    float radius = (s.Width > 0 ? s.Width : 1.6f) / 2f + hitSlop;
                    // A width of zero or less falls back to a 1.6 diameter, giving radius 0.8 +
                    // 0.6 = 1.4 with default slop. Squared distances are compared, so no square
                    // root is needed.
                    float dx = localWorld.X - s.X;
                    float dy = localWorld.Y - s.Y;
                    if (dx * dx + dy * dy <= radius * radius)
                        return s;
                }
                else
                {
                    // Rectangle hit test
                    // Using slightly larger width/height for thin items to make them easier to click
                    bool isSmdPad = s.Kind == ComponentEditorShapeKind.SmdPad;
                    // SMD pads are tested at their exact size. Other kinds get a 0.4 minimum per
                    // side, so a 0.1-wide item still has halfW = 0.2 + 0.6 = 0.8.
                    float halfW = (isSmdPad ? s.Width : Math.Max(s.Width, 0.4f)) / 2f + hitSlop;
                    float halfH = (isSmdPad ? s.Height : Math.Max(s.Height, 0.4f)) / 2f + hitSlop;
                    
                    if (Math.Abs(localWorld.X - s.X) <= halfW && Math.Abs(localWorld.Y - s.Y) <= halfH)
                    {
                        return s;
                    }
                }
            }

            // Null means no shape matched at this point.
            return null;
        }

        /// <summary>
        /// Considers only lines and curves. It checks both endpoints, and for curves also both
        /// control points. It returns whichever handle within hitRadius is nearest across all
        /// shapes, rather than the first one found.
        /// </summary>
        public (ComponentEditorShape Shape, CurveHandle Handle)? HitTestCurveHandle(IReadOnlyList<ComponentEditorShape> shapes, Vector2 world, float hitRadius = 1.5f)
        {
            if (shapes == null || shapes.Count == 0)
                return null;

            (ComponentEditorShape Shape, CurveHandle Handle)? best = null;
            float bestDist = float.MaxValue;

            for (int i = shapes.Count - 1; i >= 0; i--)
            {
                ComponentEditorShape s = shapes[i];
                if (s.Kind != ComponentEditorShapeKind.Curve && s.Kind != ComponentEditorShapeKind.Line)
                    continue;

                Vector2 center = GetShapeCenter(s);
                // Applies the same inverse rotation as HitTest, so handle positions are compared
                // in the shape's unrotated frame.
                Vector2 localWorld = s.Rotation != 0f ? RotatePoint(world, center, -s.Rotation) : world;
                
                if (s.Kind == ComponentEditorShapeKind.Curve)
                {
                    Vector2 p0 = new Vector2(s.X, s.Y);
                    Vector2 p3 = new Vector2(s.LineEndX, s.LineEndY);
                    var (p1, p2) = GetBezierControlPoints(p0, p3, s);

                    // The test order decides ties. TestHandle only replaces on a strictly smaller
                    // distance, so endpoints beat control points at equal distance, and later list
                    // entries beat earlier ones.
                    TestHandle(s, CurveHandle.StartPoint, p0, localWorld, hitRadius, ref best, ref bestDist);
                    TestHandle(s, CurveHandle.EndPoint, p3, localWorld, hitRadius, ref best, ref bestDist);
                    TestHandle(s, CurveHandle.Start, p1, localWorld, hitRadius, ref best, ref bestDist);
                    TestHandle(s, CurveHandle.End, p2, localWorld, hitRadius, ref best, ref bestDist);
                }
                else if (s.Kind == ComponentEditorShapeKind.Line)
                {
                    Vector2 p0 = new Vector2(s.X, s.Y);
                    Vector2 p1 = new Vector2(s.LineEndX, s.LineEndY);
                    TestHandle(s, CurveHandle.StartPoint, p0, localWorld, hitRadius, ref best, ref bestDist);
                    TestHandle(s, CurveHandle.EndPoint, p1, localWorld, hitRadius, ref best, ref bestDist);
                }
            }

            return best;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void TestHandle(ComponentEditorShape shape, CurveHandle handle, Vector2 handlePos, Vector2 world, float hitRadius, ref (ComponentEditorShape Shape, CurveHandle Handle)? best, ref float bestDist)
        {
            float dx = world.X - handlePos.X;
            float dy = world.Y - handlePos.Y;
            float distSq = dx * dx + dy * dy;
            // The squared-distance check filters out handles before any square root is taken.
            if (distSq <= hitRadius * hitRadius)
            {
                float dist = MathF.Sqrt(distSq);
                // The comparison is strict, so the first handle found at a given distance is kept.
                if (dist < bestDist)
                {
                    bestDist = dist;
                    best = (shape, handle);
                }
            }
        }

        /// <summary>
        /// By default, each control point sits on the dominant axis and leans toward the other
        /// endpoint by 45% of that axis's extent. For example, start (0,0) and end (10,3) give C1
        /// (4.5,0) and C2 (5.5,3). A stored C1Offset or C2Offset replaces the default for that end
        /// only, measured from its own endpoint.
        /// </summary>
        public (Vector2 C1, Vector2 C2) GetBezierControlPoints(Vector2 start, Vector2 end, ComponentEditorShape curve)
        {
            var delta = end - start;
            // When |dx| equals |dy|, the curve is treated as horizontal.
            bool isPrimarilyHorizontal = Math.Abs(delta.X) >= Math.Abs(delta.Y);
            float dominantDimension = isPrimarilyHorizontal ? Math.Abs(delta.X) : Math.Abs(delta.Y);
            
            float offsetMagnitude = Math.Max(dominantDimension * 0.45f, Math.Min(1.2f, dominantDimension * 0.45f));
            int sign = Math.Sign(isPrimarilyHorizontal ? delta.X : delta.Y);
            // Math.Sign gives 0 when the dominant delta is zero, so it is forced to 1 to keep the
            // offset direction defined.
            if (sign == 0) sign = 1;
            
            var defaultOffset = isPrimarilyHorizontal
                ? new Vector2(sign * offsetMagnitude, 0f)
                : new Vector2(0f, sign * offsetMagnitude);
            
            return (
                start + (curve.C1Offset ?? defaultOffset),
                end + (curve.C2Offset ?? -defaultOffset)
            );
        }

        /// <summary>
        /// Projects the point onto the segment and clamps t to [0,1], so the nearest point never
        /// falls past an endpoint.
        /// </summary>
        public float DistanceToSegment(Vector2 point, float x1, float y1, float x2, float y2)
        {
            float dx = x2 - x1;
            float dy = y2 - y1;
            float lenSq = dx * dx + dy * dy;
            
            // A segment shorter than 0.01 (squared length under 0.0001) is treated as a single
            // point, to avoid dividing by nearly zero.
            if (lenSq < 0.0001f)
                return MathF.Sqrt((point.X - x1) * (point.X - x1) + (point.Y - y1) * (point.Y - y1));

            // Example: for segment (0,0)-(10,0) and point (12,3), t = 1.2 clamps to 1. The
            // projection is (10,0), and the distance is √13 ≈ 3.61.
            float t = Math.Clamp(((point.X - x1) * dx + (point.Y - y1) * dy) / lenSq, 0f, 1f);
            float projX = x1 + t * dx;
            float projY = y1 + t * dy;
            
            float dx2 = point.X - projX;
            float dy2 = point.Y - projY;
            return MathF.Sqrt(dx2 * dx2 + dy2 * dy2);
        }

        /// <summary>
        /// Approximates the curve by `steps` chords at evenly spaced t and returns the smallest
        /// chord distance, so accuracy depends on `steps`. If `steps` is zero or less, the loop
        /// never runs and float.MaxValue comes back.
        /// </summary>
        public float DistanceToBezier(Vector2 point, Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, int steps = 16)
        {
            float minDist = float.MaxValue;
            Vector2 prevPoint = p0;

            for (int i = 1; i <= steps; i++)
            {
                float t = (float)i / steps;
                float u = 1f - t;
                
                // This is the cubic Bernstein form. At t = 1 it equals p3 exactly, so the last
                // chord ends on the endpoint.
                Vector2 currentPoint = 
                    u * u * u * p0 +
                    3 * u * u * t * p1 +
                    3 * u * t * t * p2 +
                    t * t * t * p3;

                float dist = DistanceToSegment(point, prevPoint.X, prevPoint.Y, currentPoint.X, currentPoint.Y);
                if (dist < minDist)
                    minDist = dist;

                prevPoint = currentPoint;
            }

            return minDist;
        }

        /// <summary>
        /// Applies the rotation matrix [cos −sin; sin cos] about the centre. For example, (1,0)
        /// about the origin by 90 becomes (0,1). The hit tests pass the negated angle to undo a
        /// shape's rotation.
        /// </summary>
        public Vector2 RotatePoint(Vector2 point, Vector2 center, float angleDegrees)
        {
            float angleRad = angleDegrees * (MathF.PI / 180f);
            float cos = MathF.Cos(angleRad);
            float sin = MathF.Sin(angleRad);

            float dx = point.X - center.X;
            float dy = point.Y - center.Y;

            return new Vector2(
                center.X + (dx * cos - dy * sin),
                center.Y + (dx * sin + dy * cos)
            );
        }

        /// <summary>
        /// Lines and curves pivot on the midpoint of their endpoints, and control points are
        /// ignored. Every other kind treats X/Y as its centre, matching the hit tests.
        /// </summary>
        public Vector2 GetShapeCenter(ComponentEditorShape shape)
        {
            if (shape.Kind == ComponentEditorShapeKind.Line || shape.Kind == ComponentEditorShapeKind.Curve)
                return new Vector2((shape.X + shape.LineEndX) / 2f, (shape.Y + shape.LineEndY) / 2f);

            return new Vector2(shape.X, shape.Y);
        }

        /// <summary>
        /// Rounds each coordinate to the nearest multiple of the grid. A non-positive grid falls
        /// back to 2.54. For example, 3.9 / 2.54 ≈ 1.54 rounds to 2, giving 5.08. The double
        /// overload of Math.Round sends exact halfway values to the even multiple.
        /// </summary>
        public Vector2 Snap(Vector2 point, float gridSize = 2.54f)
        {
            float snapSize = gridSize > 0 ? gridSize : 2.54f;
            return new Vector2(
                (float)Math.Round(point.X / snapSize) * snapSize,
                (float)Math.Round(point.Y / snapSize) * snapSize
            );
        }

        /// <summary>
        /// Returns an axis-aligned box. Curves use the box of their four Bézier points. Name
        /// placeholders use a fixed 20×8 box whatever their label. Every other kind gets at least 2
        /// per side, which is larger than the hit test's 0.4 floor.
        /// </summary>
        public SKRect GetShapeBounds(ComponentEditorShape shape)
        {
            float minX, maxX, minY, maxY;
            
            if (shape.Kind == ComponentEditorShapeKind.Line)
            {
                minX = Math.Min(shape.X, shape.LineEndX);
                maxX = Math.Max(shape.X, shape.LineEndX);
                minY = Math.Min(shape.Y, shape.LineEndY);
                maxY = Math.Max(shape.Y, shape.LineEndY);
            }
            else if (shape.Kind == ComponentEditorShapeKind.Curve)
            {
                Vector2 p0 = new Vector2(shape.X, shape.Y);
                Vector2 p3 = new Vector2(shape.LineEndX, shape.LineEndY);
                var (p1, p2) = GetBezierControlPoints(p0, p3, shape);
                
                // A cubic Bézier lies inside the convex hull of its four points, so this box
                // always encloses the curve, though sometimes loosely.
                minX = Math.Min(Math.Min(p0.X, p3.X), Math.Min(p1.X, p2.X));
                maxX = Math.Max(Math.Max(p0.X, p3.X), Math.Max(p1.X, p2.X));
                minY = Math.Min(Math.Min(p0.Y, p3.Y), Math.Min(p1.Y, p2.Y));
                maxY = Math.Max(Math.Max(p0.Y, p3.Y), Math.Max(p1.Y, p2.Y));
            }
            else if (shape.Kind == ComponentEditorShapeKind.NamePlaceholder)
            {
                // Approximate bounds for $NAME text (width 20, height 8 estimate)
                const float halfWidth = 10f;
                const float halfHeight = 4f;
                minX = shape.X - halfWidth;
                maxX = shape.X + halfWidth;
                minY = shape.Y - halfHeight;
                maxY = shape.Y + halfHeight;
            }
            else
            {
                float halfW = Math.Max(shape.Width, 2f) / 2f; // Using 2f min to handle thin lines/fine edges for selection
                float halfH = Math.Max(shape.Height, 2f) / 2f;
                minX = shape.X - halfW;
                maxX = shape.X + halfW;
                minY = shape.Y - halfH;
                maxY = shape.Y + halfH;
            }

            // With no rotation, the box is already axis-aligned.
            if (shape.Rotation == 0f)
                return new SKRect(minX, minY, maxX, maxY);

            // Rotate all corners around the shape's pivot and return the axis-aligned bounding box
            float angleRad = shape.Rotation * (MathF.PI / 180f);
            float cos = MathF.Cos(angleRad);
            float sin = MathF.Sin(angleRad);

            // Uses the same rotation formula as RotatePoint, with cos and sin computed once and
            // shared by all four corners.
            static SKPoint RotateCorner(float px, float py, ref (float cx, float cy, float cos, float sin) ctx)
            {
                float dx = px - ctx.cx;
                float dy = py - ctx.cy;
                return new SKPoint(ctx.cx + dx * ctx.cos - dy * ctx.sin, ctx.cy + dx * ctx.sin + dy * ctx.cos);
            }

            // Pivots on the same centre HitTest rotates around, so selection bounds and clicks
            // agree.
            Vector2 pivot = GetShapeCenter(shape);
            (float cx, float cy, float cos, float sin) ctx = (pivot.X, pivot.Y, cos, sin);
            SKPoint tl = RotateCorner(minX, minY, ref ctx);
            SKPoint tr = RotateCorner(maxX, minY, ref ctx);
            SKPoint br = RotateCorner(maxX, maxY, ref ctx);
            SKPoint bl = RotateCorner(minX, maxY, ref ctx);

            // Takes the axis-aligned box of the rotated corners. A 2×2 box turned 45° becomes
            // about 2.83 on each side.
            float rMinX = Math.Min(Math.Min(tl.X, tr.X), Math.Min(br.X, bl.X));
            float rMaxX = Math.Max(Math.Max(tl.X, tr.X), Math.Max(br.X, bl.X));
            float rMinY = Math.Min(Math.Min(tl.Y, tr.Y), Math.Min(br.Y, bl.Y));
            float rMaxY = Math.Max(Math.Max(tl.Y, tr.Y), Math.Max(br.Y, bl.Y));

            return new SKRect(rMinX, rMinY, rMaxX, rMaxY);
        }

        /// <summary>
        /// The box is normalised first, so a drag in any direction works. Full mode needs the
        /// shape's bounds inside the box; otherwise any overlap counts. Touching edges pass in both
        /// modes.
        /// </summary>
        public bool IsShapeSelectedByBox(ComponentEditorShape shape, SKRect box, bool requireFullContainment = false)
        {
            var bounds = GetShapeBounds(shape);
            float bMinX = Math.Min(box.Left, box.Right);
            float bMaxX = Math.Max(box.Left, box.Right);
            float bMinY = Math.Min(box.Top, box.Bottom);
            float bMaxY = Math.Max(box.Top, box.Bottom);

            if (requireFullContainment)
            {
                return bMinX <= bounds.Left && bMaxX >= bounds.Right && bMinY <= bounds.Top && bMaxY >= bounds.Bottom;
            }
            else
            {
                // The shapes overlap unless the box lies entirely to one side of the bounds.
                // Because the checks are strict, shared edges count as overlap.
                return !(bMaxX < bounds.Left || bMinX > bounds.Right || bMaxY < bounds.Top || bMinY > bounds.Bottom);
            }
        }

        /// <summary>
        /// Sorts shapes into parts, fully enclosed lines/curves and partly enclosed lines/curves.
        /// If any part is touched, partly enclosed lines are dropped. For example, a box over a pad
        /// that crosses a line returns only the pad plus any lines entirely inside. Input order is
        /// kept within each group.
        /// </summary>
        public List<ComponentEditorShape> FindShapesInBox(IEnumerable<ComponentEditorShape> shapes, SKRect box)
        {
            // Materialises the input once, so a lazy sequence isn't enumerated again.
            var shapesList = shapes.ToList();
            
            var touchedParts = new List<ComponentEditorShape>();
            var fullyContainedLines = new List<ComponentEditorShape>();
            var partialLines = new List<ComponentEditorShape>();

            foreach (var shape in shapesList)
            {
                bool isLine = shape.Kind == ComponentEditorShapeKind.Line ||
                              shape.Kind == ComponentEditorShapeKind.Curve;

                // The full-containment check runs first, so an enclosed line is never filed as
                // partial.
                if (IsShapeSelectedByBox(shape, box, requireFullContainment: true))
                {
                    if (isLine)
                        fullyContainedLines.Add(shape);
                    else
                        touchedParts.Add(shape);
                }
                else if (IsShapeSelectedByBox(shape, box, requireFullContainment: false))
                {
                    if (isLine)
                        partialLines.Add(shape);
                    else
                        touchedParts.Add(shape);
                }
            }

            // Parts/components/pads touched by the box take precedence over lines only partly inside
            var result = new List<ComponentEditorShape>();
            if (touchedParts.Count > 0)
            {
                result.AddRange(touchedParts);
                result.AddRange(fullyContainedLines); // Include lines that are completely inside
            }
            else
            {
                result.AddRange(fullyContainedLines);
                result.AddRange(partialLines);
            }

            return result;
        }
    }
}
