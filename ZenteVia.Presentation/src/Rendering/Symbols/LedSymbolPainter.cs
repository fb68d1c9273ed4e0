/*
 * Draws an LED as an unfilled right-pointing triangle with a cathode bar, leads to plus or minus
 * HalfWidth, and two small arrows above it drawn with a thinner stroke. The triangle path is built
 * once in the constructor and reused on every Paint.
 */
using ZenteVia.Domain.Models;
using SkiaSharp;

namespace ZenteVia.Presentation.Rendering.Symbols;

/// <summary>
/// Painter for LED symbols.
/// </summary>
public sealed class LedSymbolPainter : ComponentSymbolPainterBase
{
    private readonly SKPath _ledPath;

    public override ComponentKind Kind => ComponentKind.Led;

    public LedSymbolPainter()
    {
        _ledPath = new SKPath();
        // The vertices are (-6,-6), (6,0) and (-6,6), smaller than the diode's triangle. Close
        // joins the left edge.
        _ledPath.MoveTo(-6f, -6f);
        _ledPath.LineTo(6f, 0f);
        _ledPath.LineTo(-6f, 6f);
        _ledPath.Close();
    }

    public override void Paint(SKCanvas canvas, in ComponentSymbolRenderContext context)
    {
        StrokePaint.Color = context.BasePaint.Color.WithAlpha(180);
        StrokePaint.StrokeWidth = 1.5f;

        // This triangle is only stroked, whereas the diode painter also fills its triangle.
        canvas.DrawPath(_ledPath, StrokePaint);

        // Cathode bar
        canvas.DrawLine(6f, -6f, 6f, 6f, StrokePaint);

        // Leads
        canvas.DrawLine(-context.HalfWidth, 0, -6, 0, StrokePaint);
        canvas.DrawLine(6, 0, context.HalfWidth, 0, StrokePaint);

        // Emission arrows
        StrokePaint.StrokeWidth = 1.2f;
        // Each arrow is a diagonal shaft plus two short lines meeting at its head. The first runs
        // from (0,-6) to (6,-12) and the second from (4,-2) to (10,-8), so both point up and to
        // the right.
        canvas.DrawLine(0, -6, 6, -12, StrokePaint);
        canvas.DrawLine(3, -12, 6, -12, StrokePaint);
        canvas.DrawLine(6, -9, 6, -12, StrokePaint);
        canvas.DrawLine(4, -2, 10, -8, StrokePaint);
        canvas.DrawLine(7, -8, 10, -8, StrokePaint);
        canvas.DrawLine(10, -5, 10, -8, StrokePaint);
    }

    public override void Dispose()
    {
        _ledPath.Dispose();
        base.Dispose();
    }
}
