/*
 * Draws a diode as a right-pointing triangle with a translucent fill and an opaque outline, a
 * vertical cathode bar at its tip, and leads from plus or minus HalfWidth to the triangle's base
 * and tip. The triangle path is built once in the constructor and reused on every Paint.
 */
using ZenteVia.Domain.Models;
using SkiaSharp;

namespace ZenteVia.Presentation.Rendering.Symbols;

/// <summary>
/// Painter for diode symbols.
/// </summary>
public sealed class DiodeSymbolPainter : ComponentSymbolPainterBase
{
    private readonly SKPath _diodePath;

    public override ComponentKind Kind => ComponentKind.Diode;

    public DiodeSymbolPainter()
    {
        // The vertices are (-8,-8), (8,0) and (-8,8). Close adds the left edge, so the outline
        // joins up and matches the filled area.
        _diodePath = new SKPath();
        _diodePath.MoveTo(-8f, -8f);
        _diodePath.LineTo(8f, 0f);
        _diodePath.LineTo(-8f, 8f);
        _diodePath.Close();
    }

    public override void Paint(SKCanvas canvas, in ComponentSymbolRenderContext context)
    {
        StrokePaint.Color = context.BasePaint.Color.WithAlpha(180);
        StrokePaint.StrokeWidth = 1.5f;
        FillPaint.Color = context.BasePaint.Color.WithAlpha(80);
        
        // The fill is drawn before the stroke so the outline stays on top of it.
        canvas.DrawPath(_diodePath, FillPaint);
        canvas.DrawPath(_diodePath, StrokePaint);

        // Cathode bar
        canvas.DrawLine(8f, -8f, 8f, 8f, StrokePaint);

        // Leads
        canvas.DrawLine(-context.HalfWidth, 0, -8, 0, StrokePaint);
        // With HalfWidth 20 the right lead runs from the tip at x 8 to x 20.
        canvas.DrawLine(8, 0, context.HalfWidth, 0, StrokePaint);
    }

    public override void Dispose()
    {
        _diodePath.Dispose();
        base.Dispose();
    }
}
