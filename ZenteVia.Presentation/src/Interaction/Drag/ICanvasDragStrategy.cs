using ZenteVia.Domain.ValueObjects;
using ZenteVia.Presentation.ViewModels;

namespace ZenteVia.Presentation.Interaction.Drag;

/// <summary>
/// What a pointer drag on the canvas does, chosen at pointer down by what lies under the pointer.
/// </summary>
public enum CanvasDragKind
{
    Move,
    Route,
    Handle,
    BoardHandle,
    Marquee,
    PotentialSplit
}

/// <summary>
/// The behaviour of one drag kind while the pointer moves and when it is released.
/// </summary>
public interface ICanvasDragStrategy
{
    CanvasDragKind Kind { get; }

    string ActiveStatusText { get; }

    string CompletedStatusText { get; }

    void Update(PCBCanvasViewModel viewModel, CanvasDragState dragState, Vector2 worldPoint);

    void Complete(PCBCanvasViewModel viewModel, CanvasDragState dragState, Vector2 worldPoint);
}

/// <summary>
/// Looks up the drag strategy for a drag kind.
/// </summary>
public interface ICanvasDragRegistry
{
    void Register(ICanvasDragStrategy strategy);

    ICanvasDragStrategy GetStrategy(CanvasDragKind kind);
}
