/*
 * Handles cubic Bézier curve shapes, stored as a start point (X, Y) and an end point (LineEndX,
 * LineEndY). The geometry service's GetBezierControlPoints derives the two control points from the
 * endpoints and the shape. Drawing, the selection highlight, export and bounds calculation all use
 * that same call, so every view of a curve agrees. Creating a curve by click or by drag adds it,
 * switches back to the select tool and selects it. Export writes each control point as an offset
 * from its own endpoint.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Presentation.Geometry;
using ZenteVia.Presentation.Models;
using ZenteVia.Presentation.ViewModels;
using SkiaSharp;

namespace ZenteVia.Presentation.Shapes.Handlers;

public sealed class CurveShapeHandler : ComponentEditorShapeHandlerBase
{
    /// <summary>
    /// There is one SKPath per thread, shared by every handler instance on that thread and reused
    /// by Draw so that no path is allocated per frame.
    /// </summary>
    private static readonly ThreadLocal<SKPath> _tlsPath = new(() => new SKPath());
    private readonly ComponentEditorToolDefinition _toolDefinition = new(
        ComponentEditorStrings.Curve, ComponentEditorStrings.StatusCurveHint, ComponentEditorStrings.ToolCurve, ComponentEditorStrings.ProjectInformation, 2);
    public override ComponentEditorShapeKind Kind => ComponentEditorShapeKind.Curve;
    public override ComponentEditorToolDefinition? ToolDefinition => _toolDefinition;
    public override bool IsCircleOrHole => false;
    public override bool IsPin => false;
    public override bool IsResizable => true;
    public override bool CanEditLabel => false;

    /// <summary>
    /// The naming rule matches the body handler but uses the curve label prefix; a blank label
    /// falls back to ShapeCurve, or to Curve for the canvas.
    /// </summary>
    public override string GetDisplayName(ComponentEditorShape shape) =>
        !string.IsNullOrWhiteSpace(shape.Label) ? $"{ComponentEditorStrings.CurveLabelPrefix}{shape.Label}{ComponentEditorStrings.BrandSuffix}" : ComponentEditorStrings.ShapeCurve;

    public override string GetFullDisplayName(ComponentEditorShape shape) =>
        !string.IsNullOrWhiteSpace(shape.Label) ? $"{ComponentEditorStrings.CurveLabelPrefix}{shape.Label}{ComponentEditorStrings.BrandSuffix}" : ComponentEditorStrings.ShapeCurve;

    public override string GetCanvasLabel(ComponentEditorShape shape) =>
        !string.IsNullOrWhiteSpace(shape.Label) ? $"{ComponentEditorStrings.CurveLabelPrefix}{shape.Label}{ComponentEditorStrings.BrandSuffix}" : ComponentEditorStrings.Curve;

    public override void Draw(ShapeRenderContext context, ComponentEditorShape shape, bool isSelected)
    {
        var start = new Vector2(shape.X, shape.Y);
        var end = new Vector2(shape.LineEndX, shape.LineEndY);
        // The control points come from the geometry service for this specific shape, the same way
        // they are computed in the highlight, export and bounds methods.
        var (c1, c2) = context.GeometryService.GetBezierControlPoints(start, end, shape);

        var path = _tlsPath.Value!;
        // The reused path must be reset first; otherwise segments from curves drawn earlier on
        // this thread would stay in it and be drawn again.
        path.Reset();
        path.MoveTo(start.X, start.Y);
        path.CubicTo(c1.X, c1.Y, c2.X, c2.Y, end.X, end.Y);
        // The curve is open, so it gets only a stroke and no fill.
        context.Canvas.DrawPath(path, context.StrokePaint);
    }

    public override void DrawCanvasLabel(ShapeRenderContext context, ComponentEditorShape shape, bool isSelected)
    {
        if (!isSelected) return;
        string label = GetCanvasLabel(shape);
        if (string.IsNullOrWhiteSpace(label)) return;
        // The text shows the curve's start coordinates to three decimals.
        string labelText = $"{label}{ComponentEditorStrings.CanvasLabelRectSizeSeparator}{shape.X:F3}{ComponentEditorStrings.CanvasLabelRectSizeDimensions}{shape.Y:F3}{ComponentEditorStrings.CanvasLabelRectSizeEnd}";
        // The label sits at the midpoint of the straight line between the endpoints, not on the
        // curve itself. For example, (0,0) to (4,2) puts it at x=2 with the baseline at y=0.2.
        float labelX = (shape.X + shape.LineEndX) / 2f;
        float labelY = (shape.Y + shape.LineEndY) / 2f;
        context.Canvas.DrawText(labelText, labelX, labelY - 0.8f, SKTextAlign.Center, context.TextFont, context.TextPaint);
    }

    public override void DrawSelectionHighlight(ShapeRenderContext context, ComponentEditorShape shape)
    {
        // Draw rubber-band guide lines from endpoint to control point
        var start = new Vector2(shape.X, shape.Y);
        var end = new Vector2(shape.LineEndX, shape.LineEndY);
        var (c1, c2) = context.GeometryService.GetBezierControlPoints(start, end, shape);
        // Each guide line joins an endpoint to its own control point: start to c1, and end to c2.
        context.Canvas.DrawLine(start.X, start.Y, c1.X, c1.Y, context.TraceHandleGuidePaint);
        context.Canvas.DrawLine(end.X, end.Y, c2.X, c2.Y, context.TraceHandleGuidePaint);

        // Draw control point handles
        bool isC1Hovered = context.HoveredHandle is { Item1: var s1, Item2: CurveHandle.Start } && s1 == shape;
        bool isC2Hovered = context.HoveredHandle is { Item1: var s2, Item2: CurveHandle.End } && s2 == shape;
        bool isStartPointHovered = context.HoveredHandle is { Item1: var s3, Item2: CurveHandle.StartPoint } && s3 == shape;
        bool isEndPointHovered = context.HoveredHandle is { Item1: var s4, Item2: CurveHandle.EndPoint } && s4 == shape;
        // The control points are drawn first, so an endpoint handle covers a control handle where
        // the two overlap.
        context.DrawControlPoint(c1, isC1Hovered);
        context.DrawControlPoint(c2, isC2Hovered);
        context.DrawControlPoint(start, isStartPointHovered);
        context.DrawControlPoint(end, isEndPointHovered);
    }

    public override void DrawCreationPreview(ShapeRenderContext context, Vector2 start, Vector2 end, Vector2 mid, float dx, float dy, float dist, ComponentEditorViewModel viewModel)
    {
        // The preview builds a temporary curve with the same BezierCurve factory that
        // CreateFromDrag uses, so the ghost shows the control points the finished curve will get.
        var defaultShape = ComponentEditorShape.BezierCurve(start.X, start.Y, end.X, end.Y);
        var (c1, c2) = context.GeometryService.GetBezierControlPoints(start, end, defaultShape);
        // This path is local and disposed after each preview, unlike the thread-local path used by
        // Draw.
        using var path = new SKPath();
        path.MoveTo(start.X, start.Y);
        path.CubicTo(c1.X, c1.Y, c2.X, c2.Y, end.X, end.Y);
        context.Canvas.DrawPath(path, context.GhostPaint);

        // Draw control point guide lines and handles
        context.Canvas.DrawLine(start.X, start.Y, c1.X, c1.Y, context.TraceHandleGuidePaint);
        context.Canvas.DrawLine(end.X, end.Y, c2.X, c2.Y, context.TraceHandleGuidePaint);
        // The handle radius is 0.035 × 2.5 = 0.0875, scaled by ZoomScale.
        context.Canvas.DrawCircle(c1.X, c1.Y, 0.035f * 2.5f * context.ZoomScale, context.TraceHandlePaint);
        context.Canvas.DrawCircle(c2.X, c2.Y, 0.035f * 2.5f * context.ZoomScale, context.TraceHandlePaint);

        // The readout sits at mid.Y - dy/2 - 0.8; for example, mid.Y=5 and dy=4 put it at y=2.2.
        context.Canvas.DrawText($"{dx:F3}{ComponentEditorStrings.PreviewSizeSeparator}{dy:F3}{ComponentEditorStrings.PreviewSizeEnd}", mid.X, mid.Y - dy / 2f - 0.8f, SKTextAlign.Center, context.TextFont, context.TextPaint);
    }

    public override void PlaceShape(ComponentEditorViewModel viewModel, Vector2 snappedPoint)
    {
        // A click creates a curve with the Curve factory and fixed size arguments, then returns to
        // the select tool, so each click adds at most one curve.
        viewModel.Shapes.Add(ComponentEditorShape.Curve(snappedPoint.X, snappedPoint.Y, 2.54f, 2.54f));
        viewModel.SelectedTool = ComponentEditorStrings.ToolSelect;
        SelectLastPlacedShape(viewModel);
        viewModel.StatusMessage = ComponentEditorStrings.StatusShapeCreated;
    }

    public override void CreateFromDrag(ComponentEditorViewModel viewModel, Vector2 start, Vector2 end, Vector2 mid, float dx, float dy, float dist)
    {
        // A drag uses the dragged start and end points as the curve's endpoints, through the same
        // factory as the preview.
        viewModel.Shapes.Add(ComponentEditorShape.BezierCurve(start.X, start.Y, end.X, end.Y));
        viewModel.SelectedTool = ComponentEditorStrings.ToolSelect;
        viewModel.StatusMessage = ComponentEditorStrings.StatusCurveCreatedSelect;
        SelectLastPlacedShape(viewModel);
    }

    public override void AddDrawingShapes(ComponentEditorShape shape, IComponentEditorGeometryService geometryService, List<DrawingShape> targetList)
    {
        var start = new Vector2(shape.X, shape.Y);
        var end = new Vector2(shape.LineEndX, shape.LineEndY);
        var (c1, c2) = geometryService.GetBezierControlPoints(start, end, shape);
        // An offset stored on the shape is used when present; otherwise the offset is taken from
        // the computed control point. For example, start (1,1) with c1 at (2,3) gives a c1 offset
        // of (1,2).
        var c1Offset = shape.C1Offset ?? (c1 - start);
        var c2Offset = shape.C2Offset ?? (c2 - end);
        targetList.Add(new DrawingShape { Type = DrawingShapeType.Bezier, X1 = shape.X, Y1 = shape.Y, X2 = shape.LineEndX, Y2 = shape.LineEndY, C1X = c1Offset.X, C1Y = c1Offset.Y, C2X = c2Offset.X, C2Y = c2Offset.Y, Rotation = shape.Rotation, Color = shape.Color, StrokeWidth = shape.StrokeWidth });
    }

    /// <summary>
    /// A cubic Bézier lies inside the convex hull of its endpoints and control points, so including
    /// all four points gives a box that holds the whole curve, though the box may be larger than
    /// the curve.
    /// </summary>
    public override void AutoCenterBounds(ComponentEditorShape shape, IComponentEditorGeometryService geometryService, ref float minX, ref float maxX, ref float minY, ref float maxY)
    {
        var start = new Vector2(shape.X, shape.Y);
        var end = new Vector2(shape.LineEndX, shape.LineEndY);
        var (c1, c2) = geometryService.GetBezierControlPoints(start, end, shape);
        // Each bound only moves outward from its incoming value, which lets bounds accumulate
        // across many shapes.
        minX = Math.Min(minX, Math.Min(shape.X, Math.Min(shape.LineEndX, Math.Min(c1.X, c2.X))));
        maxX = Math.Max(maxX, Math.Max(shape.X, Math.Max(shape.LineEndX, Math.Max(c1.X, c2.X))));
        minY = Math.Min(minY, Math.Min(shape.Y, Math.Min(shape.LineEndY, Math.Min(c1.Y, c2.Y))));
        maxY = Math.Max(maxY, Math.Max(shape.Y, Math.Max(shape.LineEndY, Math.Max(c1.Y, c2.Y))));
    }
}
