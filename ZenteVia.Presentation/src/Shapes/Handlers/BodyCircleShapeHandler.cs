/*
 * Supplies the component editor's behaviour for a solid round body: its names, how it is painted
 * on the Skia canvas, the ghost drawn while dragging, its creation by click or drag, and its
 * export as a drawing shape. Both creation paths first delete every existing BodyRect, BodyCircle
 * or BodyCutCircle shape. They then add the new circle, set the view model's outline key, select
 * the shape and write a status message. Position is the centre in X and Y, and the diameter is
 * held in Width; the shape's Height is never read here.
 */
using ZenteVia.Domain.Constants;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Presentation.Constants;
using ZenteVia.Presentation.Models;
using ZenteVia.Presentation.ViewModels;
using SkiaSharp;

namespace ZenteVia.Presentation.Shapes.Handlers;

/// <summary>
/// Handles solid circular body placement, rendering, and creation.
/// </summary>
public sealed class BodyCircleShapeHandler : ComponentEditorShapeHandlerBase
{
    /// <summary>
    /// Stroke colour given to every new circle, whether it is placed by a click or a drag.
    /// </summary>
    private const string DefaultColor = ComponentEditorConstants.Colors.BodyStroke;
    /// <summary>
    /// Outline key written to the view model whenever a circle body is created, so the outline
    /// follows the body kind.
    /// </summary>
    private const string BodyCircleOutline = OutlineConstants.CanonicalKeys.Circle;
    private const string CirclePlacedStatus = "Circle placed.";

    /// <inheritdoc />
    public override ComponentEditorShapeKind Kind => ComponentEditorShapeKind.BodyCircle;

    /// <inheritdoc />
    public override ComponentEditorToolDefinition ToolDefinition { get; } = new(
        "Body Circle", "Circle", "Create a solid circular body", "Body Circle", 2);

    /// <inheritdoc />
    public override bool IsCircleOrHole => true;

    /// <inheritdoc />
    public override bool IsBody => true;

    /// <inheritdoc />
    public override bool IsPin => false;

    /// <inheritdoc />
    public override bool IsResizable => false;

    /// <inheritdoc />
    public override bool CanEditLabel => false;

    /// <inheritdoc />
    public override string GetDisplayName(ComponentEditorShape shape)
    {
        // An empty or whitespace label gives the bare name; otherwise the label is added in
        // brackets, so a label U1 gives "Body Circle (U1)".
        return string.IsNullOrWhiteSpace(shape.Label) ? "Body Circle" : $"Body Circle ({shape.Label})";
    }

    /// <inheritdoc />
    public override string GetFullDisplayName(ComponentEditorShape shape)
    {
        return string.IsNullOrWhiteSpace(shape.Label) ? "Body Circle" : $"Body Circle ({shape.Label})";
    }

    /// <inheritdoc />
    public override string GetCanvasLabel(ComponentEditorShape shape)
    {
        return string.IsNullOrWhiteSpace(shape.Label) ? "Body Circle" : $"Body Circle ({shape.Label})";
    }

    /// <inheritdoc />
    public override void Draw(ShapeRenderContext context, ComponentEditorShape shape, bool isSelected)
    {
        // Width is the diameter, so a Width of 6 draws a circle of radius 3 centred on X, Y; the
        // fill goes first so the stroke stays visible on top of it.
        var radius = shape.Width / 2f;
        context.Canvas.DrawCircle(shape.X, shape.Y, radius, context.FillPaint);
        context.Canvas.DrawCircle(shape.X, shape.Y, radius, context.StrokePaint);
    }

