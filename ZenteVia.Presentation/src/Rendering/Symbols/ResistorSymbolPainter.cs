/*
 * Strokes a fixed zigzag path that is built once in the constructor and spans x -30 to 30 whatever
 * the context's HalfWidth. Each call supplies only the colour and the width.
 */
using ZenteVia.Domain.Models;
using SkiaSharp;

namespace ZenteVia.Presentation.Rendering.Symbols;

/// <summary>
/// Draws resistor symbols as a zigzag line.
/// </summary>
public sealed class ResistorSymbolPainter : ComponentSymbolPainterBase
{
    private readonly SKPath _resistorPath;
    public override ComponentKind Kind => ComponentKind.Resistor;

    public ResistorSymbolPainter()
    {
        _resistorPath = new SKPath();
        // Straight 10-unit leads at each end (x -30 to -20 and 20 to 30) enclose a zigzag that
        // alternates between y -6 and 6. The path is left open because it is only stroked.
        _resistorPath.MoveTo(-30, 0f);
        _resistorPath.LineTo(-20, 0f);
        _resistorPath.LineTo(-15, -6);
        _resistorPath.LineTo(-5, 6f);
        _resistorPath.LineTo(5f, -6);
        _resistorPath.LineTo(15, 6f);
        _resistorPath.LineTo(20, 0f);
        _resistorPath.LineTo(30, 0f);
    }

    public override void Paint(SKCanvas canvas, in ComponentSymbolRenderContext context)
    {
        StrokePaint.Color = context.BasePaint.Color.WithAlpha(180);
        StrokePaint.StrokeWidth = 1.5f;

        canvas.DrawPath(_resistorPath, StrokePaint);
    }

    public override void Dispose()
    {
        _resistorPath.Dispose();
        base.Dispose();
    }
}
