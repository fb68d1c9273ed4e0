/*
 * Holds the component editor's fixed look and sizing values: colours kept twice, once as SkiaSharp
 * SKColor values for drawing and once as hex strings, plus viewport zoom limits and steps, default
 * part sizes, and stroke, handle, guide and hit-test metrics. Everything is a constant or a static
 * readonly field. The only logic is in the two zoom-scale helpers, which turn a zoom value into a
 * multiplier so that handles keep a steady size on screen. DefaultShapeColor reuses the BodyStroke
 * string from Colors, so changing that one entry changes both.
 */
using SkiaSharp;

namespace ZenteVia.Presentation.Constants;

/// <summary>Centralized constants for Component Editor — no magic numbers</summary>
public static class ComponentEditorConstants
{
    /// <summary>Colour of drawn shapes (lines, notches, name placeholders).</summary>
    public const string DefaultShapeColor = Colors.BodyStroke;

    /// <summary>SkiaSharp colors (parsed once, no runtime parsing)</summary>
    public static class SkiaColors
    {
        /// <summary>
        /// The SKColor(uint) constructor reads its value as 0xAARRGGBB, with alpha first, while the
        /// hex strings in Colors put any alpha byte last; BodyFill shows this, with 0x1810B981 here
        /// and "#10B98118" there.
        /// </summary>
        public static readonly SKColor CanvasBackground = new(0xFF050C07);
        public static readonly SKColor GridDot = new(0xFF152B1B);
        public static readonly SKColor GridOrigin = new(0xFF374151);
        public static readonly SKColor BodyStroke = new(0xFF10B981);
        public static readonly SKColor BodyFill = new(0x1810B981);
        public static readonly SKColor Pad = new(0xFFF59E0B);
        public static readonly SKColor SignalAmber = new(0xFFD97706);
        public static readonly SKColor PinHole = new(0xFF18181B);
        public static readonly SKColor PinStroke = new(0xFF065F46);
        public static readonly SKColor Selection = new(0xFF60A5FA);
        public static readonly SKColor GhostStroke = new(0xD010B981);
        public static readonly SKColor GhostFill = new(0x3010B981);
        public static readonly SKColor GhostPad = new(0xD0F59E0B);
        public static readonly SKColor MarqueeStroke = new(0xFF10B981);
        public static readonly SKColor MarqueeFill = new(0x2010B981);
        public static readonly SKColor TraceHandle = new(0xFFFCD34D);
        public static readonly SKColor TraceHandleGuide = new(0x99FCD34D);
        /// <summary>
        /// This constructor takes red, green, blue and alpha as separate bytes, so the last
        /// argument is the alpha of the halo, while the ring just below is fully opaque.
        /// </summary>
        public static readonly SKColor HandleHoverHalo = new(251, 191, 36, 90);
        public static readonly SKColor HandleHoverRing = new(251, 191, 36, 255);
        public static readonly SKColor HandleHoverFill = SKColors.White;
        public static readonly SKColor TextPrimary = new(0xFFCBD5E1);
        public static readonly SKColor TextWhite = new(0xFFFFFFFF);
        public static readonly SKColor NamePlaceholderFill = new(0xE6123D25);
        public static readonly SKColor NamePlaceholderStroke = new(0xFF6EE7B7);
        public static readonly SKColor NamePlaceholderText = new(0xFFF0FFF7);
    }

    /// <summary>
    /// Zoom bounds and step factors for the editor viewport; the in and out factors are not exact
    /// inverses.
    /// </summary>
    public static class Viewport
    {
        /// <summary>Minimum zoom level</summary>
        public const float MinZoom = 5f;
        /// <summary>Maximum zoom level</summary>
        public const float MaxZoom = 200f;
        /// <summary>Default component-editor zoom.</summary>
        public const float DefaultZoom = 40f;
        /// <summary>Wheel-scroll zoom-in factor (scroll forward/up).</summary>
        public const float WheelZoomInFactor = 1.15f;
        /// <summary>Wheel-scroll zoom-out factor (scroll backward/down).</summary>
        public const float WheelZoomOutFactor = 0.87f;
        /// <summary>Keyboard zoom-in factor (e.g., '=' / '+').</summary>
        public const float KeyZoomInFactor = 1.2f;
        /// <summary>Keyboard zoom-out factor (e.g., '-').</summary>
        public const float KeyZoomOutFactor = 0.83f;
        /// <summary>Minimum pixel spacing between grid dots before grid is hidden.</summary>
        public const float MinPixelSpacingForGrid = 6f;
        /// <summary>Reference zoom percentage where control points maintain normal screen size.</summary>
        public const float ControlPointReferenceZoomPercent = 130f;
        /// <summary>Reference zoom level (units/mm) where control points maintain normal screen size.</summary>
        public const float ControlPointReferenceZoom = 52f;

