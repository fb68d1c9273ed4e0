/*
 * Handles the IC notch shape in the component editor, which is a half-ellipse centred on the
 * shape's X and Y and sized by Width and Height. The live canvas, the drag preview and the
 * exported drawing shape all use the same bounding box and the same angles (start -90, sweep 180),
 * so the three agree. A shape enters the view model's Shapes either at a fixed default size on a
 * click or at the dragged size, and the new shape is then selected.
 */
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Presentation.Constants;
using ZenteVia.Presentation.Geometry;
using ZenteVia.Presentation.Models;
using ZenteVia.Presentation.ViewModels;
using SkiaSharp;

namespace ZenteVia.Presentation.Shapes.Handlers;

public sealed class IcNotchShapeHandler : ComponentEditorShapeHandlerBase
{
    private readonly ComponentEditorToolDefinition _toolDefinition = new(
        I18nFacade.IcNotch,
        I18nFacade.ShortcutToolsPlace,
        I18nFacade.ToolIcNotchTooltip,
        I18nFacade.IcNotch,
        3);

    public override ComponentEditorShapeKind Kind => ComponentEditorShapeKind.IcNotch;
    public override ComponentEditorToolDefinition ToolDefinition => _toolDefinition;

    public override bool IsCircleOrHole => false;
    public override bool IsPin => false;
    public override bool IsResizable => true;
    public override bool CanEditLabel => false;

    public override string GetDisplayName(ComponentEditorShape shape)
        => string.IsNullOrWhiteSpace(shape.Label) ? I18nFacade.IcNotch : $"{I18nFacade.Notch} {shape.Label}";

    public override string GetFullDisplayName(ComponentEditorShape shape)
        => string.IsNullOrWhiteSpace(shape.Label) ? I18nFacade.IcNotch : $"{I18nFacade.Notch} {shape.Label}";

    public override string GetCanvasLabel(ComponentEditorShape shape)
        => string.IsNullOrWhiteSpace(shape.Label) ? I18nFacade.IcNotch : $"{I18nFacade.Notch} {shape.Label}";

    /// <summary>
    /// Skia measures angles clockwise from the positive X axis, so starting at -90 (the top) and
    /// sweeping 180 traces the right half of the ellipse through to the bottom. isSelected plays no
    /// part in this drawing.
    /// </summary>
    public override void Draw(ShapeRenderContext context, ComponentEditorShape shape, bool isSelected)
    {
        context.Canvas.DrawArc(
            SKRect.Create(shape.X - shape.Width / 2, shape.Y - shape.Height / 2, shape.Width, shape.Height),
            -90, 180, false, context.StrokePaint);
    }

    public override void DrawCanvasLabel(ShapeRenderContext context, ComponentEditorShape shape, bool isSelected)
    {
        if (!isSelected) return;

        string label = GetCanvasLabel(shape);
        if (string.IsNullOrWhiteSpace(label)) return;

        string text = $"{label}({shape.X:N1}, {shape.Y:N1})";
        // Places the text 0.8 above the notch's top edge, and uses a height of 4 when Height is
        // not positive. For example, Y 5 with Height 1 gives 5 - 0.5 - 0.8 = 3.7.
        float labelY = shape.Height > 0
            ? shape.Y - shape.Height / 2 - 0.8f
            : shape.Y - 4.0f / 2 - 0.8f;
        context.Canvas.DrawText(
            text,
            shape.X,
            labelY,
            SKTextAlign.Center,
            context.TextFont,
            context.TextPaint);
    }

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
        // The preview box is centred on the drag midpoint and uses the drag extents as its size,
        // which matches what CreateFromDrag will build from the same values.
        context.Canvas.DrawArc(
            SKRect.Create(mid.X - dx / 2, mid.Y - dy / 2, dx, dy), -90, 180, false, context.GhostPaint);

        context.Canvas.DrawText(
            $"{dx:N1} × {dy:N1} мм",
            mid.X,
            mid.Y - dy / 2 - 0.8f,
            SKTextAlign.Center,
            context.TextFont,
            context.TextPaint);
    }

    public override void PlaceShape(ComponentEditorViewModel viewModel, Vector2 snappedPoint)
    {
        // A click places a 1.6 by 1.0 notch centred on the snapped point.
        viewModel.Shapes.Add(ComponentEditorShape.IcNotch(
            snappedPoint.X, snappedPoint.Y, 1.6f, 1.0f,
            color: ComponentEditorConstants.DefaultShapeColor,
            strokeWidth: 0.2f));
        SelectLastPlacedShape(viewModel);
        viewModel.StatusMessage = I18nFacade.ToolIcNotchTooltip;
    }

    public override void CreateFromDrag(
        ComponentEditorViewModel viewModel,
        Vector2 start,
        Vector2 end,
        Vector2 mid,
        float dx,
        float dy,
        float dist)
    {
        // dx and dy become Width and Height as given, so the created notch matches the preview
        // drawn from the same values.
        viewModel.Shapes.Add(ComponentEditorShape.IcNotch(
            mid.X, mid.Y, dx, dy,
            color: ComponentEditorConstants.DefaultShapeColor,
            strokeWidth: 0.2f));
        viewModel.StatusMessage = "Вырез создан";
        SelectLastPlacedShape(viewModel);
    }

    public override void AddDrawingShapes(
        ComponentEditorShape shape,
        IComponentEditorGeometryService geometryService,
        List<Domain.Models.DrawingShape> targetList)
    {
        // X and Y here are the top-left corner of the bounding box rather than its centre. A
        // centre of (10, 5) with size 1.6 by 1.0 therefore exports as (9.2, 4.5).
        targetList.Add(new Domain.Models.DrawingShape
        {
            Type = Domain.Models.DrawingShapeType.Arc,
            X = shape.X - shape.Width / 2,
            Y = shape.Y - shape.Height / 2,
            W = shape.Width,
            H = shape.Height,
            StartAngle = -90,
            SweepAngle = 180,
            Rotation = shape.Rotation,
            Color = shape.Color,
            StrokeWidth = shape.StrokeWidth
        });
    }
}
