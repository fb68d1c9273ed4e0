/*
 * Handles pads that sit on the board surface with no hole, which can be rectangular,
 * rounded-rectangular or circular. It builds the pad's display names from its label, draws the
 * pad, its label and its selection outline, and draws previews while the user hovers or drags. A
 * click adds a 1.6 x 0.8 pad, and a drag adds a pad sized by the drag. The view model's PinLabel
 * is read for each new pad and then advanced, and one static label paint is shared by every
 * text-drawing method. CreatePin turns a finished shape into a domain Pin whose HoleDiameter is
 * null.
 */
using System;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Presentation.Constants;
using ZenteVia.Presentation.Models;
using ZenteVia.Presentation.ViewModels;
using SkiaSharp;

namespace ZenteVia.Presentation.Shapes.Handlers;

/// <summary>
/// Handler for SMD pad shape type (rectangular or rounded rect surface pads).
/// </summary>
public sealed class SmdPadShapeHandler : ComponentEditorShapeHandlerBase
{
    /// <summary>
    /// Backing store for LabelPaint. It is static, so every handler instance shares the one paint
    /// once it has been created.
    /// </summary>
    private static SKPaint? _labelTextPaint;

    private readonly ComponentEditorToolDefinition _toolDefinition = new(
        Strings.ComponentEditor_ShapeKind_SmdPad,
        Strings.ComponentEditor_Property_Shape,
        Strings.ComponentEditor_ToolDepth_Pad_Hint,
        Strings.ComponentEditor_ShapeKind_SmdPad,
        1);

    public override ComponentEditorToolDefinition ToolDefinition => _toolDefinition;

    public override ComponentEditorShapeKind Kind => ComponentEditorShapeKind.SmdPad;

    public override bool IsCircleOrHole => false;

    public override bool IsPin => true;

    public override bool IsResizable => true;

    public override bool CanEditLabel => true; // SMD pads can have labels (pad designator)

    /// <summary>
    /// Gets display label: "Pad 123" (no status suffix).
    /// </summary>
    public override string GetDisplayName(ComponentEditorShape shape)
    {
        // A null, empty or whitespace-only label falls back to the shape-kind name.
        if (!string.IsNullOrWhiteSpace(shape.Label))
        {
            // Unlike GetFullDisplayName, this adds the pad prefix even when the label already
            // starts with the SMD prefix.
            return Strings.ComponentEditor_PadLabel_Prefix + shape.Label + Strings.ComponentEditor_SmdLabel_Suffix;
        }
        return Strings.ComponentEditor_ShapeKind_SmdPad;
    }

    /// <summary>
    /// Gets display label with full status: "Pad 123".
    /// </summary>
    public override string GetFullDisplayName(ComponentEditorShape shape)
    {
        if (!string.IsNullOrWhiteSpace(shape.Label))
        {
            // Add "pad" prefix if not already present (similar to ThroughHolePin)
            var hasPrefix = shape.Label.StartsWith(Strings.ComponentEditor_SmdLabel_Prefix, StringComparison.OrdinalIgnoreCase);
            // The prefix check decides both parts together. A label such as "12" gets the pad
            // prefix and the unconnected suffix, while a label that already starts with the SMD
            // prefix (in any letter case) is returned unchanged.
            var labelPart = hasPrefix ? string.Empty : Strings.ComponentEditor_PadLabel_Prefix;
            var statusPart = hasPrefix ? string.Empty : Strings.ComponentEditor_UnconnectedStatusSuffix;
            return labelPart + shape.Label + statusPart;
        }
        return Strings.ComponentEditor_ShapeKind_SmdPad;
    }

    /// <summary>
    /// Gets display label for canvas rendering: "Pad 123" or just "123" for "pad123".
    /// </summary>
    public override string GetCanvasLabel(ComponentEditorShape shape)
    {
        // Blank labels return the kind name; otherwise the pad prefix is added unless the label
        // already carries the SMD prefix.
        if (!string.IsNullOrWhiteSpace(shape.Label))
        {
            // Add "pad" prefix if not already present
            var labelPart = shape.Label.StartsWith(Strings.ComponentEditor_SmdLabel_Prefix, StringComparison.OrdinalIgnoreCase) ? string.Empty : Strings.ComponentEditor_PadLabel_Prefix;
            return labelPart + shape.Label;
        }
        return Strings.ComponentEditor_ShapeKind_SmdPad;
    }

    // Shared label paint, created on first use
    private static SKPaint LabelPaint
    {
        get
        {
            // The first read creates the paint and later reads return the same instance. Disposing
            // or changing it would therefore affect every later label drawn by this class.
            return _labelTextPaint ??= new SKPaint
            {
                Color = ComponentEditorConstants.SkiaColors.TextWhite,
                IsAntialias = true
            };
        }
    }

