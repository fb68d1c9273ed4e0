/*
 * Supplies the component editor's behaviour for a round body with one flat side: its names, its
 * canvas drawing, its drag preview, its creation by click or drag, and its export as drawing
 * shapes. The outline is a 300° arc whose 60° gap is closed by a straight chord. Draw and the
 * preview build it as one closed SKPath, while AddDrawingShapes emits the arc and the chord as two
 * separate shapes. Each creation path first deletes every existing BodyRect, BodyCircle or
 * BodyCutCircle shape. It then adds the new shape, sets the outline key, selects the shape and
 * sets a status message.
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
/// Handles partially cut/quasi-circular body placement, rendering, and creation.
/// </summary>
public sealed class BodyCutCircleShapeHandler : ComponentEditorShapeHandlerBase
{
    /// <summary>
    /// Stroke colour given to every new cut circle, whether it is placed by a click or a drag.
    /// </summary>
    private const string DefaultColor = ComponentEditorConstants.Colors.BodyStroke;
    private const string BodyCutCircleOutline = OutlineConstants.CanonicalKeys.CutCircle;
    private const string CirclePlacedStatus = "Cut circle placed.";

    /// <inheritdoc />
    public override ComponentEditorShapeKind Kind => ComponentEditorShapeKind.BodyCutCircle;

    /// <inheritdoc />
    public override ComponentEditorToolDefinition ToolDefinition { get; } = new(
        "Body Cut Circle", "Circle", "Create a cut circular body", "Body Cut Circle", 3);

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
        return string.IsNullOrWhiteSpace(shape.Label) ? "Body Cut Circle" : $"Body (Cut Circular) ({shape.Label})";
    }

    /// <inheritdoc />
    public override string GetFullDisplayName(ComponentEditorShape shape)
    {
        return string.IsNullOrWhiteSpace(shape.Label) ? "Body Cut Circle" : $"Body (Cut Circular) ({shape.Label})";
    }

    /// <inheritdoc />
    public override string GetCanvasLabel(ComponentEditorShape shape)
    {
        // The canvas label uses a third wording, "Body (Cut Circle)", which differs from both
        // display names; a label X turns it into "Body (Cut Circle) (X)".
        return string.IsNullOrWhiteSpace(shape.Label) ? "Body (Cut Circle)" : $"Body (Cut Circle) ({shape.Label})";
    }

    /// <inheritdoc />
    public override void Draw(ShapeRenderContext context, ComponentEditorShape shape, bool isSelected)
    {
        using var path = new SKPath();
        var radius = shape.Width / 2f;
        // Skia measures angles clockwise from the positive x-axis, so the arc starts at 210°
        // (-150°) and sweeps round to 150°, leaving a 60° gap centred on the side toward negative
        // X.
        path.AddArc(SKRect.Create(shape.X - radius, shape.Y - radius, shape.Width, shape.Width), -150f, 300f);
        // Close joins the arc's end back to its start with a straight chord that forms the flat
        // side; without it the fill would still close, but the stroke would leave the gap open.
        path.Close();

        context.Canvas.DrawPath(path, context.FillPaint);
        context.Canvas.DrawPath(path, context.StrokePaint);
    }

    /// <inheritdoc />
    public override void DrawCanvasLabel(ShapeRenderContext context, ComponentEditorShape shape, bool isSelected)
    {
        if (!isSelected)
            return;

        var label = GetCanvasLabel(shape);
        if (string.IsNullOrWhiteSpace(label))
            return;

        var text = $"{label} ({shape.X:0.###}, {shape.Y:0.###})";
        // A zero or negative width is treated as 4, which keeps the text 2.8 units from the
        // centre.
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
        using var path = new SKPath();
        // This is the same arc as in Draw, with the drag start as centre and dist as radius, so
        // the box is 2·dist square; dist 2 gives a 4 by 4 box labelled D=4.
        path.AddArc(SKRect.Create(start.X - dist, start.Y - dist, dist * 2f, dist * 2f), -150f, 300f);
        path.Close();

        context.Canvas.DrawPath(path, context.GhostFillPaint);
        context.Canvas.DrawPath(path, context.GhostPaint);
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
        // A click uses the larger of the view model's Width and Height as the diameter, so 4 by 7
        // gives 7.
        var diameter = (float)System.Math.Max(viewModel.Width, viewModel.Height);
        viewModel.Shapes.Add(
            ComponentEditorShape.BodyCutCircle(snappedPoint.X, snappedPoint.Y, diameter, 0f, DefaultColor, 0.2f, diameter));
        viewModel.Outline = BodyCutCircleOutline;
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
        // The drag diameter is twice dist, as in the preview; the last argument is 0 here, where
        // PlaceShape passes the diameter.
        viewModel.Shapes.Add(
            ComponentEditorShape.BodyCutCircle(start.X, start.Y, dist * 2f, 0f, DefaultColor, 0.2f, 0f));
        viewModel.Outline = BodyCutCircleOutline;
        viewModel.StatusMessage = $"Quasi-circle created with D={dist * 2f:0.###}.";
        SelectLastPlacedShape(viewModel);
    }

    /// <inheritdoc />
    public override void AddDrawingShapes(ComponentEditorShape shape, ZenteVia.Presentation.Geometry.IComponentEditorGeometryService geometryService, List<DrawingShape> targetList)
    {
        // The radius is taken from the width alone. The arc box below uses the width for H too, so
        // the exported arc stays round whatever the stored height is.
        var radius = shape.Width / 2f;
        // The arc is exported open, so its gap is closed by the separate line added next.
        targetList.Add(new DrawingShape
        {
            Type = DrawingShapeType.Arc,
            X = shape.X - radius,
            Y = shape.Y - radius,
            W = shape.Width,
            H = shape.Width,
            StartAngle = -150f,
            SweepAngle = 300f,
            Rotation = shape.Rotation,
            Color = shape.Color,
            StrokeWidth = shape.StrokeWidth
        });
        // The chord joins the arc's two ends at ±30° about the negative X axis, using cos 30° ≈
        // 0.866 and sin 30° = 0.5. With radius 2 the line runs at X−1.732 from Y−1 to Y+1, so its
        // length equals the radius.
        targetList.Add(new DrawingShape
        {
            Type = DrawingShapeType.Line,
            X1 = shape.X - (0.866f * radius),
            Y1 = shape.Y - (0.5f * radius),
            X2 = shape.X - (0.866f * radius),
            Y2 = shape.Y + (0.5f * radius),
            Rotation = shape.Rotation,
            Color = shape.Color,
            StrokeWidth = shape.StrokeWidth
        });
    }
}
