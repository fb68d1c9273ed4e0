/*
 * This fallback painter's Paint draws nothing. The registry returns it for any kind that has no
 * registered painter.
 */
using ZenteVia.Domain.Models;
using SkiaSharp;

namespace ZenteVia.Presentation.Rendering.Symbols;

/// <summary>
/// Generic fallback painter.
/// </summary>
public sealed class GenericSymbolPainter : ComponentSymbolPainterBase
{
    public override ComponentKind Kind => ComponentKind.Generic;

    public override void Paint(SKCanvas canvas, in ComponentSymbolRenderContext context)
    {
    }
}
