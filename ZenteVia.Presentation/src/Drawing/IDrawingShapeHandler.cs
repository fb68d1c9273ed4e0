/*
 * Contract for one handler per DrawingShapeType: it measures a domain shape (center and min/max
 * bounds), paints it with caller-supplied paints and font, and appends converted editor shapes to
 * a caller's list.
 */
using ZenteVia.Domain.Models;
using ZenteVia.Presentation.Models;
using SkiaSharp;
using System.Collections.Generic;

namespace ZenteVia.Presentation.Drawing;

public interface IDrawingShapeHandler
{
    DrawingShapeType Type { get; }
    (float X, float Y) GetCenter(DrawingShape shape);
    (float MinX, float MaxX, float MinY, float MaxY) GetBounds(DrawingShape shape);
    void Draw(SKCanvas canvas, DrawingShape shape, SKPaint strokePaint, SKPaint fillPaint, SKPaint textPaint, SKFont textFont);
    void AddToEditorShapes(DrawingShape shape, string outline, string componentName, List<ComponentEditorShape> targetList);
}
