/*
 * Renders one frame of the PCB editing canvas with SkiaSharp from a PCBCanvasViewModel. Render
 * first applies the DPI and viewport transform, then draws the grid, board outline, placement
 * preview, components with their pins, traces, routing preview, violation markers and marquee, in
 * that order, so later layers cover earlier ones. It then restores the transform and draws the
 * cursor badge in raw screen pixels. Paints, fonts and paths are long-lived fields reused every
 * frame, and several shared paints have their color or stroke width rewritten just before each
 * item is drawn. The board outline path is cached against its SVG string, and Dispose releases the
 * Skia resources.
 */
using System;
using System.Globalization;
using System.Linq;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Presentation.Constants;
using ZenteVia.Presentation.Drawing;
using ZenteVia.Presentation.Models;
using ZenteVia.Presentation.Rendering.Symbols;
using ZenteVia.Presentation.Viewport;
using ZenteVia.Presentation.ViewModels;
using SkiaSharp;

namespace ZenteVia.Presentation.Rendering;

public partial class PCBCanvasRenderer : IPCBCanvasRenderer, IDisposable
{
    /// <summary>
    /// Guards Dispose(bool) so that a second Dispose call returns without disposing anything again.
    /// </summary>
    private bool _disposed;
    /// <summary>
    /// Both registries fall back to their singleton instances when the constructor gets null, so
    /// they are never null after construction.
    /// </summary>
    private readonly IDrawingShapeRegistry _drawingShapeRegistry;
    private readonly IComponentSymbolPainterRegistry _symbolPainterRegistry;

    // Paints
    private SKPaint? _gridPaint;
    private SKPaint? _componentPaint;
    private SKPaint? _componentSelectedPaint;
    private SKPaint? _componentTextPaint;
    private SKPaint? _componentSelectedTextPaint;
    private SKPaint? _componentSelectedLabelBackgroundPaint;
    private SKFont? _componentTextFont;
    private SKPaint? _pinPaint;
    private SKPaint? _pinIOPaint;
    private SKPaint? _pinPowerPaint;
    private SKPaint? _pinGroundPaint;
    /// <summary>
    /// Starts as default! and is read without a null check in DrawPins for every pin, so it must be
    /// assigned before the first Render that draws a footprint with pins.
    /// </summary>
    private IPinPaintPalette _pinPaintPalette = default!;
    private SKPaint? _tracePaint;
    private SKPaint? _traceSelectedPaint;
    private SKPaint? _routingPreviewPaint;
    private SKPaint? _traceHandlePaint;
    private SKPaint? _traceHandleGuidePaint;
    private SKPaint? _traceHandleHoverHaloPaint;
    private SKPaint? _traceHandleHoverRingPaint;
    private SKPaint? _traceHandleHoverFillPaint;
    private readonly CanvasCursorBadgeRenderer _cursorBadgeRenderer = new();
    private SKPaint? _violationPaint;
    private SKPaint? _violationRectFillPaint;
    private SKPaint? _violationTriangleBorderPaint;
    private SKPaint? _marqueePaint;
    private SKPaint? _marqueeStrokePaint;
    private SKPaint? _boardOutlinePaint;
    private SKPaint? _boardHandlePaint;
    private SKPaint? _pinOutlinePaint;
    private SKPaint? _pinPowerOutlinePaint;
    private SKPaint? _pinGroundOutlinePaint;
    private SKPaint? _pinIOOutlinePaint;
    private SKPaint? _drillHolePaint;
    private SKPaint? _pinHighlightPaint;
    private SKPaint? _pinPlusPaint;
    private SKPaint? _junctionGlowPaint;
    private SKPaint? _junctionRingPaint;
    private SKPathEffect? _haloDashEffect;
    private SKPathEffect? _traceHandleGuideDashEffect;

    // Caches
    private SKPaint? _sharedBodyPaint;
    private SKPaint? _sharedSelectHaloPaint;
    private SKPaint? _lockShadowPaint;
    private SKPaint? _lockBodyPaint;
    private SKPaint? _lockKeyholePaint;
    private SKPaint? _lockShacklePaint;
    private SKPath? _lockShacklePath;

    private SKPaint? _pinStartGlowPaint;
    private SKPaint? _pinStartRingPaint;
    private SKPaint? _pinHoverGlowPaint;
    private SKPaint? _pinHoverRingPaint;
    private SKPaint? _pinGuidePaint;
    private SKPaint? _customPinFillPaint;
    private SKPaint? _customPinStrokePaint;
    private SKPaint? _placementPreviewPaint;
    private SKPaint? _placementPreviewTextPaint;
    private SKPaint? _placementPreviewLayerPaint;
    private SKPaint? _dynamicStrokePaint;
    private SKPaint? _dynamicFillPaint;
    private SKPaint? _dynamicTextPaint;
    private SKFont? _dynamicTextFont;
    private SKPath? _violationTrianglePath;
    private SKPaint? _violationTrianglePaint;
    private SKFont? _violationExclamationFont;
    private SKPaint? _violationExclamationPaint;
    private SKPaint? _crosshairPaint;

    /// <summary>
    /// The SVG string and the path parsed from it form a pair. DrawBoardOutline compares the string
    /// to decide whether to re-parse, and ClearBoardOutlineCache resets both together.
    /// </summary>
    private string? _cachedBoardOutlineSvg;
    private SKPath? _cachedBoardOutlinePath;
    /// <summary>
    /// Used only to map the mouse's world position to screen pixels for the cursor badge, after the
    /// canvas transform has been restored.
    /// </summary>
    private readonly IPCBCanvasViewport _viewport = new PCBCanvasViewport();

    /// <summary>
    /// Pass registries to swap in other shape handlers or symbol painters. InitializeSkiaResources
    /// runs last, after both registries are set.
    /// </summary>
    public PCBCanvasRenderer(
        IDrawingShapeRegistry? drawingShapeRegistry = null,
        IComponentSymbolPainterRegistry? symbolPainterRegistry = null)
    {
        _drawingShapeRegistry = drawingShapeRegistry ?? DrawingShapeRegistry.Instance;
        _symbolPainterRegistry = symbolPainterRegistry ?? ComponentSymbolPainterRegistry.Instance;
        InitializeSkiaResources();
    }

    /// <summary>Clears the cached board outline path (call when the outline is replaced).</summary>
    public void ClearBoardOutlineCache()
    {
        _cachedBoardOutlinePath?.Dispose();
        _cachedBoardOutlinePath = null;
        _cachedBoardOutlineSvg = null;
    }

    /// <summary>
    /// Drawn in place of the trace's own color whenever the trace id is in InvalidTraceIds.
    /// </summary>
    private static readonly SKColor TraceInvalidColor = SkiaPalette.ErrorRed;
    private static readonly SKColor JunctionLinearColor = SkiaPalette.WarningAmber;
    private static readonly SKColor JunctionIndependentColor = SkiaPalette.PurpleIndependent;
    private static readonly SKColor JunctionSmoothColor = SkiaPalette.BrandEmerald;

