/*
 * Draws and measures a cubic Bezier shape whose control points are stored as offsets, the first
 * from the start point (X1,Y1) and the second from the end point (X2,Y2). Bounds and drawing add
 * each offset to its endpoint to get absolute points.
 */
using ZenteVia.Domain.Models;
using ZenteVia.Presentation.Models;
using System;
using System.Collections.Generic;
using SkiaSharp;

namespace ZenteVia.Presentation.Drawing.Handlers;

public sealed class BezierDrawingShapeHandler : DrawingShapeHandlerBase
{
    public override DrawingShapeType Type => DrawingShapeType.Bezier;

    /// <summary>
    /// Uses only the endpoints, so the control points do not move the center; (0,0) and (10,4) give
    /// (5,2).
    /// </summary>
    public override (float X, float Y) GetCenter(DrawingShape shape)
        => ((shape.X1 + shape.X2) / 2f, (shape.Y1 + shape.Y2) / 2f);

    /// <summary>
    /// A cubic curve stays inside the hull of its four points, so this box contains it but may be
    /// larger; X1=0 with C1X=-5 gives MinX -5.
    /// </summary>
    public override (float MinX, float MaxX, float MinY, float MaxY) GetBounds(DrawingShape shape)
    {
        // Include control points in bounds
        float minX = Math.Min(shape.X1, Math.Min(shape.X2, Math.Min(shape.X1 + shape.C1X, shape.X2 + shape.C2X)));
        float maxX = Math.Max(shape.X1, Math.Max(shape.X2, Math.Max(shape.X1 + shape.C1X, shape.X2 + shape.C2X)));
        float minY = Math.Min(shape.Y1, Math.Min(shape.Y2, Math.Min(shape.Y1 + shape.C1Y, shape.Y2 + shape.C2Y)));
        float maxY = Math.Max(shape.Y1, Math.Max(shape.Y2, Math.Max(shape.Y1 + shape.C1Y, shape.Y2 + shape.C2Y)));
        return (minX, maxX, minY, maxY);
    }

    public override void Draw(SKCanvas canvas, DrawingShape shape, SKPaint strokePaint, SKPaint fillPaint, SKPaint textPaint, SKFont textFont)
    {
        using var path = new SKPath();
        path.MoveTo(shape.X1, shape.Y1);
        path.CubicTo(
            shape.X1 + shape.C1X, shape.Y1 + shape.C1Y,
            shape.X2 + shape.C2X, shape.Y2 + shape.C2Y,
            shape.X2, shape.Y2);
        // Fill is drawn first so the stroke stays on top of it.
        if (shape.Fill) canvas.DrawPath(path, fillPaint);
        canvas.DrawPath(path, strokePaint);
    }

    public override void AddToEditorShapes(DrawingShape shape, string outline, string componentName, List<ComponentEditorShape> targetList)
    {
        // Control points are passed as the raw offsets, not as absolute positions.
        targetList.Add(ComponentEditorShape.BezierCurve(
            shape.X1, shape.Y1, shape.X2, shape.Y2,
            new Domain.ValueObjects.Vector2(shape.C1X, shape.C1Y),
            new Domain.ValueObjects.Vector2(shape.C2X, shape.C2Y),
            ResolveColor(shape),
            ResolveStrokeWidth(shape)));
    }
}
