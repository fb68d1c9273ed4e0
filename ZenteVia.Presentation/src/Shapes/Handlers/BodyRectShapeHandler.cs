/*
 * Draws, previews, places and exports the component's single rectangular body, which is stored as
 * a center point with a width and height. Drawing and export both turn that center into the
 * top-left corner that Skia and DrawingShape expect. Placing by click or by drag first removes
 * every shape of the rect, circle and cut-circle body kinds, so the new rectangle is the only body
 * left in the view model's shape list. Both placement paths then set the outline type, select the
 * new shape and post a status message. Canvas labels appear only for the selected body.
 */
using System;
using System.Collections.Generic;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Presentation.Geometry;
using ZenteVia.Presentation.Models;
using ZenteVia.Presentation.ViewModels;
using SkiaSharp;

namespace ZenteVia.Presentation.Shapes.Handlers;

/// <summary>
/// Handler for the single component body rectangle; placing one replaces any existing body.
/// </summary>
public sealed class BodyRectShapeHandler : ComponentEditorShapeHandlerBase
{
    /// <summary>
    /// One tool definition is built per handler, and ToolDefinition returns that same instance on
    /// every call.
    /// </summary>
    private readonly ComponentEditorToolDefinition _toolDefinition = new(
        ComponentEditorStrings.Rect, ComponentEditorStrings.StatusBodyRectHint, ComponentEditorStrings.ToolBodyRect, ComponentEditorStrings.ShapeRect, 1);
    public override ComponentEditorShapeKind Kind => ComponentEditorShapeKind.BodyRect;
    public override ComponentEditorToolDefinition? ToolDefinition => _toolDefinition;
    public override bool IsCircleOrHole => false;
    public override bool IsBody => true;
    public override bool IsPin => false;
    public override bool IsResizable => true;
    public override bool CanEditLabel => false;

    /// <summary>
    /// A label that is not blank is wrapped in the brand prefix and suffix; a null or whitespace
    /// label falls back to a fixed name. The canvas label follows the same rule but falls back to
    /// Rect instead of ShapeRect.
    /// </summary>
    public override string GetDisplayName(ComponentEditorShape shape) =>
        !string.IsNullOrWhiteSpace(shape.Label) ? $"{ComponentEditorStrings.BrandPrefix}{shape.Label}{ComponentEditorStrings.BrandSuffix}" : ComponentEditorStrings.ShapeRect;

    public override string GetFullDisplayName(ComponentEditorShape shape) =>
        !string.IsNullOrWhiteSpace(shape.Label) ? $"{ComponentEditorStrings.BrandPrefix}{shape.Label}{ComponentEditorStrings.BrandSuffix}" : ComponentEditorStrings.ShapeRect;

    public override string GetCanvasLabel(ComponentEditorShape shape) =>
        !string.IsNullOrWhiteSpace(shape.Label) ? $"{ComponentEditorStrings.BrandPrefix}{shape.Label}{ComponentEditorStrings.BrandSuffix}" : ComponentEditorStrings.Rect;

    public override void Draw(ShapeRenderContext context, ComponentEditorShape shape, bool isSelected)
    {
        // The shape stores its center, so half the size is subtracted to get the top-left corner;
        // for example X=10, Y=5, W=4, H=2 gives a 4 by 2 rect starting at (8, 4).
        var rect = SKRect.Create(shape.X - shape.Width / 2f, shape.Y - shape.Height / 2f, shape.Width, shape.Height);
        // The corner radius is 15% of the shorter side, capped at 0.4: a 4 by 2 body gets 0.3,
        // while a 10 by 8 body gets 0.4.
        float rCorner = Math.Min(0.4f, Math.Min(shape.Width, shape.Height) * 0.15f);
        // Fill is drawn before stroke so the outline stays visible on top of the fill.
        context.Canvas.DrawRoundRect(rect, rCorner, rCorner, context.FillPaint);
        context.Canvas.DrawRoundRect(rect, rCorner, rCorner, context.StrokePaint);
    }

    public override void DrawCanvasLabel(ShapeRenderContext context, ComponentEditorShape shape, bool isSelected)
    {
        if (!isSelected) return;
        string label = GetCanvasLabel(shape);
        if (string.IsNullOrWhiteSpace(label)) return;
        // The text joins the label with the shape's center X and Y, each formatted to three
        // decimals.
        string labelText = $"{label}{ComponentEditorStrings.CanvasLabelRectSizeSeparator}{shape.X:F3}{ComponentEditorStrings.CanvasLabelRectSizeDimensions}{shape.Y:F3}{ComponentEditorStrings.CanvasLabelRectSizeEnd}";
        // Half the height lifts the text to the body's top edge, and the further 0.8 adds a gap; a
        // zero or negative height counts as 4. For example, with H=2 the baseline sits at Y - 1.8.
        float verticalOffset = (shape.Height > 0 ? shape.Height : 4f) / 2f;
        context.Canvas.DrawText(labelText, shape.X, shape.Y - verticalOffset - 0.8f, SKTextAlign.Center, context.TextFont, context.TextPaint);
    }

