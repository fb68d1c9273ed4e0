/*
 * Handles pins that have a drilled hole: a pad (circle, square or rounded square) with the hole
 * drawn as a circle on top. The hole size drives the default pad size, the label font size and the
 * preview size; unset values fall back to 0.8 for the hole and 1.6 for the pad. A click places a
 * pin using the view model's hole and pad diameters, while a drag sets the pad diameter from the
 * drag distance. Each placement reads the view model's PinLabel and then advances it. CreatePin
 * resolves the hole diameter from the shape, then the caller's default, then 0.8.
 */
using System;
using System.Threading;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Presentation.Constants;
using ZenteVia.Presentation.Models;
using ZenteVia.Presentation.ViewModels;
using SkiaSharp;

namespace ZenteVia.Presentation.Shapes.Handlers;

/// <summary>
/// Handler for through-hole pin shape type.
/// </summary>
public sealed class ThroughHolePinShapeHandler : ComponentEditorShapeHandlerBase
{
    /// <summary>
    /// Built once per handler instance from Strings entries and returned unchanged by
    /// ToolDefinition.
    /// </summary>
    private readonly ComponentEditorToolDefinition _toolDefinition = new(
        Strings.ComponentEditor_ShapeKind_ThroughHolePin,
        Strings.ComponentEditor_Property_Shape,
        Strings.ComponentEditor_ToolDepth_Pin_Hint,
        Strings.ComponentEditor_ShapeKind_ThroughHolePin,
        2);

    // Reusable stroke paint for canvas labels, one per thread
    private static readonly ThreadLocal<SKPaint> _labelPaint = new(() => new SKPaint
    {
        Style = SKPaintStyle.Stroke,
        StrokeWidth = 0.15f,
        IsAntialias = true
    });

    /// <summary>
    /// Backing store for LabelPaint, shared by every instance once created.
    /// </summary>
    private static SKPaint? _labelTextPaint;

    public override ComponentEditorToolDefinition ToolDefinition => _toolDefinition;

    public override ComponentEditorShapeKind Kind => ComponentEditorShapeKind.ThroughHolePin;

    public override bool IsCircleOrHole => true;

    public override bool IsPin => true;

    public override bool IsResizable => false; // Through-hole pins have fixed hole/pad size

    public override bool CanEditLabel => true; // Through-hole pins can have labels (pad number)

    /// <summary>
    /// Gets display label: "Pad 123" (no status suffix), or "Pin" if empty.
    /// </summary>
    public override string GetDisplayName(ComponentEditorShape shape)
    {
        if (!string.IsNullOrWhiteSpace(shape.Label))
        {
            // A label that already carries the SMD prefix still gets the pad prefix here, unlike
            // in GetFullDisplayName.
            return Strings.ComponentEditor_PadLabel_Prefix + shape.Label + Strings.ComponentEditor_SmdLabel_Suffix;
        }
        return Strings.ComponentEditor_ShapeKind_ThroughHolePin;
    }

    /// <summary>
    /// Gets display label with full status: "Pad 123 (unconnected)".
    /// </summary>
    public override string GetFullDisplayName(ComponentEditorShape shape)
    {
        if (!string.IsNullOrWhiteSpace(shape.Label))
        {
            // The prefix check, which ignores letter case, either drops both the pad prefix and
            // the unconnected suffix or adds both.
            var hasPrefix = shape.Label.StartsWith(Strings.ComponentEditor_SmdLabel_Prefix, StringComparison.OrdinalIgnoreCase);
            var labelPart = hasPrefix ? string.Empty : Strings.ComponentEditor_PadLabel_Prefix;
            var statusPart = hasPrefix ? string.Empty : Strings.ComponentEditor_UnconnectedStatusSuffix;
            return labelPart + shape.Label + statusPart;
        }
        return Strings.ComponentEditor_ShapeKind_ThroughHolePin;
    }

    /// <summary>
    /// Gets display label for canvas rendering: "Pad 123" or just "123" for "pad123".
    /// </summary>
    public override string GetCanvasLabel(ComponentEditorShape shape)
    {
        if (!string.IsNullOrWhiteSpace(shape.Label))
        {
            var labelPart = shape.Label.StartsWith(Strings.ComponentEditor_SmdLabel_Prefix, StringComparison.OrdinalIgnoreCase) ? string.Empty : Strings.ComponentEditor_PadLabel_Prefix;
            return labelPart + shape.Label;
        }
        return Strings.ComponentEditor_ShapeKind_ThroughHolePin;
    }

    // Shared label paint, created on first use
    private static SKPaint LabelPaint
    {
        get
        {
            // The paint is created on the first read and reused afterwards, so disposing or
            // changing it affects all later labels.
            return _labelTextPaint ??= new SKPaint
            {
                Color = ComponentEditorConstants.SkiaColors.TextWhite,
                IsAntialias = true
            };
        }
    }

