/*
 * Updates the routing preview on each pointer move. It adds no extra work on release.
 */
using ZenteVia.Presentation.ViewModels;
using ZenteVia.Domain.ValueObjects;

namespace ZenteVia.Presentation.Interaction.Drag.Strategies;

public sealed class RouteCanvasDragStrategy : CanvasDragStrategyBase
{
    public override CanvasDragKind Kind => CanvasDragKind.Route;

    public override string ActiveStatusText => "DRAGGING: Route";

    public override string CompletedStatusText => "Route completed";

    public override void Update(
        PCBCanvasViewModel viewModel,
        CanvasDragState dragState,
        Vector2 worldPoint)
    {
        // The raw world point is passed on, with no snapping or clamping here.
        viewModel.UpdateRoutingPreview(worldPoint);
    }
}
