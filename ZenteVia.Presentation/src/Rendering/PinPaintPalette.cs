/*
 * Chooses the paint used to fill or outline a pin by its type. Power and Ground have their own
 * fill and outline paints, and every other type falls back to the I/O pair. The paints are kept by
 * reference exactly as passed in; this class neither creates nor disposes any of them.
 */
using System.Collections.Generic;
using ZenteVia.Domain.Models;
using SkiaSharp;

namespace ZenteVia.Presentation.Rendering;

/// <summary>
/// Concrete implementation of <see cref="IPinPaintPalette"/> resolving standard paints.
/// </summary>
public sealed class PinPaintPalette : IPinPaintPalette
{
    private readonly Dictionary<PinType, SKPaint> _fillPaints;
    private readonly Dictionary<PinType, SKPaint> _strokePaints;
    private readonly SKPaint _defaultFill;
    private readonly SKPaint _defaultStroke;

    public PinPaintPalette(
        SKPaint ioPaint,
        SKPaint powerPaint,
        SKPaint groundPaint,
        SKPaint ioOutlinePaint,
        SKPaint powerOutlinePaint,
        SKPaint groundOutlinePaint)
    {
        _defaultFill = ioPaint;
        _defaultStroke = ioOutlinePaint;

        _fillPaints = new Dictionary<PinType, SKPaint>
        {
            [PinType.Power] = powerPaint,
            [PinType.Ground] = groundPaint
        };

        _strokePaints = new Dictionary<PinType, SKPaint>
        {
            [PinType.Power] = powerOutlinePaint,
            [PinType.Ground] = groundOutlinePaint
        };
    }

    public SKPaint GetFillPaint(PinType pinType)
    {
        // A miss in the two-entry map, meaning any type other than Power or Ground, returns the
        // I/O fill.
        return _fillPaints.TryGetValue(pinType, out var fillPaint) ? fillPaint : _defaultFill;
    }

    public SKPaint GetStrokePaint(PinType pinType)
    {
        // Same lookup as for fills, falling back to the I/O outline paint.
        return _strokePaints.TryGetValue(pinType, out var strokePaint) ? strokePaint : _defaultStroke;
    }
}
