using SkiaSharp;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Presentation.ViewModels;

namespace ZenteVia.Presentation.Rendering;

/// <summary>
/// Draws the board canvas of a canvas view model onto a Skia canvas.
/// </summary>
public interface IPCBCanvasRenderer : IDisposable
{
    void Render(SKCanvas canvas, SKImageInfo info, float dipWidth, PCBCanvasViewModel viewModel);

    void ClearBoardOutlineCache();

    void DrawCursorCrosshair(SKCanvas canvas, Vector2 position);
}
