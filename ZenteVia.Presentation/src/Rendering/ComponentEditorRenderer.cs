/*
 * Draws one frame of the component editor on a SkiaSharp canvas. After clearing, it moves the
 * origin to the view centre plus pan and scales by zoom, so the grid, shapes, marquee and tool
 * previews are all drawn in world units. Each shape is drawn by the handler the shape registry
 * returns for its kind, and each tool preview by the handler it returns for the tool name. Paints
 * are created once and restyled in place before each use, so calls must not overlap. The grid
 * point array and the dashed guide effect are cached across frames and rebuilt only when their
 * inputs change. Dispose releases every native object once.
 */
using ZenteVia.Domain.Models;
using ZenteVia.Domain.Rules;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Presentation.Constants;
using ZenteVia.Presentation.Geometry;
using ZenteVia.Presentation.Interaction;
using ZenteVia.Presentation.Localization;
using ZenteVia.Presentation.Models;
using ZenteVia.Presentation.Shapes;
using ZenteVia.Presentation.ViewModels;
using ZenteVia.Presentation.Viewport;
using SkiaSharp;
using System;
using System.Linq;
using SkiaColors = ZenteVia.Presentation.Constants.ComponentEditorConstants.SkiaColors;

namespace ZenteVia.Presentation.Rendering;

/// <summary>
/// Holds native SkiaSharp objects: the paints and font are allocated in the constructor and live
/// until Dispose, while the grid array and dash effect are rebuilt lazily when stale.
/// </summary>
public class ComponentEditorRenderer : IComponentEditorRenderer, IDisposable
{
    private readonly IComponentEditorGeometryService _geometryService;
    private readonly IComponentEditorShapeRegistry _shapeRegistry;
    private readonly SKPaint _gridPaint;
    private readonly SKPaint _axisPaint;
    private readonly SKPaint _strokePaint;
    private readonly SKPaint _fillPaint;
    private readonly SKPaint _padPaint;
    private readonly SKPaint _pinPaint;
    private readonly SKPaint _textPaint;
    private readonly SKFont _textFont;
    private readonly SKPaint _selectedPaint;
    private readonly SKPaint _ghostPaint;
    private readonly SKPaint _ghostFillPaint;
    private readonly SKPaint _ghostPadPaint;
    private readonly SKPaint _boxSelectPaint;
    private readonly SKPaint _boxSelectBorderPaint;
    private readonly SKPaint _tracePaint;
    private readonly SKPaint _handleGuidePaint;
    private readonly SKPaint _dotPaint;
    private readonly SKPaint _crosshairDotPaint;
    private readonly SKPaint _handleHoverHaloPaint;
    private readonly SKPaint _handleHoverRingPaint;
    private readonly SKPaint _handleHoverFillPaint;
    private readonly SKPaint _shapeStrokePaint;
    private readonly SKPaint _shapeFillPaint;
    /// <summary>
    /// Grid dot positions in world units from the last rebuild; the four fields after it record the
    /// start, spacing and zoom it was built for, and a change above 0.001 in any of them, or a
    /// different point count, forces a rebuild.
    /// </summary>
    private SKPoint[]? _cachedGridPoints;
    private float _cachedGridStartX;
    private float _cachedGridStartY;
    private float _cachedGridSpacing;
    private float _cachedGridZoom;
    /// <summary>
    /// Dash effect attached to the handle guide paint, and the control-point factor it was built
    /// for.
    /// </summary>
    private SKPathEffect? _handlePathEffect;
    private float _handlePathEffectZoom;
    /// <summary>
    /// Makes a second Dispose call a no-op.
    /// </summary>
    private bool _isDisposed;
    private readonly CanvasCursorBadgeRenderer _cursorBadgeRenderer = new();