    /// <summary>
    /// dipWidth is the surface width in device-independent units. Its ratio to info.Width gives the
    /// pixel density, and everything between Save and Restore is drawn in world coordinates.
    /// </summary>
    public void Render(SKCanvas canvas, SKImageInfo info, float dipWidth, PCBCanvasViewModel viewModel)
    {
        // A null view model leaves the canvas untouched, without even clearing it.
        if (viewModel == null) return;

        canvas.Clear(SkiaPalette.Background);

        float width = info.Width;
        // For example, 2000 pixels across 1000 DIPs gives dpiScale 2. A dipWidth of zero or less
        // falls back to 1 rather than dividing by zero.
        float dpiScale = dipWidth > 0 ? width / dipWidth : 1f;

        canvas.Save();

        // Apply Scale/Pan Transformation
        canvas.Scale(dpiScale * viewModel.Viewport.Scale);
        canvas.Translate(viewModel.Viewport.X / viewModel.Viewport.Scale, viewModel.Viewport.Y / viewModel.Viewport.Scale);

        // The draw order sets the stacking. Traces are drawn after components so wires stay
        // visible over bodies, and markers and the marquee are drawn last so they are never
        // covered.
        DrawGrid(canvas, info, dpiScale, viewModel);
        DrawBoardOutline(canvas, viewModel);
        DrawPlacementPreview(canvas, viewModel);
        DrawComponents(canvas, viewModel);
        DrawTraces(canvas, viewModel);
        if (viewModel.RoutingPreview != null)
        {
            DrawRoutingPreview(canvas, viewModel);
        }
        DrawViolationMarkers(canvas, viewModel);
        if (viewModel.Marquee != null)
        {
            DrawMarquee(canvas, viewModel);
        }

        canvas.Restore();

        // The badge is drawn after Restore, so it uses pixel coordinates and is not scaled with
        // zoom. It needs the renderer enabled, the mouse inside the canvas and a badge type other
        // than None.
        if (_cursorBadgeRenderer.IsEnabled
            && viewModel.IsMouseInside
            && viewModel.CursorBadgeType != CanvasCursorBadgeType.None)
        {
            var screenPos = _viewport.WorldToScreen(viewModel.MousePosition, viewModel.Viewport, dpiScale);
            _cursorBadgeRenderer.DrawBadge(
                canvas,
                screenPos,
                viewModel.CursorBadgeType,
                info.Width,
                info.Height);
        }
    }

    /// <summary>
    /// Draws one dot per grid intersection, but only across the visible world rectangle, so the
    /// cost depends on the number of dots on screen rather than the board size.
    /// </summary>
    private void DrawGrid(SKCanvas canvas, SKImageInfo info, float dpiScale, PCBCanvasViewModel viewModel)
    {
        if (!viewModel.IsGridVisible) return;

        float gridSize = viewModel.GridSize;
        // A grid size of zero or less would make the loops never advance, so 25.4 is used instead.
        if (gridSize <= 0) gridSize = 25.4f;
        var vp = viewModel.Viewport;

        float gridPixelSpacing = gridSize * vp.Scale * dpiScale;
        // Skips the grid entirely once dots would be closer than 6 pixels. For example, a grid of
        // 25.4 at Scale 0.2 and dpiScale 1 gives 5.08 pixels, so nothing is drawn.
        if (gridPixelSpacing < 6f) return;

        // The surface size is converted to DIPs because Viewport.X and Y are in DIPs.
        float logicalWidth = info.Width / dpiScale;
        float logicalHeight = info.Height / dpiScale;

        // This inverts the Render transform. The world point at the top-left of the screen is
        // −X/Scale, and the visible span is the logical width divided by Scale.
        float startWorldX = -vp.X / vp.Scale;
        float startWorldY = -vp.Y / vp.Scale;
        float endWorldX = startWorldX + logicalWidth / vp.Scale;
        float endWorldY = startWorldY + logicalHeight / vp.Scale;

        // The dot radius grows with the grid size: 1.2 at 25.4 and 0.6 at 12.7 world units.
        float dotRadius = (gridSize / 25.4f) * 1.2f;

        // Starting on a grid multiple keeps the dots fixed to the world while panning. For
        // example, a start of −37 with grid 25.4 floors to −2 and begins at −50.8.
        float snappedStartX = float.Floor(startWorldX / gridSize) * gridSize;
        float snappedStartY = float.Floor(startWorldY / gridSize) * gridSize;

        // The bounds are inclusive, so a dot that lies exactly on the right or bottom edge is
        // still drawn.
        for (float x = snappedStartX; x <= endWorldX; x += gridSize)
        {
            for (float y = snappedStartY; y <= endWorldY; y += gridSize)
            {
                canvas.DrawCircle(x, y, dotRadius, _gridPaint!);
            }
        }
    }

    /// <summary>
    /// Draws the board as the parsed SVG outline when one is set, and otherwise as a rectangle from
    /// the origin to BoardWidth×BoardHeight with a drag handle at its bottom-right corner.
    /// </summary>
    private void DrawBoardOutline(SKCanvas canvas, PCBCanvasViewModel viewModel)
    {
        float boardW = viewModel.BoardWidth;
        float boardH = viewModel.BoardHeight;

        // When an SVG outline is present, this branch returns early, so no corner handle is drawn
        // for custom outlines.
        if (!string.IsNullOrEmpty(viewModel.BoardOutlinePath))
        {
            // Re-parses only when the SVG text changes. If ParseSvgPathData returns null for
            // unparsable text, that null is cached with the string, so the same text is not parsed
            // again every frame.
            if (_cachedBoardOutlineSvg != viewModel.BoardOutlinePath)
            {
                _cachedBoardOutlinePath?.Dispose();
                _cachedBoardOutlinePath = SKPath.ParseSvgPathData(viewModel.BoardOutlinePath);
                _cachedBoardOutlineSvg = viewModel.BoardOutlinePath;
            }
            // A cached null path means the SVG failed to parse, so the plain rectangle is drawn
            // instead.
            if (_cachedBoardOutlinePath != null)
            {
                canvas.DrawPath(_cachedBoardOutlinePath, _boardOutlinePaint!);
            }
            else
            {
                var rect = new SKRect(0, 0, boardW, boardH);
                canvas.DrawRect(rect, _boardOutlinePaint!);
            }
            return;
        }
        else
        {
            // With no SVG set, any stale cached path is freed, so switching back to an outline
            // later forces a fresh parse.
            _cachedBoardOutlinePath?.Dispose();
            _cachedBoardOutlinePath = null;
            _cachedBoardOutlineSvg = null;
            SKRect rect = new SKRect(0, 0, boardW, boardH);
            canvas.DrawRect(rect, _boardOutlinePaint!);
        }

        // Board handle (bottom-right corner drag handle)
        if (viewModel.IsBoardHandleHovered)
        {
            // The hovered handle is four concentric circles drawn from the largest radius (1.5) to
            // the smallest (0.45), so each smaller circle paints over the larger ones.
            canvas.DrawCircle(boardW, boardH, 1.5f, _traceHandleHoverHaloPaint!);
            canvas.DrawCircle(boardW, boardH, 1.1f, _traceHandleHoverRingPaint!);
            canvas.DrawCircle(boardW, boardH, 0.8f, _boardHandlePaint!);
            canvas.DrawCircle(boardW, boardH, 0.45f, _traceHandleHoverFillPaint!);
            return;
        }

        // The resting handle is a 0.8 disc with a 0.4 dot in the outline paint on top.
        canvas.DrawCircle(boardW, boardH, 0.8f, _boardHandlePaint!);
        canvas.DrawCircle(boardW, boardH, 0.4f, _boardOutlinePaint!);
    }