    public override void DrawCreationPreview(ShapeRenderContext context, Vector2 start, Vector2 end, Vector2 mid, float dx, float dy, float dist, ComponentEditorViewModel viewModel)
    {
        // Taking the smaller coordinate of each pair gives the same rectangle whichever way the
        // drag runs, and dx and dy are used directly as its width and height.
        var rect = SKRect.Create(Math.Min(start.X, end.X), Math.Min(start.Y, end.Y), dx, dy);
        // The radius follows the same 15%-capped-at-0.4 rule as Draw, so the preview matches the
        // placed body.
        float rCorner = Math.Min(0.4f, Math.Min(dx, dy) * 0.15f);
        context.Canvas.DrawRoundRect(rect, rCorner, rCorner, context.GhostFillPaint);
        context.Canvas.DrawRoundRect(rect, rCorner, rCorner, context.GhostPaint);
        // The size readout is centered on the drag's midpoint and placed 0.8 above the rectangle's
        // top edge.
        context.Canvas.DrawText($"{dx:F3}{ComponentEditorStrings.PreviewSizeSeparator}{dy:F3}{ComponentEditorStrings.PreviewSizeEnd}", mid.X, Math.Min(start.Y, end.Y) - 0.8f, SKTextAlign.Center, context.TextFont, context.TextPaint);
    }

    public override void PlaceShape(ComponentEditorViewModel viewModel, Vector2 snappedPoint)
    {
        // Only one body may exist, so any body is removed before the new one is added.
        viewModel.Shapes.RemoveWhere(s => s.Kind is ComponentEditorShapeKind.BodyRect or ComponentEditorShapeKind.BodyCircle or ComponentEditorShapeKind.BodyCutCircle);
        // The new body is centered on the snapped click point, and its size comes from the view
        // model's Width and Height, cast to float.
        viewModel.Shapes.Add(ComponentEditorShape.BodyRect(snappedPoint.X, snappedPoint.Y, (float)viewModel.Width, (float)viewModel.Height));
        viewModel.Outline = ComponentEditorStrings.TypeBodyRect;
        // This call runs after Add, so the new body is the shape that was placed last.
        SelectLastPlacedShape(viewModel);
        viewModel.StatusMessage = ComponentEditorStrings.StatusShapeCreated;
    }

    public override void CreateFromDrag(ComponentEditorViewModel viewModel, Vector2 start, Vector2 end, Vector2 mid, float dx, float dy, float dist)
    {
        // This removes existing bodies exactly as PlaceShape does, keeping at most one body in the
        // list.
        viewModel.Shapes.RemoveWhere(s => s.Kind is ComponentEditorShapeKind.BodyRect or ComponentEditorShapeKind.BodyCircle or ComponentEditorShapeKind.BodyCutCircle);
        // A zero or negative extent falls back to 4 units, so a drag of dx=0 and dy=3 gives a 4 by
        // 3 body. The status message still reports the raw dx and dy.
        float w = dx > 0 ? dx : 4f;
        float h = dy > 0 ? dy : 4f;
        // The body is centered on the drag midpoint rather than on either end.
        viewModel.Shapes.Add(ComponentEditorShape.BodyRect(mid.X, mid.Y, w, h));
        viewModel.Outline = ComponentEditorStrings.TypeBodyRect;
        viewModel.StatusMessage = $"{ComponentEditorStrings.StatusBodyRectCreated}{dx:F3}{ComponentEditorStrings.PreviewSizeSeparator}{dy:F3}{ComponentEditorStrings.StatusBodyRectCreatedEnd}";
        SelectLastPlacedShape(viewModel);
    }

    public override void AddDrawingShapes(ComponentEditorShape shape, IComponentEditorGeometryService geometryService, List<DrawingShape> targetList)
    {
        // The export converts back to the top-left corner, writes the rect unfilled, and carries
        // over rotation, color and stroke width.
        targetList.Add(new DrawingShape { Type = DrawingShapeType.Rect, X = shape.X - shape.Width / 2f, Y = shape.Y - shape.Height / 2f, W = shape.Width, H = shape.Height, Fill = false, Rotation = shape.Rotation, Color = shape.Color, StrokeWidth = shape.StrokeWidth });
    }
}