    /// <summary>
    /// The geometry service supplies shape centres and grid snapping; the shape registry maps a
    /// shape kind or tool name to the handler that draws it.
    /// </summary>
    public ComponentEditorRenderer(IComponentEditorGeometryService geometryService, IComponentEditorShapeRegistry shapeRegistry)
    {
        _geometryService = geometryService;
        _shapeRegistry = shapeRegistry;
        // Widths are in world units (mm) because the canvas is scaled before drawing; the grid,
        // axis, guide and hover-ring widths are set again per frame.
        _gridPaint = Stroke(SkiaColors.GridDot, 0.24f);
        _axisPaint = Stroke(SkiaColors.GridOrigin, 0.025f);
        _strokePaint = Stroke(SkiaColors.BodyStroke, ComponentEditorConstants.Metrics.DefaultStrokeWidth);
        _fillPaint = Fill(SkiaColors.BodyFill);
        _padPaint = Fill(SkiaColors.Pad);
        _pinPaint = Fill(SkiaColors.PinHole);
        _textPaint = Fill(SkiaColors.TextPrimary);
        _textFont = new SKFont { Size = ComponentEditorConstants.Metrics.DefaultTextSize, Subpixel = true, LinearMetrics = true };
        _selectedPaint = Stroke(SkiaColors.Selection, ComponentEditorConstants.Metrics.SelectionStrokeWidth);
        _ghostPaint = Stroke(SkiaColors.GhostStroke, ComponentEditorConstants.Metrics.DefaultStrokeWidth);
        _ghostFillPaint = Fill(SkiaColors.GhostFill);
        _ghostPadPaint = Fill(SkiaColors.GhostPad);
        _boxSelectPaint = Fill(SkiaColors.MarqueeFill);
        _boxSelectBorderPaint = Stroke(SkiaColors.MarqueeStroke, ComponentEditorConstants.Metrics.GuideStrokeWidth);
        _tracePaint = Fill(SkiaColors.TraceHandle);
        _handleGuidePaint = Stroke(SkiaColors.TraceHandleGuide, ComponentEditorConstants.Metrics.GuideStrokeWidth);
        _dotPaint = Fill(SkiaColors.TraceHandle);
        _crosshairDotPaint = Fill(SkiaColors.BodyStroke);
        _handleHoverHaloPaint = Fill(SkiaColors.HandleHoverHalo);
        _handleHoverRingPaint = Stroke(SkiaColors.HandleHoverRing, ComponentEditorConstants.Metrics.HandleHoverRingStrokeWidth);
        _handleHoverFillPaint = Fill(SkiaColors.HandleHoverFill);
        _shapeStrokePaint = Stroke(SkiaColors.BodyStroke, ComponentEditorConstants.Metrics.DefaultStrokeWidth);
        _shapeFillPaint = Fill(SkiaColors.BodyFill);
    }

    /// <summary>
    /// Antialiased stroke paint; its width is in world units because drawing happens after the
    /// canvas is scaled.
    /// </summary>
    private static SKPaint Stroke(SKColor color, float width) => new() { Color = color, Style = SKPaintStyle.Stroke, StrokeWidth = width, IsAntialias = true };

    private static SKPaint Fill(SKColor color) => new() { Color = color, Style = SKPaintStyle.Fill, IsAntialias = true };

