/*
 * Moves one handle of a trace as the pointer moves. On release it asks for a delayed DRC.
 */
using ZenteVia.Presentation.ViewModels;
using ZenteVia.Domain.ValueObjects;

namespace ZenteVia.Presentation.Interaction.Drag.Strategies;

public sealed class HandleCanvasDragStrategy : CanvasDragStrategyBase
{
    public override CanvasDragKind Kind => CanvasDragKind.Handle;

    public override string ActiveStatusText => "DRAGGING: Trace handle";

    public override string CompletedStatusText => "Trace handle moved";

    public override void Update(
        PCBCanvasViewModel viewModel,
        CanvasDragState dragState,
        Vector2 worldPoint)
    {
        // Id is asserted non-null here, and the raw world point is passed on without snapping.
        viewModel.UpdateTraceHandle(dragState.Id!, dragState.HandleIndex, worldPoint);
    }

    public override void Complete(
        PCBCanvasViewModel viewModel,
        CanvasDragState dragState,
        Vector2 worldPoint)
    {
        // DRC is requested once on release, not on each Update.
        viewModel.TriggerDelayedDrc();
    }
}
