/*
 * Renders a component footprint into a small transparent PNG and caches the bytes per footprint ID
 * and pixel size. RenderPreviewPng checks the cache and otherwise calls RenderPreviewPngCore. That
 * method fits the footprint bounds into the bitmap and draws the package outline. It then draws
 * either the definition's own symbol shapes through the drawing-shape registry or a painter chosen
 * by component kind, followed by the pads and holes, and encodes the result. The paint and font
 * fields are shared by every render, and each call rewrites their stroke widths and colours.
 * Invalidate drops cache entries, and Dispose releases the paints and clears the cache.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using ZenteVia.Domain.Models;
using ZenteVia.Presentation.Constants;
using ZenteVia.Presentation.Drawing;
using ZenteVia.Presentation.Helpers;
using ZenteVia.Presentation.Rendering.Symbols;
using SkiaSharp;

namespace ZenteVia.Presentation.Rendering;

/// <summary>
/// High-performance, Skia-powered preview renderer for component footprints.
/// Caches snapshot PNGs to prevent repeated canvas trace execution.
/// </summary>
public sealed partial class ComponentPreviewRenderer : IComponentPreviewRenderer, IDisposable
{
    /// <summary>
    /// Built on first access with null for both constructor arguments, and Instance returns this
    /// one object every time.
    /// </summary>
    private static readonly Lazy<ComponentPreviewRenderer> _defaultInstance = new(() => new ComponentPreviewRenderer(null, null));

    /// <summary>
    /// Provides access to a default shared instance for backward compatibility.
    /// </summary>
    public static ComponentPreviewRenderer Instance => _defaultInstance.Value;

    /// <summary>
    /// Maps keys of the form "{Id}_{width}x{height}" to encoded PNG bytes, so each size of a
    /// footprint is cached on its own; Invalidate depends on this key format.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte[]> _previewCache;
    private readonly IDrawingShapeRegistry _drawingShapeRegistry;
    private readonly IComponentSymbolPainterRegistry _symbolPainterRegistry;

    /// <summary>
    /// These paints are shared by all renders: RenderPreviewPngCore sets their stroke widths and
    /// colours before drawing, so the values left in them are those of the most recent render.
    /// </summary>
    private readonly SKPaint _bodyStrokePaint;
    private readonly SKPaint _bodyFillPaint;
    private readonly SKPaint _padFillPaint;
    private readonly SKPaint _padStrokePaint;
    private readonly SKPaint _pinHolePaint;
    private readonly SKPaint _symbolStrokePaint;
    private readonly SKPaint _symbolFillPaint;
    private readonly SKPaint _symbolTextPaint;
    private readonly SKFont _symbolTextFont;
    /// <summary>
    /// Set by the first Dispose so later calls do nothing.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// Gets or renders a cached preview PNG image of the footprint.
    /// </summary>
    /// <param name="footprint">The component footprint definition.</param>
    /// <param name="width">Target width in pixels (defaults to 96px).</param>
    /// <param name="height">Target height in pixels (defaults to 72px).</param>
    public byte[] RenderPreviewPng(ComponentDefinition footprint, int width = 96, int height = 72)
    {
        ArgumentNullException.ThrowIfNull(footprint);

        // For example, a footprint with Id "r1" at the default size gives the key "r1_96x72".
        string cacheKey = $"{footprint.Id}_{width}x{height}";
        if (_previewCache.TryGetValue(cacheKey, out var cached))
        {
            return cached;
        }

        // A render that throws returns an empty array without caching it, so the next request
        // tries again; an empty array returned normally by RenderPreviewPngCore is cached like any
        // other result.
        try
        {
            var bytes = RenderPreviewPngCore(footprint, width, height);
            _previewCache[cacheKey] = bytes;
            return bytes;
        }
        catch
        {
            // Fail safely and return an empty array instead of crashing the UI renderer
            return Array.Empty<byte>();
        }
    }

    /// <summary>
    /// Invalidates the cached preview for a specific component ID, forcing a fresh render on the next request.
    /// </summary>
    public void Invalidate(string? footprintId = null)
    {
        // A null, empty or whitespace ID clears every cached preview, not just one.
        if (string.IsNullOrWhiteSpace(footprintId))
        {
            _previewCache.Clear();
            return;
        }

        // Remove all cached size variations for the given footprint ID
        foreach (var key in _previewCache.Keys)
        {
            // Matches the keys built in RenderPreviewPng, ignoring case, and removes every size of
            // the ID; ConcurrentDictionary.Keys is a snapshot, so removing inside the loop is
            // allowed.
            if (key.StartsWith(footprintId + "_", StringComparison.OrdinalIgnoreCase))
            {
                _previewCache.TryRemove(key, out _);
            }
        }
    }

    /// <summary>
    /// Draws in footprint units and relies on the canvas transform set up below to map them to
    /// pixels, so any size meant to look constant on screen is divided by scale.
    /// </summary>
    private byte[] RenderPreviewPngCore(ComponentDefinition footprint, int width, int height)
    {
        // 1. Create an in-memory offscreen surface
        using var surface = SKSurface.Create(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul));
        // If Skia cannot create the surface, the empty array goes back to RenderPreviewPng, which
        // caches it.
        if (surface == null)
        {
            return Array.Empty<byte>();
        }

        var canvas = surface.Canvas;
        canvas.Clear(SKColors.Transparent);

        // 2. Calculate layout and translation bounds
        float fpWidth = (float)(footprint.Size.Width > 0 ? footprint.Size.Width : 4.0);
        // Non-positive sizes fall back to 4 units per side, so the fallback bounds and the symbol
        // context never get a zero extent.
        float fpHeight = (float)(footprint.Size.Height > 0 ? footprint.Size.Height : 4.0);

        var boundsRect = PinRenderingHelper.CalculateFootprintBounds(footprint, fpWidth, fpHeight);
        
        // Ensure minimum bounds if no pins are specified
        if (boundsRect.Width < 0.2f || boundsRect.Height < 0.2f)
        {
            // The fallback is the footprint size centred on the origin; for example, 10 by 4 gives
            // -5,-2 to 5,2.
            boundsRect = new SKRect(-fpWidth / 2f, -fpHeight / 2f, fpWidth / 2f, fpHeight / 2f);
        }

        // 3. Scale and center on 2D projection coordinates
        float designW = Math.Max(boundsRect.Width, 3.0f);
        // Each design extent is at least 3 units, so tiny parts are not blown up to fill the whole
        // bitmap.
        float designH = Math.Max(boundsRect.Height, 3.0f);

        // Leaves an 8 px margin on each side; the available area never drops below 10 px, so scale
        // stays positive even for very small bitmaps.
        float padding = 8.0f;
        float availW = Math.Max(10.0f, width - 2.0f * padding);
        float availH = Math.Max(10.0f, height - 2.0f * padding);

        // Fits the larger relative extent: at 96x72 with bounds of 10 by 4, availW 80 and availH
        // 56 give min(8, 14) = 8 pixels per unit.
        float scale = Math.Min(availW / designW, availH / designH);

        // Order matters: move the origin to the bitmap centre, scale, then shift by the bounds
        // centre so that centre lands in the middle; the Restore after the pin loop undoes all
        // three.
        canvas.Save();
        canvas.Translate(width / 2.0f, height / 2.0f);
        canvas.Scale(scale);
        canvas.Translate(-boundsRect.MidX, -boundsRect.MidY);

        // 4. Draw package outline
        // Dynamically compensate for device pixel scaling (ensures 1px at screen-preview level instead of zoomed out distortion)
        float bodyStrokeWidth = Math.Max((1.4f / scale), 0.16f);
        // Stroke widths are pixel targets divided by scale, so at scale 8 the body line is 1.4/8 =
        // 0.175 units, which is 1.4 px; when scale is large, 0.16 units acts as a floor.
        _bodyStrokePaint.StrokeWidth = bodyStrokeWidth;
        _padStrokePaint.StrokeWidth = Math.Max((0.8f / scale), 0.08f);

        // Outline names compare ignoring case; "none" and "path" suppress the drawn outline
        // entirely.
        string outlineType = footprint.EffectiveOutline;
        bool isNone = string.Equals(outlineType, "none", StringComparison.OrdinalIgnoreCase);
        bool isPath = string.Equals(outlineType, "path", StringComparison.OrdinalIgnoreCase);
        
        // The outline uses the body bounds rather than the fit bounds, and round outlines take
        // half the longer body side as their radius.
        var bodyRect = PinRenderingHelper.CalculateBodyBounds(footprint, fpWidth, fpHeight);
        float outlineRadius = Math.Max(bodyRect.Width, bodyRect.Height) / 2f;

        // A name that parses as a DrawingShapeType is skipped only when the symbol already has a
        // shape of that type; names that do not parse keep the outline.
        bool skipOutline;
        if (isNone || isPath)
        {
            skipOutline = true;
        }
        else if (Enum.TryParse<DrawingShapeType>(outlineType, true, out var outlineShapeType))
        {
            // The symbol already draws the outline shape itself
            skipOutline = footprint.Symbol?.Shapes.Any(s => s.Type == outlineShapeType) == true;
        }
        else
        {
            skipOutline = false;
        }

        if (!skipOutline)
        {
            // Fill is drawn before stroke so the border sits on top of the fill.
            if (outlineType.Equals("circle", StringComparison.OrdinalIgnoreCase))
            {
                canvas.DrawCircle(bodyRect.MidX, bodyRect.MidY, outlineRadius, _bodyFillPaint);
                canvas.DrawCircle(bodyRect.MidX, bodyRect.MidY, outlineRadius, _bodyStrokePaint);
            }
            else if (outlineType.Equals("cut_circle", StringComparison.OrdinalIgnoreCase) ||
                     outlineType.Equals("cut-circle", StringComparison.OrdinalIgnoreCase))
            {
                using var sectorPath = new SKPath();
                var arcRect = new SKRect(
                    bodyRect.MidX - outlineRadius,
                    bodyRect.MidY - outlineRadius,
                    bodyRect.MidX + outlineRadius,
                    bodyRect.MidY + outlineRadius);
                // The arc starts at 30° and sweeps 300°, leaving a 60° gap; Close joins the two
                // ends with a straight chord across that gap.
                sectorPath.ArcTo(arcRect, 30f, 300f, true);
                sectorPath.Close();
                canvas.DrawPath(sectorPath, _bodyFillPaint);
                canvas.DrawPath(sectorPath, _bodyStrokePaint);
            }
            else
            {
                // The corner radius is 12% of the shorter body side, capped at 0.5 units; for
                // example, a 2 by 3 body gives 0.24.
                float cornerRadius = Math.Min(0.5f, Math.Min(bodyRect.Width, bodyRect.Height) * 0.12f);
                canvas.DrawRoundRect(bodyRect, cornerRadius, cornerRadius, _bodyFillPaint);
                canvas.DrawRoundRect(bodyRect, cornerRadius, cornerRadius, _bodyStrokePaint);
            }
        }
        
        // 5. Schematic Symbol / Rendering
        // Draw highly readable professional schematic symbol first
       if (footprint.Symbol != null)
        {
            // Each shape gets its own Save and Restore so its rotation never carries into the next
            // shape; the shared symbol paints are recoloured for every shape.
            foreach (var shape in footprint.Symbol.Shapes)
            {
                var strokeColor = SkiaPalette.BrandEmerald;
                // A positive stroke width is raised to at least 1.2 px on screen; zero or a
                // negative value uses the body stroke width instead.
                float lineW = shape.StrokeWidth > 0 ? Math.Max(shape.StrokeWidth, 1.2f / scale) : bodyStrokeWidth;
                
                _symbolStrokePaint.Color = strokeColor;
                _symbolStrokePaint.StrokeWidth = lineW;

                // Fill and text reuse the emerald stroke colour at alpha 50 and 210 out of 255.
                var fillColor = strokeColor.WithAlpha(50);
                _symbolFillPaint.Color = fillColor;

                var textColor = strokeColor.WithAlpha(210);
                _symbolTextPaint.Color = textColor;

                canvas.Save();
                var drawingHandler = _drawingShapeRegistry.GetHandler(shape.Type);

                // Rotation pivots on the centre reported by the shape's handler, not on the
                // footprint origin.
                if (shape.Rotation != 0)
                {
                    var (cx, cy) = drawingHandler.GetCenter(shape);
                    canvas.RotateDegrees(shape.Rotation, cx, cy);
                }

                drawingHandler.Draw(canvas, shape, _symbolStrokePaint, _symbolFillPaint, _symbolTextPaint, _symbolTextFont);
                canvas.Restore();
            }
        }
        else
        {
            // Code-driven fallback
            var symbolPainter = _symbolPainterRegistry.GetPainter(footprint.Kind);
            // The fallback painter gets the body stroke paint, half the footprint width and height
            // as extents, and the pin count.
            var renderContext = new ComponentSymbolRenderContext(
                _bodyStrokePaint,
                fpWidth / 2f,
                fpHeight / 2f,
                footprint.Pins.Count);
            symbolPainter.Paint(canvas, in renderContext);
        }

        // 6. Pads and Electrode Holes
        foreach (var pin in footprint.Pins)
        {
            // Pins are drawn after the outline and symbol so pads sit on top; each pin's translate
            // and rotate are undone by the Restore at the end of the loop.
            canvas.Save();
            canvas.Translate(pin.LocalPos.X, pin.LocalPos.Y);
            if (pin.Rotation != 0)
            {
                canvas.RotateDegrees(pin.Rotation);
            }

            var (holeRadius, padRadius) = PinRenderingHelper.CalculatePinDimensions(pin, footprint);

            if (pin.HoleDiameter is > 0)
            {
                // Through-hole pad
                // First pin indicator
                if ((pin.Name == "1" || pin.Name == "A" || pin.Id == "1" || pin.Decoration == Decoration.Plus) && pin.Shape != PinShape.Circle)
                {
                    // Pin name "1" or "A", id "1", or a plus decoration marks the first pin with a
                    // rounded square of side 2×padRadius, unless the pin shape is Circle; every
                    // other through-hole pin gets a round pad.
                    var squareRect = new SKRect(-padRadius, -padRadius, padRadius, padRadius);
                    canvas.DrawRoundRect(squareRect, 0.15f, 0.15f, _padFillPaint);
                }
                else
                {
                    canvas.DrawCircle(0f, 0f, padRadius, _padFillPaint);
                }

                float minHoleRadiusPx = 1.4f;
                // The hole is raised to at least 1.4 px on screen and then capped at 75% of the
                // pad radius, so the cap wins on small pads: at scale 8 with padRadius 0.2, the
                // minimum 0.175 becomes 0.15.
                float drawnHoleRadius = Math.Max(holeRadius, minHoleRadiusPx / scale);
                drawnHoleRadius = Math.Min(drawnHoleRadius, padRadius * 0.75f);
                canvas.DrawCircle(0f, 0f, drawnHoleRadius, _pinHolePaint);
            }
            else
            {
                // SMD pad
                float padW = pin.PadWidth > 0 ? (float)pin.PadWidth : pin.PadDiameter > 0 ? (float)pin.PadDiameter : 1.6f;
                // Width takes PadWidth, then PadDiameter, then 1.6; height takes PadHeight, then
                // half the diameter but at least 0.8, then 0.8. A diameter of 1.2 alone gives a
                // 1.2 by 0.8 pad.
                float padH = pin.PadHeight > 0 ? (float)pin.PadHeight : pin.PadDiameter > 0 ? (float)Math.Max(0.8f, pin.PadDiameter * 0.5) : 0.8f;

                if (pin.Shape == PinShape.Circle)
                {
                    // Half the larger pad side.
                    float radius = Math.Max(padW, padH) / 2f;
                    canvas.DrawCircle(0f, 0f, radius, _padFillPaint);
                }
                else
                {
                    var padRect = new SKRect(-padW / 2f, -padH / 2f, padW / 2f, padH / 2f);
                    // The corner radius is 15% of the shorter pad side, capped at 0.2 units.
                    float maxRadius = Math.Min(0.2f, Math.Min(padW, padH) * 0.15f);
                    canvas.DrawRoundRect(padRect, maxRadius, maxRadius, _padFillPaint);
                }
            }
            canvas.Restore();
        }

        canvas.Restore(); // end translation/scaling

        // 7. Encode rendered canvas to PNG byte array
        using var image = surface.Snapshot();
        // The snapshot is taken after every Restore; if encoding returns null, the caller gets an
        // empty array.
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        return data?.ToArray() ?? Array.Empty<byte>();
    }

    public void Dispose()
    {
        // Repeated calls return here, so each paint and the font are disposed only once.
        if (_disposed)
            return;

        _disposed = true;
        _bodyStrokePaint.Dispose();
        _bodyFillPaint.Dispose();
        _padFillPaint.Dispose();
        _padStrokePaint.Dispose();
        _pinHolePaint.Dispose();
        _symbolStrokePaint.Dispose();
        _symbolFillPaint.Dispose();
        _symbolTextPaint.Dispose();
        _symbolTextFont.Dispose();
        _previewCache.Clear();
    }
}
