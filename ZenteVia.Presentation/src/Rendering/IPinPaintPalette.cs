using SkiaSharp;
using ZenteVia.Domain.Models;

namespace ZenteVia.Presentation.Rendering;

/// <summary>
/// Gives the pad fill and outline paints for each pin type.
/// </summary>
public interface IPinPaintPalette
{
    SKPaint GetFillPaint(PinType pinType);

    SKPaint GetStrokePaint(PinType pinType);
}
