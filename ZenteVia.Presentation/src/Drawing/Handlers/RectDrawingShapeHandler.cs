/*
 * Handles rectangle shapes stored as a top-left corner with width and height: it works out centre
 * and bounds from those, draws the rectangle on a Skia canvas, and adds a body-rect shape to the
 * editor list, which takes the centre instead of the corner.
 */
using System;
using System.Collections.Generic;
using SkiaSharp;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Presentation.Models;

namespace ZenteVia.Presentation.Drawing.Handlers;

public sealed class RectDrawingShapeHandler : DrawingShapeHandlerBase
{
    public override DrawingShapeType Type => DrawingShapeType.Rect;

    /// <summary>
    /// X and Y are the top-left corner here, so X 1 and W 4 give a centre X of 3.
    /// </summary>
    public override (float X, float Y) GetCenter(DrawingShape shape)
        => (shape.X + shape.W / 2, shape.Y + shape.H / 2);

    public override (float MinX, float MaxX, float MinY, float MaxY) GetBounds(DrawingShape shape)
        => (shape.X, shape.X + shape.W, shape.Y, shape.Y + shape.H);

    public override void Draw(SKCanvas canvas, DrawingShape shape, SKPaint strokePaint, SKPaint fillPaint, SKPaint textPaint, SKFont textFont)
    {
        var rect = new SKRect(shape.X, shape.Y, shape.X + shape.W, shape.Y + shape.H);
        // Fill before stroke, so the outline is painted over the interior.
        if (shape.Fill)
            canvas.DrawRect(rect, fillPaint);
        canvas.DrawRect(rect, strokePaint);
    }

    public override void AddToEditorShapes(DrawingShape shape, string outline, string componentName, List<ComponentEditorShape> targetList)
    {
        // Both sides must be positive, so a flat or negative-sized rectangle adds nothing.
        if (shape.W > 0 && shape.H > 0)
        {
            // BodyRect takes the centre, so the corner is shifted by half of each side here.
            targetList.Add(ComponentEditorShape.BodyRect(
                shape.X + shape.W / 2, shape.Y + shape.H / 2, shape.W, shape.H, shape.Rotation, ResolveColor(shape), ResolveStrokeWidth(shape)));
        }
    }
}
