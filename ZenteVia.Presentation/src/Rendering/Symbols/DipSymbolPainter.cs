using ZenteVia.Domain.Models;
using SkiaSharp;

namespace ZenteVia.Presentation.Rendering.Symbols;

/// <summary>
/// Painter for Dual Inline Package (DIP8) ICs.
/// </summary>
public sealed class DipSymbolPainter : ComponentSymbolPainterBase
{
    public override ComponentKind Kind => ComponentKind.Dip;

    public override void Paint(SKCanvas canvas, in ComponentSymbolRenderContext context)
    {
        StrokePaint.Color = context.BasePaint.Color.WithAlpha(180);
        StrokePaint.StrokeWidth = 1.5f;

        // Notch at the top
        var notchRect = new SKRect(-8, -context.HalfHeight, 8, -context.HalfHeight + 10);
        canvas.DrawArc(notchRect, 0, 180, false, StrokePaint);

        // Chip pin 1 dot
        FillPaint.Color = context.BasePaint.Color.WithAlpha(180);
        // The dot sits 10 units in from the top-left corner.
        canvas.DrawCircle(-context.HalfWidth + 10, -context.HalfHeight + 10, 3, FillPaint);
    }
}