    public override void Draw(ShapeRenderContext context, ComponentEditorShape shape, bool isSelected)
    {
        // An unset hole defaults to radius 0.4. The pad radius is kept at least 0.2 larger than
        // the hole: with PadDiameter 0, Width 0.6 and the default hole, the pad radius becomes
        // max(0.3, 0.6) = 0.6.
        var holeRadius = shape.HoleDiameter > 0 ? shape.HoleDiameter / 2f : 0.4f;
        var padRadius = Math.Max(shape.PadDiameter > 0 ? shape.PadDiameter / 2f : shape.Width / 2f, holeRadius + 0.2f);

        if (shape.PadShape == PinShape.Circle)
        {
            context.Canvas.DrawCircle(shape.X, shape.Y, padRadius, context.PadPaint);
        }
        else if (shape.PadShape == PinShape.Rect)
        {
            // Square and rounded pads are squares of side 2 x padRadius, so Width and Height are
            // not used separately.
            var rect = SKRect.Create(shape.X - padRadius, shape.Y - padRadius, padRadius * 2, padRadius * 2);
            context.Canvas.DrawRect(rect, context.PadPaint);
        }
        else // RoundedRect
        {
            // PadCornerRadius is used exactly as stored, with no default or cap, so 0 gives square
            // corners.
            var cornerRadius = shape.PadCornerRadius;
            var rect = SKRect.Create(shape.X - padRadius, shape.Y - padRadius, padRadius * 2, padRadius * 2);
            context.Canvas.DrawRoundRect(rect, cornerRadius, cornerRadius, context.PadPaint);
        }

        // The hole is drawn last so it stays visible on top of the pad.
        context.Canvas.DrawCircle(shape.X, shape.Y, holeRadius, context.PinPaint);
    }

    public override void DrawCanvasLabel(
        ShapeRenderContext context,
        ComponentEditorShape shape,
        bool isSelected)
    {
        if (!string.IsNullOrWhiteSpace(shape.Label))
        {
            // Draw pad number with font size based on hole size
            var holeRadius = shape.HoleDiameter > 0 ? shape.HoleDiameter / 2f : 0.4f;
            // Increase font size slightly (30%) but keep it reasonable
            var fontSize = Math.Clamp(holeRadius * 1.3f, 0.45f, 0.7f);
            // For the default 0.8 hole the radius is 0.4, giving a font size of 0.52. A 2.0 hole
            // gives 1.3, which is clamped to 0.7.
            using var font = new SKFont { Size = fontSize, Subpixel = true, LinearMetrics = true };
            // The baseline is lowered by 35% of the font size so the text sits near the pin
            // centre.
            context.Canvas.DrawText(shape.Label, shape.X, shape.Y + fontSize * 0.35f, SKTextAlign.Center, font, LabelPaint);
        }

        if (isSelected)
        {
            var labelText = GetCanvasLabel(shape);
            var label = $"{labelText} ({shape.X:F2}, {shape.Y:F2})";
            // The coordinate label sits 0.8 above the pad edge. The pad size comes from
            // PadDiameter, then Width, then 4.
            var halfSize = (shape.PadDiameter > 0 ? shape.PadDiameter : shape.Width > 0 ? shape.Width : 4f) / 2f;
            context.Canvas.DrawText(label, shape.X, shape.Y - halfSize - 0.8f, SKTextAlign.Center, context.TextFont, context.TextPaint);
        }
    }

    public override void DrawSelectionHighlight(
        ShapeRenderContext context,
        ComponentEditorShape shape)
    {
        // The outline is always square, sized from the pad diameter (or Width) with a minimum of
        // 0.4 and 0.35 added per side. A 1.6 pad gives half-size 1.15 and a corner radius of
        // min(0.3, 0.345) = 0.3.
        var padDiameter = shape.PadDiameter > 0 ? shape.PadDiameter : shape.Width;
        var halfW = Math.Max(padDiameter, 0.4f) / 2f + 0.35f;
        var halfH = Math.Max(padDiameter, 0.4f) / 2f + 0.35f;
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
        // The pad is twice the hole, but never less than 1.6. A 1.0 hole shows a 2.0 pad, and a
        // 0.6 hole shows 1.6.
        var holeDia = (float)(viewModel.HoleDiameter > 0 ? viewModel.HoleDiameter : 0.8f);
        var padDia = Math.Max(holeDia * 2f, 1.6f);
        var padRadius = padDia / 2f;
        context.Canvas.DrawCircle(x, y, padRadius, context.GhostFillPaint);
        context.Canvas.DrawCircle(x, y, holeDia / 2f, context.GhostPadPaint);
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
        // dist is used as a radius, so a drag of 1.2 gives a 2.4 pad. The preview is centred on
        // start, not mid, matching where CreateFromDrag places the pin.
        var padDia = Math.Max(dist * 2f, 1.6f);
        var padRadius = padDia / 2f;
        var holeDia = (float)(viewModel.HoleDiameter > 0 ? viewModel.HoleDiameter : 0.8f);
        context.Canvas.DrawCircle(start.X, start.Y, padRadius, context.GhostFillPaint);
        context.Canvas.DrawCircle(start.X, start.Y, holeDia / 2f, context.GhostPadPaint);
        // Draw pad number label on ghost
        var label = viewModel.PinLabel ?? Strings.ComponentEditor_DefaultPinLabel;
        using var font = new SKFont { Size = 0.55f, Subpixel = true, LinearMetrics = true };
        context.Canvas.DrawText(label, start.X, start.Y + 0.2f, SKTextAlign.Center, font, LabelPaint);
        // The diameter readout sits 0.8 above the pad edge.
        context.Canvas.DrawText($"{Strings.ComponentEditor_DiameterPrefix}{padDia:F2}{Strings.ComponentEditor_MmSuffix}", start.X, start.Y - padRadius - 0.8f, SKTextAlign.Center, context.TextFont, context.TextPaint);
    }

