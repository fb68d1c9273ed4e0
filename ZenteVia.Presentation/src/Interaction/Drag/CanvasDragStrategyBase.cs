/*
 * Base for the canvas drag behaviours. Each one names its kind and its status texts, and must
 * handle every pointer move in Update. Complete runs on release and does nothing unless it is
 * overridden.
 */
namespace ZenteVia.Presentation.Interaction.Drag;

public abstract class CanvasDragStrategyBase : ICanvasDragStrategy
{
    public abstract CanvasDragKind Kind { get; }

    public abstract string ActiveStatusText { get; }

    public abstract string CompletedStatusText { get; }

    public abstract void Update(
        ViewModels.PCBCanvasViewModel viewModel,
        CanvasDragState dragState,
        Domain.ValueObjects.Vector2 worldPoint);

    /// <summary>
    /// The empty default lets a strategy that needs no work on release skip this override.
    /// </summary>
    public virtual void Complete(
        ViewModels.PCBCanvasViewModel viewModel,
        CanvasDragState dragState,
        Domain.ValueObjects.Vector2 worldPoint)
    {
    }
}
