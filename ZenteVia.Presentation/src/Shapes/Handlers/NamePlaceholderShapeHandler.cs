/*
 * Handles the name placeholder, a text marker that shows the shape's Label, or a default string
 * when the label is blank. The text is drawn with a 1.0-size font centred on X, and both the
 * selection box and the ghost measure that same text at that size so they fit around it. A new
 * placeholder takes the view model's ComponentName as its label, falling back to the default,
 * whether it is made by a click or by a drag. A drag simply places one at its midpoint.
 */
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Presentation.Constants;
using ZenteVia.Presentation.Geometry;
using ZenteVia.Presentation.Models;
using ZenteVia.Presentation.ViewModels;
using SkiaSharp;

namespace ZenteVia.Presentation.Shapes.Handlers;

public sealed class NamePlaceholderShapeHandler : ComponentEditorShapeHandlerBase
{
    private readonly ComponentEditorToolDefinition _toolDefinition = new(
        I18nFacade.ShapeNamePlaceholder,
        I18nFacade.ShortcutToolsPlace,
        I18nFacade.ToolNamePlaceholderTooltip,
        I18nFacade.ShapeNamePlaceholder,
        4);

    public override ComponentEditorShapeKind Kind => ComponentEditorShapeKind.NamePlaceholder;
    public override ComponentEditorToolDefinition ToolDefinition => _toolDefinition;

    public override bool IsCircleOrHole => false;
    public override bool IsPin => false;
    public override bool IsResizable => false;
    public override bool CanEditLabel => true;

    public override string GetDisplayName(ComponentEditorShape shape)
        => string.IsNullOrWhiteSpace(shape.Label) ? I18nFacade.ShapeNamePlaceholder : $"{I18nFacade.NamePlaceholderNamed} {shape.Label}";

    public override string GetFullDisplayName(ComponentEditorShape shape)
        => string.IsNullOrWhiteSpace(shape.Label) ? I18nFacade.ShapeNamePlaceholder : $"{I18nFacade.NamePlaceholderNamed} {shape.Label}";

    public override string GetCanvasLabel(ComponentEditorShape shape)
    {
        // Labels that are whitespace only count as blank and show the default text.
        if (string.IsNullOrWhiteSpace(shape.Label)) return I18nFacade.NamePlaceholderDefault;
        return shape.Label;
    }

    public override void Draw(ShapeRenderContext context, ComponentEditorShape shape, bool isSelected)
    {
        var bodyColor = ShapeRenderContext.ParseColorOrDefault(shape.Color, ComponentEditorConstants.SkiaColors.BodyStroke);
        // A new font and paint are made and disposed on each call. The font size of 1.0 has to
        // stay in step with DrawSelectionHighlight, DrawGhost and the exported FontSize.
        using var font = new SKFont { Size = 1.0f, Subpixel = true, LinearMetrics = true };
        using var textPaint = new SKPaint
        {
            Color = bodyColor,
            IsAntialias = true
        };
        string labelText = string.IsNullOrWhiteSpace(shape.Label) ? I18nFacade.NamePlaceholderDefault : shape.Label;
        // The baseline sits 0.35 below Y, so the 1.0-size text lies around the anchor point rather
        // than above it.
        context.Canvas.DrawText(labelText, shape.X, shape.Y + 0.35f, SKTextAlign.Center, font, textPaint);
    }

    public override void DrawCanvasLabel(ShapeRenderContext context, ComponentEditorShape shape, bool isSelected)
    {
        if (!isSelected) return;

        // When the shape is selected, only the coordinates are shown, 0.8 above the anchor,
        // because the drawn text is already the label.
        context.Canvas.DrawText(
            $"({shape.X:N1}, {shape.Y:N1})",
            shape.X,
            shape.Y - 0.8f,
            SKTextAlign.Center,
            context.TextFont,
            context.TextPaint);
    }