    public override void PlaceShape(
        ComponentEditorViewModel viewModel,
        Vector2 snappedPoint)
    {
        // If the view model has no hole or pad diameter set, 0.8 and 1.6 are used.
        var holeDia = (float)(viewModel.HoleDiameter > 0 ? viewModel.HoleDiameter : 0.8);
        var padDia = (float)(viewModel.PadDiameter > 0 ? viewModel.PadDiameter : 1.6f);
        viewModel.Shapes.Add(ComponentEditorShape.ThroughHolePin(snappedPoint.X, snappedPoint.Y, padDia, viewModel.PinLabel, 0f, Strings.ComponentEditor_DefaultPinColor, 0.2f, holeDia));
        // The label is advanced only after Add, so the placed pin keeps the current label.
        viewModel.PinLabel = viewModel.IncrementPinLabel(viewModel.PinLabel);
        SelectLastPlacedShape(viewModel);  // Select the newly placed shape to show its properties
        viewModel.StatusMessage = Strings.ComponentEditor_Status_ThroughHolePinReady;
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
        // A drag-created pin uses the view model's hole diameter, as the drag preview shows,
        // falling back to 0.8 when it is not set.
        var padDia = Math.Max(dist * 2f, 1.6f);
        // The pad comes from the drag distance, floored at 1.6, and the pin is placed at start,
        // where the preview was drawn.
        var holeDia = (float)(viewModel.HoleDiameter > 0 ? viewModel.HoleDiameter : 0.8f);
        viewModel.Shapes.Add(ComponentEditorShape.ThroughHolePin(
            start.X, start.Y, padDia, viewModel.PinLabel, 0f,
            Strings.ComponentEditor_DefaultPinColor, 0.2f,
            holeDia));
        viewModel.PinLabel = viewModel.IncrementPinLabel(viewModel.PinLabel);
        // The status message reports the clamped pad diameter.
        viewModel.StatusMessage = $"{Strings.ComponentEditor_Status_ThroughHolePinCreated}{padDia:F2}{Strings.ComponentEditor_MmSuffix} — {Strings.ComponentEditor_ClickToSetHoleDepth}";
        SelectLastPlacedShape(viewModel);  // Select the newly placed shape to show its properties
    }

    public override Pin CreatePin(
        ComponentEditorShape shape,
        int index,
        double defaultHoleDiameter)
    {
        // The hole diameter is resolved in three steps. The shape's value wins, then the caller's
        // default, then 0.8; with the shape at 0 and a default of 1.0 the result is 1.0.
        var holeDiameter = shape.HoleDiameter > 0 ? shape.HoleDiameter :
            (defaultHoleDiameter > 0 ? defaultHoleDiameter : 0.8);

        // Blank labels make Id and Name the 1-based index. An unset PadDiameter falls back to
        // max(Width, hole + 0.8): Width 1.2 with a 0.8 hole gives 1.6.
        return new Pin
        {
            Id = string.IsNullOrWhiteSpace(shape.Label) ? $"{index + 1}" : shape.Label,
            Name = string.IsNullOrWhiteSpace(shape.Label) ? $"{index + 1}" : shape.Label,
            LocalPos = new Vector2(shape.X, shape.Y),
            Type = PinType.IO,
            HoleDiameter = holeDiameter,
            // Pad diameter for through-hole pins: shape pad diameter, or max of width and hole + clearance
            PadDiameter = shape.PadDiameter > 0 ? shape.PadDiameter : Math.Max(shape.Width, holeDiameter + 0.8),
            PadWidth = shape.Width,
            PadHeight = shape.Height,
            Shape = shape.PadShape,
            PadCornerRadius = shape.PadCornerRadius,
            Rotation = shape.Rotation,
            Color = !string.IsNullOrWhiteSpace(shape.Color) ? shape.Color : null
        };
    }
}
