/*
 * Handles circle drawing shapes: it places the centre at (Cx, Cy), builds a square bounding box
 * from the radius, paints the circle on a Skia canvas, and turns it into a body-circle editor
 * shape. Colour and stroke width are taken from the shared base-class resolvers.
 */
using System;
using System.Collections.Generic;
using SkiaSharp;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Presentation.Models;

namespace ZenteVia.Presentation.Drawing.Handlers;

public sealed class CircleDrawingShapeHandler : DrawingShapeHandlerBase
{
    public override DrawingShapeType Type => DrawingShapeType.Circle;

    public override (float X, float Y) GetCenter(DrawingShape shape)
        => (shape.Cx, shape.Cy);

    /// <summary>
    /// The box extends R on each side of the centre, so Cx 2 and R 1 give MinX 1 and MaxX 3.
    /// </summary>
    public override (float MinX, float MaxX, float MinY, float MaxY) GetBounds(DrawingShape shape)
        => (shape.Cx - shape.R, shape.Cx + shape.R, shape.Cy - shape.R, shape.Cy + shape.R);

    public override void Draw(SKCanvas canvas, DrawingShape shape, SKPaint strokePaint, SKPaint fillPaint, SKPaint textPaint, SKFont textFont)
    {
        // The fill is painted first so that the stroke is drawn on top of it.
        if (shape.Fill)
            canvas.DrawCircle(shape.Cx, shape.Cy, shape.R, fillPaint);
        canvas.DrawCircle(shape.Cx, shape.Cy, shape.R, strokePaint);
    }

    public override void AddToEditorShapes(DrawingShape shape, string outline, string componentName, List<ComponentEditorShape> targetList)
    {
        // A zero or negative radius adds nothing to the editor list.
        if (shape.R > 0)
        {
            // The editor shape takes a diameter, so the radius is doubled.
            targetList.Add(ComponentEditorShape.BodyCircle(shape.Cx, shape.Cy, shape.R * 2f, shape.Rotation, ResolveColor(shape), ResolveStrokeWidth(shape)));
        }
    }
}
