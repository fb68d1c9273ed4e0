/*
 * Draws two vertical plates 8 units apart, with horizontal leads from each plate out to plus or
 * minus HalfWidth, using one stroke at alpha 180 and width 2.
 */
using ZenteVia.Domain.Models;
using SkiaSharp;

namespace ZenteVia.Presentation.Rendering.Symbols;

/// <summary>
/// Painter for capacitor symbols.
/// </summary>
public sealed class CapacitorSymbolPainter : ComponentSymbolPainterBase
{
    public override ComponentKind Kind => ComponentKind.Capacitor;

    public override void Paint(SKCanvas canvas, in ComponentSymbolRenderContext context)
    {
        StrokePaint.Color = context.BasePaint.Color.WithAlpha(180);
        // The width stays set on this painter's StrokePaint after the call returns.
        StrokePaint.StrokeWidth = 2.0f;

        // Draw capacitor plates
        canvas.DrawLine(-4, -10, -4, 10, StrokePaint);
        canvas.DrawLine(4, -10, 4, 10, StrokePaint);

        // Leads
        canvas.DrawLine(-context.HalfWidth, 0, -4, 0, StrokePaint);
        // With HalfWidth 20 each lead is 16 units long. Below 4, the leads fold back across the
        // plates.
        canvas.DrawLine(4, 0, context.HalfWidth, 0, StrokePaint);
    }
}
