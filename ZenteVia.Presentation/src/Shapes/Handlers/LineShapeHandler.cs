/*
 * Handles straight line segments in the component editor, each stored as a start point in X and Y
 * and an end point in LineEndX and LineEndY. A line can only be created by dragging, and a plain
 * click adds nothing. Drawing, the selection highlight with its two end handles, the exported
 * drawing shape and the auto-centre bounds all read those same two points.
 */
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Presentation.Constants;
using ZenteVia.Presentation.Geometry;
using ZenteVia.Presentation.Models;
using ZenteVia.Presentation.ViewModels;
using SkiaSharp;

namespace ZenteVia.Presentation.Shapes.Handlers;

public sealed class LineShapeHandler : ComponentEditorShapeHandlerBase
{
    private readonly ComponentEditorToolDefinition _toolDefinition = new(
        I18nFacade.ShapeLine,
        I18nFacade.ShortcutToolsPlace,
        I18nFacade.ToolLineTooltip,
        I18nFacade.ShapeLine,
        1);

    public override ComponentEditorShapeKind Kind => ComponentEditorShapeKind.Line;
    public override ComponentEditorToolDefinition ToolDefinition => _toolDefinition;

    public override bool IsCircleOrHole => false;
    public override bool IsPin => false;
    public override bool IsResizable => false;
    public override bool CanEditLabel => false;

    /// <summary>
    /// With no label, the name shows the absolute Width, so a negative Width still reads as a
    /// positive number.
    /// </summary>
    public override string GetDisplayName(ComponentEditorShape shape)
        => string.IsNullOrWhiteSpace(shape.Label) ? I18nFacade.FormatCoordLine(Math.Abs(shape.Width)) : I18nFacade.LineNamed(shape.Label);

    public override string GetFullDisplayName(ComponentEditorShape shape)
        => string.IsNullOrWhiteSpace(shape.Label) ? I18nFacade.FormatCoordLine(Math.Abs(shape.Width)) : I18nFacade.LineNamed(shape.Label);

    public override string GetCanvasLabel(ComponentEditorShape shape)
        => string.IsNullOrWhiteSpace(shape.Label) ? I18nFacade.ShapeLine : I18nFacade.LineNamed(shape.Label);

    public override void Draw(ShapeRenderContext context, ComponentEditorShape shape, bool isSelected)
    {
        context.Canvas.DrawLine(shape.X, shape.Y, shape.LineEndX, shape.LineEndY, context.StrokePaint);
    }

    public override void DrawCanvasLabel(ShapeRenderContext context, ComponentEditorShape shape, bool isSelected)
    {
        if (!isSelected) return;

        string label = GetCanvasLabel(shape);
        if (string.IsNullOrWhiteSpace(label)) return;

        // The coordinate label sits at the segment midpoint, 0.8 above it, so a line from (0, 0)
        // to (4, 2) is labelled at (2, 1).
        float midX = (shape.X + shape.LineEndX) / 2;
        float midY = (shape.Y + shape.LineEndY) / 2;
        string text = $"{label}({midX:N1}, {midY:N1})";
        context.Canvas.DrawText(
            text,
            midX,
            midY - 0.8f,
            SKTextAlign.Center,
            context.TextFont,
            context.TextPaint);
    }

    public override void DrawSelectionHighlight(ShapeRenderContext context, ComponentEditorShape shape)
    {
        // The highlight is drawn 0.2 wider than the stroke but never thinner than 0.15, so a
        // stroke of 0.2 gives 0.4 and a stroke of 0 gives 0.2.
        float thickerWidth = Math.Max(0.15f, shape.StrokeWidth + 0.2f);
        // Works on a clone that is disposed at the end of the method, so the shared SelectedPaint
        // keeps its own stroke width for other shapes.
        using var paint = context.SelectedPaint.Clone();
        paint.StrokeWidth = thickerWidth;
        context.Canvas.DrawLine(shape.X, shape.Y, shape.LineEndX, shape.LineEndY, paint);

        // Control handles
        bool startHover = context.HoveredHandle?.Shape == shape
            && context.HoveredHandle?.Handle == CurveHandle.StartPoint;
        bool endHover = context.HoveredHandle?.Shape == shape
            && context.HoveredHandle?.Handle == CurveHandle.EndPoint;

        // A handle shows as hovered only when the hovered handle belongs to this very shape and
        // names that endpoint. When there is no hovered handle, neither handle shows as hovered.
        context.DrawControlPoint(new Vector2(shape.X, shape.Y), startHover);
        context.DrawControlPoint(new Vector2(shape.LineEndX, shape.LineEndY), endHover);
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
        // The ghost runs between the raw drag points and is labelled with the drag distance at its
        // midpoint.
        context.Canvas.DrawLine(start.X, start.Y, end.X, end.Y, context.GhostPaint);

        context.Canvas.DrawText(
            $"{dist:N1} мм",
            mid.X,
            mid.Y - 0.8f,
            SKTextAlign.Center,
            context.TextFont,
            context.TextPaint);
    }

    public override void PlaceShape(ComponentEditorViewModel viewModel, Vector2 snappedPoint)
    {
        // Line is placed via drag create path only.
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
        // Only exactly coincident start and end points are rejected, so any nonzero offset,
        // however small, produces a line.
        if (start.X == end.X && start.Y == end.Y)
        {
            viewModel.StatusMessage = "Слишком короткая линия";
            return;
        }

        // The line is built from start and end rather than from the midpoint and extents, which
        // keeps its direction.
        viewModel.Shapes.Add(ComponentEditorShape.Line(
            start.X, start.Y, end.X, end.Y,
            color: ComponentEditorConstants.DefaultShapeColor,
            strokeWidth: 0.2f));
        viewModel.StatusMessage = $"Линия {dist:N1} мм создана";
        SelectLastPlacedShape(viewModel);
    }

    public override void AddDrawingShapes(
        ComponentEditorShape shape,
        IComponentEditorGeometryService geometryService,
        List<Domain.Models.DrawingShape> targetList)
    {
        // The export keeps both endpoints as absolute coordinates, unlike the notch, which stores
        // a corner and a size.
        targetList.Add(new Domain.Models.DrawingShape
        {
            Type = Domain.Models.DrawingShapeType.Line,
            X1 = shape.X,
            Y1 = shape.Y,
            X2 = shape.LineEndX,
            Y2 = shape.LineEndY,
            Rotation = shape.Rotation,
            Color = shape.Color,
            StrokeWidth = shape.StrokeWidth
        });
    }

    public override void AutoCenterBounds(
        ComponentEditorShape shape,
        IComponentEditorGeometryService geometryService,
        ref float minX,
        ref float maxX,
        ref float minY,
        ref float maxY)
    {
        // Widens the running bounds by both endpoints. For example, a line from (2, 3) to (-1, 5)
        // lowers minX to at most -1 and raises maxY to at least 5.
        minX = Math.Min(minX, Math.Min(shape.X, shape.LineEndX));
        maxX = Math.Max(maxX, Math.Max(shape.X, shape.LineEndX));
        minY = Math.Min(minY, Math.Min(shape.Y, shape.LineEndY));
        maxY = Math.Max(maxY, Math.Max(shape.Y, shape.LineEndY));
    }
}
