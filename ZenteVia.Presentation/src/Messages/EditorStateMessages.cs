using ZenteVia.Domain.Models;
using ZenteVia.Presentation.Models;

namespace ZenteVia.Presentation.Messages;

/// <summary>
/// Broadcast by the main view model whenever undo/redo, selection, tool, zoom or placement state
/// changes; every flag is sent together.
/// </summary>
public sealed record EditorStateChangedMessage(
    bool CanUndo,
    bool CanRedo,
    bool HasSelection,
    InteractionMode Mode,
    float ZoomScale,
    bool IsPlacingComponent);

/// <summary>
/// Broadcast after the selection set is replaced, with the selected parts and traces resolved.
/// </summary>
public sealed record SelectionChangedMessage(
    IReadOnlySet<string> SelectedIds,
    IReadOnlyList<PCBComponent> SelectedComponents,
    IReadOnlyList<Trace> SelectedTraces,
    IReadOnlyList<Pin>? AllPins);

/// <summary>
/// Broadcast when the design rule check state changes; Messages is the live list of results.
/// </summary>
public sealed record DrcStatusChangedMessage(
    DrcStatus Status,
    int InvalidTraceCount,
    bool IsRunning,
    IReadOnlyList<string>? Messages);

/// <summary>
/// Broadcast when board size, clearance or outline change; a null outline leaves the outline as is.
/// </summary>
public sealed record BoardSettingsChangedMessage(
    float BoardWidth,
    float BoardHeight,
    float TraceClearance,
    string? BoardOutlinePath);

/// <summary>
/// Broadcast when the hovered part changes.
/// </summary>
public sealed record HoveredItemChangedMessage(string? ItemId);

/// <summary>
/// Broadcast when the footprint waiting to be placed changes; null when placement ends.
/// </summary>
public sealed record PendingFootprintChangedMessage(string? FootprintId);

/// <summary>
/// Sent by the canvas when a drag starts or ends.
/// </summary>
public sealed record CanvasDragStateChangedMessage(bool IsDragging);