        /// <summary>
        /// Returns a screen-size scale factor for control points and handles.
        /// At 130% zoom: returns 1.0 (normal screen size).
        /// </summary>
        /// <param name="zoomLevelPercent">Zoom percentage (e.g. 130 or 234)</param>
        /// <returns>Multiplier factor for UI control element coordinates</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static float GetControlPointZoomScale(float zoomLevelPercent)
        {
            // The negated test sends zero, negatives and NaN to 1.0 as well as values up to 1, so
            // the division below never sees a zero or tiny divisor.
            if (!(zoomLevelPercent > 1.0f)) return 1.0f;
            // Scale is inversely proportional to zoom: 130% gives 1.0, 260% gives 0.5 and 65%
            // gives 2.0, so a handle multiplied by it keeps the same pixel size while the canvas
            // grows or shrinks.
            return ControlPointReferenceZoomPercent / zoomLevelPercent;
        }

        /// <summary>
        /// Scale factor from absolute zoom level.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static float GetControlPointZoomScaleFromAbsolute(float absoluteZoom)
        {
            // The negated comparison also catches NaN and zero, returning a neutral scale instead
            // of dividing by them.
            if (!(absoluteZoom > 0.001f)) return 1.0f;
            // For example, an absolute zoom of 104 gives 52 / 104 = 0.5, and 26 gives 2.0.
            return ControlPointReferenceZoom / absoluteZoom;
        }
    }

    /// <summary>
    /// String forms of the palette; each entry has a counterpart with the same name in SkiaColors.
    /// </summary>
    public static class Colors
    {
        /// <summary>Deep emerald-slate canvas background.</summary>
        public const string CanvasBackground = "#050C07";
        /// <summary>Muted emerald-green grid dots.</summary>
        public const string GridDot          = "#152B1B";
        public const string GridOrigin       = "#374151";
        /// <summary>Primary emerald body stroke.</summary>
        public const string BodyStroke       = "#10B981";
        /// <summary>
        /// An eight-digit string carries alpha as its last two hex digits, unlike the SKColor field
        /// of the same name.
        /// </summary>
        public const string BodyFill         = "#10B98118";
        /// <summary>Warm amber pad color.</summary>
        public const string Pad              = "#F59E0B";
        public const string PinHole          = "#18181B";
        public const string PinStroke        = "#065F46";
        /// <summary>Selection accent.</summary>
        public const string Selection        = "#60A5FA";
        /// <summary>Ghost stroke: BodyStroke with alpha D0.</summary>
        public const string GhostStroke      = "#10B981D0";
        /// <summary>
        /// GhostFill, GhostPad and the marquee and guide entries below reuse the base stroke or pad
        /// colour with only the alpha suffix changed.
        /// </summary>
        public const string GhostFill        = "#10B98130";
        public const string GhostPad         = "#F59E0BD0";
        public const string MarqueeStroke    = "#10B981";
        public const string MarqueeFill      = "#10B98120";
        public const string TraceHandle      = "#FCD34D";
        public const string TraceHandleGuide = "#FCD34D99";
        /// <summary>
        /// This is the string form of HandleHoverHalo, which SkiaColors builds from separate byte
        /// arguments.
        /// </summary>
        public const string HandleHoverHalo   = "#FBBF245A";
        public const string HandleHoverRing   = "#FBBF24";
        public const string HandleHoverFill   = "#FFFFFF";
        public const string TextPrimary      = "#CBD5E1";
        public const string TextWhite        = "#FFFFFF";
        public const string NamePlaceholderFill   = "#123D25E6";
        public const string NamePlaceholderStroke = "#6EE7B7";
        public const string NamePlaceholderText   = "#F0FFF7";
    }

