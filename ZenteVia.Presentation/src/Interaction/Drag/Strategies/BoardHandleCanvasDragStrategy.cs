/*
 * Resizes the board while its corner handle is dragged. The snapped pointer position becomes the
 * new width and height. No work is needed on release.
 */
using ZenteVia.Presentation.ViewModels;
using ZenteVia.Domain.ValueObjects;

namespace ZenteVia.Presentation.Interaction.Drag.Strategies;

public sealed class BoardHandleCanvasDragStrategy : CanvasDragStrategyBase
{
    public override CanvasDragKind Kind => CanvasDragKind.BoardHandle;

    public override string ActiveStatusText => "DRAGGING: Board resize";

    public override string CompletedStatusText => "Board resized";

    public override void Update(
        PCBCanvasViewModel viewModel,
        CanvasDragState dragState,
        Vector2 worldPoint)
    {
        var snapped = viewModel.SnapToGrid(worldPoint, false);
        // Each side is kept at 20 or more, so dragging past the origin cannot give a negative or
        // empty board; for example, snapped (-5, 60) gives 20 by 60.
        var width = Math.Max(20, snapped.X);
        var height = Math.Max(20, snapped.Y);
        viewModel.SetBoardSize(width, height);
    }
}