    /// <summary>
    /// Order matters: the grid goes first so shapes cover it, the marquee and previews come after
    /// shapes so they stay on top, and the badge comes last in screen space. Save and Restore
    /// bracket the world transform, so the caller's canvas matrix is unchanged afterwards.
    /// </summary>
    public void Render(SKCanvas canvas, SKImageInfo info, IComponentEditorViewport viewport, ComponentEditorViewModel viewModel, ComponentEditorToolState toolState)
    {
        // Clear background
        canvas.Clear(SkiaColors.CanvasBackground);

        // Apply transform
        canvas.Save();
        // After Scale, one world unit spans ZoomLevel pixels, and world (0,0) lands at the view
        // centre shifted by the pan in pixels.
        canvas.Translate(info.Width / 2f + viewport.PanX, info.Height / 2f + viewport.PanY);
        canvas.Scale(viewport.ZoomLevel);
        // This factor scales guide widths, dash lengths and the context ZoomScale; the dash effect
        // is refreshed before any shape is drawn so handlers see the current one.
        float controlPointZoomScale = ComponentEditorConstants.Viewport.GetControlPointZoomScaleFromAbsolute(viewport.ZoomLevel);
        EnsureHandlePathEffect(controlPointZoomScale);

        DrawGridAndAxes(canvas, info, viewport, viewModel);

        // Draw shapes
        foreach (var shape in viewModel.Shapes)
        {
            // A shape counts as selected if it is the primary selection or any member of the
            // multi-selection.
            bool isSelected = shape == viewModel.SelectedShape || viewModel.SelectedShapes.Contains(shape);
            DrawShape(canvas, shape, isSelected, toolState, controlPointZoomScale);
        }

        // Draw box selection rectangle
        if (toolState.IsBoxSelecting)
        {
            DrawBoxSelectRect(canvas, toolState);
        }

        // Draw ghosting preview for next shape
        if (!toolState.IsCreatingShape && !StringComparer.OrdinalIgnoreCase.Equals(viewModel.SelectedTool, LibraryConstants.ToolNameSelect))
        {
            // The ghost is skipped while creating a shape and when the select tool is active; a
            // null or blank tool name still reaches DrawToolGhost, which returns early for it.
            DrawToolGhost(canvas, toolState.HoverWorld, viewModel, controlPointZoomScale);
        }

        // Draw shape being created
        if (toolState.IsCreatingShape)
        {
            DrawShapeCreationPreview(canvas, toolState, viewModel, controlPointZoomScale);
        }

        // Pops the pan and zoom, so the badge below is positioned in pixels.
        canvas.Restore();

        // Cursor badge is drawn in screen space at the hover position, after the world transform is restored.
        if (_cursorBadgeRenderer.IsEnabled && toolState.IsMouseInside && toolState.BadgeType != ZenteVia.Domain.Models.CanvasCursorBadgeType.None)
        {
            // Applies the world-to-screen mapping by hand: HoverWorld.X of 2 at zoom 10 on an
            // 800-pixel-wide canvas with no pan gives sx = 2 × 10 + 400 = 420.
            float sx = toolState.HoverWorld.X * viewport.ZoomLevel + info.Width / 2f + viewport.PanX;
            float sy = toolState.HoverWorld.Y * viewport.ZoomLevel + info.Height / 2f + viewport.PanY;
            _cursorBadgeRenderer.DrawBadge(canvas, new Domain.ValueObjects.Vector2(sx, sy), toolState.BadgeType, info.Width, info.Height);
        }
    }

    /// <summary>
    /// Draws the marquee between the drag start and the current point, whatever the drag direction.
    /// </summary>
    private void DrawBoxSelectRect(SKCanvas canvas, ComponentEditorToolState toolState)
    {
        // Min and Max normalise the corners, so dragging up and to the left still yields positive
        // width and height.
        float x1 = Math.Min(toolState.BoxSelectStartWorld.X, toolState.BoxSelectCurrentWorld.X);
        float x2 = Math.Max(toolState.BoxSelectStartWorld.X, toolState.BoxSelectCurrentWorld.X);
        float y1 = Math.Min(toolState.BoxSelectStartWorld.Y, toolState.BoxSelectCurrentWorld.Y);
        float y2 = Math.Max(toolState.BoxSelectStartWorld.Y, toolState.BoxSelectCurrentWorld.Y);

        var rect = new SKRect(x1, y1, x2, y2);
        canvas.DrawRect(rect, _boxSelectBorderPaint);
        // The fill is painted after the border, so it lies over the inner half of the border
        // stroke.
        canvas.DrawRect(rect, _boxSelectPaint);
    }

