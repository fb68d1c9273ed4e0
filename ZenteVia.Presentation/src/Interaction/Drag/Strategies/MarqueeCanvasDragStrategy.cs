/*
 * Rubber-band selection: each move redraws the marquee from the drag start to the pointer and
 * previews the selection. Release applies the final selection and then removes the marquee.
 */
using ZenteVia.Presentation.Models;
using ZenteVia.Presentation.ViewModels;
using ZenteVia.Domain.ValueObjects;

namespace ZenteVia.Presentation.Interaction.Drag.Strategies;

public sealed class MarqueeCanvasDragStrategy : CanvasDragStrategyBase
{
    public override CanvasDragKind Kind => CanvasDragKind.Marquee;

    public override string ActiveStatusText => "DRAGGING: Marquee select";

    public override string CompletedStatusText => "Marquee selection completed";

    public override void Update(
        PCBCanvasViewModel viewModel,
        CanvasDragState dragState,
        Vector2 worldPoint)
    {
        // A new rectangle is built on every move, so its Start stays anchored at the drag's start
        // point.
        var marquee = new MarqueeSelection
        {
            Start = dragState.StartWorld,
            End = worldPoint
        };

        viewModel.SetMarquee(marquee);
        // This passes false during the drag, while Complete repeats the call with true on the
        // final rectangle.
        viewModel.SelectItemsInMarquee(marquee, false);
    }

    public override void Complete(
        PCBCanvasViewModel viewModel,
        CanvasDragState dragState,
        Vector2 worldPoint)
    {
        // If no Update ever set a marquee, release does nothing. The selection must run before the
        // marquee is cleared, because it reads viewModel.Marquee.
        if (viewModel.Marquee is not null)
        {
            viewModel.SelectItemsInMarquee(viewModel.Marquee, true);
            viewModel.SetMarquee(null);
        }
    }
}
