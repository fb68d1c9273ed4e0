using SkiaSharp;
using ZenteVia.Presentation.ViewModels;

namespace ZenteVia.Presentation.Rendering;

/// <summary>
/// Draws the board canvas of a canvas view model onto a Skia canvas.
/// </summary>
public interface IPCBCanvasRenderer : IDisposable
{
    void Render(SKCanvas canvas, SKImageInfo info, float dipWidth, PCBCanvasViewModel viewModel);

    void ClearBoardOutlineCache();
}