    /// <summary>
    /// Inverts the canvas transform to find the visible world rectangle: an 800×600 canvas at zoom
    /// 10 with no pan shows X from -40 to 40 and Y from -30 to 30.
    /// </summary>
    private void DrawGridAndAxes(SKCanvas canvas, SKImageInfo info, IComponentEditorViewport viewport, ComponentEditorViewModel viewModel)
    {
        // Calculate visible world bounds
        float minX = (-info.Width / 2f - viewport.PanX) / viewport.ZoomLevel;
        float maxX = (info.Width / 2f - viewport.PanX) / viewport.ZoomLevel;
        float minY = (-info.Height / 2f - viewport.PanY) / viewport.ZoomLevel;
        float maxY = (info.Height / 2f - viewport.PanY) / viewport.ZoomLevel;

        if (viewModel.IsGridVisible)
        {
            // A non-positive grid size falls back to 2.54 world units.
            float spacing = viewModel.GridSize > 0 ? viewModel.GridSize : 2.54f;
            // Dots are drawn only when neighbouring dots would be at least 6 pixels apart on
            // screen; a spacing of 2.54 needs a zoom of about 2.36 or more.
            if (spacing * viewport.ZoomLevel >= 6f)
            {
                // Dot size grows with spacing: a spacing of 2.54 gives radius 0.12 and stroke
                // width 0.24, the constructor's value; round caps make each point a disc.
                float pitchMm = spacing / 2.54f;
                float dotRadius = pitchMm * 0.12f;
                _gridPaint.StrokeWidth = dotRadius * 2f;
                _gridPaint.StrokeCap = SKStrokeCap.Round;

                // Align the first dot to the grid
                float startX = (float)Math.Floor(minX / spacing) * spacing;
                // Floor rounds toward negative infinity, so the first row and column sit at or
                // before the visible edge: minX -40 with spacing 2.54 gives -16 × 2.54 = -40.64.
                float startY = (float)Math.Floor(minY / spacing) * spacing;

                // Enforce a hard absolute cap on the total grid points to prevent extreme allocations/starvation
                int nx = (int)Math.Max(0.0, Math.Ceiling((maxX - startX) / spacing)) + 1;
                // These counts are upper bounds used to size the array: in the 800×600 example nx
                // = ceil(80.64 / 2.54) + 1 = 33 and ny = 25, so 825 slots.
                int ny = (int)Math.Max(0.0, Math.Ceiling((maxY - startY) / spacing)) + 1;
                int totalGridPoints = nx * ny;

                // Above 40,000 dots nothing is drawn at all, rather than a partial grid.
                if (totalGridPoints > 0 && totalGridPoints <= 40000)
                {
                    if (_cachedGridPoints is null || _cachedGridPoints.Length != totalGridPoints ||
                        Math.Abs(_cachedGridStartX - startX) > 0.001f ||
                        Math.Abs(_cachedGridStartY - startY) > 0.001f ||
                        Math.Abs(_cachedGridSpacing - spacing) > 0.001f ||
                        Math.Abs(_cachedGridZoom - viewport.ZoomLevel) > 0.001f)
                    {
                        // Rebuild cache
                        SKPoint[] nextPoints = new SKPoint[totalGridPoints];
                        // The loops step by repeated float addition and stop at the visible
                        // maximum, so they can fill fewer slots than allocated; in the example 32
                        // columns by 24 rows fill 768 of 825.
                        int pointCount = 0;
                        for (float x = startX; x <= maxX && pointCount < totalGridPoints; x += spacing)
                        {
                            for (float y = startY; y <= maxY && pointCount < totalGridPoints; y += spacing)
                            {
                                nextPoints[pointCount] = new SKPoint(x, y);
                                pointCount++;
                            }
                        }

                        // Trims the unused tail so DrawPoints receives only real positions.
                        if (pointCount < totalGridPoints)
                        {
                            Array.Resize(ref nextPoints, pointCount);
                        }

                        _cachedGridPoints = nextPoints;
                        _cachedGridStartX = startX;
                        _cachedGridStartY = startY;
                        _cachedGridSpacing = spacing;
                        _cachedGridZoom = viewport.ZoomLevel;
                    }

                    // Guards against an array trimmed to zero points.
                    if (_cachedGridPoints is not null && _cachedGridPoints.Length > 0)
                    {
                        canvas.DrawPoints(SKPointMode.Points, _cachedGridPoints, _gridPaint);
                    }
                }
            }
        }

        // Draw origin crosshairs if enabled
        if (viewModel.ShowOriginCrosshairs)
        {
            // Keeps the axes one pixel wide whatever the zoom: at zoom 10 the line is 0.1 world
            // units wide.
            _axisPaint.StrokeWidth = 1f / viewport.ZoomLevel;
            // Both axis lines pass through the world origin and span only the visible bounds.
            canvas.DrawLine(minX, 0, maxX, 0, _axisPaint);
            canvas.DrawLine(0, minY, 0, maxY, _axisPaint);
        }
    }