    /// <summary>
    /// Components whose footprint cannot be resolved are skipped. Each drawn component gets its own
    /// save, translate and rotate, so the body, label, symbol, lock icon and pins all share the
    /// component-local frame.
    /// </summary>
    private void DrawComponents(SKCanvas canvas, PCBCanvasViewModel viewModel)
    {
        if (viewModel.Components == null) return;

        foreach (var component in viewModel.Components)
        {
            var footprint = viewModel.GetFootprint(component.FootprintId);
            if (footprint == null) continue;
            bool isJunction = footprint.IsJunction();

            bool isSelected = viewModel.SelectedIds.Contains(component.Id);
            // A component also counts as hovered when a pin on it is hovered. The appended "."
            // stops component "R1" from matching pin "R10.1", because "R10.1" does not start with
            // "R1.".
            bool isHovered = string.Equals(viewModel.HoveredCompId, component.Id, StringComparison.OrdinalIgnoreCase)
                             || (viewModel.HoveredPinId != null && viewModel.HoveredPinId.StartsWith(component.Id + ".", StringComparison.OrdinalIgnoreCase));

            // A junction is shown when any selected trace starts or ends on one of its pins. This
            // scans every trace for every unselected junction.
            bool isJunctionConnectedToSelectedTrace = !isSelected && isJunction
                && viewModel.Traces.Any(t => viewModel.SelectedIds.Contains(t.Id) && (t.FromPinId.StartsWith(component.Id + ".", StringComparison.OrdinalIgnoreCase) || t.ToPinId.StartsWith(component.Id + ".", StringComparison.OrdinalIgnoreCase)));

            // Junctions are invisible unless selected, hovered or attached to a selected trace.
            // Other components are always drawn.
            if (!isJunction || isSelected || isHovered || isJunctionConnectedToSelectedTrace)
            {
                canvas.Save();
                // Translate to component CENTER (Position is now the center)
                canvas.Translate(component.Position.X, component.Position.Y);
                // Position is the component's center, so the rotation turns it around its own
                // middle, and the body bounds are laid out around that origin.
                canvas.RotateDegrees(component.Rotation);

                if (!isJunction)
                {
                    // 1. Calculate Component Dimensions and Body
                    float compWidth = component.Width > 0 ? component.Width : (float)footprint.Size.Width;
                    float compHeight = component.Height > 0 ? component.Height : (float)footprint.Size.Height;
                    // A positive Width or Height on the component overrides the footprint size, so
                    // a resized instance keeps its footprint. DrawDynamicSymbol later scales the
                    // symbol by the same ratio.
                    var bodyRect = ZenteVia.Presentation.Helpers.PinRenderingHelper.CalculateBodyBounds(footprint, compWidth, compHeight);
                    
                    string outlineType = footprint.EffectiveOutline;
                    float bodyRadius = Math.Max(bodyRect.Width, bodyRect.Height) / 2f;

                    // 2. Extract component custom color
                    SKColor compColor = ZenteVia.Presentation.Helpers.PinRenderingHelper.ResolveComponentColor(
                        component.Color, null);

                    // The component has a custom color only when Color is non-blank and parses as
                    // a color once a missing leading '#' is added. For example, "ff0000" is tried
                    // as "#ff0000".
                    bool hasCustomCompColor = !string.IsNullOrWhiteSpace(component.Color) && 
                                              SKColor.TryParse(component.Color!.Trim().StartsWith('#') ? component.Color.Trim() : "#" + component.Color.Trim(), out _);

                    // 3. Configure fill color and stroke width
                    _sharedBodyPaint!.Color = compColor;
                    // The shared body paint is reconfigured for each component. When both flags
                    // are set, selection wins over hover.
                    _sharedBodyPaint.StrokeWidth = isSelected ? 0.20f : (isHovered ? 0.22f : 0.2f);

                    bool isNone = string.Equals(outlineType, "none", StringComparison.OrdinalIgnoreCase);
                    bool isPath = string.Equals(outlineType, "path", StringComparison.OrdinalIgnoreCase);

                    // Draw blue selection locator glow behind selected components
                    if (isSelected)
                    {
                        // The rectangle halo is the body inflated by 0.4 on every side. Circle
                        // halos use the body radius plus the same 0.4.
                        var haloRect = bodyRect;
                        haloRect.Inflate(0.4f, 0.4f);

                        // For path outlines the halo follows the first Line shape of the symbol
                        // instead of a rectangle. If no such shape exists, the rectangle halo
                        // below is used.
                        if (isPath && footprint.Symbol?.Shapes.Any(s => s.Type == DrawingShapeType.Line) == true)
                        {
                            var pathShape = footprint.Symbol.Shapes.First(s => s.Type == DrawingShapeType.Line);
                            using var pathShapePath = ParsePathPoints(pathShape.Points);
                            if (pathShapePath != null)
                            {
                                var origBounds = pathShapePath.Bounds;
                                // The parsed points are moved so that their bounding-box center
                                // lands on the shape's X,Y. A drift of 0.1 or less is left as is.
                                if (Math.Abs(origBounds.MidX - pathShape.X) > 0.1f ||
                                    Math.Abs(origBounds.MidY - pathShape.Y) > 0.1f)
                                {
                                    pathShapePath.Offset(pathShape.X - origBounds.MidX, pathShape.Y - origBounds.MidY);
                                }

                                canvas.DrawPath(pathShapePath, _sharedSelectHaloPaint!);
                            }
                        }
                        else if (outlineType.Equals("circle", StringComparison.OrdinalIgnoreCase))
                        {
                            canvas.DrawCircle(bodyRect.MidX, bodyRect.MidY, bodyRadius + 0.4f, _sharedSelectHaloPaint!);
                        }
                        else if (outlineType.Equals("cut_circle", StringComparison.OrdinalIgnoreCase))
                        {
                            using var pathObj = new SKPath();
                            SKRect ovalRect = new SKRect(bodyRect.MidX - (bodyRadius + 0.4f), bodyRect.MidY - (bodyRadius + 0.4f),
                                                         bodyRect.MidX + bodyRadius + 0.4f, bodyRect.MidY + bodyRadius + 0.4f);
                            // Skia measures angles clockwise from +X with y pointing down.
                            // Starting at 30° and sweeping 300° leaves a 60° gap centered on the
                            // right side, and Close joins the two ends with a straight chord.
                            pathObj.ArcTo(ovalRect, 30, 300, true);
                            pathObj.Close();
                            canvas.DrawPath(pathObj, _sharedSelectHaloPaint!);
                        }
                        else
                        {
                            canvas.DrawRoundRect(haloRect, 0.6f, 0.6f, _sharedSelectHaloPaint!);
                        }
                    }

                    // 4. Draw fallback body if no matching symbol shape exists
                    if (!isNone && !isPath)
                    {
                        // The fallback body is drawn only when the outline name does not parse to
                        // a DrawingShapeType, or the symbol has no shape of that type. Otherwise
                        // the symbol draws the body itself, and "none" and "path" draw no
                        // fallback.
                        bool hasMatchingSymbolShape = Enum.TryParse<DrawingShapeType>(outlineType, true, out var outlineShapeType) &&
                                                      footprint.Symbol?.Shapes.Any(s => s.Type == outlineShapeType) == true;

                        if (!hasMatchingSymbolShape)
                        {
                            if (outlineType.Equals("circle", StringComparison.OrdinalIgnoreCase))
                            {
                                canvas.DrawCircle(bodyRect.MidX, bodyRect.MidY, bodyRadius, _sharedBodyPaint);
                            }
                            else if (outlineType.Equals("cut_circle", StringComparison.OrdinalIgnoreCase))
                            {
                                using var pathObj = new SKPath();
                                SKRect ovalRect = new SKRect(bodyRect.MidX - bodyRadius, bodyRect.MidY - bodyRadius,
                                                             bodyRect.MidX + bodyRadius, bodyRect.MidY + bodyRadius);
                                pathObj.ArcTo(ovalRect, 30, 300, true);
                                pathObj.Close();
                                canvas.DrawPath(pathObj, _sharedBodyPaint);
                            }
                            else
                            {
                                canvas.DrawRoundRect(bodyRect, 0.4f, 0.4f, _sharedBodyPaint);
                            }
                        }
                    }

                    // 5. Draw label at top of component
                    float labelTop = bodyRect.Top - 0.8f;
                    // The label baseline sits 0.8 above the body top and is centered horizontally.
                    // It is in the rotated frame, so it turns with the component.
                    float labelLeft = bodyRect.MidX;

                    // Draw label highlight when selected or hovered
                    if (isSelected || isHovered)
                    {
                        float textWidth = _componentTextFont!.MeasureText(component.Name);
                        // The background extends 1.3 above the baseline to cover the glyph height
                        // and 0.4 below it, with 0.4 padding beyond each side of the measured text
                        // width.
                        var textBg = new SKRect(labelLeft - textWidth / 2 - 0.4f, labelTop - 1.3f, labelLeft + textWidth / 2 + 0.4f, labelTop + 0.4f);
                        canvas.DrawRoundRect(textBg, 0.3f, 0.3f, _componentSelectedLabelBackgroundPaint!);
                    }

                    canvas.DrawText(component.Name, labelLeft, labelTop, SKTextAlign.Center, _componentTextFont!, isSelected || isHovered ? _componentSelectedTextPaint! : _componentTextPaint!);

                    if (footprint.Symbol != null)
                    {
                        // When the footprint has a declarative symbol, it is drawn scaled from
                        // footprint size to component size, tinted by the resolved component
                        // color.
                        DrawDynamicSymbol(canvas, footprint.Symbol, compColor,
                                          compWidth, compHeight, (float)footprint.Size.Width, (float)footprint.Size.Height, hasCustomCompColor);
                    }
                    else
                    {
                        // Footprints without a symbol go to a painter chosen by Kind. The painter
                        // receives the body paint, the half width and half height, and the pin
                        // count.
                        var symbolPainter = _symbolPainterRegistry.GetPainter(footprint.Kind);
                        var symbolContext = new ComponentSymbolRenderContext(
                            _sharedBodyPaint,
                            compWidth / 2f,
                            compHeight / 2f,
                            footprint.Pins.Count);
                        symbolPainter.Paint(canvas, symbolContext);
                    }

                    // The lock icon sits inside the body's top-right corner, 0.2 in from the right
                    // and top edges. Its own save and translate let the icon use fixed coordinates
                    // from 0 to about 1.4.
                    if (component.Locked == true)
                    {
                        float iconSize = 1.4f;
                        float paddingX = 0.2f;
                        float paddingY = 0.2f;
                        
                        float iconX = bodyRect.Right - iconSize - paddingX;
                        float iconY = bodyRect.Top + paddingY;

                        canvas.Save();
                        canvas.Translate(iconX, iconY);

                        // Draw lock shadow and body
                        SKRect lockBodyRect = new SKRect(0f, 0.6f, 1.2f, 1.3f);
                        // The same rectangle is drawn twice, first with the shadow paint and then
                        // with the body paint on top.
                        canvas.DrawRoundRect(lockBodyRect, 0.15f, 0.15f, _lockShadowPaint!);
                        canvas.DrawRoundRect(lockBodyRect, 0.15f, 0.15f, _lockBodyPaint!);

                        // Draw lock keyhole
                        canvas.DrawCircle(0.6f, 0.95f, 0.12f, _lockKeyholePaint!);

                        // Draw lock shackle
                        canvas.DrawPath(_lockShacklePath!, _lockShacklePaint!);

                        canvas.Restore();
                    }
                }

                // Pins are drawn for every visible component, junctions included, before the
                // component's transform is restored.
                DrawPins(canvas, footprint, component.Id, viewModel);

                canvas.Restore();
            }
        }
    }