    public override void DrawSelectionHighlight(ShapeRenderContext context, ComponentEditorShape shape)
    {
        using var font = new SKFont { Size = 1.0f, Subpixel = true, LinearMetrics = true };
        string labelText = string.IsNullOrWhiteSpace(shape.Label) ? I18nFacade.NamePlaceholderDefault : shape.Label;
        // The text is measured with the same font settings as Draw, so the box width follows the
        // drawn text.
        float textWidth = font.MeasureText(labelText, null);
        float textHeight = 1.0f;
        // The box is the text width plus 0.35 on each side and 1.0 high, centred on X and Y. Text
        // 4.0 wide at (10, 5) gives a box spanning x 7.65 to 12.35 and y 4.5 to 5.5.
        context.Canvas.DrawRoundRect(SKRect.Create(shape.X - textWidth / 2 - 0.35f, shape.Y - textHeight / 2, textWidth + 0.7f, textHeight), 0.25f, 0.25f, context.SelectedPaint);
    }

    public override void DrawGhost(ShapeRenderContext context, Vector2 snapped, ComponentEditorViewModel viewModel)
    {
        float gx = snapped.X;
        float gy = snapped.Y;
        // The ghost always shows the default text, even though placement uses ComponentName when
        // it is set.
        string label = I18nFacade.NamePlaceholderDefault;

        using var font = new SKFont { Size = 1.0f, Subpixel = true, LinearMetrics = true };
        float textWidth = font.MeasureText(label, null);
        float padX = 0.3f, padY = 0.6f;
        // The box is padded 0.3 on each side and is 1.2 tall, centred vertically on the snapped
        // point.
        var boxRect = SKRect.Create(gx - textWidth / 2 - padX, gy - padY, textWidth + padX * 2, padY * 2);

        using var fillPaint = new SKPaint
        {
            Color = ComponentEditorConstants.SkiaColors.NamePlaceholderFill,
            IsAntialias = true,
            Style = SKPaintStyle.Fill
        };
        using var borderPaint = new SKPaint
        {
            Color = ComponentEditorConstants.SkiaColors.NamePlaceholderStroke,
            IsAntialias = true,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 0.15f
        };
        using var textPaint = new SKPaint
        {
            Color = ComponentEditorConstants.SkiaColors.NamePlaceholderText,
            IsAntialias = true
        };

        // The fill is drawn first, then the border, then the text, so the outline and the text
        // stay on top of the fill.
        context.Canvas.DrawRoundRect(boxRect, 0.2f, 0.2f, fillPaint);
        context.Canvas.DrawRoundRect(boxRect, 0.2f, 0.2f, borderPaint);
        context.Canvas.DrawText(label, gx, gy + 0.35f, SKTextAlign.Center, font, textPaint);
    }

    public override void PlaceShape(ComponentEditorViewModel viewModel, Vector2 snappedPoint)
    {
        // A blank ComponentName falls back to the default, so a placeholder never starts with an
        // empty label.
        viewModel.Shapes.Add(ComponentEditorShape.NamePlaceholder(
            snappedPoint.X, snappedPoint.Y,
            string.IsNullOrWhiteSpace(viewModel.ComponentName) ? I18nFacade.NamePlaceholderDefault : viewModel.ComponentName,
            color: ComponentEditorConstants.DefaultShapeColor,
            strokeWidth: 0.2f));
        SelectLastPlacedShape(viewModel);
        viewModel.StatusMessage = I18nFacade.ToolNamePlaceholderTooltip;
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
        // Click-only, no drag for name placeholder; treat as single-point placement.
        viewModel.Shapes.Add(ComponentEditorShape.NamePlaceholder(
            mid.X, mid.Y,
            string.IsNullOrWhiteSpace(viewModel.ComponentName) ? I18nFacade.NamePlaceholderDefault : viewModel.ComponentName,
            color: ComponentEditorConstants.DefaultShapeColor,
            strokeWidth: 0.2f));
        viewModel.StatusMessage = "Плейсхолдер имени размещён";
        SelectLastPlacedShape(viewModel);
    }

    public override void AddDrawingShapes(
        ComponentEditorShape shape,
        IComponentEditorGeometryService geometryService,
        List<Domain.Models.DrawingShape> targetList)
    {
        // Label is exported as stored, without the default text that Draw shows for a blank label.
        // FontSize 1.0 matches the font used on the canvas.
        targetList.Add(new Domain.Models.DrawingShape
        {
            Type = Domain.Models.DrawingShapeType.Text,
            X = shape.X,
            Y = shape.Y,
            Text = shape.Label,
            FontSize = 1.0f,
            Rotation = shape.Rotation,
            Color = shape.Color,
            StrokeWidth = shape.StrokeWidth
        });
    }
}
