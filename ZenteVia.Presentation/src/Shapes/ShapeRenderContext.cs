using ZenteVia.Domain.ValueObjects;
using ZenteVia.Presentation.Constants;
using ZenteVia.Presentation.Geometry;
using ZenteVia.Presentation.Models;
using SkiaSharp;

namespace ZenteVia.Presentation.Shapes;

/// <summary>
/// Encapsulates the rendering environment (paints, configurations, and services)
/// required by shape handlers to execute painting operations.
/// </summary>
public sealed class ShapeRenderContext
{
    /// <summary>
    /// Gets the target Skia canvas to paint on.
    /// </summary>
    public required SKCanvas Canvas { get; init; }

    /// <summary>
    /// Gets the geometry service to compute snapping, bounds, and priority regions.
    /// </summary>
    public required IComponentEditorGeometryService GeometryService { get; init; }

    /// <summary>
    /// Gets the stroke paint style for body outlines and shapes.
    /// </summary>
    public required SKPaint StrokePaint { get; init; }

    /// <summary>
    /// Gets the fill paint style for body outlines and shapes.
    /// </summary>
    public required SKPaint FillPaint { get; init; }

    /// <summary>
    /// Gets the fill paint style for hole pads.
    /// </summary>
    public required SKPaint PadPaint { get; init; }
    /// <summary>
    /// Gets the stroke paint style for pins.
    /// </summary>
    public required SKPaint PinPaint { get; init; }

    /// <summary>
    /// Gets the regular text rendering paint.
    /// </summary>
    public required SKPaint TextPaint { get; init; }

    /// <summary>
    /// Gets the active font rendering size.
    /// </summary>
    public required SKFont TextFont { get; init; }

    /// <summary>
    /// Gets the highlight paint style for selected elements.
    /// </summary>
    public required SKPaint SelectedPaint { get; init; }

    /// <summary>
    /// Gets the outline paint style for ghost previews.
    /// </summary>
    public required SKPaint GhostPaint { get; init; }

    /// <summary>
    /// Gets the fill paint style for ghost previews.
    /// </summary>
    public required SKPaint GhostFillPaint { get; init; }

    /// <summary>
    /// Gets the fill paint style for ghost previews.
    /// </summary>
    public required SKPaint GhostPadPaint { get; init; }

    /// <summary>
    /// Gets the style for primary control point handles.
    /// </summary>
    public required SKPaint TraceHandlePaint { get; init; }

    /// <summary>
    /// Gets the style for secondary control point guides.
    /// </summary>
    public required SKPaint TraceHandleGuidePaint { get; init; }

    /// <summary>
    /// Gets the paint style for general close geometric features (like angle texts).
    /// </summary>
    public required SKPaint DotPaint { get; init; }

    /// <summary>
    /// Gets the paint style for the crosshair snapping indicator.
    /// </summary>
    public required SKPaint CrosshairDotPaint { get; init; }

    /// <summary>
    /// Gets the currently hovered control handle, or null if none is hovered.
    /// </summary>
    public (ComponentEditorShape Shape, CurveHandle Handle)? HoveredHandle { get; init; }

    /// <summary>
    /// Gets the semi-transparent white halo paint style drawn behind hovered handles.
    /// </summary>
    public SKPaint? HandleHoverHaloPaint { get; init; }

    /// <summary>
    /// Gets the thick, high-contrast outline ring stroke paint for hovered handles.
    /// </summary>
    public SKPaint? HandleHoverRingPaint { get; init; }

    /// <summary>
    /// Gets the low-contrast internal color fill paint for hovered handles.
    /// </summary>
    public SKPaint? HandleHoverFillPaint { get; init; }

    /// <summary>
    /// Gets the current zoom scale of the editor viewport, used for inverse-scaling handles.
    /// </summary>
    public float ZoomScale { get; init; } = 1.0f;

    /// <summary>
    /// Draws an inverse-scaled control point handle on canvas with high-contrast visual feedback.
    /// </summary>
    /// <param name="pt">The world coordinates of the handle.</param>
    /// <param name="isHovered">Whether the mouse is hovering over the handle.</param>
    /// <param name="defaultPaint">The paint style used when no hover fill applies; defaults to the trace handle paint.</param>
    public void DrawControlPoint(
        Vector2 pt,
        bool isHovered,
        SKPaint? defaultPaint = null)
    {
        // Falls back to the trace handle paint when no paint is given, so callers can omit the
        // argument for ordinary handles.
        var basePaint = defaultPaint ?? TraceHandlePaint;
        // All handle radii are multiplied by the zoom scale, so the handle keeps a steady
        // on-screen size only if ZoomScale holds the inverse of the viewport zoom.
        var scale = ZoomScale;

        // Hovered handles are drawn in three layers from largest to smallest (halo 0.2125, ring
        // 0.1625, fill 0.125 times the scale), so each later circle sits on top of the one before.
        // Changing the order would hide the inner layers.
        if (isHovered)
        {
            // Draw translucent white halo behind the handle
            if (HandleHoverHaloPaint is not null)
                Canvas.DrawCircle(pt.X, pt.Y, ComponentEditorConstants.Metrics.HandleHoverHaloRadius * scale, HandleHoverHaloPaint);

            // Draw the high-contrast selection ring outline
            if (HandleHoverRingPaint is not null)
            {
                // The ring's stroke width is set on the shared paint on every call, so it follows
                // the current zoom. This also changes the paint for anyone else who uses it.
                HandleHoverRingPaint.StrokeWidth = ComponentEditorConstants.Metrics.HandleHoverRingStrokeWidth * scale;
                // At a scale of 1 the ring stroke is 0.03 wide, so it covers about 0.1475 to
                // 0.1775 and stays inside the 0.2125 halo.
                Canvas.DrawCircle(pt.X, pt.Y, ComponentEditorConstants.Metrics.HandleHoverRingRadius * scale, HandleHoverRingPaint);
            }

            // Draw the low-contrast internal color fill
            if (HandleHoverFillPaint is not null)
                Canvas.DrawCircle(pt.X, pt.Y, ComponentEditorConstants.Metrics.HandleHoverFillRadius * scale, HandleHoverFillPaint);
            else
                Canvas.DrawCircle(pt.X, pt.Y, ComponentEditorConstants.Metrics.HandleHoverFillRadius * scale, basePaint);
        }
        else
        {
            // An idle handle is smaller than a hovered one (0.0875 against 0.125 times the scale),
            // so the hover state is visible even when none of the hover paints are set.
            Canvas.DrawCircle(pt.X, pt.Y, ComponentEditorConstants.Metrics.HandleRadius * scale, basePaint);
        }
    }

    /// <summary>
    /// Parses a string as an SKColor hexadecimal color, returning the default color if it fails.
    /// </summary>
    /// <param name="colorHex">The string hex color (e.g. "#RRGGBB" or "#AARRGGBB").</param>
    /// <param name="defaultColor">The default color to return on parse failure.</param>
    public static SKColor ParseColorOrDefault(string colorHex, SKColor defaultColor)
    {
        // Null, empty or whitespace input goes straight to the default color without trying to
        // parse.
        if (!string.IsNullOrWhiteSpace(colorHex))
        {
            var hex = colorHex.Trim();
            // A missing leading '#' is added before parsing, so "FF0000" and "#FF0000" are read
            // the same way.
            if (SKColor.TryParse(hex.StartsWith('#') ? hex : "#" + hex, out var parsed))
                return parsed;
        }
        return defaultColor;
    }
}
