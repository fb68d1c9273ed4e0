/*
 * Draws a board as a translucent filled and stroked rounded rectangle with a centred "328P" label,
 * then a small outline along the top edge given by the context. Every colour comes from the
 * context's base paint with a fixed alpha.
 */
using ZenteVia.Domain.Models;
using SkiaSharp;

namespace ZenteVia.Presentation.Rendering.Symbols;

/// <summary>
/// Painter for Arduino Nano boards.
/// </summary>
public sealed class ArduinoNanoSymbolPainter : ComponentSymbolPainterBase
{
    public override ComponentKind Kind => ComponentKind.ArduinoNano;
    private readonly SKFont _chipFont = new SKFont { Size = 10f };

    public override void Paint(SKCanvas canvas, in ComponentSymbolRenderContext context)
    {
        FillPaint.Color = context.BasePaint.Color.WithAlpha(50);
        StrokePaint.Color = context.BasePaint.Color.WithAlpha(150);
        // The body is a fixed 50 by 80 units around the origin and does not follow HalfWidth or
        // HalfHeight.
        var rect = new SKRect(-25, -40, 25, 40);
        canvas.DrawRoundRect(rect, 2, 2, FillPaint);
        canvas.DrawRoundRect(rect, 2, 2, StrokePaint);
        TextPaint.Color = context.BasePaint.Color.WithAlpha(150);
        canvas.DrawText("328P", 0, 3, SKTextAlign.Center, _chipFont, TextPaint);
        StrokePaint.Color = context.BasePaint.Color.WithAlpha(180);
        // Only this outline follows HalfHeight. With HalfHeight 40 it spans y -40 to -25 and sits
        // on the body's top edge.
        var usb = new SKRect(-20, -context.HalfHeight, 20, -context.HalfHeight + 15);
        canvas.DrawRoundRect(usb, 1, 1, StrokePaint);
    }

    public override void Dispose()
    {
        // The painter owns this font, so it releases it before the base class releases the shared
        // paints.
        _chipFont.Dispose();
        base.Dispose();
    }
}