    public override void Draw(ShapeRenderContext context, ComponentEditorShape shape, bool isSelected)
    {
        // An unparseable or empty shape colour falls back to the default pad colour.
        var padColor = ShapeRenderContext.ParseColorOrDefault(shape.Color, ComponentEditorConstants.SkiaColors.Pad);
        var fillPaint = new SKPaint
        {
            Color = padColor,
            Style = SKPaintStyle.Fill,
            IsAntialias = true
        };

        // The fill paint is created per call and disposed when the using block ends.
        using (fillPaint)
        {
            // Draw filled shape with full height/width (not diameter)
            var rect = SKRect.Create(
                shape.X - shape.Width / 2f,
                shape.Y - shape.Height / 2f,
                shape.Width,
                shape.Height);

            // Calculate corner radius for rounded rect
            // Square: corner radius = 0
            // Otherwise: use PadCornerRadius, or a size-based default if not set or 0
            var cornerRadius = shape.PadShape == PinShape.Rect
                ? 0f
                : shape.PadCornerRadius > 0
                    ? shape.PadCornerRadius
                    : Math.Min(0.2f, Math.Min(shape.Width, shape.Height) * 0.2f);

            // The circle uses half of the larger side, so a 1.6 x 0.8 pad becomes a circle of
            // radius 0.8 that is taller than the rectangle. The corner radius is ignored on this
            // path. A non-circle pad with no corner radius set gets min(0.2, 0.2 x smaller side);
            // for 1.6 x 0.8 that is 0.16, and PinShape.Rect gets square corners.
            if( shape.PadShape == PinShape.Circle)
            {
                // For circle SMD pads, draw as circle
                var radius = Math.Max(shape.Width, shape.Height) / 2f;
                context.Canvas.DrawCircle(shape.X, shape.Y, radius, fillPaint);
            }
            else
            {
                // The rectangle is centred on (X, Y), because X and Y are the pad centre, not its
                // corner.
                context.Canvas.DrawRoundRect(rect, cornerRadius, cornerRadius, fillPaint);
            }
        }
    }

    public override void DrawCanvasLabel(
        ShapeRenderContext context,
        ComponentEditorShape shape,
        bool isSelected)
    {
        // Draw pad number if available
        if (!string.IsNullOrWhiteSpace(shape.Label))
        {
            // The font size is fixed at 0.65 canvas units whatever the pad size. The +0.22 offset
            // lowers the baseline so the text sits near the pad centre.
            using var font = new SKFont { Size = 0.65f, Subpixel = true, LinearMetrics = true };
            context.Canvas.DrawText(shape.Label, shape.X, shape.Y + 0.22f, SKTextAlign.Center, font, LabelPaint);
        }

        // Only a selected pad shows its canvas label plus coordinates to two decimals.
        if (isSelected)
        {
            var labelText = GetCanvasLabel(shape);
            var label = $"{labelText} ({shape.X:F2}, {shape.Y:F2})";
            // The text is placed 0.8 above the pad's top edge. For Height 0.8 the baseline is at Y
            // - 0.4 - 0.8 = Y - 1.2, and a non-positive height is treated as 4.
            var halfSize = (shape.Height > 0 ? shape.Height : 4f) / 2f;
            context.Canvas.DrawText(label, shape.X, shape.Y - halfSize - 0.8f, SKTextAlign.Center, context.TextFont, context.TextPaint);
        }
    }

    public override void DrawSelectionHighlight(
        ShapeRenderContext context,
        ComponentEditorShape shape)
    {
        // The outline is 0.35 larger on each side, and its corner radius is 30% of the smaller
        // half-size, capped at 0.3. For 1.6 x 0.8 this gives half-sizes 1.15 and 0.75 and a radius
        // of min(0.3, 0.225) = 0.225.
        var halfW = shape.Width / 2f + 0.35f;
        var halfH = shape.Height / 2f + 0.35f;
        var cornerRadius = Math.Min(0.3f, Math.Min(halfW, halfH) * 0.3f);
        context.Canvas.DrawRoundRect(SKRect.Create(shape.X - halfW, shape.Y - halfH, halfW * 2, halfH * 2), cornerRadius, cornerRadius, context.SelectedPaint);
    }

