/*
 * Gives each derived painter three antialiased paints (stroke, fill and text), which are
 * recoloured on every Paint call and disposed together. Because each call changes these paint
 * instances, concurrent Paint calls on one painter would overwrite each other's colours and
 * widths.
 */
using ZenteVia.Domain.Models;
using SkiaSharp;

namespace ZenteVia.Presentation.Rendering.Symbols;

/// <summary>
/// Provides base functionality for rendering schematic component symbols.
/// </summary>
public abstract class ComponentSymbolPainterBase : IComponentSymbolPainter
{
    /// <summary>
    /// Round caps and joins give rounded line ends and path corners. Derived painters change only
    /// the colour and width.
    /// </summary>
    protected readonly SKPaint StrokePaint = new()
    {
        Style = SKPaintStyle.Stroke,
        StrokeWidth = 1.5f,
        IsAntialias = true,
        StrokeCap = SKStrokeCap.Round,
        StrokeJoin = SKStrokeJoin.Round
    };

    protected readonly SKPaint FillPaint = new()
    {
        Style = SKPaintStyle.Fill,
        IsAntialias = true
    };

    protected readonly SKPaint TextPaint = new()
    {
        Style = SKPaintStyle.Fill,
        IsAntialias = true
    };

    /// <inheritdoc/>
    public abstract ComponentKind Kind { get; }

    /// <inheritdoc/>
    public abstract void Paint(SKCanvas canvas, in ComponentSymbolRenderContext context);

    /// <inheritdoc/>
    public virtual void Dispose()
    {
        // Derived overrides dispose their own Skia objects first and then call this, so the shared
        // paints are released last.
        StrokePaint.Dispose();
        FillPaint.Dispose();
        TextPaint.Dispose();
        GC.SuppressFinalize(this);
    }
}
