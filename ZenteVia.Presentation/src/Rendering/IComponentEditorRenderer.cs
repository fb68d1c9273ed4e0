/*
 * Paints one frame of the component editor onto a Skia canvas from the viewport, view model and
 * tool state; as IDisposable, its owner disposes it.
 */
using ZenteVia.Presentation.Interaction;
using ZenteVia.Presentation.Viewport;
using ZenteVia.Presentation.ViewModels;
using SkiaSharp;
using System;

namespace ZenteVia.Presentation.Rendering;

public interface IComponentEditorRenderer : IDisposable
{
    void Render(SKCanvas canvas, SKImageInfo info, IComponentEditorViewport viewport, ComponentEditorViewModel viewModel, ComponentEditorToolState toolState);
}