    /// <summary>
    /// Styles the shared shape paints from the shape and rotates about its centre. The kind's
    /// handler then draws the body and label, plus the selection highlight when the shape is
    /// selected or its curve handle is hovered.
    /// </summary>
    private void DrawShape(SKCanvas canvas, ComponentEditorShape shape, bool isSelected, ComponentEditorToolState toolState, float controlPointZoomScale = 1f)
    {
        // Resolve shape colors
        SKColor strokeColor = ShapeRenderContext.ParseColorOrDefault(shape.Color, SkiaColors.BodyStroke);
        // Fill reuses the stroke colour at alpha 24 of 255, roughly 9% opacity.
        SKColor fillColor = strokeColor.WithAlpha(24);

        // A zero or negative stroke width on the shape is replaced by 0.2 world units.
        float strokeWidth = shape.StrokeWidth > 0 ? shape.StrokeWidth : 0.2f;
        _shapeStrokePaint.Color = strokeColor;
        _shapeStrokePaint.StrokeWidth = strokeWidth;

        _shapeFillPaint.Color = fillColor;

        // Trace paints are tinted per shape and keep that colour afterwards, which is why
        // DrawShapeCreationPreview resets them; guide alpha 153 is 60%, and its width scales with
        // the factor, 0.075 at factor 2.
        SKColor traceDetailBase = ShapeRenderContext.ParseColorOrDefault(shape.Color, SkiaColors.TraceHandle);
        _tracePaint.Color = traceDetailBase;
        _handleGuidePaint.Color = traceDetailBase.WithAlpha(153);
        _handleGuidePaint.StrokeWidth = 0.0375f * controlPointZoomScale;
        Vector2 center = _geometryService.GetShapeCenter(shape);

        // Save and Restore confine the rotation to this shape; without them rotations would
        // accumulate across shapes.
        canvas.Save();
        if (shape.Rotation != 0)
        {
            canvas.RotateDegrees(shape.Rotation, center.X, center.Y);
        }

        // The context hands the handler the freshly styled shared shape paints, the common paints
        // and the hovered handle.
        var ctx = CreateRenderContext(
            canvas,
            _shapeStrokePaint,
            _shapeFillPaint,
            controlPointZoomScale,
            toolState);

        // Find handler via the registry
        IComponentEditorShapeHandler handler = _shapeRegistry.GetHandler(shape.Kind);
        handler.Draw(ctx, shape, isSelected);
        handler.DrawCanvasLabel(ctx, shape, isSelected);

        // Display handle highlight/selection overlay
        bool isHoveredHandle = toolState.HoveredCurveHandle.HasValue && toolState.HoveredCurveHandle.Value.Shape == shape;
        if (isSelected || isHoveredHandle)
        {
            handler.DrawSelectionHighlight(ctx, shape);
        }

        canvas.Restore();
    }