    /// <inheritdoc />
    public override void DrawCanvasLabel(ShapeRenderContext context, ComponentEditorShape shape, bool isSelected)
    {
        if (!isSelected)
            return;

        var label = GetCanvasLabel(shape);
        if (string.IsNullOrWhiteSpace(label))
            return;

        // The centre is printed with at most three decimals and no trailing zeros, so X 2.5 shows
        // as 2.5 and X 1.23456 as 1.235.
        var text = $"{label} ({shape.X:0.###}, {shape.Y:0.###})";
        // A zero or negative width falls back to 4, which still puts the text 2.8 units from the
        // centre (radius 2 plus the 0.8 gap) at smaller Y.
        var radius = (shape.Width > 0 ? shape.Width : 4f) / 2f;
        context.Canvas.DrawText(
            text,
            shape.X,
            shape.Y - radius - 0.8f,
            SKTextAlign.Center,
            context.TextFont,
            context.TextPaint);
    }

    /// <inheritdoc />
    public override void DrawCreationPreview(
        ShapeRenderContext context,
        Vector2 start,
        Vector2 end,
        Vector2 mid,
        float dx,
        float dy,
        float dist,
        ComponentEditorViewModel viewModel)
    {
        // The drag start is the centre and dist is the radius, so a 1.5-unit drag shows a ghost of
        // radius 1.5 labelled D=3.
        context.Canvas.DrawCircle(start.X, start.Y, dist, context.GhostFillPaint);
        context.Canvas.DrawCircle(start.X, start.Y, dist, context.GhostPaint);
        context.Canvas.DrawText(
            $"D={dist * 2f:0.###}",
            start.X,
            start.Y - dist - 0.8f,
            SKTextAlign.Center,
            context.TextFont,
            context.TextPaint);
    }

    /// <inheritdoc />
    public override void PlaceShape(ComponentEditorViewModel viewModel, Vector2 snappedPoint)
    {
        // Enforce singleton: any existing body is removed first.
        viewModel.Shapes.RemoveWhere(b => b.Kind is ComponentEditorShapeKind.BodyRect or ComponentEditorShapeKind.BodyCircle or ComponentEditorShapeKind.BodyCutCircle);
        // Without a drag, the diameter is the larger of the view model's Width and Height, so 5 by
        // 3 gives a circle 5 across.
        var diameter = (float)System.Math.Max(viewModel.Width, viewModel.Height);
        viewModel.Shapes.Add(
            ComponentEditorShape.BodyCircle(snappedPoint.X, snappedPoint.Y, diameter, 0f, DefaultColor, 0.2f, diameter));
        viewModel.Outline = BodyCircleOutline;
        SelectLastPlacedShape(viewModel);
        viewModel.StatusMessage = CirclePlacedStatus;
    }

    /// <inheritdoc />
    public override void CreateFromDrag(
        ComponentEditorViewModel viewModel,
        Vector2 start,
        Vector2 end,
        Vector2 mid,
        float dx,
        float dy,
        float dist)
    {
        // Enforce singleton: any existing body is removed first.
        viewModel.Shapes.RemoveWhere(b => b.Kind is ComponentEditorShapeKind.BodyRect or ComponentEditorShapeKind.BodyCircle or ComponentEditorShapeKind.BodyCutCircle);
        // The diameter is twice the drag distance, matching the preview; the last argument is 0
        // here, where PlaceShape passes the diameter.
        viewModel.Shapes.Add(ComponentEditorShape.BodyCircle(start.X, start.Y, dist * 2f, 0f, DefaultColor, 0.2f, 0f));
        viewModel.Outline = BodyCircleOutline;
        viewModel.StatusMessage = $"Circle created with D={dist * 2f:0.###}.";
        SelectLastPlacedShape(viewModel);
    }

    /// <inheritdoc />
    public override void AddDrawingShapes(ComponentEditorShape shape, ZenteVia.Presentation.Geometry.IComponentEditorGeometryService geometryService, List<DrawingShape> targetList)
    {
        // The circle is exported unfilled with radius Width/2, even though Draw fills it on the
        // canvas.
        targetList.Add(new DrawingShape
        {
            Type = DrawingShapeType.Circle,
            Cx = shape.X,
            Cy = shape.Y,
            R = shape.Width / 2f,
            Fill = false,
            Rotation = shape.Rotation,
            Color = shape.Color,
            StrokeWidth = shape.StrokeWidth
        });
    }
}