    /// <summary>
    /// Each pin is drawn in its own frame: translated to LocalPos inside the component frame, then
    /// rotated by the pin's own angle. Hover and routing decorations go under the pad, and the
    /// polarity mark goes over it.
    /// </summary>
    private void DrawPins(SKCanvas canvas, ComponentDefinition footprint, string componentId, PCBCanvasViewModel viewModel)
    {
        foreach (var pin in footprint.Pins)
        {
            canvas.Save();
            canvas.Translate(pin.LocalPos.X, pin.LocalPos.Y);
            if (pin.Rotation != 0)
            {
                canvas.RotateDegrees(pin.Rotation);
            }

            // The helper returns the drill radius and the pad radius. The pad radius sets the size
            // of the decoration rings, through-hole pads without explicit dimensions, and the
            // plus-sign offset.
            var (drillRadius, radius) = ZenteVia.Presentation.Helpers.PinRenderingHelper.CalculatePinDimensions(pin, footprint);

            // Construct pin ID (ComponentId.PinId, as the main view model composes it) for hover check
            string pinId = componentId + "." + pin.Id;
            // This id format must match how HoveredPinId and the trace pin ids are built, or hover
            // and start-pin glows will never light.
            bool isHovered = string.Equals(viewModel.HoveredPinId, pinId, StringComparison.OrdinalIgnoreCase);

            bool isRouting = viewModel.IsRouting;
            bool isRouteMode = viewModel.InteractionMode == ZenteVia.Presentation.Models.InteractionMode.Route;

            // While routing or in Route mode, every pin gets at least a guide ring so targets stay
            // visible. The trace's start pin takes precedence over the hovered pin.
            if (isRouting || isRouteMode)
            {
                if (string.Equals(viewModel.RoutingPreview?.Trace?.FromPinId, pinId, StringComparison.OrdinalIgnoreCase))
                {
                    canvas.DrawCircle(0, 0, radius + 0.6f, _pinStartGlowPaint!);
                    canvas.DrawCircle(0, 0, radius + 1.0f, _pinStartRingPaint!);
                }
                else if (isHovered)
                {
                    canvas.DrawCircle(0, 0, radius + 0.8f, _pinHoverGlowPaint!);
                    canvas.DrawCircle(0, 0, radius + 1.2f, _pinHoverRingPaint!);
                }
                else
                {
                    // Pins that are neither the start nor hovered get only the 0.4 guide ring,
                    // smaller than the hover glow (0.8 and 1.2) and the start glow (0.6 and 1.0).
                    canvas.DrawCircle(0, 0, radius + 0.4f, _pinGuidePaint!);
                }
            }
            else if (isHovered)
            {
                // Outside routing, only the hovered pin is marked, with a 0.4 highlight ring.
                canvas.DrawCircle(0, 0, radius + 0.4f, _pinHighlightPaint!);
            }

            // Direction-Aware standard pin colors coding:
            var fillPaint = _pinPaintPalette.GetFillPaint(pin.Type);
            // The palette picks fill and stroke by pin type. A pin's own colors replace them
            // through the shared custom paints, whose color is rewritten for each pin.
            var strokePaint = _pinPaintPalette.GetStrokePaint(pin.Type);

            var (resolvedFillColor, resolvedStrokeColor, hasCustomColors) = ZenteVia.Presentation.Helpers.PinRenderingHelper.ResolvePinColors(
                pin, fillPaint.Color, strokePaint.Color);
            
            SKPaint fillP = fillPaint;
            if (hasCustomColors)
            {
                _customPinFillPaint!.Color = resolvedFillColor;
                _customPinStrokePaint!.Color = resolvedStrokeColor;
                fillP = _customPinFillPaint!;
            }

            // Draw soldering pad
            // Check if we should render specific pad dimensions/shape, otherwise use standard styling
            if (pin.HoleDiameter == null || pin.HoleDiameter <= 0)
            {
                // Default SMD pad or circle pad
                float w = pin.PadWidth > 0 ? (float)pin.PadWidth : (pin.PadDiameter > 0 ? (float)pin.PadDiameter : 1.6f);
                // A missing or zero hole diameter means an SMD pad. Width falls back to
                // PadDiameter, then 1.6. Height falls back to half of PadDiameter with a floor of
                // 0.8, then 0.8. For example, PadDiameter 2 alone gives 2×1.
                float h = pin.PadHeight > 0 ? (float)pin.PadHeight : (pin.PadDiameter > 0 ? (float)Math.Max(0.8f, pin.PadDiameter * 0.5) : 0.8f);

                if (pin.Shape == PinShape.Circle)
                {
                    // For custom width/height circle pads, draw a circle or ellipse center-aligned
                    float cRadius = Math.Max(w, h) / 2f;
                    // Circle pads use half of the larger side as the radius, so a 2×1 pad becomes
                    // a circle of radius 1.
                    canvas.DrawCircle(0, 0, cRadius, fillP);
                }
                else
                {
                    // Non-circular SMD pads use PadCornerRadius when it is positive, and otherwise
                    // a 0.2 corner.
                    float pRadius = (float)(pin.PadCornerRadius > 0 ? pin.PadCornerRadius : 0.2f);
                    var pRect = new SKRect(-w / 2, -h / 2, w / 2, h / 2);
                    canvas.DrawRoundRect(pRect, pRadius, pRadius, fillP);
                }
            }
            else
            {
                // Through-hole pads fall back to PadDiameter, then to the helper's pad radius
                // times two, for missing dimensions. The drill circle is drawn last so the hole
                // shows on top of the pad, with _pinPaint used if the drill paint is null.
                if (pin.Shape == PinShape.Rect)
                {
                    float rw = pin.PadWidth > 0 ? (float)pin.PadWidth : (pin.PadDiameter > 0 ? (float)pin.PadDiameter : radius * 2f);
                    float rh = pin.PadHeight > 0 ? (float)pin.PadHeight : (pin.PadDiameter > 0 ? (float)pin.PadDiameter : radius * 2f);
                    var padRect = new SKRect(-rw / 2f, -rh / 2f, rw / 2f, rh / 2f);
                    canvas.DrawRect(padRect, fillP);
                }
                else if (pin.Shape == PinShape.RoundRect)
                {
                    float cr = (float)(pin.PadCornerRadius > 0 ? pin.PadCornerRadius : 0.2f);
                    float rw = pin.PadWidth > 0 ? (float)pin.PadWidth : (pin.PadDiameter > 0 ? (float)pin.PadDiameter : radius * 2f);
                    float rh = pin.PadHeight > 0 ? (float)pin.PadHeight : (pin.PadDiameter > 0 ? (float)pin.PadDiameter : radius * 2f);
                    var padRect = new SKRect(-rw / 2f, -rh / 2f, rw / 2f, rh / 2f);
                    canvas.DrawRoundRect(padRect, cr, cr, fillP);
                }
                else
                {
                    // Any shape other than Rect or RoundRect, Circle included, is drawn as a
                    // circle of the helper radius.
                    canvas.DrawCircle(0, 0, radius, fillP);
                }
                // Draw drilled hole inside pad
                canvas.DrawCircle(0, 0, drillRadius, _drillHolePaint ?? _pinPaint!);
            }

            // Polarity decoration
            if (pin.Decoration == Decoration.Plus)
            {
                // The plus sign is centered 0.4 beyond the pad radius on the pin's local −Y side,
                // so it rotates with the pin. Each arm is 0.3 long.
                float plusY = -radius - 0.4f;
                canvas.DrawLine(-0.3f, plusY, 0.3f, plusY, _pinPlusPaint!);
                canvas.DrawLine(0f, plusY - 0.3f, 0f, plusY + 0.3f, _pinPlusPaint!);
            }
            
            canvas.Restore();
        }
    }

