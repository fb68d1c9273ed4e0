using ZenteVia.Presentation.Constants;
using ZenteVia.Presentation.Shapes;
using SkiaSharp;

namespace ZenteVia.Presentation.Rendering;

public partial class PCBCanvasRenderer
{
    private static readonly SKColor SelectionBlue = new(0xFF60A5FA);
    private static readonly SKColor PadGold = new(0xFFF59E0B);
    private static readonly SKColor HandleAmber = new(251, 191, 36);

    /// <summary>
    /// Creates the paints, fonts and paths every Draw method uses. Sizes are in board millimetres,
    /// because everything but the cursor badge and crosshair is drawn after the viewport scale;
    /// colours and widths that change per item are set again where the item is drawn. The text
    /// fonts keep unrounded glyph advances, since at these millimetre sizes hinted advances round to
    /// whole units and spread or swallow the letters of a label.
    /// </summary>
    private void InitializeSkiaResources()
    {
        _gridPaint = Fill(new SKColor(0xFF152B1B));

        _componentTextPaint = Fill(new SKColor(0xFFCBD5E1));
        _componentSelectedTextPaint = Fill(SKColors.White);
        _componentSelectedLabelBackgroundPaint = Fill(SelectionBlue.WithAlpha(150));
        _componentTextFont = new SKFont(SKTypeface.Default, 1.2f) { Subpixel = true, LinearMetrics = true };

        _pinPaint = Fill(PadGold);
        _drillHolePaint = Fill(new SKColor(0xFF18181B));
        _pinIOPaint = Fill(PadGold.WithAlpha(220));
        _pinPowerPaint = Fill(SkiaPalette.ErrorRed.WithAlpha(220));
        _pinGroundPaint = Fill(new SKColor(0xDC64748B));
        _pinIOOutlinePaint = Stroke(PadGold, 0.12f);
        _pinPowerOutlinePaint = Stroke(SkiaPalette.ErrorRed, 0.12f);
        _pinGroundOutlinePaint = Stroke(new SKColor(0xFF64748B), 0.12f);
        _pinPaintPalette = new PinPaintPalette(_pinIOPaint, _pinPowerPaint, _pinGroundPaint, _pinIOOutlinePaint, _pinPowerOutlinePaint, _pinGroundOutlinePaint);
        _customPinFillPaint = Fill(PadGold);
        _customPinStrokePaint = Stroke(PadGold, 0.12f);
        _pinHighlightPaint = Fill(SKColors.White.WithAlpha(90));
        _pinPlusPaint = Stroke(SkiaPalette.ErrorRed, 0.15f);
        _pinStartGlowPaint = Fill(SkiaPalette.BrandEmerald.WithAlpha(90));
        _pinStartRingPaint = Stroke(SkiaPalette.BrandEmerald, 0.15f);
        _pinHoverGlowPaint = Fill(SelectionBlue.WithAlpha(90));
        _pinHoverRingPaint = Stroke(SelectionBlue, 0.15f);
        _pinGuidePaint = Stroke(SelectionBlue.WithAlpha(110), 0.08f);

        _tracePaint = Stroke(PadGold, 0.6f);
        _routingPreviewPaint = Stroke(new SKColor(0xC83B82F6), 0.6f);
        _traceHandleGuideDashEffect = SKPathEffect.CreateDash([0.3f, 0.2f], 0f);
        _traceHandlePaint = Fill(HandleAmber);
        _traceHandleGuidePaint = Stroke(HandleAmber.WithAlpha(153), 0.1f);
        _traceHandleGuidePaint.PathEffect = _traceHandleGuideDashEffect;
        _traceHandleHoverHaloPaint = Fill(HandleAmber.WithAlpha(90));
        _traceHandleHoverRingPaint = Stroke(HandleAmber, ComponentEditorConstants.Metrics.PcbHandleHoverRingStrokeWidth);
        _traceHandleHoverFillPaint = Fill(SKColors.White);

        _violationPaint = Stroke(SkiaPalette.ErrorRed, 0.15f);
        _violationRectFillPaint = Fill(SkiaPalette.ErrorRed.WithAlpha(60));
        _violationTriangleBorderPaint = Stroke(SkiaPalette.ErrorRed, 0.12f);
        _violationTrianglePaint = Fill(SkiaPalette.WarningAmber);
        _violationExclamationPaint = Fill(new SKColor(0xFF18181B));
        _violationExclamationFont = new SKFont(SKTypeface.FromFamilyName(null, SKFontStyle.Bold), 1f);
        // An upright triangle around the origin whose corners lie 0.85 from it, the radius
        // DrawViolationMarkers scales from.
        _violationTrianglePath = new SKPath();
        _violationTrianglePath.MoveTo(0f, -0.85f);
        _violationTrianglePath.LineTo(0.736f, 0.425f);
        _violationTrianglePath.LineTo(-0.736f, 0.425f);
        _violationTrianglePath.Close();

        _marqueePaint = Fill(new SKColor(0x2010B981));
        _marqueeStrokePaint = Stroke(SkiaPalette.BrandEmerald, 0.1f);
        _boardOutlinePaint = Stroke(SkiaPalette.BrandEmerald.WithAlpha(200), 0.25f);
        _boardHandlePaint = Fill(SkiaPalette.BrandEmerald);

        _sharedBodyPaint = Stroke(SkiaPalette.BrandEmerald, 0.2f);
        _haloDashEffect = SKPathEffect.CreateDash([0.5f, 0.3f], 0f);
        _sharedSelectHaloPaint = Stroke(SelectionBlue, 0.15f);
        _sharedSelectHaloPaint.PathEffect = _haloDashEffect;

        _lockShadowPaint = Fill(new SKColor(0, 0, 0, 110));
        _lockBodyPaint = Fill(HandleAmber);
        _lockKeyholePaint = Fill(new SKColor(0xFF18181B));
        _lockShacklePaint = Stroke(HandleAmber, 0.15f);
        // The shackle arches over the 1.2 wide lock body that starts at y = 0.6.
        _lockShacklePath = new SKPath();
        _lockShacklePath.MoveTo(0.3f, 0.6f);
        _lockShacklePath.LineTo(0.3f, 0.35f);
        _lockShacklePath.ArcTo(new SKRect(0.3f, 0.05f, 0.9f, 0.65f), 180f, 180f, false);
        _lockShacklePath.LineTo(0.9f, 0.6f);

        _placementPreviewPaint = Stroke(SkiaPalette.BrandEmerald, 0.2f);
        _placementPreviewTextPaint = Fill(SkiaPalette.BrandEmerald);
        _placementPreviewLayerPaint = new SKPaint { Color = SKColors.White.WithAlpha(140) };

        _dynamicStrokePaint = Stroke(SkiaPalette.BrandEmerald, 0.2f);
        _dynamicFillPaint = Fill(SkiaPalette.BrandEmerald.WithAlpha(80));
        _dynamicTextPaint = Fill(SkiaPalette.BrandEmerald.WithAlpha(180));
        _dynamicTextFont = new SKFont(SKTypeface.Default, 1f) { Subpixel = true, LinearMetrics = true };

        _crosshairPaint = Stroke(SkiaPalette.BrandEmerald, 1.2f);
    }

    /// <summary>
    /// Parses a trace colour given with or without '#' and applies the alpha; blank or unreadable
    /// colours fall back to the default trace colour #FCD34D.
    /// </summary>
    private static SKColor ParseTraceColor(string? hex, byte alpha) =>
        ShapeRenderContext.ParseColorOrDefault(hex ?? string.Empty, new SKColor(0xFFFCD34D)).WithAlpha(alpha);

    private static SKPaint Fill(SKColor color) => new()
    {
        Style = SKPaintStyle.Fill,
        Color = color,
        IsAntialias = true
    };

    private static SKPaint Stroke(SKColor color, float width) => new()
    {
        Style = SKPaintStyle.Stroke,
        Color = color,
        StrokeWidth = width,
        StrokeCap = SKStrokeCap.Round,
        StrokeJoin = SKStrokeJoin.Round,
        IsAntialias = true
    };
}