    /// <summary>
    /// Shows where the next shape would land under the cursor, snapped to the grid when snapping is
    /// on.
    /// </summary>
    private void DrawToolGhost(SKCanvas canvas, Vector2 worldPos, ComponentEditorViewModel viewModel, float controlPointZoomScale = 1f)
    {
        string tool = viewModel.SelectedTool;
        if (string.IsNullOrWhiteSpace(tool)) return;

        Vector2 targetPos = viewModel.IsGridSnapped ? _geometryService.Snap(worldPos, viewModel.GridSize) : worldPos;
        float x = targetPos.X;
        float y = targetPos.Y;

        // Delegate preview draw to the handler
        var handler = _shapeRegistry.FindByToolName(tool);
        if (handler is not null)
        {
            // Fresh paints for the ghost, disposed when the block exits, so ghost styling never
            // touches the shared shape paints; no tool state is passed, which leaves HoveredHandle
            // null.
            using var strokePaint = new SKPaint();
            using var fillPaint = new SKPaint();
            ShapeRenderContext drawCtx = CreateRenderContext(
                canvas,
                strokePaint,
                fillPaint,
                controlPointZoomScale,
                toolState: null);

            handler.DrawGhost(drawCtx, targetPos, viewModel);
        }

        // Crosshair dot at the (snapped) cursor position
        canvas.DrawCircle(x, y, 0.1f, _crosshairDotPaint);
    }

    /// <summary>
    /// Previews the shape being dragged out from its start point to the cursor, giving the handler
    /// derived extents.
    /// </summary>
    private void DrawShapeCreationPreview(SKCanvas canvas, ComponentEditorToolState toolState, ComponentEditorViewModel viewModel, float controlPointZoomScale = 1f)
    {
        float gridSize = viewModel.GridSize;
        // Both ends are snapped when snapping is on, so the preview matches the grid-aligned
        // result.
        Vector2 start = viewModel.IsGridSnapped
            ? _geometryService.Snap(toolState.CreateStartWorld, gridSize)
            : toolState.CreateStartWorld;
        Vector2 currentCursor = viewModel.IsGridSnapped
            ? _geometryService.Snap(toolState.HoverWorld, gridSize)
            : toolState.HoverWorld;

        // Shift constrains wire drawing to straight angles
        Vector2 hoverWorld = (viewModel.IsShiftDown && StringComparer.OrdinalIgnoreCase.Equals(viewModel.SelectedTool, "Wire"))
            ? CanvasInteractionPolicy.SnapToStraightAngle(start, currentCursor)
            : currentCursor;

        Vector2 end = hoverWorld;
        // Worked example: start (0,0) and end (3,4) give mid (1.5,2), width 3, height 4 and
        // distance 5.
        Vector2 mid = new((start.X + end.X) / 2f, (start.Y + end.Y) / 2f);
        float width = Math.Abs(end.X - start.X);
        float height = Math.Abs(end.Y - start.Y);
        float distance = (float)Math.Sqrt(width * width + height * height);
        // Drags shorter than 0.1 world units draw nothing, not even the endpoint dots.
        if (distance < 0.1f) return;

        // Resets the colours that DrawShape left tinted with the last shape's colour.
        _tracePaint.Color = ComponentEditorConstants.SkiaColors.TraceHandle;
        _handleGuidePaint.Color = ComponentEditorConstants.SkiaColors.TraceHandleGuide;
        _handleGuidePaint.StrokeWidth = 0.0375f * controlPointZoomScale;

        // Delegate preview draw to the handler — same as DrawToolGhost.
        var handler = _shapeRegistry.FindByToolName(viewModel.SelectedTool);
        if (handler is not null)
        {
            // Same temporary-paint pattern as DrawToolGhost, but the tool state is passed, so
            // hovered-handle data reaches the handler.
            using var strokePaint = new SKPaint();
            using var fillPaint = new SKPaint();
            ShapeRenderContext drawCtx = CreateRenderContext(
                canvas,
                strokePaint,
                fillPaint,
                controlPointZoomScale,
                toolState);

            handler.DrawCreationPreview(drawCtx, start, end, mid, width, height, distance, viewModel);
        }

        // The endpoint dots are drawn after the handler, so they sit on top of the preview.
        canvas.DrawCircle(start.X, start.Y, 0.0625f, _dotPaint);
        canvas.DrawCircle(end.X, end.Y, 0.0625f, _dotPaint);
    }