    private void DrawPlacementPreview(SKCanvas canvas, PCBCanvasViewModel viewModel)
    {
        // The preview needs both a pending footprint id and a cursor position. Junction footprints
        // get no preview at all.
        if (viewModel.PendingFootprintId == null || !viewModel.PreviewPos.HasValue) return;

        var footprint = viewModel.GetFootprint(viewModel.PendingFootprintId);
        if (footprint == null) return;
        bool isJunction = footprint.IsJunction();

        // Skip standard bounding/pin lines preview for the 3-way junction wire drop component
        if (isJunction) return;

        // The preview is always drawn at the footprint's native size and unrotated, because no
        // component instance exists yet to supply overrides.
        canvas.Save();
        canvas.Translate(viewModel.PreviewPos.Value.X, viewModel.PreviewPos.Value.Y);
        canvas.RotateDegrees(0f);

        // Everything up to the matching Restore is drawn into an offscreen layer and composited
        // once with the layer paint, so overlapping preview parts blend as one image.
        canvas.SaveLayer(_placementPreviewLayerPaint);

        float fWidth = (float)footprint.Size.Width;
        float fHeight = (float)footprint.Size.Height;

        var bodyRect = ZenteVia.Presentation.Helpers.PinRenderingHelper.CalculateBodyBounds(footprint, fWidth, fHeight);
        string outlineType = footprint.EffectiveOutline;
        float bodyRadius = Math.Max(bodyRect.Width, bodyRect.Height) / 2f;

        // Footprints without a name are labelled with their id in upper case.
        string label = footprint.Name ?? footprint.Id.ToUpper();

        canvas.DrawText(label, bodyRect.MidX, bodyRect.Top - 0.8f, SKTextAlign.Center, _componentTextFont!, _placementPreviewTextPaint!);

        bool isNone = string.Equals(outlineType, "none", StringComparison.OrdinalIgnoreCase);
        bool isPath = string.Equals(outlineType, "path", StringComparison.OrdinalIgnoreCase);

        // Same fallback body rule as in DrawComponents, but every shape uses the preview paint.
        if (!isNone && !isPath)
        {
            bool hasMatchingSymbolShape = Enum.TryParse<DrawingShapeType>(outlineType, true, out var outlineShapeType) &&
                                          footprint.Symbol?.Shapes.Any(s => s.Type == outlineShapeType) == true;

            if (!hasMatchingSymbolShape)
            {
                if (outlineType.Equals("circle", StringComparison.OrdinalIgnoreCase))
                {
                    canvas.DrawCircle(bodyRect.MidX, bodyRect.MidY, bodyRadius, _placementPreviewPaint!);
                }
                else if (outlineType.Equals("cut_circle", StringComparison.OrdinalIgnoreCase))
                {
                    using var path = new SKPath();
                    SKRect ovalRect = new SKRect(bodyRect.MidX - bodyRadius, bodyRect.MidY - bodyRadius,
                                                 bodyRect.MidX + bodyRadius, bodyRect.MidY + bodyRadius);
                    path.ArcTo(ovalRect, 30, 300, true);
                    path.Close();
                    canvas.DrawPath(path, _placementPreviewPaint!);
                }
                else
                {
                    canvas.DrawRoundRect(bodyRect, 0.4f, 0.4f, _placementPreviewPaint!);
                }
            }
        }

        // Draw dynamic symbol preview
        if (footprint.Symbol != null)
        {
            // No sizes are passed, so the symbol is not scaled. With no custom component color,
            // shapes without their own color are drawn in emerald at alpha 180.
            DrawDynamicSymbol(canvas, footprint.Symbol, SkiaPalette.BrandEmerald);
        }
        else
        {
            var symbolPainter = _symbolPainterRegistry.GetPainter(footprint.Kind);
            var symbolContext = new ComponentSymbolRenderContext(
                _placementPreviewPaint!,
                fWidth / 2f,
                fHeight / 2f,
                footprint.Pins.Count);
            symbolPainter.Paint(canvas, symbolContext);
        }

        // Draw pins
        DrawPins(canvas, footprint, "preview", viewModel);

        // Two restores are needed: the first closes the SaveLayer and composites the preview, and
        // the second undoes the translate.
        canvas.Restore();
        canvas.Restore();
    }

