/*
 * Backs the PCB canvas view by turning pointer, tap and viewport events given in world coordinates
 * into edits on the shared MainViewModel, which owns the components, traces, pins, selection and
 * viewport that this class mostly forwards. A pointer press works out what lies under the cursor
 * in a fixed priority order and records a CanvasDragState. Moves past a small threshold start the
 * drag, and each update and the final release go to a strategy that the drag registry looks up by
 * drag kind; the release or CancelDrag then clears that state. Property changes raised by
 * MainViewModel and by its current toolbar are raised again here under this class's own property
 * names, so bindings to the forwarding properties refresh. Grid snapping, marquee selection, trace
 * handle editing with junction mirroring, and pin tooltips are computed locally from the shared
 * collections.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Domain.Abstractions;
using ZenteVia.Domain.Rules;
using ZenteVia.Presentation.Helpers;
using ZenteVia.Presentation.Messages;
using ZenteVia.Presentation.Interaction;
using ZenteVia.Presentation.Interaction.Drag;
using ZenteVia.Presentation.Viewport;
using SkiaSharp;

namespace ZenteVia.Presentation.ViewModels;

public partial class PCBCanvasViewModel : ObservableObject
{
    /// <summary>
    /// Grid step used whenever the toolbar is absent or reports a size of zero or less;
    /// GetActiveGridSize falls back to it.
    /// </summary>
    private const float DefaultSnapSize = 2.54f; // fallback if toolbar not connected
    /// <summary>
    /// Default radius, in world units, for pin hit tests when no radius is passed to HitTestPin.
    /// </summary>
    private const float PinHitRadius = 1.5f;
    /// <summary>
    /// Radius, in world units, used both for the board resize handle at (BoardWidth, BoardHeight)
    /// and for the control handles of selected traces.
    /// </summary>
    private const float HandleHitRadius = 1.2f;

    /// <summary>
    /// Token source for the pending deferred marquee pass. Each SelectItemsInMarquee call cancels
    /// and replaces it, so only the newest pass can write the selection.
    /// </summary>
    private System.Threading.CancellationTokenSource? _marqueeSelectionCts;

    /// <summary>
    /// Owner of the document state (components, traces, pins, selection, viewport, undo). Most
    /// members here read from it or delegate to it.
    /// </summary>
    private readonly MainViewModel _mainViewModel;
    private readonly IFootprintFactory _footprintFactory;
    /// <summary>
    /// Maps each CanvasDragKind to the strategy that carries out its Update and Complete steps and
    /// supplies its status texts.
    /// </summary>
    private readonly ICanvasDragRegistry _dragRegistry;
    private readonly IPCBHitTestService _hitTestService;
    private readonly IPCBCanvasViewport _viewport;
    /// <summary>
    /// The toolbar whose PropertyChanged event this instance is attached to. It is kept so the
    /// handler can be detached when MainViewModel swaps toolbars.
    /// </summary>
    private ToolbarViewModel? _subscribedToolbarViewModel;
    /// <summary>
    /// Table from property name to handler, built once in the constructor and read by
    /// OnMainViewModelPropertyChanged.
    /// </summary>
    private readonly Dictionary<string, Action> _mainViewModelPropertyHandlers;
    /// <summary>
    /// State of the gesture begun by the last pointer press. It is null when idle, in placement
    /// mode, or after a press on a locked component.
    /// </summary>
    private CanvasDragState? _dragState;
    /// <summary>
    /// TickCount64 of the last status message written during moves. It limits those writes to one
    /// per 50 ms unless the hover target changes.
    /// </summary>
    private long _lastStatusUpdateTicks;
    /// <summary>
    /// Copy of the selection taken at pointer down, before the press could change it, so a shift
    /// tap or CancelDrag(true) can work from what was selected before.
    /// </summary>
    private List<string>? _prePointerDownSelection;
    /// <summary>
    /// Set once the canvas first gets a non-zero size and the board has been fitted, so later
    /// resizes keep the user's viewport.
    /// </summary>
    private bool _hasCenteredInitialBoard;

    #region Snap Logic

    /// <summary>
    /// Snaps a world-space coordinate to its absolute grid intersection.
    /// </summary>
    private Vector2 SnapPinToGrid(Vector2 point) => SnapToGrid(point, false);

    /// <summary>
    /// Snaps to the active grid size, clamping to grid intersections for non-junction items.
    /// Junctions use a precise grid (half-size) to allow small sub-grid adjustments.
    /// </summary>
    internal Vector2 SnapToGrid(Vector2 point, bool isJunction = false)
    {
        // When snapping is off the point is returned unchanged, so callers need not check
        // IsGridSnapped themselves.
        if (!IsGridSnapped) return point;
        float activeSnap = GetActiveGridSize();
        // Junctions snap to half the grid step; with a 2.54 grid a junction can sit on multiples
        // of 1.27.
        float effectiveSnap = isJunction ? activeSnap / 2f : activeSnap;
        // Rounds each axis to the nearest multiple of the step. For example, x = 3.9 with step
        // 2.54 gives 3.9 / 2.54 ≈ 1.54, which rounds to 2, so x becomes 5.08. Math.Round defaults
        // to banker's rounding, so an exact half step goes to the even multiple.
        float x = (float)Math.Round(point.X / effectiveSnap) * effectiveSnap;
        float y = (float)Math.Round(point.Y / effectiveSnap) * effectiveSnap;
        return new Vector2(x, y);
    }
    #endregion

    #region Component Placement

    /// <summary>
    /// Enters placement mode through MainViewModel. A null or empty id is ignored, so no pending
    /// footprint is set.
    /// </summary>
    public void StartPlacement(string footprintId)
    {
        if (string.IsNullOrEmpty(footprintId)) return;
        _mainViewModel.PlaceComponentCommand.Execute(footprintId);
    }

    /// <summary>
    /// Leaves placement mode through MainViewModel's command. This class then sees the change
    /// through the IsPlacingComponent and PendingFootprintId notifications.
    /// </summary>
    public void CancelPlacement()
    {
        _mainViewModel.CancelPlacementCommand.Execute(null);
    }

    private float GetActiveGridSize()
    {
        // The lifted comparison with a null toolbar evaluates to false, so a missing toolbar and a
        // non-positive size both fall back to DefaultSnapSize.
        return _mainViewModel.ToolbarViewModel?.GridSize > 0 
            ? _mainViewModel.ToolbarViewModel.GridSize 
            : DefaultSnapSize;
    }

    /// <summary>
    /// Overload called by pointer-up and tap placement. It uses the footprint chosen with
    /// StartPlacement and places nothing when none is pending.
    /// </summary>
    public void PlaceComponentAtPoint(Vector2 point)
    {
        if (_mainViewModel.PendingFootprintId == null) return;
        PlaceComponentAtPoint(_mainViewModel.PendingFootprintId, point);
    }

    public void PlaceComponentAtPoint(string footprintId, Vector2 point)
    {
        if (footprintId == null) return;
        // Captures the document state before the new component is added, so a single undo removes
        // it.
        _mainViewModel.PushUndo();
        var footprint = GetFootprint(footprintId);
        if (footprint == null) return;

        // Placement uses the same helper as the preview in HandlePointerDown and
        // HandlePointerMove, so for the same point and grid settings the component lands where its
        // preview was drawn.
        var snappedPosition = PinRenderingHelper.CalculateSnappedPlacementPosition(footprint, point, GetActiveGridSize(), IsGridSnapped);

        // New components start unrotated, get a fresh GUID as id and take their width and height
        // from the footprint definition.
        var newComponent = new PCBComponent
        {
            Id = Guid.NewGuid().ToString(),
            FootprintId = footprintId,
            Name = GenerateComponentName(footprintId),
            Position = snappedPosition,
            Rotation = 0,
            Width = (float)footprint.Size.Width,
            Height = (float)footprint.Size.Height,
            Color = "#10B981"
        };

        // The component is added first, then placement mode is ended, then the new id is passed to
        // SelectItemCommand, so the selection refers to an item that already exists.
        _mainViewModel.Components.Add(newComponent);
        _mainViewModel.CancelPlacementCommand.Execute(null);
        _mainViewModel.SelectItemCommand.Execute(newComponent.Id);

        // Trigger DRC to detect any violations with the new component
        _mainViewModel.TriggerDelayedDrc(MainViewModel.DefaultDrcDebounceDelayMs);
    }

    /// <summary>
    /// Delegates naming to PinRenderingHelper and passes every existing component name, so the
    /// result can take names already in use into account.
    /// </summary>
    private string GenerateComponentName(string footprintId)
    {
        var footprint = GetFootprint(footprintId);
        return PinRenderingHelper.GenerateComponentName(
            footprint, footprintId, _mainViewModel.Components.Select(c => c.Name));
    }

    #endregion

    #region Drag Operations

    /// <summary>
    /// Applies one drag step to every component recorded at drag start. Only the primary (pressed)
    /// component is snapped, and the same snapped delta then moves all the others, so the group
    /// keeps its relative layout.
    /// </summary>
    internal void MoveDragComponents(Vector2 worldPoint)
    {
        // Only Move-style drags carry start positions; for any other drag this returns at once.
        if (_dragState?.InitialComponentPositions == null) return;

        // If the pressed component has been removed during the drag, nothing moves.
        var primaryComponent = _mainViewModel.GetComponent(_dragState.Id!);
        if (primaryComponent == null) return;

        // Calculate the total delta based on cursor movement from drag start
        var totalDelta = worldPoint - _dragState.StartWorld;

        // Get the initial position of the primary component
        var initialPrimaryPosition = _dragState.InitialComponentPositions!.TryGetValue(primaryComponent.Id, out var p) ? p : primaryComponent.Position;

        // Junction status selects the finer half-grid snap inside SnapDraggedComponentPosition.
        bool primaryIsJunction = primaryComponent.IsJunction();

        // Calculate where the primary component SHOULD be without snapping
        var desiredPrimaryPos = initialPrimaryPosition + totalDelta;

        // Apply grid snapping to the primary component
        var snappedPrimaryPos = SnapDraggedComponentPosition(primaryComponent, desiredPrimaryPos, worldPoint, primaryIsJunction);

        // Calculate the snapped delta to apply to all selected components
        var snappedDelta = snappedPrimaryPos - initialPrimaryPosition;

        // Collects only the ids whose position actually changed, so pin updates and notifications
        // are skipped when a step snaps to the same spot.
        var updatedComponentIds = new List<string>();

        // Apply the snapped delta to all selected components
        for (int i = 0; i < _mainViewModel.Components.Count; i++)
        {
            var comp = _mainViewModel.Components[i];

            // Membership in InitialComponentPositions decides which components move. It was filled
            // at pointer down, either from the selection without locked items or with the single
            // junction.
            if (_dragState.InitialComponentPositions.TryGetValue(comp.Id, out var compInitialPos))
            {
                // Locked components are skipped even when present in the map, so a lock set during
                // the drag stops any further movement.
                if (comp.Locked == true) continue;

                // Each component moves from its own start position, not its current one, so
                // repeated steps never build up rounding. For example, a snapped delta of (2.54,
                // 0) moves starts (0, 0) and (10, 5) to (2.54, 0) and (12.54, 5).
                var newPosition = compInitialPos + snappedDelta;

                if (comp.Position != newPosition)
                {
                    // The component is replaced by index with a with-expression copy. Setting the
                    // collection's indexer keeps the list order and raises a Replace change on the
                    // ObservableCollection.
                    _mainViewModel.Components[i] = comp with { Position = newPosition };
                    updatedComponentIds.Add(comp.Id);
                }
            }
        }

        if (updatedComponentIds.Count > 0)
        {
            // Components is raised here too, so views bound to this view model redraw. Pin global
            // positions are then recomputed only for the components that moved.
            OnPropertyChanged(nameof(Components));
            _mainViewModel.UpdatePinsForComponents(updatedComponentIds);
        }
    }

    private Vector2 SnapDraggedComponentPosition(PCBComponent component, Vector2 desiredPosition, Vector2 worldPoint, bool isJunction)
    {
        // The rotation is passed along with the footprint, so the helper can snap the moved
        // position using the component's orientation and the active grid settings.
        return PinRenderingHelper.CalculateSnappedMovePosition(
            GetFootprint(component.FootprintId),
            desiredPosition,
            component.Rotation,
            GetActiveGridSize(),
            IsGridSnapped,
            isJunction);
    }

    private bool IsJunctionPin(string pinId)
    {
        // Looks up the pin case-insensitively and then its owning component. A pin id that is not
        // found counts as not a junction.
        var pin = _mainViewModel.AllPins.FirstOrDefault(p => string.Equals(p.Id, pinId, StringComparison.OrdinalIgnoreCase));
        if (pin == null) return false;
        var comp = _mainViewModel.Components.FirstOrDefault(c => string.Equals(c.Id, pin.ComponentId, StringComparison.OrdinalIgnoreCase));
        return comp.IsJunction();
    }

    private bool IsSelectedJunctionPin(Pin pin)
    {
        // True only when the pin's component is in the current selection and that component is a
        // junction.
        if (!_mainViewModel.SelectedIds.Contains(pin.ComponentId)) return false;
        var comp = _mainViewModel.Components.FirstOrDefault(c => string.Equals(c.Id, pin.ComponentId, StringComparison.OrdinalIgnoreCase));
        return comp.IsJunction();
    }
    #endregion

    #region Selection

    /// <summary>
    /// Recomputes the selection from a marquee rectangle. Intermediate calls are deferred and
    /// merged, while the final call runs synchronously.
    /// </summary>
    internal void SelectItemsInMarquee(Models.MarqueeSelection marquee, bool isFinal = false)
    {
        // Cancelling the previous source first stops any pending deferred pass. This includes the
        // final call cancelling a deferred one, so a stale result cannot overwrite the final
        // selection.
        _marqueeSelectionCts?.Cancel();
        _marqueeSelectionCts?.Dispose();
        _marqueeSelectionCts = new System.Threading.CancellationTokenSource();
        var ct = _marqueeSelectionCts.Token;

        if (isFinal)
        {
            // Run on current thread since we need it immediately and it's fast enough for end selection
            var finalSelection = CalculateMarqueeSelection(marquee);
            // Assigns a new set object rather than changing the old one, then raises SelectedIds
            // again on this class.
            _mainViewModel.SelectedIds = finalSelection;
            OnPropertyChanged(nameof(SelectedIds));
            return;
        }

        // The task, its delay and its main-thread callback all watch the same token, so a newer
        // call can cancel the work at any of its checkpoints. The OperationCanceledException
        // thrown by Task.Delay on cancel is swallowed below.
        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(40, ct); // slight delay to group rapid movements

                if (ct.IsCancellationRequested) return;

                var selected = CalculateMarqueeSelection(marquee);

                // CalculateMarqueeSelection reads the component list on this background thread.
                // The check after it drops a result that a newer call has made stale.
                if (ct.IsCancellationRequested) return;

                // The selection is written through the dispatcher so it happens on the UI thread.
                // The token is checked once more there, because the queued callback may run after
                // a newer call.
                _mainViewModel.Dispatcher.RunOnMainThread(() =>
                {
                    if (ct.IsCancellationRequested) return;

                    _mainViewModel.SelectedIds = selected;
                    OnPropertyChanged(nameof(SelectedIds));
                });
            }
            catch (OperationCanceledException)
            {
                // Ignore
            }
        }, ct);
    }

    /// <summary>
    /// Builds a normalised rectangle from the marquee's two corners, so a drag in any direction
    /// works, then adds each component whose axis-aligned bounds intersect it.
    /// </summary>
    private ZenteVia.Presentation.Collections.ObservableHashSet<string> CalculateMarqueeSelection(Models.MarqueeSelection marquee)
    {
        // Example: Start (10, 8) and End (4, 2) give a rectangle at (4, 2) with size 6 by 6.
        var marqueeRect = new System.Drawing.RectangleF(
            Math.Min(marquee.Start.X, marquee.End.X),
            Math.Min(marquee.Start.Y, marquee.End.Y),
            Math.Abs(marquee.End.X - marquee.Start.X),
            Math.Abs(marquee.End.Y - marquee.Start.Y)
        );

        var selected = new ZenteVia.Presentation.Collections.ObservableHashSet<string>();

        foreach (var comp in _mainViewModel.Components)
        {
            // A component whose footprint cannot be resolved is never selected by the marquee.
            var footprint = GetFootprint(comp.FootprintId);
            if (footprint == null) continue;

            // A stored width or height of zero or less falls back to the footprint's size.
            var compWidth = comp.Width > 0 ? comp.Width : (float)footprint.Size.Width;
            var compHeight = comp.Height > 0 ? comp.Height : (float)footprint.Size.Height;

            var footprintBounds = PinRenderingHelper.CalculateFootprintBounds(footprint, compWidth, compHeight);

            float left, right, top, bottom;
            // Rotation is in degrees, and only a non-zero rotation takes the corner-rotation path.
            if (comp.Rotation != 0)
            {
                // Calculate rotated AABB bounds for the component
                var rotationRad = comp.Rotation * (MathF.PI / 180.0f);
                var cos = MathF.Cos(rotationRad);
                var sin = MathF.Sin(rotationRad);

                // The four corners of the local footprint bounds are rotated about the component
                // position. The min and max of the results form an axis-aligned box that contains
                // the rotated shape.
                var localCorners = new[]
                {
                    new Vector2(footprintBounds.Left, footprintBounds.Top),
                    new Vector2(footprintBounds.Right, footprintBounds.Top),
                    new Vector2(footprintBounds.Right, footprintBounds.Bottom),
                    new Vector2(footprintBounds.Left, footprintBounds.Bottom)
                };

                left = float.MaxValue;
                right = float.MinValue;
                top = float.MaxValue;
                bottom = float.MinValue;

                foreach (var corner in localCorners)
                {
                    // Standard 2D rotation followed by translation. For example, at 90 degrees
                    // (cos 0, sin 1) the local corner (2, -1) maps to Position + (1, 2).
                    var rx = comp.Position.X + (corner.X * cos - corner.Y * sin);
                    var ry = comp.Position.Y + (corner.X * sin + corner.Y * cos);
                    left = Math.Min(left, rx);
                    right = Math.Max(right, rx);
                    top = Math.Min(top, ry);
                    bottom = Math.Max(bottom, ry);
                }
            }
            else
            {
                left = comp.Position.X + footprintBounds.Left;
                right = comp.Position.X + footprintBounds.Right;
                top = comp.Position.Y + footprintBounds.Top;
                bottom = comp.Position.Y + footprintBounds.Bottom;
            }

            // Width and height are clamped to at least 0.1, so a degenerate box still has area
            // that can intersect the marquee.
            var rect = new System.Drawing.RectangleF(left, top, Math.Max(0.1f, right - left), Math.Max(0.1f, bottom - top));

            // Partial overlap is enough; a component need not lie fully inside the marquee to be
            // selected.
            if (marqueeRect.IntersectsWith(rect))
            {
                selected.Add(comp.Id);
            }
        }

        return selected;
    }
    #endregion

    #region Properties

    /// <summary>
    /// Canvas size in view units, set by UpdateCanvasSize. The first non-zero size also triggers
    /// the initial zoom to fit.
    /// </summary>
    [ObservableProperty]
    private float _canvasWidth;

    [ObservableProperty]
    private float _canvasHeight;

    [ObservableProperty]
    private bool _isLoading;

    /// <summary>
    /// Text snapshot of the viewport, mouse position and item counts, rebuilt by UpdateDebugInfo
    /// only while ShowDebugInfo is true.
    /// </summary>
    [ObservableProperty]
    private DebugInfo _debugInfo = new();
    #endregion

    #region Constructor

    /// <summary>
    /// Every service is optional. A null argument makes the constructor create its own default, and
    /// the drag registry falls back to the shared CanvasDragRegistry.Instance.
    /// </summary>
    public PCBCanvasViewModel(
        MainViewModel mainViewModel,
        IFootprintFactory? footprintFactory = null,
        IPCBHitTestService? hitTestService = null,
        IPCBCanvasViewport? viewport = null,
        ICanvasDragRegistry? dragRegistry = null)
    {
        _mainViewModel = mainViewModel;
        _footprintFactory = footprintFactory ?? new ZenteVia.Components.FootprintFactory();
        _hitTestService = hitTestService ?? new PCBHitTestService();
        _viewport = viewport ?? new PCBCanvasViewport();
        _dragRegistry = dragRegistry ?? CanvasDragRegistry.Instance;
        // The table is built before SetupEventHandlers attaches to MainViewModel, so
        // OnMainViewModelPropertyChanged always has a table to look up.
        _mainViewModelPropertyHandlers = CreatePropertyHandlers();

        // Commands are created before event handlers are attached. The command properties have
        // private setters and are assigned only here.
        InitializeCommands();
        SetupEventHandlers();
    }

    private void InitializeCommands()
    {
        DeleteSelectedCommand = new RelayCommand(DeleteSelected);
        DuplicateSelectedCommand = new RelayCommand(DuplicateSelected);
        ShowPropertiesCommand = new RelayCommand(ShowProperties);
        // These reset commands call MainViewModel directly and skip the UpdateDebugInfo refresh
        // that the public ResetView and ResetZoom methods perform.
        ResetViewCommand = new RelayCommand(() => _mainViewModel.ResetView());
        ResetZoomCommand = new RelayCommand(() => _mainViewModel.ResetZoom());
    }

    public ICommand DeleteSelectedCommand { get; private set; }
    public ICommand DuplicateSelectedCommand { get; private set; }
    public ICommand ShowPropertiesCommand { get; private set; }
    public ICommand ResetViewCommand { get; private set; }
    public ICommand ResetZoomCommand { get; private set; }

    private void SetupEventHandlers()
    {
        // Attaches to MainViewModel and then to its current toolbar, if there is one.
        _mainViewModel.PropertyChanged += OnMainViewModelPropertyChanged;
        SubscribeToToolbarSettings();
    }

    private Dictionary<string, Action> CreatePropertyHandlers()
    {
        // Ordinal comparison matches property names exactly as nameof produces them. Most entries
        // simply raise the same name again on this class so bindings to the forwarding properties
        // refresh, and a few also update derived state such as the tooltip or the placement
        // preview.
        return new Dictionary<string, Action>(StringComparer.Ordinal)
        {
            [nameof(MainViewModel.SelectedIds)] = () => OnPropertyChanged(nameof(SelectedIds)),
            [nameof(MainViewModel.Viewport)] = () => OnPropertyChanged(nameof(Viewport)),
            [nameof(MainViewModel.RoutingPreview)] = () => OnPropertyChanged(nameof(RoutingPreview)),
            [nameof(MainViewModel.Marquee)] = () => OnPropertyChanged(nameof(Marquee)),
            [nameof(MainViewModel.HoveredCompId)] = () => OnPropertyChanged(nameof(HoveredCompId)),
            [nameof(MainViewModel.HoveredTraceId)] = () => OnPropertyChanged(nameof(HoveredTraceId)),
            [nameof(MainViewModel.HoveredPinId)] = () =>
            {
                OnPropertyChanged(nameof(HoveredPinId));
                // A hovered pin change also refreshes the tooltip, so the tooltip follows hover
                // set by any caller, not only by HandlePointerMove.
                UpdatePinTooltip();
            },
            [nameof(MainViewModel.PendingFootprintId)] = () =>
            {
                OnPropertyChanged(nameof(PendingFootprintId));
                // The preview shows only when both a pending footprint and a preview position
                // exist, so it is refreshed when the footprint changes too.
                UpdateComponentPreview();
            },
            [nameof(MainViewModel.PreviewPos)] = () =>
            {
                OnPropertyChanged(nameof(PreviewPos));
                // PreviewPosition keeps the last non-null preview position; when PreviewPos
                // becomes null the old value is left in place.
                if (_mainViewModel.PreviewPos.HasValue)
                {
                    PreviewPosition = _mainViewModel.PreviewPos.Value;
                }
            },
            [nameof(MainViewModel.IsPlacingComponent)] = () => OnPropertyChanged(nameof(IsPlacingComponent)),
            [nameof(MainViewModel.IsRouting)] = () => OnPropertyChanged(nameof(IsRouting)),
            [nameof(MainViewModel.InteractionMode)] = () => OnPropertyChanged(nameof(InteractionMode)),
            [nameof(MainViewModel.InvalidTraceIds)] = () =>
            {
                OnPropertyChanged(nameof(InvalidTraceIds));
                // Traces is raised as well, so trace drawing can restyle the traces whose validity
                // changed.
                OnPropertyChanged(nameof(Traces));
            },
            [nameof(MainViewModel.ViolationMarkers)] = () => OnPropertyChanged(nameof(ViolationMarkers)),
            [nameof(MainViewModel.ActiveViolationIndex)] = () => OnPropertyChanged(nameof(ActiveViolationIndex)),
            [nameof(MainViewModel.ActiveViolationScale)] = () => OnPropertyChanged(nameof(ActiveViolationScale)),
            [nameof(MainViewModel.BoardWidth)] = () => OnPropertyChanged(nameof(BoardWidth)),
            [nameof(MainViewModel.BoardHeight)] = () => OnPropertyChanged(nameof(BoardHeight)),
            [nameof(MainViewModel.BoardOutlinePath)] = () => OnPropertyChanged(nameof(BoardOutlinePath)),
            [nameof(MainViewModel.ToolbarViewModel)] = () =>
            {
                // A new toolbar instance means attaching to it and raising every grid property
                // again, since GridSize and the grid flags now come from a different object.
                SubscribeToToolbarSettings();
                OnGridSettingsChanged();
            }
        };
    }

    private void OnMainViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Names without an entry, and null names, are ignored. Because a null name is
        // INotifyPropertyChanged's signal for all properties, that signal is not passed on.
        if (e.PropertyName != null && _mainViewModelPropertyHandlers.TryGetValue(e.PropertyName, out var handler))
            handler();
    }

    private void SubscribeToToolbarSettings()
    {
        // If the instance is the same, nothing changes. This avoids attaching twice when the
        // toolbar property is raised without a new object.
        if (ReferenceEquals(_subscribedToolbarViewModel, _mainViewModel.ToolbarViewModel))
            return;

        // The old toolbar is detached first, so its later changes no longer reach this instance.
        if (_subscribedToolbarViewModel != null)
            _subscribedToolbarViewModel.PropertyChanged -= OnToolbarViewModelPropertyChanged;

        _subscribedToolbarViewModel = _mainViewModel.ToolbarViewModel;

        if (_subscribedToolbarViewModel != null)
            _subscribedToolbarViewModel.PropertyChanged += OnToolbarViewModelPropertyChanged;
    }

    private void OnToolbarViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only grid-related toolbar properties are passed on; all other toolbar changes are
        // ignored.
        if (e.PropertyName is nameof(ToolbarViewModel.GridSize) or
            nameof(ToolbarViewModel.IsGridVisible) or
            nameof(ToolbarViewModel.IsGridSnapped))
        {
            OnGridSettingsChanged();
        }
    }

    private void OnGridSettingsChanged()
    {
        // PreviewPos is raised too, because the grid settings affect where the placement preview
        // is drawn.
        OnPropertyChanged(nameof(GridSize));
        OnPropertyChanged(nameof(IsGridVisible));
        OnPropertyChanged(nameof(IsGridSnapped));
        OnPropertyChanged(nameof(PreviewPos));
    }
    #endregion

    #region Forwarding Properties

    /// <summary>
    /// These properties return MainViewModel's own objects, so changes made through them change the
    /// shared document. Their notifications come from the handler table.
    /// </summary>
    public ObservableCollection<PCBComponent> Components => _mainViewModel.Components;
    public ObservableCollection<Trace> Traces => _mainViewModel.Traces;
    public ObservableCollection<Pin> AllPins => _mainViewModel.AllPins;
    public ZenteVia.Presentation.Collections.ObservableHashSet<string> SelectedIds => _mainViewModel.SelectedIds;
    public HashSet<string> InvalidTraceIds => _mainViewModel.InvalidTraceIds;
    public ObservableCollection<Vector2> ViolationMarkers => _mainViewModel.ViolationMarkers;
    public int? ActiveViolationIndex => _mainViewModel.ActiveViolationIndex;
    public float ActiveViolationScale => _mainViewModel.ActiveViolationScale;
    public ViewportState Viewport => _mainViewModel.Viewport;
    public Models.RoutingPreview RoutingPreview => _mainViewModel.RoutingPreview;
    public Models.MarqueeSelection? Marquee => _mainViewModel.Marquee;
    public string? HoveredPinId => _mainViewModel.HoveredPinId;
    public string? HoveredCompId => _mainViewModel.HoveredCompId;
    public string? HoveredTraceId => _mainViewModel.HoveredTraceId;
    public string StatusMessage
    {
        get => _mainViewModel.StatusMessage;
        set => _mainViewModel.StatusMessage = value;
    }

    /// <summary>
    /// Computed on every read from the toolbar, with the DefaultSnapSize fallback.
    /// </summary>
    public float GridSize => GetActiveGridSize();
    /// <summary>
    /// Both grid flags default to true when no toolbar is attached, so snapping is active even
    /// without a toolbar.
    /// </summary>
    public bool IsGridVisible => _mainViewModel.ToolbarViewModel?.IsGridVisible ?? true;
    public bool IsGridSnapped => _mainViewModel.ToolbarViewModel?.IsGridSnapped ?? true;

    public Pin? GetPin(string pinId) => _mainViewModel.GetPin(pinId);
    public PCBComponent? GetComponent(string compId) => _mainViewModel.GetComponent(compId);
    public float BoardWidth => _mainViewModel.BoardWidth;
    public float BoardHeight => _mainViewModel.BoardHeight;
    public string? BoardOutlinePath => _mainViewModel.BoardOutlinePath;
    public bool IsPlacingComponent => _mainViewModel.IsPlacingComponent;
    public string? PendingFootprintId => _mainViewModel.PendingFootprintId;
    public Vector2? PreviewPos => _mainViewModel.PreviewPos;
    public bool IsRouting => _mainViewModel.IsRouting;
    public Models.InteractionMode InteractionMode => _mainViewModel.InteractionMode;

    /// <summary>
    /// Set from outside this class. It drives shift-tap selection and the straight routing with
    /// zero control offsets in AddTrace and UpdateRoutingPreview.
    /// </summary>
    public bool IsShiftDown { get; set; }

    /// <summary>
    /// Writes the board size to MainViewModel, whose change notifications then raise BoardWidth and
    /// BoardHeight again here.
    /// </summary>
    public void SetBoardSize(float width, float height)
    {
        _mainViewModel.BoardWidth = width;
        _mainViewModel.BoardHeight = height;
    }

    public void SetMarquee(Models.MarqueeSelection? marquee)
    {
        _mainViewModel.Marquee = marquee;
        OnPropertyChanged(nameof(Marquee));
    }

    public void NotifyComponentsChanged()
    {
        _mainViewModel.NotifyComponentsChanged();
    }

    public void UpdateAllPins()
    {
        _mainViewModel.UpdateAllPins();
    }

    public void TriggerDelayedDrc()
    {
        _mainViewModel.TriggerDelayedDrc(MainViewModel.DefaultDrcDebounceDelayMs);
    }

    internal void NotifyMarqueeChanged()
    {
        OnPropertyChanged(nameof(Marquee));
    }

    /// <summary>
    /// Every footprint lookup in this class goes through this method. A null result is handled by
    /// each caller here.
    /// </summary>
    public ComponentDefinition? GetFootprint(string footprintId)
    {
        return _footprintFactory.GetFootprint(footprintId);
    }
    #endregion

    #region Command Implementations

    /// <summary>
    /// Selection is delegated to MainViewModel's SelectItemCommand with the given id.
    /// </summary>
    private void SelectOnly(string id)
    {
        _mainViewModel.SelectItemCommand.Execute(id);
    }

    /// <summary>
    /// Delete and duplicate act on MainViewModel's selection and then close the context menu.
    /// </summary>
    private void DeleteSelected()
    {
        _mainViewModel.DeleteSelectedCommand.Execute(null);
        ShowContextMenu = false;
    }

    private void DuplicateSelected()
    {
        _mainViewModel.DuplicateSelectedCommand.Execute(null);
        ShowContextMenu = false;
    }

    private void ShowProperties()
    {
        // Properties panel is already visible in the right sidebar
        ShowContextMenu = false;
    }
    /// <summary>
    /// Forces a redraw by raising Components without changing any data.
    /// </summary>
    public void Invalidate()
    {
        OnPropertyChanged(nameof(Components));
    }
    #endregion

    #region Tooltip Properties

    /// <summary>
    /// Visibility is managed by UpdatePinTooltip together with _lastTooltipPinId.
    /// </summary>
    [ObservableProperty]
    private bool _showPinTooltip;

    [ObservableProperty]
    private bool _showComponentPreview;

    [ObservableProperty]
    private bool _showContextMenu;

    /// <summary>
    /// Tooltip anchor in view coordinates, computed from the pin's world position through the
    /// viewport transform.
    /// </summary>
    [ObservableProperty]
    private Vector2 _tooltipPosition;

    /// <summary>
    /// Last non-null placement preview position, copied from MainViewModel.PreviewPos.
    /// </summary>
    [ObservableProperty]
    private Vector2 _previewPosition;

    [ObservableProperty]
    private Vector2 _contextMenuPosition;

    [ObservableProperty]
    private float _previewWidth;

    [ObservableProperty]
    private float _previewHeight;

    [ObservableProperty]
    private string? _hoveredPinName;

    [ObservableProperty]
    private string? _hoveredComponentName;

    /// <summary>
    /// Selected trace handle under the cursor while idle, given as trace id plus handle index, or
    /// null.
    /// </summary>
    [ObservableProperty]
    private (string TraceId, int Index)? _hoveredTraceHandle;

    [ObservableProperty]
    private bool _isBoardHandleHovered;

    /// <summary>
    /// Cursor shape and badge are chosen in HandlePointerMove from the placement, drag or hover
    /// state.
    /// </summary>
    [ObservableProperty]
    private CanvasCursorType _cursorType = CanvasCursorType.Default;

    [ObservableProperty]
    private CanvasCursorBadgeType _cursorBadgeType = CanvasCursorBadgeType.None;

    [ObservableProperty]
    private bool _isMouseInside;

    [ObservableProperty]
    private Vector2 _mousePosition = Vector2.Zero;

    [ObservableProperty]
    private Vector2 _lastMousePosition = Vector2.Zero;

    /// <summary>
    /// IsMouseDown spans from press to release. IsDragging becomes true only after the pointer
    /// moves more than 0.5 world units from the press, or when a trace split starts a drag.
    /// </summary>
    [ObservableProperty]
    private bool _isMouseDown = false;

    [ObservableProperty]
    private bool _isDragging = false;

    /// <summary>
    /// World point of the last press, used for the drag threshold.
    /// </summary>
    [ObservableProperty]
    private Vector2 _dragStartPosition = Vector2.Zero;

    [ObservableProperty]
    private Vector2 _dragCurrentPosition = Vector2.Zero;

    partial void OnIsDraggingChanged(bool value)
    {
        // This goes out on the main view model's messenger whenever IsDragging flips, including
        // the forced true in SplitTraceAtPoint.
        _mainViewModel.Messenger.Send(new CanvasDragStateChangedMessage(value));
    }
    #endregion

    #region Hit Testing Implementations

    /// <summary>
    /// Finds the most specific item at the given world-space point.
    /// </summary>
    internal string? HitTest(Vector2 worldPoint) =>
        _hitTestService.HitTest(
            worldPoint,
            _mainViewModel.AllPins,
            _mainViewModel.Traces,
            _mainViewModel.Components,
            GetFootprint);

    /// <summary>
    /// Selection hit test intentionally ignores pins so tapping/clicking components,
    /// trace bodies, and split junctions does not require precise pin contact.
    /// </summary>
    private string? HitTestSelectableItem(Vector2 worldPoint) =>
        (HitTestPin(worldPoint) is { } pinId && IsJunctionPin(pinId) ? _mainViewModel.GetPin(pinId)?.ComponentId : null)
        ?? _hitTestService.HitTestTraceId(worldPoint, _mainViewModel.Traces, _mainViewModel.AllPins)
        ?? _hitTestService.HitTestComponent(worldPoint, _mainViewModel.Components, GetFootprint);

    /// <summary>
    /// Finds any component at the given world-space point.
    /// </summary>
    internal string? HitTestComponent(Vector2 worldPoint) =>
        _hitTestService.HitTestComponent(worldPoint, _mainViewModel.Components, GetFootprint);

    /// <summary>
    /// Finds any trace at the given world-space point.
    /// </summary>
    public string? HitTestTraceId(Vector2 worldPoint) =>
        _hitTestService.HitTestTraceId(worldPoint, _mainViewModel.Traces, _mainViewModel.AllPins);

    /// <summary>
    /// Finds any pin at the given world-space point.
    /// </summary>
    public string? HitTestPin(Vector2 worldPoint, float? hitRadius = null) =>
        _hitTestService.HitTestPin(worldPoint, _mainViewModel.AllPins, hitRadius ?? PinHitRadius);

    /// <summary>
    /// Finds a selected trace handle at the given world-space point.
    /// </summary>
    public (string TraceId, int Index)? HitTestSelectedTraceHandle(Vector2 worldPoint) =>
        _hitTestService.HitTestSelectedTraceHandle(
            worldPoint,
            _mainViewModel.Traces,
            _mainViewModel.AllPins,
            _mainViewModel.SelectedIds,
            _mainViewModel.GetComponent,
            HandleHitRadius);

    /// <summary>
    /// Checks if the given world-space point indicates a pin or routing interaction.
    /// </summary>
    public bool IsPinOrRoutingHit(Vector2 worldPoint)
    {
        // Any routing state counts as a hit without looking at the point.
        if (_mainViewModel.IsRouting || _mainViewModel.InteractionMode == Models.InteractionMode.Route)
            return true;

        // Logical threshold matches HitTestPin defaults and viewport scaling
        float logicalHitRadius = Math.Max(PinHitRadius, 15f / Math.Max(0.1f, Viewport.Scale));

        // The radius grows as the view zooms out. At scale 2 it is max(1.5, 7.5) = 7.5 world
        // units, and at scale 20 it is max(1.5, 0.75) = 1.5. The 0.1 floor on scale caps it at
        // 150.
        var pinId = HitTestPin(worldPoint, logicalHitRadius);
        if (pinId != null) return true;

        // Selected trace handles also count, tested with the fixed HandleHitRadius.
        var handle = HitTestSelectedTraceHandle(worldPoint);
        return handle.HasValue;
    }

    /// <summary>
    /// Calculates the minimum distance from a point to a line segment.
    /// </summary>
    private float DistanceToLineSegment(Vector2 point, Vector2 lineStart, Vector2 lineEnd) =>
        _hitTestService.DistanceToLineSegment(point, lineStart, lineEnd);

    /// <summary>
    /// Gets the first and last control points for a bezier curve between two endpoints.
    /// </summary>
    private (Vector2 C1, Vector2 C2) GetBezierControlPoints(Vector2 start, Vector2 end, Trace? trace = null) =>
        _hitTestService.GetBezierControlPoints(start, end, trace);

    /// <summary>
    /// Calculates a point on a bezier curve at parameter t (0-1).
    /// </summary>
    private Vector2 GetPointOnBezier(float t, Vector2 start, Vector2 end, Trace? trace = null) =>
        _hitTestService.GetPointOnBezier(t, start, end, trace);
    #endregion

    #region Hover State Management

    /// <summary>
    /// Updates hover state based on current mouse position.
    /// </summary>
    private void UpdateHoverState(Vector2 worldPoint)
    {
        // The component test is skipped when a pin is hit, so a pin wins over the component that
        // owns it, while traces are tested in every case.
        var hitPin = HitTestPin(worldPoint);
        var hitComponent = hitPin == null ? HitTestComponent(worldPoint) : null;
        var hitTrace = HitTestTraceId(worldPoint);

        // Writes go to MainViewModel, and the handler table then raises the hover properties again
        // here.
        _mainViewModel.HoveredPinId = hitPin;
        _mainViewModel.HoveredCompId = hitComponent;
        _mainViewModel.HoveredTraceId = hitTrace;

        UpdatePinTooltip();
    }

    /// <summary>
    /// Id of the pin the tooltip currently describes. It lets the tooltip skip rebuilding while the
    /// same pin stays hovered.
    /// </summary>
    private string? _lastTooltipPinId;

    /// <summary>
    /// Updates pin tooltip based on current hover state.
    /// </summary>
    private void UpdatePinTooltip()
    {
        if (_mainViewModel.HoveredPinId != null)
        {
            // The tooltip is rebuilt only when a different pin is hovered or the tooltip was
            // hidden; the comparison ignores case.
            if (string.Equals(_mainViewModel.HoveredPinId, _lastTooltipPinId, StringComparison.OrdinalIgnoreCase) && ShowPinTooltip)
                return;

            var pin = _mainViewModel.AllPins.FirstOrDefault(p => string.Equals(p.Id, _mainViewModel.HoveredPinId, StringComparison.OrdinalIgnoreCase));
            var comp = _mainViewModel.Components.FirstOrDefault(c => string.Equals(c.Id, pin?.ComponentId, StringComparison.OrdinalIgnoreCase));

            // If the pin has no global position, or its component is missing, this falls through
            // to hiding the tooltip.
            if (pin != null && comp != null && pin.GlobalPos.HasValue)
            {
                var footprint = GetFootprint(comp.FootprintId);
                // Footprints that are junctions, and footprints that cannot be resolved, take the
                // junction branch below.
                if (footprint != null && !footprint.IsJunction())
                {
                    var displayPinName = pin.Name;

                    // Index and count if multiple pins share this name on the same component
                    int sameNameCount = 0;
                    int targetIndex = -1;
                    // Counts the footprint pins that share this name and records where the hovered
                    // one falls among them. For example, three pins named GND with the hovered one
                    // second gives GND #2.
                    foreach (var (idx, p) in footprint.Pins.Index())
                    {
                        if (string.Equals(p.Name, pin.Name, StringComparison.OrdinalIgnoreCase))
                        {
                            // Footprint pin ids are local; the hovered pin's id is "{component id}.{pin id}".
                            if (string.Equals($"{comp.Id}.{p.Id}", pin.Id, StringComparison.OrdinalIgnoreCase))
                                targetIndex = sameNameCount;
                            sameNameCount++;
                        }
                    }

                    // A name is numbered only when it is duplicated and the hovered pin was
                    // matched; a unique name is shown as is.
                    if (sameNameCount > 1 && targetIndex >= 0)
                    {
                        displayPinName = $"{pin.Name} #{targetIndex + 1}";
                    }

                    // The tooltip position below is screen = world × scale + offset, moved 50
                    // units upward. For example, a pin at (10, 20) with scale 4 and offset (100,
                    // 50) gives (140, 80).
                    HoveredPinName = displayPinName;
                    HoveredComponentName = comp.Name;

                    // Position tooltip above the pin
                    TooltipPosition = new Vector2(
                        pin.GlobalPos.Value.X * _mainViewModel.Viewport.Scale + _mainViewModel.Viewport.X,
                        pin.GlobalPos.Value.Y * _mainViewModel.Viewport.Scale + _mainViewModel.Viewport.Y - 50
                    );

                    _lastTooltipPinId = _mainViewModel.HoveredPinId;
                    ShowPinTooltip = true;
                }
                else
                {
                    // This is a junction component!
                    var junctionName = comp.JunctionType?.ToString() ?? "Smooth";
                    // Junction pins show the junction type, or Smooth when none is set, instead of
                    // a pin name, at the same offset above the pin.
                    HoveredPinName = $"{junctionName} Junction";
                    HoveredComponentName = comp.Name;
                    var junctionPosX = pin.GlobalPos.Value.X * _mainViewModel.Viewport.Scale + _mainViewModel.Viewport.X;
                    var junctionPosY = pin.GlobalPos.Value.Y * _mainViewModel.Viewport.Scale + _mainViewModel.Viewport.Y - 50;
                    TooltipPosition = new Vector2(junctionPosX, junctionPosY);
                    _lastTooltipPinId = _mainViewModel.HoveredPinId;
                    ShowPinTooltip = true;
                }
                return;
            }
        }

        // The tooltip is hidden only when something is shown or remembered, so repeated moves over
        // empty space raise no changes.
        if (_lastTooltipPinId != null || ShowPinTooltip)
        {
            _lastTooltipPinId = null;
            ShowPinTooltip = false;
        }
    }

    /// <summary>
    /// Updates component preview when placing a component.
    /// </summary>
    private void UpdateComponentPreview()
    {
        // Preview dimensions come from the footprint size. An unknown footprint or a missing
        // position hides the preview.
        if (_mainViewModel.PendingFootprintId != null && _mainViewModel.PreviewPos.HasValue)
        {
            var footprint = GetFootprint(_mainViewModel.PendingFootprintId);
            if (footprint != null)
            {
                PreviewWidth = (float)footprint.Size.Width;
                PreviewHeight = (float)footprint.Size.Height;
                ShowComponentPreview = true;
                return;
            }
        }

        ShowComponentPreview = false;
    }
    #endregion

    #region Event Handler Methods

    /// <summary>
    /// Handles pointer down events from the canvas.
    /// </summary>
    public void HandlePointerDown(Vector2 worldPoint)
    {
        // The selection is copied before any hit handling. The press then tests, in order:
        // placement, board handle, selected trace handle, ordinary pin, junction pin, trace,
        // component and empty space. The first match sets _dragState and returns.
        _prePointerDownSelection = _mainViewModel.SelectedIds.ToList();
        IsMouseDown = true;
        DragStartPosition = worldPoint;
        LastMousePosition = worldPoint;
        // Cleared so that state from an earlier gesture cannot be updated; each branch below
        // either sets a new state or leaves it null.
        _dragState = null;

        _mainViewModel.StatusMessage = $"MOUSEDOWN @ {worldPoint.X:F1},{worldPoint.Y:F1}";

        // In placement mode a press only moves the preview; the component is placed on pointer up.
        if (_mainViewModel.IsPlacingComponent)
        {
            // Calculate snapped placement position for preview
            var footprint = GetFootprint(_mainViewModel.PendingFootprintId ?? "");
            var snappedPlacementPos = PinRenderingHelper.CalculateSnappedPlacementPosition(footprint!, worldPoint, GetActiveGridSize(), IsGridSnapped);
            _mainViewModel.PreviewPos = snappedPlacementPos;
            UpdateDebugInfo();
            return;
        }

        // Check for board handle hit
        var boardHandle = new Vector2(_mainViewModel.BoardWidth, _mainViewModel.BoardHeight);
        // The board resize handle sits at the board's far corner (BoardWidth, BoardHeight). A
        // press within HandleHitRadius of it starts a BoardHandle drag.
        if (Vector2.Distance(worldPoint, boardHandle) <= HandleHitRadius)
        {
            _dragState = new CanvasDragState(CanvasDragKind.BoardHandle, worldPoint, null, 0, default, null, false);
            _mainViewModel.StatusMessage = $"MOUSEDOWN: Board handle @ {worldPoint.X:F1},{worldPoint.Y:F1}";
            UpdateDebugInfo();
            return;
        }

        // Handles exist only on selected traces, so they are tested before pins, and the press
        // makes that trace the selection.
        var handleHit = HitTestSelectedTraceHandle(worldPoint);
        if (handleHit.HasValue)
        {
            SelectOnly(handleHit.Value.TraceId);
            // The handle index tells which control point is dragged. UpdateTraceHandle treats
            // index 1 as the from-side handle and any other index as the to-side handle.
            _dragState = new CanvasDragState(CanvasDragKind.Handle, worldPoint, handleHit.Value.TraceId, handleHit.Value.Index, default, null, false);
            var trace = _mainViewModel.Traces.FirstOrDefault(t => string.Equals(t.Id, handleHit.Value.TraceId, StringComparison.OrdinalIgnoreCase));
            _mainViewModel.StatusMessage = $"MOUSEDOWN: Trace handle [{trace?.Id}] @ {worldPoint.X:F1},{worldPoint.Y:F1}";
            UpdateDebugInfo();
            return;
        }

        // Check for pin hit first - pins take priority over component drag
        var hitPin = HitTestPin(worldPoint);
        // A press on a non-junction pin starts routing at once, before any movement, and draws an
        // initial preview.
        if (hitPin != null && !IsJunctionPin(hitPin))
        {
            var pin = _mainViewModel.AllPins.FirstOrDefault(p => string.Equals(p.Id, hitPin, StringComparison.OrdinalIgnoreCase));
            _dragState = new CanvasDragState(CanvasDragKind.Route, worldPoint, hitPin, 0, default, null, false);
            _mainViewModel.RoutingFromPinId = hitPin;
            _mainViewModel.IsRouting = true;
            _mainViewModel.StatusMessage = $"MOUSEDOWN: Route from PIN [{pin?.Name ?? hitPin}] @ {worldPoint.X:F1},{worldPoint.Y:F1}";
            UpdateRoutingPreview(worldPoint);
            UpdateDebugInfo();
            return;
        }

        // Check for junction pin hit before falling back to standard board hit testing.
        // This preserves split-junction dragging even when the separate pin-hit predicates drift.
        if (hitPin != null && IsJunctionPin(hitPin))
        {
            // A junction pin stands for its junction component. That component is selected and
            // dragged as a Move whose only start position is its current one.
            var junctionCompId = _mainViewModel.GetPin(hitPin)?.ComponentId;
            var junctionComp = _mainViewModel.GetComponent(junctionCompId);
            if (junctionComp != null)
            {
                SelectOnly(junctionComp.Id);
                var initialPositions = new Dictionary<string, Vector2> { [junctionComp.Id] = junctionComp.Position };
                // Offset from the junction's position to the press point, stored in the drag
                // state.
                var startOffset = worldPoint - junctionComp.Position;
                _dragState = new CanvasDragState(CanvasDragKind.Move, worldPoint, junctionComp.Id, 0, startOffset, initialPositions, false);
                _mainViewModel.StatusMessage = $"MOUSEDOWN: Junction @ {worldPoint.X:F1},{worldPoint.Y:F1}";
                UpdateDebugInfo();
                return;
            }
        }

        var hitTraceId = HitTestTraceId(worldPoint);
        if (hitTraceId != null)
        {
            SelectOnly(hitTraceId);
            // A press on a trace selects it and records a PotentialSplit. What happens as the
            // pointer moves is left to the strategy registered for that kind.
            _dragState = new CanvasDragState(CanvasDragKind.PotentialSplit, worldPoint, hitTraceId, 0, default, null, false);
            var trace = _mainViewModel.Traces.FirstOrDefault(t => string.Equals(t.Id, hitTraceId, StringComparison.OrdinalIgnoreCase));
            _mainViewModel.StatusMessage = $"MOUSEDOWN: Trace [{hitTraceId}] @ {worldPoint.X:F1},{worldPoint.Y:F1}";
            UpdateDebugInfo();
            return;
        }

        // Components are tested only after pins and traces, so a pin or trace drawn over a
        // component wins.
        var hitComponentId = HitTestComponent(worldPoint);
        if (hitComponentId != null)
        {
            var component = _mainViewModel.Components.FirstOrDefault(c => string.Equals(c.Id, hitComponentId, StringComparison.OrdinalIgnoreCase));

            // If locked, just select it and don't start dragging
            if (component != null && component.Locked == true)
            {
                // No drag state is set for a locked component, so later moves take the idle branch
                // and the release only resets pointer state.
                SelectOnly(hitComponentId);
                _mainViewModel.StatusMessage = $"MOUSEDOWN: Component [LOCKED] {component.Name} @ {worldPoint.X:F1},{worldPoint.Y:F1}";
                return;
            }

            // A press on an already selected component keeps a multi-selection, so the whole group
            // moves; a press on an unselected one replaces the selection.
            if (!_mainViewModel.SelectedIds.Contains(hitComponentId))
            {
                SelectOnly(hitComponentId);
            }

            // Record starting positions for all selected components
            var initialPositions = _mainViewModel.Components
                .Where(c => _mainViewModel.SelectedIds.Contains(c.Id) && c.Locked != true)
                .ToDictionary(c => c.Id, c => c.Position);

            // The recorded start positions cover every selected unlocked component, not only the
            // one pressed.
            var startOffset = component != null ? worldPoint - component.Position : Vector2.Zero;
            _dragState = new CanvasDragState(CanvasDragKind.Move, worldPoint, hitComponentId, 0, startOffset, initialPositions, false);
            _mainViewModel.StatusMessage = $"MOUSEDOWN: Component [{component?.Name}] @ {worldPoint.X:F1},{worldPoint.Y:F1}";
            UpdateDebugInfo();
            return;
        }

        // A press on empty space clears the selection and begins a Marquee drag.
        _mainViewModel.ClearSelectionCommand.Execute(null);
        _dragState = new CanvasDragState(CanvasDragKind.Marquee, worldPoint, null, 0, default, null, false);
        _mainViewModel.StatusMessage = $"MOUSEDOWN: Marquee select @ {worldPoint.X:F1},{worldPoint.Y:F1}";
        UpdateDebugInfo();
    }

    /// <summary>
    /// Handles pointer move events from the canvas.
    /// </summary>
    public void HandlePointerMove(Vector2 worldPoint)
    {
        // Each move runs one of three branches (placement preview, drag feedback, or idle hover)
        // and then, if a press left a drag state, advances the drag.
        MousePosition = worldPoint;

        // In placement mode the preview follows the same snapping as the final placement, with a
        // cross cursor and a plus badge.
        if (_mainViewModel.IsPlacingComponent)
        {
            CursorType = CanvasCursorType.Cross;
            CursorBadgeType = CanvasCursorBadgeType.Plus;
            
            // Calculate snapped placement position for preview (same logic as actual placement)
            var footprint = GetFootprint(_mainViewModel.PendingFootprintId ?? "");
            var snappedPlacementPos = PinRenderingHelper.CalculateSnappedPlacementPosition(footprint!, worldPoint, GetActiveGridSize(), IsGridSnapped);
            _mainViewModel.PreviewPos = snappedPlacementPos;
            
            var placementMode = IsMouseDown ? "DRAGGING" : "HOVER";
            _mainViewModel.StatusMessage = $"{placementMode}: {_mainViewModel.PendingFootprintId} @ {snappedPlacementPos.X:F1},{snappedPlacementPos.Y:F1}";
        }
        else if (IsMouseDown && _dragState != null)
        {
            // Set cursor and badge based on drag kind
            if (_dragState.Kind == CanvasDragKind.Route)
            {
                CursorType = CanvasCursorType.Cross; // looks like cross/plus for routing
                CursorBadgeType = CanvasCursorBadgeType.None;
            }
            else if (_dragState.Kind == CanvasDragKind.Move)
            {
                CursorType = CanvasCursorType.SizeAll;
                CursorBadgeType = CanvasCursorBadgeType.Hand;
            }
            else if (_dragState.Kind == CanvasDragKind.Handle || _dragState.Kind == CanvasDragKind.BoardHandle)
            {
                CursorType = CanvasCursorType.Hand;
                CursorBadgeType = CanvasCursorBadgeType.None;
            }

            // Throttled status update during active drag to prevent UI thread flooding
            var now = System.Environment.TickCount64;
            // With a 50 ms throttle the status line changes at most about twenty times per second,
            // however fast moves arrive.
            if (now - _lastStatusUpdateTicks >= 50)
            {
                _lastStatusUpdateTicks = now;
                // Status text during a drag comes from the strategy registered for the drag kind.
                var strategy = _dragRegistry.GetStrategy(_dragState.Kind);
                var statusText = strategy.ActiveStatusText;
                _mainViewModel.StatusMessage = $"{statusText} @ {worldPoint.X:F1},{worldPoint.Y:F1}";
            }
        }
        else
        {
            // Idle hover state: check what's under the cursor
            var boardHandle = new Vector2(_mainViewModel.BoardWidth, _mainViewModel.BoardHeight);
            bool isBoardHandleHit = Vector2.Distance(worldPoint, boardHandle) <= HandleHitRadius;
            IsBoardHandleHovered = isBoardHandleHit;

            // Handle and board hits are tested first. The trace test below runs only when nothing
            // else is under the cursor, so trace hover never overlaps pin, component or handle
            // hover.
            var handleHit = HitTestSelectedTraceHandle(worldPoint);
            HoveredTraceHandle = handleHit;

            var hitPin = HitTestPin(worldPoint);
            var hitComponent = hitPin == null ? HitTestComponent(worldPoint) : null;
            string? hitTrace = null;
            if (hitPin == null && hitComponent == null && !handleHit.HasValue && !isBoardHandleHit)
            {
                hitTrace = HitTestTraceId(worldPoint);
            }

            // Cursor priority: routing first, then handles, then ordinary pins, then traces, then
            // components or junction pins, then the default.
            if (_mainViewModel.IsRouting)
            {
                CursorType = CanvasCursorType.Cross;
                CursorBadgeType = CanvasCursorBadgeType.None;
            }
            else if (handleHit.HasValue || isBoardHandleHit)
            {
                CursorType = CanvasCursorType.Hand;
                CursorBadgeType = CanvasCursorBadgeType.None;
            }
            else if (hitPin != null && !IsJunctionPin(hitPin))
            {
                CursorType = CanvasCursorType.Cross;
                CursorBadgeType = CanvasCursorBadgeType.Plus;
            }
            else if (hitTrace != null)
            {
                // A trace shows a move cursor with a junction badge.
                CursorType = CanvasCursorType.SizeAll;
                CursorBadgeType = CanvasCursorBadgeType.Junction;
            }
            else if (hitComponent != null || (hitPin != null && IsJunctionPin(hitPin)))
            {
                CursorType = CanvasCursorType.SizeAll;
                CursorBadgeType = CanvasCursorBadgeType.Hand;
            }
            else
            {
                CursorType = CanvasCursorType.Default;
                CursorBadgeType = CanvasCursorBadgeType.None;
            }

            // The comparison is made before the values are overwritten and ignores case, so the
            // status line updates at once when the hover target changes and otherwise only on the
            // throttle.
            bool stateChanged = !string.Equals(_mainViewModel.HoveredPinId, hitPin, StringComparison.OrdinalIgnoreCase) ||
                               !string.Equals(_mainViewModel.HoveredCompId, hitComponent, StringComparison.OrdinalIgnoreCase) ||
                               !string.Equals(_mainViewModel.HoveredTraceId, hitTrace, StringComparison.OrdinalIgnoreCase);

            // Always update hover states
            _mainViewModel.HoveredPinId = hitPin;
            _mainViewModel.HoveredCompId = hitComponent;
            _mainViewModel.HoveredTraceId = hitTrace;
            UpdatePinTooltip();

            // Throttled / state-change status update
            long now = System.Environment.TickCount64;
            if (stateChanged || (now - _lastStatusUpdateTicks) >= 50)
            {
                _lastStatusUpdateTicks = now;
                // In this branch IsMouseDown can be true only when the press set no drag state,
                // such as a press on a locked component.
                var modeText = IsMouseDown ? "DRAGGING" : "READY";
                string hoverInfo = "";
                if (hitPin != null)
                {
                    var pin = _mainViewModel.AllPins.FirstOrDefault(p => string.Equals(p.Id, hitPin, StringComparison.OrdinalIgnoreCase));
                    var comp = _mainViewModel.Components.FirstOrDefault(c => string.Equals(c.Id, pin?.ComponentId, StringComparison.OrdinalIgnoreCase));
                    hoverInfo = $" [PIN: {pin?.Name ?? hitPin} on {comp?.Name}]";
                }
                else if (hitComponent != null)
                {
                    var comp = _mainViewModel.Components.FirstOrDefault(c => string.Equals(c.Id, hitComponent, StringComparison.OrdinalIgnoreCase));
                    hoverInfo = $" [COMP: {comp?.Name ?? hitComponent}]";
                }
                else if (hitTrace != null)
                {
                    var trace = _mainViewModel.Traces.FirstOrDefault(t => string.Equals(t.Id, hitTrace, StringComparison.OrdinalIgnoreCase));
                    var p1 = _mainViewModel.AllPins.FirstOrDefault(p => string.Equals(p.Id, trace?.FromPinId, StringComparison.OrdinalIgnoreCase));
                    var p2 = _mainViewModel.AllPins.FirstOrDefault(p => string.Equals(p.Id, trace?.ToPinId, StringComparison.OrdinalIgnoreCase));
                    hoverInfo = $" [TRACE: {p1?.Name ?? "?"} → {p2?.Name ?? "?"}]";
                }
                _mainViewModel.StatusMessage = $"{modeText} - {worldPoint.X:F1},{worldPoint.Y:F1}{hoverInfo}";
            }
        }

        // The drag is advanced after the branch above, so the move that crosses the threshold both
        // starts the drag and applies its first update.
        if (IsMouseDown && _dragState != null)
        {
            // Check if we've moved enough to start dragging
            if (!IsDragging && Vector2.Distance(DragStartPosition, worldPoint) > 0.5f) // 0.5f threshold in logical world units
            {
                // The drag starts once the pointer is more than 0.5 world units from the press
                // point, so a smaller movement stays a tap. For example, a move from (0, 0) to
                // (0.3, 0.4) is exactly 0.5 and does not start a drag.
                IsDragging = true;
                // StartDrag pushes undo before any change is applied. UpdateDrag below is called
                // whenever a press left a drag state, whether or not the threshold was crossed.
                StartDrag();
            }

            // Update drag
            UpdateDrag(worldPoint);
        }
        else if (_mainViewModel.IsRouting && _mainViewModel.RoutingFromPinId != null)
        {
            // Routing started without a press still gets a live preview.
            UpdateRoutingPreview(worldPoint);
        }

        // Written last, so during this call LastMousePosition still holds the previous point.
        LastMousePosition = worldPoint;
        UpdateDebugInfo();
    }

    /// <summary>
    /// Handles pointer up events from the canvas.
    /// </summary>
    public void HandlePointerUp(Vector2 worldPoint)
    {
        _mainViewModel.StatusMessage = $"MOUSEUP @ {worldPoint.X:F1},{worldPoint.Y:F1}";

        // A release in placement mode places the pending footprint at the release point and resets
        // pointer state, skipping the routing reset below.
        if (_mainViewModel.IsPlacingComponent)
        {
            PlaceComponentAtPoint(worldPoint);
            IsMouseDown = false;
            IsDragging = false;
            _dragState = null;
            return;
        }

        // A Route drag ends by trying to connect to a pin under the release point. Other kinds
        // that crossed the drag threshold finish through their strategy, and a press that never
        // dragged just resets.
        if (_dragState?.Kind == CanvasDragKind.Route && _dragState.Id != null)
        {
            // Dynamic pin snapping
            float logicalHitRadius = Math.Max(PinHitRadius, 15f / Math.Max(0.1f, Viewport.Scale));
            // The wider, zoom-scaled radius is tried first, then the default one. Releasing on the
            // starting pin, or on no pin, cancels the route.
            var endPinId = HitTestPin(worldPoint, logicalHitRadius) ?? HitTestPin(worldPoint);
            if (endPinId != null && !string.Equals(endPinId, _dragState.Id, StringComparison.OrdinalIgnoreCase))
            {
                var startPin = _mainViewModel.AllPins.FirstOrDefault(p => string.Equals(p.Id, _dragState.Id, StringComparison.OrdinalIgnoreCase));
                var endPin = _mainViewModel.AllPins.FirstOrDefault(p => string.Equals(p.Id, endPinId, StringComparison.OrdinalIgnoreCase));
                _mainViewModel.StatusMessage = $"MOUSEUP: Trace created [{startPin?.Name ?? "?"} → {endPin?.Name ?? "?"}]";
                // AddTrace pushes undo and creates the trace; the shared reset below then ends
                // routing.
                AddTrace(_dragState.Id, endPinId);
            }
            else
            {
                _mainViewModel.StatusMessage = $"MOUSEUP: Route cancelled (no valid end pin)";
            }
        }
        else if (IsDragging)
        {
            // Completion text comes from the strategy when a drag state exists, otherwise from a
            // generic fallback, and the strategy then finishes the operation.
            var strategy = _dragState != null ? _dragRegistry.GetStrategy(_dragState.Kind) : null;
            var statusText = strategy?.CompletedStatusText ?? "Drag completed";
            _mainViewModel.StatusMessage = $"MOUSEUP: {statusText}";
            CompleteDrag(worldPoint);
        }

        // This reset runs on every release path except placement, including presses that never
        // turned into a drag.
        IsMouseDown = false;
        IsDragging = false;
        _dragState = null;
        _mainViewModel.RoutingFromPinId = null;
        _mainViewModel.IsRouting = false;
        _mainViewModel.RoutingPreview = null;
        OnPropertyChanged(nameof(RoutingPreview));
        UpdateDebugInfo();
    }

    /// <summary>
    /// Handles tap events from the canvas.
    /// </summary>
    public void HandleTap(Vector2 worldPoint)
    {
        // A tap in placement mode places the pending footprint at the tap point.
        if (_mainViewModel.IsPlacingComponent)
        {
            PlaceComponentAtPoint(worldPoint);
        }
        else
        {
            // While routing, only pins are tap targets. Otherwise HitTestSelectableItem prefers
            // junction components, then traces, then components.
            var hitId = _mainViewModel.InteractionMode == Models.InteractionMode.Route || _mainViewModel.IsRouting
                ? HitTestPin(worldPoint)
                : HitTestSelectableItem(worldPoint);

            if (hitId != null)
            {
                // Shift-tap toggles the item in the selection held before the press.
                if (IsShiftDown)
                {
                    // The selection is first reset to the copy taken before the press, which
                    // undoes any change the press made, such as a press on an unselected component
                    // selecting it alone. The toggle then adds or removes the item relative to
                    // what was selected before.
                    _mainViewModel.SelectedIds = new ZenteVia.Presentation.Collections.ObservableHashSet<string>(_prePointerDownSelection ?? _mainViewModel.SelectedIds.ToList());
                    _mainViewModel.ToggleSelectionCommand.Execute(hitId);
                }
                else if (!_mainViewModel.SelectedIds.Contains(hitId))
                {
                    // A plain tap on an item that is already selected keeps the current selection,
                    // including a multi-selection.
                    _mainViewModel.SelectItemCommand.Execute(hitId);
                }
            }
            else
            {
                // A tap on empty space clears the selection.
                _mainViewModel.ClearSelectionCommand.Execute(null);
            }
        }
    }

    /// <summary>
    /// Handles double tap events from the canvas.
    /// </summary>
    public void HandleDoubleTap(Vector2 worldPoint)
    {
        // Double tap uses the full HitTest, which includes pins. A hit only closes the context
        // menu through ShowProperties, while empty space zooms to fit.
        var hitItem = HitTest(worldPoint);
        if (hitItem != null)
        {
            ShowProperties();
        }
        else
        {
            _mainViewModel.ZoomToFitCommand.Execute(null);
        }
    }

    /// <summary>
    /// Starts a drag operation.
    /// </summary>
    private void StartDrag()
    {
        // Only drags that change stored geometry push undo here. Routes push undo in AddTrace,
        // placement in PlaceComponentAtPoint, and marquee and potential-split drags push none at
        // this point.
        if (_dragState?.Kind == CanvasDragKind.Move
            || _dragState?.Kind == CanvasDragKind.Handle
            || _dragState?.Kind == CanvasDragKind.BoardHandle)
        {
            _mainViewModel.PushUndo();
        }
        // Any drag closes the context menu.
        ShowContextMenu = false;
    }

    /// <summary>
    /// Updates drag state based on current mouse position.
    /// </summary>
    private void UpdateDrag(Vector2 worldPoint)
    {
        if (_dragState == null) return;
        // A null state, as after a locked press or a cancel, does nothing. Otherwise the update
        // goes to the strategy for the current kind, together with this view model, the drag state
        // and the point.
        _dragRegistry.GetStrategy(_dragState.Kind).Update(this, _dragState, worldPoint);
    }

    /// <summary>
    /// Completes a drag operation.
    /// </summary>
    private void CompleteDrag(Vector2 worldPoint)
    {
        if (_dragState == null) return;
        // Completion follows the same lookup as UpdateDrag, passing the release point.
        _dragRegistry.GetStrategy(_dragState.Kind).Complete(this, _dragState, worldPoint);
    }

    /// <summary>
    /// Handles selection click.
    /// </summary>
    private void HandleSelectionClick(Vector2 worldPoint)
    {
        // Uses the full HitTest, which may return a pin id, and either selects that id or clears
        // the selection.
        var hitItem = HitTest(worldPoint);

        if (hitItem != null)
        {
            _mainViewModel.SelectItemCommand.Execute(hitItem);
        }
        else
        {
            _mainViewModel.ClearSelectionCommand.Execute(null);
        }
    }

    /// <summary>
    /// Cancels the current drag and restores original positions.
    /// </summary>
    public void CancelDrag(bool restoreSelection = false)
    {
        // Only Move drags are rolled back here, with each recorded component returned to its start
        // position. Handle, board handle and trace edits are left as they are.
        if (_dragState?.Kind == CanvasDragKind.Move && _dragState.InitialComponentPositions != null)
        {
            // Restore all component positions
            var restoredIds = new List<string>();
            for (int i = 0; i < _mainViewModel.Components.Count; i++)
            {
                var comp = _mainViewModel.Components[i];
                if (_dragState.InitialComponentPositions.TryGetValue(comp.Id, out var initialPos))
                {
                    _mainViewModel.Components[i] = comp with { Position = initialPos };
                    restoredIds.Add(comp.Id);
                }
            }

            if (restoredIds.Count > 0)
            {
                OnPropertyChanged(nameof(Components));
                _mainViewModel.UpdatePinsForComponents(restoredIds);
            }
        }

        // Restore selection if it changed due to a tap on an unselected item
        if (restoreSelection && _prePointerDownSelection != null)
        {
            // Restores by changing the existing set in place rather than assigning a new one, then
            // drops the copy so it is used only once.
            _mainViewModel.SelectedIds.Clear();
            foreach (var id in _prePointerDownSelection)
                _mainViewModel.SelectedIds.Add(id);
            _prePointerDownSelection = null;
        }

        // Reset drag state
        IsMouseDown = false;
        IsDragging = false;
        _dragState = null;
        _mainViewModel.RoutingFromPinId = null;
        _mainViewModel.IsRouting = false;
        _mainViewModel.RoutingPreview = null;
        // SetMarquee(null) removes any marquee rectangle and raises Marquee.
        SetMarquee(null);
    }

    /// <summary>
    /// Handles routing mode click.
    /// </summary>
    private void HandleRoutingClick(Vector2 worldPoint)
    {
        // Click-to-route: the first pin starts a route in MainViewModel, a second pin completes
        // it, and a click on empty space cancels it.
        var hitPin = HitTestPin(worldPoint);

        if (hitPin != null)
        {
            if (_mainViewModel.RoutingFromPinId == null)
            {
                // Start new route
                _mainViewModel.StartRoutingCommand.Execute(hitPin);
            }
            else
            {
                // Complete route
                _mainViewModel.CompleteRoutingCommand.Execute(hitPin);
            }
        }
        else
        {
            // Cancel routing if clicking empty space
            CancelRouting();
        }
    }

    /// <summary>
    /// Cancels the current routing operation.
    /// </summary>
    public void CancelRouting()
    {
        _mainViewModel.CancelRoutingCommand.Execute(null);
    }

    /// <summary>
    /// Adds a new trace between two pins.
    /// </summary>
    private void AddTrace(string fromPinId, string toPinId)
    {
        // Undo is pushed before the trace is added, so a single undo removes it.
        _mainViewModel.PushUndo();
        // The trace id is built from the current Unix time in milliseconds. With Shift held both
        // control offsets are zero, otherwise they are null; the routing preview uses the same
        // rule.
        var trace = new Trace
        {
            Id = $"tr_{DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()}",
            FromPinId = fromPinId,
            ToPinId = toPinId,
            Width = 0.6f,
            Color = "#3B82F6",
            C1Offset = IsShiftDown ? Vector2.Zero : null,
            C2Offset = IsShiftDown ? Vector2.Zero : null
        };

        _mainViewModel.Traces.Add(trace);
        SelectOnly(trace.Id);
        // Pins are refreshed and DRC is run right after adding, whereas component placement uses
        // the debounced DRC.
        _mainViewModel.UpdateAllPins();
        _mainViewModel.RunDrcCommand.Execute(null);

        _mainViewModel.StatusMessage = $"Created trace between {fromPinId} and {toPinId}";
        OnPropertyChanged(nameof(Traces));
    }

    /// <summary>
    /// Moves one bezier control handle of a trace to follow the cursor. The handle is stored as an
    /// offset from its pin's global position: index 1 is relative to the from pin, and any other
    /// index to the to pin.
    /// </summary>
    internal void UpdateTraceHandle(string traceId, int handleIndex, Vector2 worldPoint)
    {
        if (traceId is null) return;
        var trace = _mainViewModel.Traces.FirstOrDefault(t => string.Equals(t.Id, traceId, StringComparison.OrdinalIgnoreCase));
        if (trace == null) return;

        var fromPin = _mainViewModel.GetPin(trace.FromPinId);
        var toPin = _mainViewModel.GetPin(trace.ToPinId);
        // Both pins need a computed global position; otherwise the trace is left unchanged.
        if (fromPin?.GlobalPos is null || toPin?.GlobalPos is null) return;

        var mountedPinPos = handleIndex == 1 ? fromPin.GlobalPos.Value : toPin.GlobalPos.Value;
        // Example: a from pin at (10, 10) and the cursor at (13, 6) give C1Offset (3, -4).
        var offset = worldPoint - mountedPinPos;

        // Update trace C1/C2 offset
        var updated = handleIndex == 1
            ? trace with { C1Offset = offset }
            : trace with { C2Offset = offset };

        // Check for junction arc alignment
        var (neighbor, updatedNeighbor) = GetAlignedNeighbor(updated, handleIndex, offset);
        // When the handle sits on a non-independent junction, the neighbouring trace's handle is
        // changed in the same ReplaceTraces call, so both updates are applied together.
        if (neighbor != null && updatedNeighbor != null)
        {
            _mainViewModel.ReplaceTraces((trace, updated), (neighbor, updatedNeighbor));
        }
        else
        {
            _mainViewModel.ReplaceTrace(trace, updated);
        }
        OnPropertyChanged(nameof(Traces));
    }

    /// <summary>
    /// Finds the other trace that meets the same junction pin and computes its mirrored handle, so
    /// the two curves leave the junction along one line.
    /// </summary>
    private (Trace? neighbor, Trace? updatedNeighbor) GetAlignedNeighbor(Trace trace, int handleIndex, Vector2 offset)
    {
        string junctionPinId = handleIndex == 1 ? trace.FromPinId : trace.ToPinId;

        // Independent junctions keep their handles free
        var junctionPin = _mainViewModel.GetPin(junctionPinId);
        var junctionComp = _mainViewModel.GetComponent(junctionPin?.ComponentId);
        // Only non-independent junctions mirror their handles. Pins that are not junctions, and independent
        // junctions, leave the neighbour untouched.
        if (junctionComp == null || !junctionComp.IsJunction() || junctionComp.JunctionType == JunctionType.Independent)
            return (null, null);

        // Takes the first other trace attached to the junction pin at either end; any further
        // traces on that pin are not adjusted.
        var neighbor = _mainViewModel.Traces.FirstOrDefault(t =>
            !string.Equals(t.Id, trace.Id, StringComparison.OrdinalIgnoreCase) &&
            (string.Equals(t.FromPinId, junctionPinId, StringComparison.OrdinalIgnoreCase) ||
             string.Equals(t.ToPinId,   junctionPinId, StringComparison.OrdinalIgnoreCase)));

        if (neighbor == null) return (null, null);

        // The neighbour's handle on the junction side is C1 if the junction is its from pin,
        // otherwise C2. An unset handle counts as zero.
        bool neighborIsFrom = string.Equals(neighbor.FromPinId, junctionPinId, StringComparison.OrdinalIgnoreCase);
        var neighborHandle = (neighborIsFrom ? neighbor.C1Offset : neighbor.C2Offset) ?? Vector2.Zero;
        // Smooth junctions (and those with no type) mirror the handle exactly, so length and
        // direction both follow.
        var desiredNeighborHandle = -offset;

        // For linear junctions, maintain handle length while aligning direction
        if (junctionComp.JunctionType == JunctionType.Linear && offset.Length > 0.1f)
        {
            // Example: offset (3, 4) and a neighbour handle of length 10 give (-3, -4) / 5 × 10 =
            // (-6, -8). A neighbour with no handle has length zero, so its handle stays at zero.
            // Offsets of length 0.1 or less use the plain mirror instead, which avoids dividing by
            // a near-zero length.
            float originalLength = neighborHandle.Length;
            desiredNeighborHandle = (-offset / offset.Length) * originalLength;
        }

        var updatedNeighbor = neighborIsFrom
            ? neighbor with { C1Offset = desiredNeighborHandle }
            : neighbor with { C2Offset = desiredNeighborHandle };

        return (neighbor, updatedNeighbor);
    }

    /// <summary>
    /// Asks MainViewModel to split the trace. On success it selects the new junction and starts
    /// moving it at once, with a Move drag state whose only start position is the junction's.
    /// </summary>
    internal void SplitTraceAtPoint(string traceId, Vector2 worldPoint)
    {
        var junctionId = _mainViewModel.SplitTraceAtPoint(traceId, worldPoint);
        if (junctionId == null) return;

        // First throws if the returned id is not in Components.
        var junction = _mainViewModel.Components.First(c => c.Id == junctionId);
        
        // Transition into dragging mode immediately for the new junction
        SelectOnly(junctionId);
        // IsDragging is set before the new drag state is built, and OnIsDraggingChanged sends the
        // change message as soon as the value flips.
        IsDragging = true;
        OnPropertyChanged(nameof(Components));
        OnPropertyChanged(nameof(Traces));

        // The last constructor argument is true only here, among the drag states built in this
        // class.
        _dragState = new CanvasDragState(CanvasDragKind.Move, worldPoint, junctionId, 0, Vector2.Zero, 
            new Dictionary<string, Vector2> { [junctionId] = junction.Position }, 
            true);
    }

    /// <summary>
    /// Replaces an existing trace with an updated version.
    /// </summary>
    private void ReplaceTrace(Trace oldTrace, Trace newTrace)
    {
        // Traces is raised only when MainViewModel reports that the replacement took place.
        if (_mainViewModel.ReplaceTrace(oldTrace, newTrace))
            OnPropertyChanged(nameof(Traces));
    }

    /// <summary>
    /// Updates routing preview during trace creation.
    /// </summary>
    internal void UpdateRoutingPreview(Vector2 worldPoint)
    {
        // The start pin comes from MainViewModel's routing state, or from the Route drag state
        // when that is unset.
        var fromPinId = _mainViewModel.RoutingFromPinId ?? _dragState?.Id;
        if (string.IsNullOrEmpty(fromPinId)) return;

        var fromPin = _mainViewModel.AllPins.FirstOrDefault(p => string.Equals(p.Id, fromPinId, StringComparison.OrdinalIgnoreCase));
        if (fromPin?.GlobalPos == null) return;

        // Check if cursor is over a pin (for snapping)
        var hoverPinId = HitTestPin(worldPoint);
        // Over another pin the preview ends on that pin's position; over the start pin or empty
        // space it ends at the cursor.
        var endPoint = hoverPinId != null && !string.Equals(hoverPinId, fromPinId, StringComparison.OrdinalIgnoreCase)
            ? _mainViewModel.AllPins.FirstOrDefault(p => string.Equals(p.Id, hoverPinId, StringComparison.OrdinalIgnoreCase))?.GlobalPos ?? worldPoint
            : worldPoint;

        // With Shift held, the preview end is constrained by
        // CanvasInteractionPolicy.SnapToStraightAngle relative to the start pin.
        var targetEnd = IsShiftDown ? CanvasInteractionPolicy.SnapToStraightAngle(fromPin.GlobalPos.Value, endPoint) : endPoint;

        // The preview trace uses the fixed id "preview" and has an empty ToPinId when no pin is
        // under the cursor.
        _mainViewModel.RoutingPreview = new Models.RoutingPreview
        {
            Start = fromPin.GlobalPos.Value,
            End = targetEnd,
            Trace = new Trace
            {
                Id = "preview",
                FromPinId = fromPinId,
                ToPinId = hoverPinId ?? "",
                Width = 0.6f,
                Color = "#3B82F6",
                C1Offset = IsShiftDown ? Vector2.Zero : null,
                C2Offset = IsShiftDown ? Vector2.Zero : null
            }
        };

        OnPropertyChanged(nameof(RoutingPreview));
    }
    #endregion

    #region Debug Methods

    /// <summary>
    /// Off by default; UpdateDebugInfo does nothing until it is set.
    /// </summary>
    [ObservableProperty]
    private bool _showDebugInfo = false;
    #endregion

    #region Viewport Methods

    /// <summary>
    /// Pans the viewport by the specified delta.
    /// </summary>
    public void PanViewport(Vector2 delta)
    {
        // The viewport service computes the panned state from the current one, and the result is
        // assigned back to MainViewModel, whose notification then raises Viewport here.
        _mainViewModel.Viewport = _viewport.Pan(_mainViewModel.Viewport, delta);
        UpdateDebugInfo();
    }

    /// <summary>
    /// Zooms the viewport by the specified scale factor around a center point.
    /// </summary>
    public void ZoomViewport(float scaleDelta, Vector2 center)
    {
        // The viewport service computes the zoom around the given center point, and the result
        // replaces the current state.
        _mainViewModel.Viewport = _viewport.Zoom(_mainViewModel.Viewport, scaleDelta, center);
        UpdateDebugInfo();
    }

    /// <summary>
    /// Centers the viewport on the board and recenters the drawing.
    /// </summary>
    public void ResetView()
    {
        _mainViewModel.ResetView();
        UpdateDebugInfo();
    }

    /// <summary>
    /// Resets the viewport zoom to 100%.
    /// </summary>
    public void ResetZoom()
    {
        _mainViewModel.ResetZoom();
        UpdateDebugInfo();
    }

    /// <summary>
    /// Updates the canvas size.
    /// </summary>
    public void UpdateCanvasSize(float width, float height)
    {
        CanvasWidth = width;
        CanvasHeight = height;

        // Fit the board into view the first time the canvas gets a real size
        if (!_hasCenteredInitialBoard && width > 0 && height > 0)
        {
            // Set before zooming, so the fit happens only once, on the first non-zero size.
            _hasCenteredInitialBoard = true;
            _mainViewModel.ZoomToFitCommand.Execute(null);
        }

        UpdateDebugInfo();
    }

    /// <summary>
    /// Updates debug information.
    /// </summary>
    private void UpdateDebugInfo()
    {
        if (!ShowDebugInfo) return;

        // A new DebugInfo object is built each time, so the DebugInfo property raises a change.
        DebugInfo = new DebugInfo
        {
            ViewportInfo = $"Viewport: {_mainViewModel.Viewport.X:F1}, {_mainViewModel.Viewport.Y:F1}, Scale: {_mainViewModel.Viewport.Scale:F2}",
            MousePosition = $"Mouse: {MousePosition.X:F1}, {MousePosition.Y:F1}",
            SelectionInfo = $"Selected: {_mainViewModel.SelectedIds.Count} items",
            PerformanceInfo = $"Components: {_mainViewModel.Components.Count}, Traces: {_mainViewModel.Traces.Count}"
        };
    }
    #endregion
}
