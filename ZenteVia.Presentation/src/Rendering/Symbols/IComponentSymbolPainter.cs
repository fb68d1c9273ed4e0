using ZenteVia.Domain.Models;
using SkiaSharp;
using System;

namespace ZenteVia.Presentation.Rendering.Symbols;

/// <summary>
/// Represents the geometric context when rendering a component symbol.
/// </summary>
public readonly record struct ComponentSymbolRenderContext(
    SKPaint BasePaint,
    float HalfWidth,
    float HalfHeight,
    int PinCount);

/// <summary>
/// Interface for painting specific schematic component electrical symbols.
/// </summary>
public interface IComponentSymbolPainter : IDisposable
{
    /// <summary>
    /// Gets the component kind this painter renders.
    /// </summary>
    ComponentKind Kind { get; }

    /// <summary>
    /// Draws the geometric schematic symbol onto the provided SKCanvas.
    /// </summary>
    void Paint(SKCanvas canvas, in ComponentSymbolRenderContext context);
}
