/*
 * Moves the dragged components with the pointer. On release it notifies that components changed,
 * refreshes pins and schedules DRC.
 */
using ZenteVia.Presentation.ViewModels;
using ZenteVia.Domain.ValueObjects;

namespace ZenteVia.Presentation.Interaction.Drag.Strategies;

public sealed class MoveCanvasDragStrategy : CanvasDragStrategyBase
{
    public override CanvasDragKind Kind => CanvasDragKind.Move;

    public override string ActiveStatusText => "DRAGGING: Component";

    public override string CompletedStatusText => "Component moved";

    public override void Update(
        PCBCanvasViewModel viewModel,
        CanvasDragState dragState,
        Vector2 worldPoint)
    {
        // Only positions change while dragging, and the heavier follow-up work waits for Complete.
        viewModel.MoveDragComponents(worldPoint);
    }

    public override void Complete(
        PCBCanvasViewModel viewModel,
        CanvasDragState dragState,
        Vector2 worldPoint)
    {
        // These run in order: change notice, then pin refresh, then delayed DRC.
        viewModel.NotifyComponentsChanged();
        viewModel.UpdateAllPins();
        viewModel.TriggerDelayedDrc();
    }
}
