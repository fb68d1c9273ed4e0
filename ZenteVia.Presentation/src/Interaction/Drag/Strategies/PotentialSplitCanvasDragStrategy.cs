/*
 * Splits a trace at the pointer only once the drag has moved far enough from its start. It
 * overrides no release step.
 */
using ZenteVia.Presentation.ViewModels;
using ZenteVia.Domain.ValueObjects;

namespace ZenteVia.Presentation.Interaction.Drag.Strategies;

public sealed class PotentialSplitCanvasDragStrategy : CanvasDragStrategyBase
{
    public override CanvasDragKind Kind => CanvasDragKind.PotentialSplit;

    public override string ActiveStatusText => "DRAGGING: Trace";

    public override string CompletedStatusText => "Trace split";

    public override void Update(
        PCBCanvasViewModel viewModel,
        CanvasDragState dragState,
        Vector2 worldPoint)
    {
        var startWorld = dragState.StartWorld;
        var distance = Vector2.Distance(ref startWorld, ref worldPoint);
        // Moves of 0.8 or less are ignored, as is a missing Id; a 0.5 jitter leaves the trace
        // whole.
        if (distance <= 0.8f || dragState.Id is null)
        {
            return;
        }

        // Past the threshold, the drag is marked active before the split is made.
        viewModel.IsDragging = true;
        viewModel.SplitTraceAtPoint(dragState.Id, worldPoint);
    }
}
