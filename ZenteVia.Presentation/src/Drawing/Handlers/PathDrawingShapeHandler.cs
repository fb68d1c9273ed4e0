/*
 * Handles path shapes whose Points string holds either SVG path data or an older coordinate list.
 * Bounds, drawing and editor conversion each try SVG first and then fall back to the vertex list.
 * The shape's X and Y are treated as the centre: the path keeps its own size but is moved so its
 * bounding box is centred there.
 */
using System;
using System.Collections.Generic;
using SkiaSharp;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Presentation.Models;

namespace ZenteVia.Presentation.Drawing.Handlers;

public sealed class PathDrawingShapeHandler : DrawingShapeHandlerBase
{
    public override DrawingShapeType Type => DrawingShapeType.Path;

    public override (float X, float Y) GetCenter(DrawingShape shape) => (shape.X, shape.Y);

    public override (float MinX, float MaxX, float MinY, float MaxY) GetBounds(DrawingShape shape)
    {
        // SVG paths
        if (!string.IsNullOrWhiteSpace(shape.Points))
        {
            // Here SVG parsing is attempted without first looking for command letters, unlike
            // GeneratePath and AddToEditorShapes.
            var path = SKPath.ParseSvgPathData(shape.Points);
            if (path != null && !path.IsEmpty)
            {
                var bounds = path.Bounds;
                // Only the width and height of the parsed path are used; its own position is
                // ignored. A path 4 wide with X = 10 gives MinX 8 and MaxX 12.
                float halfW = bounds.Width / 2f, halfH = bounds.Height / 2f;
                return (shape.X - halfW, shape.X + halfW, shape.Y - halfH, shape.Y + halfH);
            }

            // Fallback for legacy coordinate lists
            var vertices = ParsePathVertices(shape.Points);
            if (vertices.Count > 0)
            {
                // Sentinels that the first vertex always replaces, because the loop only runs when
                // at least one vertex exists.
                float minX = float.MaxValue, maxX = float.MinValue, minY = float.MaxValue, maxY = float.MinValue;
                foreach (var v in vertices)
                {
                    minX = Math.Min(minX, v.X);
                    maxX = Math.Max(maxX, v.X);
                    minY = Math.Min(minY, v.Y);
                    maxY = Math.Max(maxY, v.Y);
                }
                // Draw centres these lines on X,Y too, so the box is centred there.
                float halfW = (maxX - minX) / 2f, halfH = (maxY - minY) / 2f;
                return (shape.X - halfW, shape.X + halfW, shape.Y - halfH, shape.Y + halfH);
            }
        }

        // With no points, or points that cannot be parsed, the bounds collapse to the single point
        // (X, Y).
        return (shape.X, shape.X, shape.Y, shape.Y);
    }

    public override void Draw(SKCanvas canvas, DrawingShape shape, SKPaint strokePaint, SKPaint fillPaint, SKPaint textPaint, SKFont textFont)
    {
        if (string.IsNullOrWhiteSpace(shape.Points)) return;

        // GeneratePath returns a new path that belongs to this call, so the using statement frees
        // it once drawing is done.
        using var path = GeneratePath(shape.Points);
        if (path == null) return;

        var rect = path.Bounds;
        
        // If the path's bounds are not centered on the shape's position, move the path there.
        if (Math.Abs(rect.MidX - shape.X) > 0.1f || Math.Abs(rect.MidY - shape.Y) > 0.1f)
        {
            // The path moves only if its centre is more than 0.1 off; a path centred at x 3 with
            // shape X 5 is shifted by dx = 2.
            float dx = shape.X - rect.MidX;
            float dy = shape.Y - rect.MidY;
            path.Offset(dx, dy);
        }

        // The fill comes before the stroke so the outline stays visible on top.
        if (shape.Fill)
            canvas.DrawPath(path, fillPaint);
        canvas.DrawPath(path, strokePaint);
    }

    public override void AddToEditorShapes(DrawingShape shape, string outline, string componentName, List<ComponentEditorShape> targetList)
    {
        // SVG paths — check if it's an SVG path (contains M/L/A/C/Z commands)
        if (!string.IsNullOrWhiteSpace(shape.Points) && shape.Points.IndexOfAny(['M', 'm', 'L', 'l', 'A', 'a', 'C', 'c', 'Z', 'z']) >= 0)
        {
            // This runs only when Points contains at least one of the listed command letters; if
            // that parse fails or comes back empty, control drops to the legacy path below.
            var path = SKPath.ParseSvgPathData(shape.Points);
            if (path != null && !path.IsEmpty)
            {
                var bounds = path.Bounds;
                // Here the raw Points string is passed on with a zero position and the parsed
                // width and height, not the shape's X and Y.
                targetList.Add(ComponentEditorShape.CustomSvgPath(
                    shape.Points, 0, 0, bounds.Width, bounds.Height, ResolveColor(shape), ResolveStrokeWidth(shape)));
                // Returning here keeps the legacy conversion from also adding the same path a
                // second time.
                return;
            }
        }

        // Legacy coordinate list format
        AddPathLines(shape.Points, shape.Fill, targetList);
    }

    /// <summary>
    /// Returns null when nothing drawable is found, and the caller treats null as nothing to draw.
    /// </summary>
    private static SKPath? GeneratePath(string points)
    {
        if (string.IsNullOrWhiteSpace(points)) return null;

        // SVG path
        if (points.IndexOfAny(['M', 'm', 'L', 'l', 'A', 'a', 'C', 'c', 'Z', 'z']) >= 0)
        {
            var path = SKPath.ParseSvgPathData(points);
            if (path != null && !path.IsEmpty) return path;
        }

        // Legacy fallback
        var vertices = ParsePathVertices(points);
        // A single vertex cannot form a line segment, so fewer than two vertices yields no path.
        if (vertices.Count < 2) return null;

        var p = new SKPath();
        p.MoveTo(vertices[0].X, vertices[0].Y);
        for (int i = 1; i < vertices.Count; i++)
            p.LineTo(vertices[i].X, vertices[i].Y);
        return p;
    }
}
