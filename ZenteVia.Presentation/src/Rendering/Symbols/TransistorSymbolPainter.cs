/*
 * Draws a bipolar transistor symbol: a vertical plate at x -6, a lead from -HalfWidth to the
 * plate, diagonal collector and emitter lines, and a small filled arrowhead. The arrowhead path is
 * built once in the constructor. Only the left lead follows HalfWidth, and everything else is
 * fixed geometry.
 */
using ZenteVia.Domain.Models;
using SkiaSharp;

namespace ZenteVia.Presentation.Rendering.Symbols;

/// <summary>
/// Painter for transistor (NPN/PNP) symbols.
/// </summary>
public sealed class TransistorSymbolPainter : ComponentSymbolPainterBase
{
    private readonly SKPath _arrowPath;

    public override ComponentKind Kind => ComponentKind.Transistor;

    public TransistorSymbolPainter()
    {
        _arrowPath = new SKPath();
        // The triangle (6,15), (1,11), (3,8) has its tip at (6,15), the end of the emitter line,
        // so it points outward along that line.
        _arrowPath.MoveTo(6, 15);
        _arrowPath.LineTo(1, 11);
        _arrowPath.LineTo(3, 8);
        _arrowPath.Close();
    }

    public override void Paint(SKCanvas canvas, in ComponentSymbolRenderContext context)
    {
        StrokePaint.Color = context.BasePaint.Color.WithAlpha(180);
        StrokePaint.StrokeWidth = 1.5f;

        // Backplate
        canvas.DrawLine(-6, -10, -6, 10, StrokePaint);

        // Collector leg lines
        canvas.DrawLine(-context.HalfWidth, 0, -6, 0, StrokePaint);
        canvas.DrawLine(-6, -5, 6, -15, StrokePaint); // Collector
        canvas.DrawLine(-6, 5, 6, 15, StrokePaint); // Emitter

        // Draw NPN Arrow on emitter
        FillPaint.Color = context.BasePaint.Color.WithAlpha(180);
        // The arrowhead is filled but not stroked, so it takes only FillPaint's colour.
        canvas.DrawPath(_arrowPath, FillPaint);
    }

    public override void Dispose()
    {
        _arrowPath.Dispose();
        base.Dispose();
    }
}