    /// <summary>
    /// Renders a component's declarative graphical shapes/symbol dynamically.
    /// </summary>
    private void DrawDynamicSymbol(SKCanvas canvas, SymbolDefinition symbol, SKColor color,
                                   float compWidth = 0f, float compHeight = 0f,
                                   float origWidth = 0f, float origHeight = 0f,
                                   bool hasCustomCompColor = false)
    {
        // Scales the symbol from its authored size to the instance size, then draws each shape
        // through its registry handler with colors resolved per shape. The outer save and restore
        // keep the scale from leaking to the label or pins.
        canvas.Save();

        // Scaling applies only when all four sizes are positive and a ratio differs from 1 by more
        // than 0.001. For example, a 10×5 instance of a 5×5 footprint scales by 2 horizontally and
        // 1 vertically.
        if (compWidth > 0f && compHeight > 0f && origWidth > 0f && origHeight > 0f)
        {
            var sx = compWidth / origWidth;
            var sy = compHeight / origHeight;
            if (MathF.Abs(sx - 1f) > 0.001f || MathF.Abs(sy - 1f) > 0.001f)
            {
                canvas.Scale(sx, sy);
            }
        }

        foreach (var shape in symbol.Shapes)
        {
            // Determine shape color: Use custom shape color if valid and not default emerald, else component base color
            SKColor shapeCompColor = SKColor.Empty;
            // A shape has its own color only if the text parses once a missing '#' is added, the
            // same rule used for component colors.
            bool hasShapeCustomColor = !string.IsNullOrWhiteSpace(shape.Color) && 
                                       SKColor.TryParse(shape.Color.Trim().StartsWith('#') ? shape.Color.Trim() : "#" + shape.Color.Trim(), out shapeCompColor);
            
            // With a custom component color, a shape keeps its own color unless it is the default
            // emerald, so the component tint replaces default-colored shapes. Without one, the
            // shape's color wins, and otherwise the base color is dimmed to alpha 180.
            SKColor resolvedStroke = hasCustomCompColor 
                ? (hasShapeCustomColor && shapeCompColor != SkiaPalette.BrandEmerald ? shapeCompColor : color) 
                : (hasShapeCustomColor ? shapeCompColor : color.WithAlpha(180));
            
            // The fill is the stroke color at alpha 80, and text uses alpha 180, so both stay
            // lighter than the outline.
            SKColor resolvedFill = resolvedStroke.WithAlpha(80);
            float sw = shape.StrokeWidth > 0f ? shape.StrokeWidth : 0.2f;

            // These paints are shared across all shapes and rewritten on each loop pass, so a
            // handler must use them during its Draw call and not keep them.
            _dynamicStrokePaint!.Color = resolvedStroke;
            _dynamicStrokePaint.StrokeWidth = sw;

            _dynamicFillPaint!.Color = resolvedFill;
            _dynamicTextPaint!.Color = resolvedStroke.WithAlpha(180);

            canvas.Save();
            var handler = _drawingShapeRegistry.GetHandler(shape.Type);
            // Rotation is about the center the handler reports for the shape. The inner save and
            // restore keep each shape's rotation from affecting the next shape.
            if (shape.Rotation != 0f)
            {
                var (cx, cy) = handler.GetCenter(shape);
                canvas.RotateDegrees(shape.Rotation, cx, cy);
            }

            handler.Draw(canvas, shape, _dynamicStrokePaint, _dynamicFillPaint, _dynamicTextPaint, _dynamicTextFont!);
            canvas.Restore();
        }

        canvas.Restore();
    }