    public override void DrawGhost(
        ShapeRenderContext context,
        Vector2 snapped,
        ComponentEditorViewModel viewModel)
    {
        var x = snapped.X;
        var y = snapped.Y;
        // The fixed 1.6 x 0.8 matches the size PlaceShape gives a clicked pad, so the ghost shows
        // what a click will create.
        var width = 1.6f;  // Default SMD pad size
        var height = 0.8f;
        // An alpha of 180 out of 255 makes the ghost semi-transparent.
        var ghostFill = ComponentEditorConstants.SkiaColors.Pad.WithAlpha(180);
        var paint = new SKPaint
        {
            Color = ghostFill,
            Style = SKPaintStyle.Fill,
            IsAntialias = true
        };
        using (paint)
        {
            var rect = SKRect.Create(x - width / 2f, y - height / 2f, width, height);
            context.Canvas.DrawRoundRect(rect, 0.2f, 0.2f, paint);
            // Draw pad label
            var label = viewModel.PinLabel ?? Strings.ComponentEditor_DefaultPinLabel;
            using var font = new SKFont { Size = 0.65f, Subpixel = true, LinearMetrics = true };
            // The ghost shows the label the next pad will receive, using the same font and offset
            // as DrawCanvasLabel.
            context.Canvas.DrawText(label, x, y + 0.22f, SKTextAlign.Center, font, LabelPaint);
            var halfHeight = height / 2f + 0.5f;
            // The snapped coordinates are drawn 0.5 above the ghost's top edge.
            context.Canvas.DrawText($"{x:F2}{Strings.ComponentEditor_CoordinateSeparator}{y:F2}", x, y - halfHeight, SKTextAlign.Center, context.TextFont, context.TextPaint);
        }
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
        // The drag extent is floored at the click size. For example, dx 0.5 and dy 2.0 give a 1.6
        // x 2.0 preview, centred on mid.
        var width = Math.Max(dx, 1.6f);
        var height = Math.Max(dy, 0.8f);
        var ghostFill = ComponentEditorConstants.SkiaColors.Pad.WithAlpha(180);
        var paint = new SKPaint
        {
            Color = ghostFill,
            Style = SKPaintStyle.Fill,
            IsAntialias = true
        };
        using (paint)
        {
            var rect = SKRect.Create(mid.X - width / 2f, mid.Y - height / 2f, width, height);
            // This is the same default corner formula Draw uses when PadCornerRadius is unset, so
            // the preview matches the created pad.
            var cornerRadius = Math.Min(0.2f, Math.Min(width, height) * 0.2f);
            context.Canvas.DrawRoundRect(rect, cornerRadius, cornerRadius, paint);
            // Draw pad label
            var label = viewModel.PinLabel ?? Strings.ComponentEditor_DefaultPinLabel;
            using var font = new SKFont { Size = 0.65f, Subpixel = true, LinearMetrics = true };
            context.Canvas.DrawText(label, mid.X, mid.Y + 0.22f, SKTextAlign.Center, font, LabelPaint);
            var halfHeight = height / 2f + 0.5f;
            // The size readout uses the same clamped width and height that CreateFromDrag will
            // store.
            context.Canvas.DrawText($"{width:F2}{Strings.ComponentEditor_MmSuffix} x {height:F2}{Strings.ComponentEditor_MmSuffix}", mid.X, mid.Y - halfHeight, SKTextAlign.Center, context.TextFont, context.TextPaint);
        }
    }

    public override void PlaceShape(
        ComponentEditorViewModel viewModel,
        Vector2 snappedPoint)
    {
        // A clicked pad is always 1.6 x 0.8 at the snapped point and takes the current PinLabel.
        viewModel.Shapes.Add(ComponentEditorShape.SmdPad(snappedPoint.X, snappedPoint.Y,
            1.6f, 0.8f,
            viewModel.PinLabel, 0f, Strings.ComponentEditor_DefaultPinColor, 0f));
        // The label is advanced only after Add, so the new pad keeps the current label and the
        // next pad gets the following one.
        viewModel.PinLabel = viewModel.IncrementPinLabel(viewModel.PinLabel);
        // This is called after Add, so the pad just added is the last shape in the collection.
        SelectLastPlacedShape(viewModel);
        viewModel.StatusMessage = Strings.ComponentEditor_Status_SmdPadReady;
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
        // The same floor as DrawCreationPreview keeps the created pad identical to the preview.
        var width = Math.Max(dx, 1.6f);
        var height = Math.Max(dy, 0.8f);
        viewModel.Shapes.Add(ComponentEditorShape.SmdPad(mid.X, mid.Y, width, height, viewModel.PinLabel, 0f, Strings.ComponentEditor_DefaultPinColor, 0f));
        viewModel.PinLabel = viewModel.IncrementPinLabel(viewModel.PinLabel);
        // The status message reports the final clamped size, which may be larger than the drag
        // itself.
        viewModel.StatusMessage = $"{Strings.ComponentEditor_Status_SmdPadCreated}{width:F2}{Strings.ComponentEditor_MmSuffix} x {height:F2}{Strings.ComponentEditor_MmSuffix}";
        SelectLastPlacedShape(viewModel);
    }

    public override Pin CreatePin(
        ComponentEditorShape shape,
        int index,
        double defaultHoleDiameter)
    {
        // A blank label makes both Id and Name the 1-based index, so index 0 becomes "1".
        // PadDiameter falls back to the larger side, so an unset 1.6 x 0.8 pad reports 1.6. A
        // blank colour becomes null.
        return new Pin
        {
            Id = string.IsNullOrWhiteSpace(shape.Label) ? $"{index + 1}" : shape.Label,
            Name = string.IsNullOrWhiteSpace(shape.Label) ? $"{index + 1}" : shape.Label,
            LocalPos = new Vector2(shape.X, shape.Y),
            Type = PinType.IO,
            HoleDiameter = null, // SMD pads have no hole
            // Default pad diameter for SMD pads: max dimension of width/height
            PadDiameter = shape.PadDiameter > 0 ? shape.PadDiameter : Math.Max(shape.Width, shape.Height),
            PadWidth = shape.Width,
            PadHeight = shape.Height,
            Shape = shape.PadShape,
            PadCornerRadius = shape.PadCornerRadius,
            Rotation = shape.Rotation,
            Color = !string.IsNullOrWhiteSpace(shape.Color) ? shape.Color : null
        };
    }
}