    /// <summary>
    /// Only the stroke and fill paints vary per caller; every other paint in the context is a
    /// shared field, so a handler's changes to them persist into later draws.
    /// </summary>
    private ShapeRenderContext CreateRenderContext(
        SKCanvas canvas,
        SKPaint strokePaint,
        SKPaint fillPaint,
        float controlPointZoomScale = 1f,
        ComponentEditorToolState? toolState = null)
    {
        return new ShapeRenderContext
        {
            Canvas = canvas,
            GeometryService = _geometryService,
            StrokePaint = strokePaint,
            FillPaint = fillPaint,
            PadPaint = _padPaint,
            PinPaint = _pinPaint,
            TextPaint = _textPaint,
            TextFont = _textFont,
            SelectedPaint = _selectedPaint,
            GhostPaint = _ghostPaint,
            GhostFillPaint = _ghostFillPaint,
            GhostPadPaint = _ghostPadPaint,
            TraceHandlePaint = _tracePaint,
            TraceHandleGuidePaint = _handleGuidePaint,
            DotPaint = _dotPaint,
            CrosshairDotPaint = _crosshairDotPaint,
            HoveredHandle = toolState?.HoveredCurveHandle,
            HandleHoverHaloPaint = _handleHoverHaloPaint,
            HandleHoverRingPaint = _handleHoverRingPaint,
            HandleHoverFillPaint = _handleHoverFillPaint,
            ZoomScale = controlPointZoomScale,
        };
    }

    /// <summary>
    /// Rebuilds the guide dash only when the control-point factor moves by more than 0.001,
    /// disposing the previous effect first.
    /// </summary>
    private void EnsureHandlePathEffect(float controlPointZoomScale)
    {
        if (_handlePathEffect is null || Math.Abs(_handlePathEffectZoom - controlPointZoomScale) > 0.001f)
        {
            _handlePathEffect?.Dispose();
            // Intervals alternate on and off: long dash, gap, tiny dot, gap; at factor 1 the
            // period is 0.1125 + 0.0875 + 0.0025 + 0.0875 = 0.29 world units.
            _handlePathEffect = SKPathEffect.CreateDash(new[]
            {
                0.1125f * controlPointZoomScale,
                0.0875f * controlPointZoomScale,
                0.0025f * controlPointZoomScale,
                0.0875f * controlPointZoomScale,
            }, 0);
            _handlePathEffectZoom = controlPointZoomScale;
            // Attaching the effect here makes every use of the guide paint draw dashed.
            _handleGuidePaint.PathEffect = _handlePathEffect;
        }
    }

    public void Dispose()
    {
        // Repeated calls return here without touching objects that were already released.
        if (_isDisposed) return;
        _isDisposed = true;

        _gridPaint.Dispose();
        _axisPaint.Dispose();
        _strokePaint.Dispose();
        _fillPaint.Dispose();
        _padPaint.Dispose();
        _pinPaint.Dispose();
        _textPaint.Dispose();
        _textFont.Dispose();
        _selectedPaint.Dispose();
        _ghostPaint.Dispose();
        _ghostFillPaint.Dispose();
        _ghostPadPaint.Dispose();
        _boxSelectPaint.Dispose();
        _boxSelectBorderPaint.Dispose();
        _tracePaint.Dispose();
        _handleGuidePaint.Dispose();
        // The cached dash effect is null if no frame was ever rendered.
        _handlePathEffect?.Dispose();
        _dotPaint.Dispose();
        _crosshairDotPaint.Dispose();
        _handleHoverHaloPaint.Dispose();
        _handleHoverRingPaint.Dispose();
        _handleHoverFillPaint.Dispose();
        _shapeStrokePaint.Dispose();
        _shapeFillPaint.Dispose();
        // The badge renderer is owned by this instance and released with it.
        _cursorBadgeRenderer.Dispose();
    }
}