    /// <summary>
    /// Default sizes for newly created parts, in the same units as GridSize.
    /// </summary>
    public static class Defaults
    {
        /// <summary>Grid size (2.54 units = one electronics 0.1-inch grid).</summary>
        public const float GridSize = 2.54f;
        /// <summary>Visual body rectangle width placeholder.</summary>
        public const float BodyRectWidth = 4f;
        /// <summary>
        /// Body rectangle, circle and cut circle all share the same default size as BodyRectWidth.
        /// </summary>
        public const float BodyRectHeight = 4f;
        public const float BodyCircleDiameter = 4f;
        public const float BodyCutCircleDiameter = 4f;
        public const float SmdWidth = 1.6f;
        public const float SmdHeight = 0.8f;
        /// <summary>
        /// The hole is half the pin diameter (0.8 of 1.6), which leaves a ring around it.
        /// </summary>
        public const float PinHoleDiameter = 0.8f;
        public const float PinDiameter = 1.6f;
        public const float IcNotchWidth = 1.6f;
        public const float IcNotchHeight = 1.0f;
    }

    /// <summary>
    /// Stroke widths, radii, dash patterns and distance thresholds, all in canvas units.
    /// </summary>
    public static class Metrics
    {
        /// <summary>
        /// Each handle hover radius below is larger than HandleRadius, stepping down from halo to
        /// ring to fill so the layers nest.
        /// </summary>
        public const float DefaultStrokeWidth = 0.2f;
        public const float SelectionStrokeWidth = 0.15f;
        public const float GuideStrokeWidth = 0.0375f;
        public const float PadStrokeWidth = 0.15f;
        public const float DefaultCornerRadius = 0.2f;
        public const float HandleRadius = 0.0875f;
        public const float HandleHoverHaloRadius = 0.2125f;
        public const float HandleHoverRingRadius = 0.1625f;
        public const float HandleHoverFillRadius = 0.125f;
        public const float HandleHoverRingStrokeWidth = 0.03f;
        /// <summary>
        /// The hit radius is far larger than the drawn handle radius, so a handle can be grabbed
        /// without landing exactly on it.
        /// </summary>
        public const float HandleHitRadius = 1.5f;
        public const float CreationDotRadius = 0.0625f;
        public const float GridCrosshairDotRadius = 0.1f;
        public const float HitSlop = 0.6f;
        
        /// <summary>
        /// Each Pcb value here and in the guide group below is exactly four times its plain
        /// counterpart, for example 0.35 = 4 × 0.0875 and 0.12 = 4 × 0.03.
        /// </summary>
        public const float PcbHandleRadius            = 0.35f;
        public const float PcbHandleHoverHaloRadius   = 0.85f;
        public const float PcbHandleHoverRingRadius   = 0.65f;
        public const float PcbHandleHoverFillRadius   = 0.5f;
        public const float PcbHandleHoverRingStrokeWidth = 0.12f;

        public const float PcbGuideStrokeWidth        = 0.15f;
        public const float PcbGuideDashLength         = 0.45f;
        public const float PcbGuideDotLength          = 0.01f;
        public const float PcbGuideGap                = 0.35f;
        public const float PcbGuideDotGap             = 0.35f;

        /// <summary>
        /// Guide pattern for the plain scale; the dot length is tiny compared with the gaps, so it
        /// shows as a point between dashes.
        /// </summary>
        public const float GuideDashLength = 0.1125f;
        public const float GuideDotLength = 0.0025f;
        public const float GuideGap = 0.0875f;
        public const float GuideDotGap = 0.0875f;
        /// <summary>
        /// MinDragPreviewDistance is lower than MinDragDistance, so a preview can appear for
        /// movements shorter than the ones counted as a drag.
        /// </summary>
        public const float MinDragDistance = 0.3f;
        public const float MinDragPreviewDistance = 0.1f;
        public const float BoxSelectDistanceThreshold = 1f;
        public const float BezierTension = 0.45f;
        public const float BezierMinimumDistance = 1.2f;
        public const float DefaultTextSize = 0.8f;
        public const float SmdLabelSize = 0.65f;
        /// <summary>
        /// Pin labels have a range from 0.45 to 0.7, not one fixed size like DefaultTextSize and
        /// SmdLabelSize.
        /// </summary>
        public const float PinLabelMinSize = 0.45f;
        public const float PinLabelMaxSize = 0.7f;
    }
}
