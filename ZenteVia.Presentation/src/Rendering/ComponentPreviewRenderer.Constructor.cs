using System.Collections.Concurrent;
using ZenteVia.Presentation.Constants;
using ZenteVia.Presentation.Drawing;
using ZenteVia.Presentation.Rendering.Symbols;
using SkiaSharp;

namespace ZenteVia.Presentation.Rendering;

public sealed partial class ComponentPreviewRenderer
{
    /// <summary>
    /// Registries left null fall back to the shared instances. Stroke widths are set per render,
    /// because they depend on the preview scale; symbol colours are set per shape.
    /// </summary>
    public ComponentPreviewRenderer(
        IDrawingShapeRegistry? drawingShapeRegistry = null,
        IComponentSymbolPainterRegistry? symbolPainterRegistry = null)
    {
        // Keys compare case-insensitively, as Invalidate's prefix test does, so ids that differ
        // only by case share one cache entry.
        _previewCache = new ConcurrentDictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        _drawingShapeRegistry = drawingShapeRegistry ?? DrawingShapeRegistry.Instance;
        _symbolPainterRegistry = symbolPainterRegistry ?? ComponentSymbolPainterRegistry.Instance;

        _bodyStrokePaint = new SKPaint { Style = SKPaintStyle.Stroke, Color = SkiaPalette.BrandEmerald, IsAntialias = true };
        _bodyFillPaint = new SKPaint { Style = SKPaintStyle.Fill, Color = SkiaPalette.BrandEmerald.WithAlpha(0x18), IsAntialias = true };
        _padFillPaint = new SKPaint { Style = SKPaintStyle.Fill, Color = new SKColor(0xFFF59E0B), IsAntialias = true };
        _padStrokePaint = new SKPaint { Style = SKPaintStyle.Stroke, Color = new SKColor(0xFFD97706), IsAntialias = true };
        _pinHolePaint = new SKPaint { Style = SKPaintStyle.Fill, Color = new SKColor(0xFF18181B), IsAntialias = true };
        // No width or colour is set here; the render sets both for every symbol shape before it is
        // drawn.
        _symbolStrokePaint = new SKPaint { Style = SKPaintStyle.Stroke, StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round, IsAntialias = true };
        _symbolFillPaint = new SKPaint { Style = SKPaintStyle.Fill, IsAntialias = true };
        _symbolTextPaint = new SKPaint { Style = SKPaintStyle.Fill, IsAntialias = true };
        // Size 1 is in footprint units, because the text is drawn after the canvas has been scaled
        // to pixels.
        _symbolTextFont = new SKFont(SKTypeface.Default, 1f) { Subpixel = true, LinearMetrics = true };
    }
}
