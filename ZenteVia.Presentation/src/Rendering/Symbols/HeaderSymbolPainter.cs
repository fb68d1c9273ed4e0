/*
 * Splits the full height, 2 times HalfHeight, into equal bands. It draws pinCount minus 1
 * horizontal dividers across the full width in a faint 1-unit stroke.
 */
using ZenteVia.Domain.Models;
using SkiaSharp;

namespace ZenteVia.Presentation.Rendering.Symbols;

/// <summary>
/// Painter for Header connector blocks.
/// </summary>
public sealed class HeaderSymbolPainter : ComponentSymbolPainterBase
{
    public override ComponentKind Kind => ComponentKind.Header;

    public override void Paint(SKCanvas canvas, in ComponentSymbolRenderContext context)
    {
        StrokePaint.Color = context.BasePaint.Color.WithAlpha(100);
        StrokePaint.StrokeWidth = 1f;

        // Internal notch lines (using PinCount from context)
        int pinCount = context.PinCount > 1 ? context.PinCount : 2;
        float gapHeight = (context.HalfHeight * 2) / pinCount;
        for (int i = 1; i < pinCount; i++)
        {
            // For example, HalfHeight 20 and PinCount 4 give gapHeight 10, with lines at y -10, 0
            // and 10.
            float y = -context.HalfHeight + (i * gapHeight);
            canvas.DrawLine(-context.HalfWidth, y, context.HalfWidth, y, StrokePaint);
        }
    }
}