    /// <summary>
    /// Returns a new path for the caller to dispose, or null for blank input, fewer than two
    /// coordinate pairs, or any exception.
    /// </summary>
    private static SKPath? ParsePathPoints(string pointsStr)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(pointsStr)) return null;

            // 1. Try parsing as standard SVG path data (M/L/A/C/Z commands) first!
            if (pointsStr.IndexOfAny(new[] { 'M', 'm', 'L', 'l', 'A', 'a', 'C', 'c', 'Z', 'z' }) >= 0)
            {
                // Text containing an SVG command letter is tried as SVG first. An empty or failed
                // parse falls through to the plain coordinate format.
                var svgPath = SKPath.ParseSvgPathData(pointsStr);
                if (svgPath != null && !svgPath.IsEmpty)
                {
                    return svgPath;
                }
            }

            // 2. Fallback: plain space/comma-separated coordinates: "x1 y1 x2 y2 ..."
            var parts = pointsStr.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            // Fewer than four numbers cannot form a line, so null is returned. For example, "0 0
            // 5" gives three tokens and returns null.
            if (parts.Length < 4) return null;

            var path = new SKPath();
            bool first = true;
            // Numbers are read in pairs with the invariant culture, so "1.5" parses regardless of
            // locale. An odd trailing token is ignored, and a pair that fails to parse is skipped.
            for (int i = 0; i < parts.Length - 1; i += 2)
            {
                if (float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out float px) &&
                    float.TryParse(parts[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out float py))
                {
                    if (first)
                    {
                        path.MoveTo(px, py);
                        first = false;
                    }
                    else
                    {
                        path.LineTo(px, py);
                    }
                }
            }
            // If no pair parsed, the path returned is empty rather than null.
            return path;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Each trace is drawn as a Bézier between the global positions of its two pins. A trace is
    /// skipped when either pin is unknown or has no global position.
    /// </summary>
    private void DrawTraces(SKCanvas canvas, PCBCanvasViewModel viewModel)
    {
        if (viewModel.Traces == null) return;

        foreach (var trace in viewModel.Traces)
        {
            var fromPin = viewModel.GetPin(trace.FromPinId);
            var toPin = viewModel.GetPin(trace.ToPinId);
            if (fromPin?.GlobalPos == null || toPin?.GlobalPos == null) continue;

            bool isSelected = viewModel.SelectedIds.Contains(trace.Id);
            bool isInvalid = viewModel.InvalidTraceIds.Contains(trace.Id);
            bool isHovered = string.Equals(viewModel.HoveredTraceId, trace.Id, StringComparison.OrdinalIgnoreCase);
            bool isFromSelectedJunction = IsSelectedJunctionPin(fromPin, viewModel);
            bool isToSelectedJunction = IsSelectedJunctionPin(toPin, viewModel);

            using var bezierPath = CreateBezierPath(fromPin.GlobalPos.Value, toPin.GlobalPos.Value, trace);

            // An invalid trace is always red. Otherwise the trace color is drawn fully opaque when
            // selected or hovered and at alpha 128 when not.
            _tracePaint!.Color = isInvalid
                ? TraceInvalidColor
                : ParseTraceColor(trace.Color, (byte)((isSelected || isHovered) ? 255 : 128));
            _tracePaint.StrokeWidth = trace.Width;
            canvas.DrawPath(bezierPath, _tracePaint);

            // If selected (or hovered), draw control points and handles
            bool isStartHovered = viewModel.HoveredTraceHandle is { } handle && string.Equals(handle.Item1, trace.Id, StringComparison.OrdinalIgnoreCase) && handle.Item2 == 1;
            // Handle index 1 is the start control point and 2 is the end one, matching
            // HoveredTraceHandle's second item.
            bool isEndHovered = viewModel.HoveredTraceHandle is { } handleEnd && string.Equals(handleEnd.Item1, trace.Id, StringComparison.OrdinalIgnoreCase) && handleEnd.Item2 == 2;

            // A selected trace shows both handles. When only a junction at one end is selected,
            // just the handle on that end appears, and a hovered handle stays visible on its own.
            if (isSelected || isFromSelectedJunction || isToSelectedJunction || isStartHovered || isEndHovered)
            {
                DrawTraceHandles(canvas, fromPin.GlobalPos.Value, toPin.GlobalPos.Value, trace,
                    showStartHandle: isSelected || isFromSelectedJunction || isStartHovered,
                    showEndHandle: isSelected || isToSelectedJunction || isEndHovered,
                    viewModel);
            }
        }
    }

    /// <summary>Creates a cubic Bézier path from start to end using the trace's custom offsets or auto-computed handles.</summary>
    private static SKPath CreateBezierPath(Vector2 start, Vector2 end, Trace? trace)
    {
        var path = new SKPath();
        path.MoveTo(start.X, start.Y);

        // When both offsets equal zero the trace is a straight line. Null offsets are not zero, so
        // they fall through to the auto-computed curve.
        if (trace?.C1Offset == Vector2.Zero && trace?.C2Offset == Vector2.Zero)
        {
            path.LineTo(end.X, end.Y);
            return path;
        }

        var (c1P, c2P) = GetBezierControlPoints(start, end, trace);
        path.CubicTo(c1P.X, c1P.Y, c2P.X, c2P.Y, end.X, end.Y);
        return path;
    }

    /// <summary>
    /// Draws, for each requested end, a guide line from the endpoint to its control point and a
    /// handle dot. The dot uses a three-ring hover style when that handle is hovered.
    /// </summary>
    private void DrawTraceHandles(SKCanvas canvas, Vector2 start, Vector2 end, Trace trace,
        bool showStartHandle, bool showEndHandle, PCBCanvasViewModel viewModel)
    {
        var (c1P, c2P) = GetBezierControlPoints(start, end, trace);

        // Use a slightly brighter/opaque handle color than the trace path
        _traceHandlePaint!.Color = ParseTraceColor(trace.Color, 255);
        // The guide uses the trace color at alpha 153, lighter than the fully opaque handle dot.
        _traceHandleGuidePaint!.Color = ParseTraceColor(trace.Color, 153);

        if (showStartHandle)
        {
            // 1. Draw dashed tangent dependent control line
            canvas.DrawLine(start.X, start.Y, c1P.X, c1P.Y, _traceHandleGuidePaint!);

            // 2. Draw control handle with premium hover halo styling
            bool isHovered = viewModel.HoveredTraceHandle is { } handle && string.Equals(handle.Item1, trace.Id, StringComparison.OrdinalIgnoreCase) && handle.Item2 == 1;

            if (isHovered)
            {
                canvas.DrawCircle(c1P.X, c1P.Y, ComponentEditorConstants.Metrics.PcbHandleHoverHaloRadius, _traceHandleHoverHaloPaint!);
                canvas.DrawCircle(c1P.X, c1P.Y, ComponentEditorConstants.Metrics.PcbHandleHoverRingRadius, _traceHandleHoverRingPaint!);
                canvas.DrawCircle(c1P.X, c1P.Y, ComponentEditorConstants.Metrics.PcbHandleHoverFillRadius, _traceHandleHoverFillPaint!);
            }
            else
            {
                canvas.DrawCircle(c1P.X, c1P.Y, ComponentEditorConstants.Metrics.PcbHandleRadius, _traceHandlePaint!);
            }
        }

        if (showEndHandle)
        {
            // 1. Draw dashed tangent dependent control line
            canvas.DrawLine(end.X, end.Y, c2P.X, c2P.Y, _traceHandleGuidePaint!);

            // 2. Draw control handle with premium hover halo styling
            bool isHovered = viewModel.HoveredTraceHandle is { } handle && string.Equals(handle.Item1, trace.Id, StringComparison.OrdinalIgnoreCase) && handle.Item2 == 2;

            if (isHovered)
            {
                canvas.DrawCircle(c2P.X, c2P.Y, ComponentEditorConstants.Metrics.PcbHandleHoverHaloRadius, _traceHandleHoverHaloPaint!);
                canvas.DrawCircle(c2P.X, c2P.Y, ComponentEditorConstants.Metrics.PcbHandleHoverRingRadius, _traceHandleHoverRingPaint!);
                canvas.DrawCircle(c2P.X, c2P.Y, ComponentEditorConstants.Metrics.PcbHandleHoverFillRadius, _traceHandleHoverFillPaint!);
            }
            else
            {
                canvas.DrawCircle(c2P.X, c2P.Y, ComponentEditorConstants.Metrics.PcbHandleRadius, _traceHandlePaint!);
            }
        }
    }

    private static bool IsSelectedJunctionPin(Pin pin, PCBCanvasViewModel viewModel)
    {
        if (!viewModel.SelectedIds.Contains(pin.ComponentId)) return false;
        var component = viewModel.GetComponent(pin.ComponentId);
        return component.IsJunction();
    }

    /// <summary>
    /// Routing uses the same Bézier builder as committed traces, so the preview curve matches the
    /// trace that will be created.
    /// </summary>
    private void DrawRoutingPreview(SKCanvas canvas, PCBCanvasViewModel viewModel)
    {
        if (viewModel.RoutingPreview == null) return;

        using var bezierPath = CreateBezierPath(viewModel.RoutingPreview.Start, viewModel.RoutingPreview.End, viewModel.RoutingPreview.Trace);
        canvas.DrawPath(bezierPath, _routingPreviewPaint!);
    }

    /// <summary>
    /// Computes the two cubic control points. A stored offset is added to its endpoint, and
    /// otherwise the handle leaves along the dominant axis of the start-to-end vector.
    /// </summary>
    private static (Vector2 C1P, Vector2 C2P) GetBezierControlPoints(Vector2 start, Vector2 end, Trace? trace = null)
    {
        var delta = end - start;
        // Ties count as horizontal. For example, from (0,0) to (3,3) the handles run along X.
        bool isHorizontal = Math.Abs(delta.X) >= Math.Abs(delta.Y);

        Vector2 controlStart;
        if (trace != null && trace.C1Offset != null)
        {
            controlStart = start + trace.C1Offset.Value;
        }
        else if (isHorizontal)
        {
            // When the two points share an X, the sign is 0 and is forced to 1, so the handles
            // still point in a definite direction.
            int dir = Math.Sign(delta.X);
            if (dir == 0) dir = 1;
            // The handle length is 45% of the span with a minimum of 3. From (0,0) to (10,2), C1
            // is (4.5,0). From (0,0) to (2,0), the span is too short, so C1 is (3,0).
            controlStart = start + new Vector2(dir * Math.Max(Math.Abs(delta.X * 0.45f), 3f), 0);
        }
        else
        {
            int dir = Math.Sign(delta.Y);
            if (dir == 0) dir = 1;
            controlStart = start + new Vector2(0, dir * Math.Max(Math.Abs(delta.Y * 0.45f), 3f));
        }

        Vector2 controlEnd;
        if (trace != null && trace.C2Offset != null)
        {
            controlEnd = end + trace.C2Offset.Value;
        }
        else if (isHorizontal)
        {
            int dir = Math.Sign(delta.X);
            if (dir == 0) dir = 1;
            // The end handle mirrors the start one, pulled back from the end toward the start.
            // From (0,0) to (10,2), C2 is (5.5,2).
            controlEnd = end - new Vector2(dir * Math.Max(Math.Abs(delta.X * 0.45f), 3f), 0);
        }
        else
        {
            int dir = Math.Sign(delta.Y);
            if (dir == 0) dir = 1;
            controlEnd = end - new Vector2(0, dir * Math.Max(Math.Abs(delta.Y * 0.45f), 3f));
        }

        return (controlStart, controlEnd);
    }

    /// <summary>
    /// Markers are drawn in world space but sized from the zoom, so they stay readable at any
    /// scale. The index follows enumeration order so it can be compared with ActiveViolationIndex.
    /// </summary>
    private void DrawViolationMarkers(SKCanvas canvas, PCBCanvasViewModel viewModel)
    {
        if (viewModel.ViolationMarkers == null || viewModel.ViolationMarkers.Count == 0) return;

        // The scale is floored at 0.1 so 8.5/scale stays bounded.
        float scale = Math.Max(0.1f, viewModel.Viewport.Scale);
        // The radius aims for about 8.5 pixels on screen and is clamped to 0.85–2.8 world units.
        // Scale 5 gives 1.7, scale 1 clamps to 2.8, and scale 20 clamps to 0.85.
        float baseRadius = Math.Clamp(8.5f / scale, 0.85f, 2.8f);
        int index = 0;
        foreach (var marker in viewModel.ViolationMarkers)
        {
            bool isActive = viewModel.ActiveViolationIndex == index;
            float activeScale = isActive ? viewModel.ActiveViolationScale : 1.0f;
            float r = baseRadius * activeScale;
            // The triangle path is sized for a radius of 0.85, so it is scaled by r/0.85. At r 1.7
            // it is drawn at double size.
            float triScale = r / 0.85f;

            // The font size follows r for each marker. The MidY of the "!" bounds is then negated
            // so the glyph is centered vertically on the triangle origin.
            _violationExclamationFont!.Size = r * 0.95f;
            _violationExclamationFont.MeasureText("!", out var textBounds, _violationExclamationPaint);
            float textCenterOffset = -textBounds.MidY;

            // The bubble is a square with a half-side of 1.25r, centered on the marker point.
            float rectSize = r * 1.25f;
            var rect = SKRect.Create(-rectSize, -rectSize, rectSize * 2, rectSize * 2);

            // The active marker draws with clones so its stronger colors do not change the shared
            // paints used by other markers. The clones are disposed at the end of the iteration.
            var fillPaint = isActive ? _violationRectFillPaint!.Clone() : _violationRectFillPaint!;
            var strokePaint = isActive ? _violationPaint!.Clone() : _violationPaint!;
            var outlinePaint = isActive ? _violationTriangleBorderPaint!.Clone() : _violationTriangleBorderPaint!;

            if (isActive)
            {
                // The active fill gains 50 alpha, capped at 255, and the outlines become opaque.
                fillPaint.Color = new SKColor(239, 68, 68, (byte)Math.Clamp(fillPaint.Color.Alpha + 50, 0, 255));
                strokePaint.Color = new SKColor(248, 113, 113, 255);
                outlinePaint.Color = new SKColor(248, 113, 113, 255);
            }

            // Draw error label bubble
            canvas.Save();
            canvas.Translate(marker.X, marker.Y);

            // Draw rounded rectangle body
            canvas.DrawRoundRect(rect, rectSize * 0.28f, rectSize * 0.28f, fillPaint);
            canvas.DrawRoundRect(rect, rectSize * 0.28f, rectSize * 0.28f, strokePaint);

            // Draw stem line down to pad
            canvas.DrawLine(0, -rectSize, 0, -rectSize - (r * 0.25f), outlinePaint);

            // Draw alarm triangle above rectangle
            canvas.Save();
            // Negative Y is up, so the triangle sits 0.9r above the bubble's top edge. The stem
            // above runs from that edge up by 0.25r.
            canvas.Translate(0, (-rectSize) - (r * 0.9f));
            canvas.Scale(triScale);

            canvas.DrawPath(_violationTrianglePath!, _violationTrianglePaint!);
            canvas.DrawPath(_violationTrianglePath!, outlinePaint!);

            // Draw exclamation text
            canvas.DrawText("!", 0, textCenterOffset, SKTextAlign.Center, _violationExclamationFont!, _violationExclamationPaint!);
            canvas.Restore();

            canvas.Restore();

            // Only clones are disposed here. The shared paints belong to the renderer and are
            // released in Dispose.
            if (isActive)
            {
                fillPaint.Dispose();
                strokePaint.Dispose();
                outlinePaint.Dispose();
            }

            index++;
        }
    }

    /// <summary>
    /// The marquee is normalized from its two corners, so a drag in any direction produces a
    /// positive width and height, and it is drawn as a fill followed by an outline.
    /// </summary>
    private void DrawMarquee(SKCanvas canvas, PCBCanvasViewModel viewModel)
    {
        if (viewModel.Marquee == null) return;

        var rect = SKRect.Create(
            Math.Min(viewModel.Marquee.Start.X, viewModel.Marquee.End.X),
            Math.Min(viewModel.Marquee.Start.Y, viewModel.Marquee.End.Y),
            Math.Abs(viewModel.Marquee.End.X - viewModel.Marquee.Start.X),
            Math.Abs(viewModel.Marquee.End.Y - viewModel.Marquee.Start.Y)
        );

        canvas.DrawRect(rect, _marqueePaint!);
        canvas.DrawRect(rect, _marqueeStrokePaint!);
    }
    /// <summary>
    /// Draws in whatever transform the canvas currently has: a 28-unit cross with a 2.5-radius dot
    /// at its center.
    /// </summary>
    public void DrawCursorCrosshair(SKCanvas canvas, Vector2 position)
    {
        // One paint serves both parts by switching Style: stroke for the lines, then fill for the
        // dot. It is left in Fill afterwards, so the next call must set Stroke again, as it does.
        _crosshairPaint!.Style = SKPaintStyle.Stroke;
        canvas.DrawLine(position.X - 14f, position.Y, position.X + 14f, position.Y, _crosshairPaint);
        canvas.DrawLine(position.X, position.Y - 14f, position.X, position.Y + 14f, _crosshairPaint);
        _crosshairPaint.Style = SKPaintStyle.Fill;
        canvas.DrawCircle(position.X, position.Y, 2.5f, _crosshairPaint);
    }

    /// <summary>
    /// Standard dispose pattern. Finalization is suppressed because everything owned is released in
    /// Dispose(true).
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Releases the cached outline path, path effects, fonts, paths and every paint field. The
    /// _disposed flag makes repeated calls return immediately.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (_disposed) return;
        if (disposing)
        {
            // Dispose cached resources
            ClearBoardOutlineCache();
            // Freeing the outline cache through ClearBoardOutlineCache also nulls the fields, so
            // nothing keeps a reference to a freed path.
            _haloDashEffect?.Dispose();
            _traceHandleGuideDashEffect?.Dispose();
            _lockShacklePath?.Dispose();
            _violationTrianglePath?.Dispose();
            _componentTextFont?.Dispose();
            _dynamicTextFont?.Dispose();
            _violationExclamationFont?.Dispose();

            _gridPaint?.Dispose();
            _componentPaint?.Dispose();
            _componentSelectedPaint?.Dispose();
            _componentTextPaint?.Dispose();
            _componentSelectedTextPaint?.Dispose();
            _componentSelectedLabelBackgroundPaint?.Dispose();
            _pinPaint?.Dispose();
            _drillHolePaint?.Dispose();
            _pinIOPaint?.Dispose();
            _pinPowerPaint?.Dispose();
            _pinGroundPaint?.Dispose();
            _pinOutlinePaint?.Dispose();
            _pinPowerOutlinePaint?.Dispose();
            _pinGroundOutlinePaint?.Dispose();
            _pinIOOutlinePaint?.Dispose();
            _pinHighlightPaint?.Dispose();
            _pinPlusPaint?.Dispose();
            _tracePaint?.Dispose();
            _traceSelectedPaint?.Dispose();
            _routingPreviewPaint?.Dispose();
            _traceHandlePaint?.Dispose();
            _traceHandleGuidePaint?.Dispose();
            _traceHandleHoverHaloPaint?.Dispose();
            _traceHandleHoverRingPaint?.Dispose();
            _traceHandleHoverFillPaint?.Dispose();
            _cursorBadgeRenderer?.Dispose();
            _violationPaint?.Dispose();
            _marqueePaint?.Dispose();
            _marqueeStrokePaint?.Dispose();
            _boardOutlinePaint?.Dispose();
            _boardHandlePaint?.Dispose();
            _junctionGlowPaint?.Dispose();
            _junctionRingPaint?.Dispose();

            _sharedBodyPaint?.Dispose();
            _sharedSelectHaloPaint?.Dispose();
            _lockShadowPaint?.Dispose();
            _lockBodyPaint?.Dispose();
            _lockKeyholePaint?.Dispose();
            _lockShacklePaint?.Dispose();
            _pinStartGlowPaint?.Dispose();
            _pinStartRingPaint?.Dispose();
            _pinHoverGlowPaint?.Dispose();
            _pinHoverRingPaint?.Dispose();
            _pinGuidePaint?.Dispose();
            _customPinFillPaint?.Dispose();
            _customPinStrokePaint?.Dispose();
            _placementPreviewPaint?.Dispose();
            _placementPreviewTextPaint?.Dispose();
            _placementPreviewLayerPaint?.Dispose();
            _dynamicStrokePaint?.Dispose();
            _dynamicFillPaint?.Dispose();
            _dynamicTextPaint?.Dispose();
            _violationTrianglePaint?.Dispose();
            _violationTriangleBorderPaint?.Dispose();
            _violationRectFillPaint?.Dispose();
            _violationPaint?.Dispose();
            _violationExclamationPaint?.Dispose();
            _crosshairPaint?.Dispose();
        }
        // Set even when disposing is false, so a later Dispose(true) will not release the managed
        // Skia objects.
        _disposed = true;
    }
}
