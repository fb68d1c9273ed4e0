/*
 * Handles straight line shapes stored as two endpoints: it gives the midpoint as the centre, an
 * axis-aligned bounding box, draws a single stroked line, and adds a matching line shape to the
 * editor list.
 */
using System;
using System.Collections.Generic;
using SkiaSharp;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Presentation.Models;

namespace ZenteVia.Presentation.Drawing.Handlers;

public sealed class LineDrawingShapeHandler : DrawingShapeHandlerBase
{
    public override DrawingShapeType Type => DrawingShapeType.Line;

    /// <summary>
    /// With endpoints (0,0) and (4,2) the centre is (2,1).
    /// </summary>
    public override (float X, float Y) GetCenter(DrawingShape shape)
        => ((shape.X1 + shape.X2) / 2f, (shape.Y1 + shape.Y2) / 2f);

    /// <summary>
    /// Min and Max are needed because the endpoints may come in any order.
    /// </summary>
    public override (float MinX, float MaxX, float MinY, float MaxY) GetBounds(DrawingShape shape)
        => (Math.Min(shape.X1, shape.X2), Math.Max(shape.X1, shape.X2), Math.Min(shape.Y1, shape.Y2), Math.Max(shape.Y1, shape.Y2));

    public override void Draw(SKCanvas canvas, DrawingShape shape, SKPaint strokePaint, SKPaint fillPaint, SKPaint textPaint, SKFont textFont)
    {
        // Only the stroke paint is used; the Fill flag has no effect on a line.
        canvas.DrawLine(shape.X1, shape.Y1, shape.X2, shape.Y2, strokePaint);
    }

    public override void AddToEditorShapes(DrawingShape shape, string outline, string componentName, List<ComponentEditorShape> targetList)
    {
        // Unlike circle and rect, there is no size check here, so a zero-length line is still
        // added.
        targetList.Add(ComponentEditorShape.Line(shape.X1, shape.Y1, shape.X2, shape.Y2, shape.Rotation, ResolveColor(shape), ResolveStrokeWidth(shape)));
    }
}
