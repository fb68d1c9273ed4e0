/*
 * Handles text shapes anchored at (X, Y): its bounds are that single point, drawing centres the
 * text horizontally on it, and in the editor it becomes a name placeholder whose label falls back
 * to the component name.
 */
using System;
using System.Collections.Generic;
using SkiaSharp;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Presentation.Models;

namespace ZenteVia.Presentation.Drawing.Handlers;

public sealed class TextDrawingShapeHandler : DrawingShapeHandlerBase
{
    public override DrawingShapeType Type => DrawingShapeType.Text;

    public override (float X, float Y) GetCenter(DrawingShape shape) => (shape.X, shape.Y);

    /// <summary>
    /// The bounds have no size because the text's measured extent is not taken into account.
    /// </summary>
    public override (float MinX, float MaxX, float MinY, float MaxY) GetBounds(DrawingShape shape)
        => (shape.X, shape.X, shape.Y, shape.Y);

    public override void Draw(SKCanvas canvas, DrawingShape shape, SKPaint strokePaint, SKPaint fillPaint, SKPaint textPaint, SKFont textFont)
    {
        // Null text draws nothing, but an empty string still goes through to DrawText.
        if (shape.Text == null) return;
        // This sets the size on the font passed in by the caller, so the new size stays on that
        // font after the call; a FontSize of zero or less falls back to 1.2.
        textFont.Size = shape.FontSize > 0 ? shape.FontSize : 1.2f;
        canvas.DrawText(shape.Text, shape.X, shape.Y, SKTextAlign.Center, textFont, textPaint);
    }

    public override void AddToEditorShapes(DrawingShape shape, string outline, string componentName, List<ComponentEditorShape> targetList)
    {
        // When the shape has no text, the component's name is used as the placeholder label.
        targetList.Add(ComponentEditorShape.NamePlaceholder(shape.X, shape.Y, shape.Text ?? componentName, shape.Rotation, ResolveColor(shape), ResolveStrokeWidth(shape)));
    }
}
