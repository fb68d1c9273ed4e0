/*
 * Supplies the defaults that concrete shape handlers build on, so a subclass must supply only its
 * kind and its own drawing. Every other query answers null, false or the shape kind's name, and
 * the creation, ghost, preview, export and pin hooks do nothing unless overridden. Dragging to
 * create falls back to a single placement at the drag start. A selected shape gets a padded
 * rounded highlight and a coordinate label drawn above it. Bounds for centering grow a caller-held
 * running box by each shape's extents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Presentation.Geometry;
using ZenteVia.Presentation.Models;
using ZenteVia.Presentation.ViewModels;

namespace ZenteVia.Presentation.Shapes;

public abstract class ComponentEditorShapeHandlerBase : IComponentEditorShapeHandler
{
    public abstract ComponentEditorShapeKind Kind { get; }
    public abstract void Draw(ShapeRenderContext context, ComponentEditorShape shape, bool isSelected);

    public virtual ComponentEditorToolDefinition? ToolDefinition => null;
    public virtual bool IsCircleOrHole => false;
    public virtual bool IsBody => false;
    public virtual bool IsPin => false;
    public virtual bool IsResizable => false;
    public virtual bool CanEditLabel => false;

    public virtual string GetDisplayName(ComponentEditorShape shape) => shape.Kind.ToString();
    public virtual string GetFullDisplayName(ComponentEditorShape shape) => shape.Kind.ToString();
    public virtual string GetCanvasLabel(ComponentEditorShape shape) => shape.Kind.ToString();

    public virtual void PlaceShape(ComponentEditorViewModel viewModel, Vector2 snappedPoint) { }
    /// <summary>
    /// The end point, midpoint and deltas are ignored here, so a handler without drag creation acts
    /// as if the user had clicked at the drag start.
    /// </summary>
    public virtual void CreateFromDrag(ComponentEditorViewModel viewModel, Vector2 start, Vector2 end, Vector2 mid, float dx, float dy, float dist) => PlaceShape(viewModel, start);

    public virtual void DrawCanvasLabel(ShapeRenderContext context, ComponentEditorShape shape, bool isSelected)
    {
        // Labels appear only for the selected shape, and an override that returns a blank label
        // suppresses the text entirely.
        if (!isSelected) return;
        var coordLabel = GetCanvasLabel(shape);
        if (string.IsNullOrWhiteSpace(coordLabel)) return;
        var text = $"{coordLabel}: X:{shape.X:0.##}, Y:{shape.Y:0.##}";
        // A height of zero or less falls back to 4, so the text still clears the shape: at Y 10
        // with Height 0 the baseline lands at 10 - 2 - 0.8 = 7.2.
        var halfH = (shape.Height > 0 ? shape.Height : 4f) / 2f;
        context.Canvas.DrawText(text, shape.X, shape.Y - halfH - 0.8f, SkiaSharp.SKTextAlign.Center, context.TextFont, context.TextPaint);
    }

    public virtual void DrawSelectionHighlight(ShapeRenderContext context, ComponentEditorShape shape)
    {
        // Each extent is clamped to at least 0.4 and then padded by 0.35, so even a zero-sized
        // shape gets a visible box: width 0 gives halfW 0.2 + 0.35 = 0.55.
        float halfW = Math.Max(shape.Width, 0.4f) / 2f + 0.35f;
        float halfH = Math.Max(shape.Height, 0.4f) / 2f + 0.35f;
        // The corner radius is 30% of the smaller half-extent, capped at 0.3. With both halves at
        // 0.55 the radius is 0.165.
        float radius = Math.Min(0.3f, Math.Min(halfW, halfH) * 0.3f);
        context.Canvas.DrawRoundRect(global::SkiaSharp.SKRect.Create(shape.X - halfW, shape.Y - halfH, halfW * 2f, halfH * 2f), radius, radius, context.SelectedPaint);
    }

    public virtual void DrawGhost(ShapeRenderContext context, Vector2 snapped, ComponentEditorViewModel viewModel) { }
    public virtual void DrawCreationPreview(ShapeRenderContext context, Vector2 start, Vector2 end, Vector2 mid, float dx, float dy, float dist, ComponentEditorViewModel viewModel) { }
    public virtual void AddDrawingShapes(ComponentEditorShape shape, IComponentEditorGeometryService geometryService, List<ZenteVia.Domain.Models.DrawingShape> targetList) { }
    public virtual ZenteVia.Domain.Models.Pin? CreatePin(ComponentEditorShape shape, int index, double defaultHoleDiameter) => null;

    /// <summary>
    /// The four ref values are a running bounding box seeded by the caller. Each shape widens it by
    /// its own box centered on X and Y.
    /// </summary>
    public virtual void AutoCenterBounds(ComponentEditorShape shape, IComponentEditorGeometryService geometryService, ref float minX, ref float maxX, ref float minY, ref float maxY)
    {
        var halfWidth = shape.Width / 2f;
        var halfHeight = shape.Height / 2f;
        minX = Math.Min(minX, shape.X - halfWidth);
        maxX = Math.Max(maxX, shape.X + halfWidth);
        minY = Math.Min(minY, shape.Y - halfHeight);
        maxY = Math.Max(maxY, shape.Y + halfHeight);
    }

    /// <summary>
    /// Selects the last entry in Shapes on the assumption that placement appended it, and replaces
    /// any multi-selection. With no shapes, both the single and the multiple selection end up
    /// empty.
    /// </summary>
    protected static void SelectLastPlacedShape(ComponentEditorViewModel viewModel)
    {
        var last = viewModel.Shapes.LastOrDefault();
        viewModel.SelectedShape = last;
        viewModel.SelectedShapes.Clear();
        if (last != null) viewModel.SelectedShapes.Add(last);
    }
}
