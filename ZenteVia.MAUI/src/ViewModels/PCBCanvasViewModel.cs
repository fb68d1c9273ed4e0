/*
 * Turns pointer gestures on the PCB canvas, given in world coordinates, into edits of the board
 * held by MainViewModel: placing footprints, dragging components and junctions, routing new traces
 * between pins, bending trace curves, splitting wires, resizing the board and marquee selection.
 * Pointer down runs a fixed order of hit-tests and records the chosen gesture in a private
 * DragState. Pointer move feeds that state to UpdateDragState, and pointer up either completes
 * routing or schedules a delayed DRC before clearing it. Most board data is read straight through
 * from MainViewModel, and its PropertyChanged events are re-raised under the same names so views
 * bound here refresh. Trace hit-testing samples the cubic Bézier that AutoSym builds from each
 * trace's pins and control offsets.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Domain.Models;
using ZenteVia.MAUI.Helpers;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Microsoft.Maui.Graphics;
using System.Windows.Input;

namespace ZenteVia.MAUI.ViewModels;

public partial class PCBCanvasViewModel : ObservableObject
{
    /// <summary>
    /// Source of board collections, selection, viewport and commands; everything this class exposes
    /// about the board is read from or written to it.
    /// </summary>
    private readonly MainViewModel mainViewModel;
    
    // Default grid size: 25.4 mm = 1 inch
    private const float DefaultGridSize = 25.4f;

    // Hit-test radii in *world-space* units (not screen pixels).
    // These apply regardless of zoom so clicking at any zoom level is consistent.
    private const float PinHitRadius   = 15f;
    private const float WireHitRadius  = 15f;
    /// <summary>
    /// Radius for grabbing a trace's control-point handles in HitTestTraceEndpoint, and for the
    /// board resize corner in HandlePointerDown.
    /// </summary>
    private const float WireAnchorRadius = 12f;

    /// <summary>
    /// Gesture chosen at pointer down. It is null between gestures and after a press on a locked
    /// component or in placement mode, which makes pointer move fall back to its hover branch.
    /// </summary>
    private DragState? dragState;
    /// <summary>
    /// Toolbar whose PropertyChanged is currently subscribed; compared against
    /// MainViewModel.ToolbarViewModel so the handler moves when the toolbar instance is replaced.
    /// </summary>
    private ToolbarViewModel? _toolbarViewModel;

    /// <summary>
    /// CommunityToolkit generates a public notifying property from each [ObservableProperty] field
    /// below, e.g. CanvasWidth from canvasWidth.
    /// </summary>
    [ObservableProperty]
    private float canvasWidth;

    [ObservableProperty]
    private float canvasHeight;

    [ObservableProperty]
    private bool isLoading;

    [ObservableProperty]
    private bool showDebugInfo;

    [ObservableProperty]
    private bool showPinTooltip;

    [ObservableProperty]
    private bool showComponentPreview;

    [ObservableProperty]
    private bool showContextMenu;

    /// <summary>
    /// Screen-space anchor for the pin tooltip, set in UpdatePinTooltip 50 units above the pin.
    /// </summary>
    [ObservableProperty]
    private Vector2 tooltipPosition;

    /// <summary>
    /// Copy of MainViewModel.PreviewPos kept for binding; it is only written when the source has a
    /// value, so it keeps its last position after placement ends.
    /// </summary>
    [ObservableProperty]
    private Vector2 previewPosition;

    [ObservableProperty]
    private Vector2 contextMenuPosition;

    [ObservableProperty]
    private float previewWidth;

    [ObservableProperty]
    private float previewHeight;

    [ObservableProperty]
    private string? hoveredPinName;

    [ObservableProperty]
    private string? hoveredComponentName;

    /// <summary>
    /// UpdateDebugInfo replaces this with a fresh instance so bindings see a property change rather
    /// than mutated fields.
    /// </summary>
    [ObservableProperty]
    private DebugInfo debugInfo = new DebugInfo();

    [ObservableProperty]
    private Vector2 mousePosition;

    /// <summary>
    /// Written at pointer down and at the end of every HandlePointerMove.
    /// </summary>
    [ObservableProperty]
    private Vector2 lastMousePosition;

    /// <summary>
    /// True from pointer down to pointer up; HandlePointerUp uses it to tell a completed placement
    /// press from a release with no recorded press.
    /// </summary>
    [ObservableProperty]
    private bool isMouseDown;

    /// <summary>
    /// Set once the pointer has moved more than 5 world units from DragStartPosition. It gates the
    /// undo snapshot for component drags, and the finish status and DRC on release.
    /// </summary>
    [ObservableProperty]
    private bool isDragging;

    [ObservableProperty]
    private Vector2 dragStartPosition;

    [ObservableProperty]
    private Vector2 dragCurrentPosition;

    /// <summary>
    /// Environment.TickCount64 value of the last status update, shared by the drag and hover
    /// branches of HandlePointerMove for their 50 ms throttling.
    /// </summary>
    private long lastHoverTick;
    /// <summary>
    /// Pin the tooltip currently shows, so UpdatePinTooltip can skip rebuilding it while the same
    /// pin stays hovered.
    /// </summary>
    private string? _prevHoveredPinId;

    /// <summary>
    /// The toolbar subscription is attached here if MainViewModel already has a toolbar, and again
    /// through the ToolbarViewModel case of the forwarding handler when it is replaced.
    /// </summary>
    public PCBCanvasViewModel(MainViewModel mainViewModel)
    {
        this.mainViewModel = mainViewModel;
        InitializeCommands();
        InitializeSubscriptions();
    }

    /// <summary>
    /// The local commands wrap MainViewModel commands and also close the context menu; their
    /// properties are declared with null! and always assigned here from the constructor.
    /// </summary>
    private void InitializeCommands()
    {
        DeleteSelectedCommand = new RelayCommand(DeleteSelected);
        DuplicateSelectedCommand = new RelayCommand(DuplicateSelected);
        ShowPropertiesCommand = new RelayCommand(ShowProperties);
    }

    public ICommand DeleteSelectedCommand { get; private set; } = null!;
    public ICommand DuplicateSelectedCommand { get; private set; } = null!;
    public ICommand ShowPropertiesCommand { get; private set; } = null!;

    private void InitializeSubscriptions()
    {
        mainViewModel.PropertyChanged += OnMainViewModelPropertyChanged;
        AttachToolbarSubscription();
    }

    /// <summary>
    /// Re-raises MainViewModel changes under this class's matching property names, since those
    /// properties only delegate and would otherwise never notify; a few cases also refresh derived
    /// UI state.
    /// </summary>
    private void OnMainViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(MainViewModel.SelectedIds):
                OnPropertyChanged(nameof(SelectedIds));
                break;
            case nameof(MainViewModel.HoveredCompId):
                OnPropertyChanged(nameof(HoveredCompId));
                break;
            case nameof(MainViewModel.InvalidTraceIds):
                OnPropertyChanged(nameof(InvalidTraceIds));
                break;
            // A new toolbar instance can carry different grid settings without raising any toolbar
            // event, so the subscription moves and all grid bindings are refreshed.
            case nameof(MainViewModel.ToolbarViewModel):
                AttachToolbarSubscription();
                RefreshGridBindings();
                break;
            case nameof(MainViewModel.Viewport):
                OnPropertyChanged(nameof(Viewport));
                break;
            case nameof(MainViewModel.RoutingPreview):
                OnPropertyChanged(nameof(RoutingPreview));
                break;
            case nameof(MainViewModel.Marquee):
                OnPropertyChanged(nameof(Marquee));
                break;
            // Hover can be changed through MainViewModel from elsewhere, so the tooltip is rebuilt
            // here as well as in HandlePointerMove.
            case nameof(MainViewModel.HoveredPinId):
                OnPropertyChanged(nameof(HoveredPinId));
                UpdatePinTooltip();
                break;
            case nameof(MainViewModel.BoardWidth):
                OnPropertyChanged(nameof(BoardWidth));
                break;
            case nameof(MainViewModel.BoardHeight):
                OnPropertyChanged(nameof(BoardHeight));
                break;
            case nameof(MainViewModel.BoardOutlinePath):
                OnPropertyChanged(nameof(BoardOutlinePath));
                break;
            case nameof(MainViewModel.IsPlacingComponent):
                OnPropertyChanged(nameof(IsPlacingComponent));
                break;
            // Preview visibility and size follow the pending footprint; UpdateComponentPreview
            // hides the preview when there is no footprint or no PreviewPos yet.
            case nameof(MainViewModel.PendingFootprintId):
                OnPropertyChanged(nameof(PendingFootprintId));
                UpdateComponentPreview();
                break;
            case nameof(MainViewModel.PreviewPos):
                OnPropertyChanged(nameof(PreviewPos));
                if (mainViewModel.PreviewPos.HasValue)
                {
                    PreviewPosition = mainViewModel.PreviewPos.Value;
                }
                break;
            case nameof(MainViewModel.IsRouting):
                OnPropertyChanged(nameof(IsRouting));
                break;
            case nameof(MainViewModel.InteractionMode):
                OnPropertyChanged(nameof(InteractionMode));
                break;
        }
    }

    /// <summary>
    /// Idempotent: it returns early when the same toolbar (or null twice) is already attached.
    /// Otherwise it unhooks the old toolbar before hooking the new one, so handlers never stack
    /// across repeated notifications.
    /// </summary>
    private void AttachToolbarSubscription()
    {
        if (ReferenceEquals(_toolbarViewModel, mainViewModel.ToolbarViewModel))
        {
            return;
        }

        if (_toolbarViewModel is not null)
        {
            _toolbarViewModel.PropertyChanged -= OnToolbarPropertyChanged;
        }

        _toolbarViewModel = mainViewModel.ToolbarViewModel;

        if (_toolbarViewModel is not null)
        {
            _toolbarViewModel.PropertyChanged += OnToolbarPropertyChanged;
        }
    }

    /// <summary>
    /// Only the three grid settings matter to the canvas; other toolbar properties are ignored.
    /// </summary>
    private void OnToolbarPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(ToolbarViewModel.GridSize)
            || e.PropertyName == nameof(ToolbarViewModel.IsGridVisible)
            || e.PropertyName == nameof(ToolbarViewModel.IsGridSnapped))
        {
            RefreshGridBindings();
        }
    }

    /// <summary>
    /// Grid values are computed from the toolbar on each read, so a change notification is all the
    /// view needs to re-read them.
    /// </summary>
    private void RefreshGridBindings()
    {
        OnPropertyChanged(nameof(GridSize));
        OnPropertyChanged(nameof(IsGridVisible));
        OnPropertyChanged(nameof(IsGridSnapped));
        OnPropertyChanged(nameof(PreviewPos));
    }

    // Properties that delegate to MainViewModel
    public System.Collections.ObjectModel.ObservableCollection<PCBComponent> Components => mainViewModel.Components;
    public System.Collections.ObjectModel.ObservableCollection<Trace> Traces => mainViewModel.Traces;
    public System.Collections.ObjectModel.ObservableCollection<Pin> AllPins => mainViewModel.AllPins;
    public System.Collections.Generic.HashSet<string> SelectedIds => mainViewModel.SelectedIds;
    public System.Collections.Generic.HashSet<string> InvalidTraceIds => mainViewModel.InvalidTraceIds;
    public System.Collections.ObjectModel.ObservableCollection<Vector2> ViolationMarkers => mainViewModel.ViolationMarkers;
    public ZenteVia.Domain.Models.ViewportState Viewport => mainViewModel.Viewport;
    public RoutingPreview? RoutingPreview => mainViewModel.RoutingPreview;
    public MarqueeSelection? Marquee => mainViewModel.Marquee;
    public string? HoveredPinId => mainViewModel.HoveredPinId;
    public string? HoveredCompId => mainViewModel.HoveredCompId;
    
    public string StatusMessage
    {
        get => mainViewModel.StatusMessage;
        set => mainViewModel.StatusMessage = value;
    }
    
    /// <summary>
    /// Falls back to DefaultGridSize when there is no toolbar or its grid size is zero or negative.
    /// </summary>
    public float GridSize => ResolveGridSize();
    /// <summary>
    /// Both grid flags default to true when no toolbar is attached.
    /// </summary>
    public bool IsGridVisible => mainViewModel.ToolbarViewModel?.IsGridVisible ?? true;
    public bool IsGridSnapped => mainViewModel.ToolbarViewModel?.IsGridSnapped ?? true;
    
    public Pin? GetPin(string pinId) => mainViewModel.GetPin(pinId);
    
    public PCBComponent? GetComponent(string compId) => mainViewModel.GetComponent(compId);
    
    public float BoardWidth => mainViewModel.BoardWidth;
    public float BoardHeight => mainViewModel.BoardHeight;
    public string BoardOutlinePath => mainViewModel.BoardOutlinePath;
    
    // Placement mode properties
    public bool IsPlacingComponent => mainViewModel.IsPlacingComponent;
    public string? PendingFootprintId => mainViewModel.PendingFootprintId;
    public Vector2? PreviewPos => mainViewModel.PreviewPos;
    
    // Routing properties
    public bool IsRouting => mainViewModel.IsRouting;
    public InteractionMode InteractionMode => mainViewModel.InteractionMode;
    
    /// <summary>
    /// Footprint definitions come from the sidebar's library, looked up by id.
    /// </summary>
    public ComponentDefinition? GetFootprint(string footprintId) => mainViewModel.SidebarViewModel.GetFootprint(footprintId);

    /// <summary>
    /// Chooses one gesture per press by testing in order: placement mode, the board resize corner,
    /// trace control handles, a non-junction pin (routing), a junction pin (drag the junction), a
    /// wire, a component body, and finally empty canvas (marquee). The first match returns, so for
    /// example a pin lying on a wire always wins over the wire.
    /// </summary>
    public void HandlePointerDown(Vector2 worldPoint)
    {
        IsMouseDown = true;
        DragStartPosition = worldPoint;
        LastMousePosition = worldPoint;
        // State from an earlier gesture is dropped, so a press that starts no drag, like one on a
        // locked component, leaves nothing running.
        dragState = null;
        mainViewModel.StatusMessage = $"Clicked at {worldPoint.X:F1},{worldPoint.Y:F1}";

        if (mainViewModel.IsPlacingComponent)
        {
            var footprint = GetFootprint(mainViewModel.PendingFootprintId ?? "");
            var snappedPosition = SnapToGrid(worldPoint, false);

            // Snaps the footprint's first pin rather than its origin, so pins land on grid points.
            // With a pin at local (5,0), a 25.4 grid and a click at (30,10), the pin's raw spot
            // (35,10) snaps to (25.4,0) and the preview origin becomes (20.4,0). A footprint
            // without pins snaps its origin instead.
            if (footprint?.Pins.Count > 0)
            {
                var firstPin = footprint.Pins[0];
                var rawPinWorld = worldPoint + firstPin.LocalPos;
                snappedPosition = SnapToGrid(rawPinWorld) - firstPin.LocalPos;
            }

            mainViewModel.PreviewPos = snappedPosition;
            UpdateDebugInfo();
            return;
        }

        // Hit-test the resize corner first — it sits on the board edge and would
        // otherwise be shadowed by the other hit-tests below.
        var boardSize = new Vector2(mainViewModel.BoardWidth, mainViewModel.BoardHeight);
        // The resize handle is the point (BoardWidth, BoardHeight), which is also where the resize
        // drag writes the snapped cursor X and Y.
        if (Vector2.Distance(worldPoint, boardSize) <= WireAnchorRadius)
        {
            dragState = new DragState(DragType.BoardResize, worldPoint);
            mainViewModel.StatusMessage = $"Resizing board at {worldPoint.X:F1},{worldPoint.Y:F1}";
            UpdateDebugInfo();
            return;
        }

        // Wire endpoint hit-test takes priority over pin hit-test when the cursor
        // is right on top of an endpoint — both can be within range at high zoom.
        var endpointHit = HitTestTraceEndpoint(worldPoint);
        if (endpointHit is not null)
        {
            // Selecting the trace keeps both of its handles hit-testable on later presses. The
            // index travels in DragState so HandleTraceEndpointDrag knows which control offset to
            // write.
            var (endpointTraceId, endpointIndex) = endpointHit.Value;
            SelectItem(endpointTraceId);
            dragState = new DragState(DragType.TraceEndpoint, worldPoint, endpointTraceId, endpointIndex);
            var grabbedTrace = mainViewModel.Traces.FirstOrDefault(t => string.Equals(t.Id, endpointTraceId, System.StringComparison.OrdinalIgnoreCase));
            mainViewModel.StatusMessage = $"Dragging endpoint of trace {grabbedTrace?.Id} at {worldPoint.X:F1},{worldPoint.Y:F1}";
            UpdateDebugInfo();
            return;
        }

        // A pin hit starts routing, unless the pin belongs to a junction
        string? pinHit = HitTestPinId(worldPoint);
        if (pinHit != null && !IsPinOnJunction(pinHit))
        {
            var grabbedPin = mainViewModel.AllPins.FirstOrDefault(p => string.Equals(p.Id, pinHit, System.StringComparison.OrdinalIgnoreCase));
            dragState = new DragState(DragType.Routing, worldPoint, pinHit);
            // UpdateRoutingPreview and the pointer-move routing branch read these two values;
            // HandlePointerUp clears both.
            mainViewModel.RoutingFromPinId = pinHit;
            mainViewModel.IsRouting = true;
            mainViewModel.StatusMessage = $"Routing from pin {grabbedPin?.Name ?? pinHit} at {worldPoint.X:F1},{worldPoint.Y:F1}";

            // Start routing preview immediately
            UpdateRoutingPreview(worldPoint);
            UpdateDebugInfo();
            return;
        }

        // Junction pins are tiny; grabbing one drags the junction itself.
        if (pinHit != null && IsPinOnJunction(pinHit))
        {
            // If no component is found for the pin's ComponentId, the press falls through to the
            // wire and body tests below.
            var junctionCompId = mainViewModel.GetPin(pinHit)?.ComponentId;
            var comp = mainViewModel.GetComponent(junctionCompId);
            if (comp != null)
            {
                SelectItem(comp.Id);
                // Only the junction itself is dragged, whatever else is selected; its start
                // position is recorded so HandleComponentDrag can add the snapped delta to it.
                var initialPositions = new Dictionary<string, Vector2> { [comp.Id] = comp.Position };
                var offset = worldPoint - comp.Position;
                dragState = new DragState(DragType.Component, worldPoint, comp.Id, 0, offset, initialPositions);
                mainViewModel.StatusMessage = $"Dragging junction at {worldPoint.X:F1},{worldPoint.Y:F1}";
                UpdateDebugInfo();
                return;
            }
        }

        // Check if clicked on a wire
        string? traceId = HitTestTraceId(worldPoint);
        if (traceId != null)
        {
            // A wire press only selects the trace and arms a WireWaypoint drag. Nothing changes
            // until the pointer moves more than 10 units, when UpdateDragState inserts a splitter.
            SelectItem(traceId);
            dragState = new DragState(DragType.WireWaypoint, worldPoint, traceId);
            var grabbedTrace = mainViewModel.Traces.FirstOrDefault(t => string.Equals(t.Id, traceId, System.StringComparison.OrdinalIgnoreCase));
            mainViewModel.StatusMessage = $"Selected trace {traceId} at {worldPoint.X:F1},{worldPoint.Y:F1}";
            UpdateDebugInfo();
            return;
        }

        string? compHit = HitTestBodyId(worldPoint);
        if (compHit is not null)
        {
            // If the component is locked, select it but don't allow dragging
            var grabbedComp = mainViewModel.Components.FirstOrDefault(c => string.Equals(c.Id, compHit, System.StringComparison.OrdinalIgnoreCase));
            if (grabbedComp?.Locked == true)
            {
                SelectItem(compHit); // Select but don't create dragState
                mainViewModel.StatusMessage = $"Selected locked component {grabbedComp.Name} at {worldPoint.X:F1},{worldPoint.Y:F1}";
                return;
            }

            // Click selects instantly if not already selected
            if (!mainViewModel.SelectedIds.Contains(compHit))
            {
                SelectItem(compHit);
            }

            // Drag always moves all selected, unlocked items (preserves multi-select)
            var components = mainViewModel.Components.Where(c => mainViewModel.SelectedIds.Contains(c.Id) && c.Locked != true);
            var initialPositions = components.ToDictionary(c => c.Id, c => c.Position);

            var offset = grabbedComp != null ? worldPoint - grabbedComp.Position : Vector2.Zero;
            dragState = new DragState(DragType.Component, worldPoint, compHit, 0, offset, initialPositions);

            mainViewModel.StatusMessage = $"Dragging component {grabbedComp?.Name} at {worldPoint.X:F1},{worldPoint.Y:F1}";
            UpdateDebugInfo();
            return;
        }

        // Empty canvas - start marquee selection
        mainViewModel.ClearSelectionCommand.Execute(null);
        dragState = new DragState(DragType.Marquee, worldPoint);
        mainViewModel.StatusMessage = $"Marquee selection started at {worldPoint.X:F1},{worldPoint.Y:F1}";
        UpdateDebugInfo();
    }

    /// <summary>
    /// Runs on every pointer move. It first updates the status line and hover state for one of
    /// three cases (placing, dragging, plain hover), then advances an active drag or a
    /// click-to-click routing preview. UpdateDragState runs on every move while a drag state
    /// exists; the 5-unit threshold only decides when IsDragging flips and the component undo
    /// snapshot is taken.
    /// </summary>
    public void HandlePointerMove(Vector2 worldPoint)
    {
        MousePosition = worldPoint;

        if (mainViewModel.IsPlacingComponent)
        {
            var footprint = GetFootprint(mainViewModel.PendingFootprintId ?? "");
            var snappedCursorPosition = SnapToGrid(worldPoint, false);

            // Same first-pin snapping as in HandlePointerDown, so the preview follows the cursor
            // in grid steps.
            if (footprint?.Pins.Count > 0)
            {
                var firstPin = footprint.Pins[0];
                var rawPinWorld = worldPoint + firstPin.LocalPos;
                snappedCursorPosition = SnapToGrid(rawPinWorld) - firstPin.LocalPos;
            }

            mainViewModel.PreviewPos = snappedCursorPosition;

            var modeStr = IsMouseDown ? "Dragging" : "Previewing";
            mainViewModel.StatusMessage = $"{modeStr} {mainViewModel.PendingFootprintId} at {snappedCursorPosition.X:F1},{snappedCursorPosition.Y:F1}";
        }
        else if (IsMouseDown && dragState != null)
        {
            // Throttle status updates to 20Hz (50ms)
            var currentTick = Environment.TickCount64;
            if (currentTick - lastHoverTick >= 50)
            {
                lastHoverTick = currentTick;

                var statusMode = dragState.Type switch
                {
                    DragType.Component => "Moving component",
                    DragType.Routing => "Routing",
                    DragType.TraceEndpoint => "Moving endpoint",
                    DragType.WireWaypoint => "Moving waypoint",
                    DragType.Marquee => "Marquee",
                    DragType.BoardResize => "Resizing board",
                    _ => "Dragging",
                };
                mainViewModel.StatusMessage = $"{statusMode} at {worldPoint.X:F1},{worldPoint.Y:F1}";
            }
        }
        else
        {
            // Pins take precedence and the body is tested only when no pin is hovered, so at most
            // one of the two hover ids is non-null.
            var hoverPinId = HitTestPinId(worldPoint);
            var hoverCompId = hoverPinId == null ? HitTestBodyId(worldPoint) : null;
            // A change of hovered item bypasses the 50 ms throttle, so the status line reacts at
            // once when the pointer enters or leaves a pin or component.
            var hoverChanged = !string.Equals(mainViewModel.HoveredPinId, hoverPinId, System.StringComparison.OrdinalIgnoreCase)
                || !string.Equals(mainViewModel.HoveredCompId, hoverCompId, System.StringComparison.OrdinalIgnoreCase);

            mainViewModel.HoveredPinId = hoverPinId;
            mainViewModel.HoveredCompId = hoverCompId;
            UpdatePinTooltip();

            // Throttle status updates unless the hovered item changed
            var currentTick = Environment.TickCount64;
            if (hoverChanged || currentTick - lastHoverTick >= 50)
            {
                lastHoverTick = currentTick;

                var modeStr = IsMouseDown ? "Dragging" : "Hovering";
                var hoverInfo = "";

                if (hoverPinId != null)
                {
                    var hoverPin = mainViewModel.AllPins.FirstOrDefault(p => string.Equals(p.Id, hoverPinId, System.StringComparison.OrdinalIgnoreCase));
                    var hoverComp = mainViewModel.Components.FirstOrDefault(c => string.Equals(c.Id, hoverPin?.ComponentId, System.StringComparison.OrdinalIgnoreCase));
                    hoverInfo = $" (pin {hoverPin?.Name ?? hoverPinId} on {hoverComp?.Name})";
                }
                else if (hoverCompId != null)
                {
                    var hoverComp = mainViewModel.Components.FirstOrDefault(c => string.Equals(c.Id, hoverCompId, System.StringComparison.OrdinalIgnoreCase));
                    hoverInfo = " (component " + (hoverComp?.Name ?? hoverCompId) + ")";
                }
                else
                {
                    // Wires are hit-tested here only for the status text, and only when no pin or
                    // body is hovered; they never set a hover id.
                    var hoverTraceId = HitTestTraceId(worldPoint);
                    if (hoverTraceId != null)
                    {
                        var hoverTrace = mainViewModel.Traces.FirstOrDefault(t => string.Equals(t.Id, hoverTraceId, System.StringComparison.OrdinalIgnoreCase));
                        var fromPin = mainViewModel.AllPins.FirstOrDefault(p => string.Equals(p.Id, hoverTrace?.FromPinId, System.StringComparison.OrdinalIgnoreCase));
                        var toPin = mainViewModel.AllPins.FirstOrDefault(p => string.Equals(p.Id, hoverTrace?.ToPinId, System.StringComparison.OrdinalIgnoreCase));
                        hoverInfo = $" (wire {fromPin?.Name ?? "?"} → {toPin?.Name ?? "?"})";
                    }
                }

                mainViewModel.StatusMessage = $"{modeStr} at {worldPoint.X:F1},{worldPoint.Y:F1}{hoverInfo}";
            }
        }

        if (IsMouseDown && dragState != null)
        {
            // The test is strictly greater than 5 world units, so a move of exactly 5 still counts
            // as a click. The flip happens once per gesture, because IsDragging stays true until
            // pointer up.
            if (!IsDragging && Vector2.Distance(DragStartPosition, worldPoint) > 5)
            {
                IsDragging = true;
                NotifyDragStateChange();
            }

            UpdateDragState(worldPoint);
        }
        else if (mainViewModel.IsRouting && mainViewModel.RoutingFromPinId != null)
        {
            UpdateRoutingPreview(worldPoint);
        }

        LastMousePosition = worldPoint;
        UpdateDebugInfo();
    }

    /// <summary>
    /// Ends the gesture. Placement presses are handled first; then a routing drag either connects
    /// to a different pin or is cancelled, and any other gesture that passed the drag threshold
    /// reports its finish and schedules DRC. Except for the tap-only placement branch, which
    /// returns early, all gesture and routing state is reset at the end, including the routing
    /// preview.
    /// </summary>
    public void HandlePointerUp(Vector2 worldPoint)
    {
        mainViewModel.StatusMessage = $"Pointer up at {worldPoint.X:F1},{worldPoint.Y:F1}";

        // Check if we're in placement mode - if so, handle placement mouseup before anything else
        if (mainViewModel.IsPlacingComponent && IsMouseDown)
        {
            // Finish placement, return to cursor mode, reset drag state
            mainViewModel.CancelPlacementCommand.Execute(null);
            mainViewModel.StatusMessage = $"Component placed at {worldPoint.X:F1},{worldPoint.Y:F1}";
            IsMouseDown = false;
            IsDragging = false;
            dragState = null;
        }
        else if (mainViewModel.IsPlacingComponent && !IsMouseDown)
        {
            // Tap-only placement - reset drag state without placing
            IsMouseDown = false;
            IsDragging = false;
            dragState = null;
            return;
        }

        // Handle connection completion
        if (dragState?.Type == DragType.Routing && dragState.TargetId != null)
        {
            var connectPinId = HitTestPinId(worldPoint);
            // Releasing on the starting pin, or away from any pin, cancels the connection.
            if (connectPinId != null && !string.Equals(connectPinId, dragState.TargetId, System.StringComparison.OrdinalIgnoreCase))
            {
                var fromPin = mainViewModel.AllPins.FirstOrDefault(p => string.Equals(p.Id, dragState.TargetId, System.StringComparison.OrdinalIgnoreCase));
                var toPin = mainViewModel.AllPins.FirstOrDefault(p => string.Equals(p.Id, connectPinId, System.StringComparison.OrdinalIgnoreCase));
                mainViewModel.StatusMessage = $"Connecting ({fromPin?.Name ?? "?"} → {toPin?.Name ?? "?"})";
                CreateConnection(dragState.TargetId, connectPinId);
            }
            else
            {
                mainViewModel.StatusMessage = "Connection cancelled: no target pin";
            }
        }
        else if (IsDragging)
        {
            var modeStr = dragState?.Type switch
            {
                DragType.Component => "moving components",
                DragType.TraceEndpoint => "moving endpoint",
                DragType.WireWaypoint => "moving waypoint",
                DragType.Marquee => "marquee selection",
                DragType.BoardResize => "resizing board",
                _ => "dragging"
            };
            mainViewModel.StatusMessage = $"Finished {modeStr}";
            // Only drags past the threshold reach here, so a plain click on a component neither
            // notifies component changes nor schedules DRC.
            ScheduleDragDrc(worldPoint);
        }

        IsMouseDown = false;
        IsDragging = false;
        dragState = null;
        mainViewModel.RoutingFromPinId = null;
        mainViewModel.IsRouting = false;
        mainViewModel.RoutingPreview = null;
        OnPropertyChanged(nameof(RoutingPreview));
        UpdateDebugInfo();
    }

    public void HandleTap(Vector2 worldPoint)
    {
        // Pins are only tappable while routing; otherwise wires and component bodies take the tap.
        string? pinId = mainViewModel.InteractionMode == InteractionMode.Route || mainViewModel.IsRouting
            ? HitTestPinId(worldPoint)
            : HitTestTraceOrBodyId(worldPoint);
        // pinId holds whichever id the chosen hit-test returned: a pin, a trace or a component.
        // Anything not already selected goes through SelectItemCommand, and a tap on nothing
        // clears the selection.
        if (pinId != null)
        {
            // If the item is already selected, toggle it off (multi-select behaviour)
            if (mainViewModel.SelectedIds.Contains(pinId))
                mainViewModel.ToggleSelectionCommand.Execute(pinId);
            else
                mainViewModel.SelectItemCommand.Execute(pinId);
            return;
        }

        mainViewModel.ClearSelectionCommand.Execute(null);
    }

    /// <summary>
    /// Uses the full HitTest, so pins count as items here even though a single tap outside routing
    /// ignores them.
    /// </summary>
    public void HandleDoubleTap(Vector2 worldPoint)
    {
        // Double-clicking an item edits it instead of resetting the viewport.
        if (HitTest(worldPoint) != null)
        {
            ShowProperties();
            return;
        }

        mainViewModel.ZoomToFitCommand.Execute(null);
    }

    /// <summary>
    /// The record copy keeps Scale and any other viewport fields. X and Y are shifted by the raw
    /// delta, so the delta is in screen units (UpdatePinTooltip maps screen = world × Scale + X),
    /// not world units.
    /// </summary>
    public void PanViewport(Vector2 delta)
    {
        var newViewport = mainViewModel.Viewport with
        {
            X = mainViewModel.Viewport.X + delta.X,
            Y = mainViewModel.Viewport.Y + delta.Y
        };
        mainViewModel.Viewport = newViewport;
        UpdateDebugInfo();
    }

    /// <summary>
    /// Clamps the scale to 0.1–10 and moves the offset so the world point under center stays put.
    /// With Scale 1, X 0 and center X 100, zooming by 2 gives newX = 100 − 100 × 2 = −100, and
    /// world point 100 again maps to 100 × 2 − 100 = 100 on screen.
    /// </summary>
    public void ZoomViewport(float scaleDelta, Vector2 center)
    {
        var currentScale = mainViewModel.Viewport.Scale;
        var newScale = Math.Max(0.1f, Math.Min(10f, currentScale * scaleDelta));

        // Skips the update when clamping leaves the scale essentially unchanged, e.g. when zooming
        // in further at the 10× limit.
        if (Math.Abs(newScale - currentScale) < 0.001f)
            return;

        var ratio = newScale / currentScale;
        var newX = center.X - (center.X - mainViewModel.Viewport.X) * ratio;
        var newY = center.Y - (center.Y - mainViewModel.Viewport.Y) * ratio;

        var newViewport = new ViewportState
        {
            X = newX,
            Y = newY,
            Scale = newScale
        };
        mainViewModel.Viewport = newViewport;
        UpdateDebugInfo();
    }

    /// <summary>
    /// Records the canvas size. While the viewport is still at X 0, Y 0 and scale 1, it also
    /// centers the board: an 800×600 canvas and a 100×60 board give an offset of (350, 270). Once
    /// the viewport leaves that exact state, later resizes leave it alone.
    /// </summary>
    public void UpdateCanvasSize(float width, float height)
    {
        CanvasWidth = width;
        CanvasHeight = height;

        // Center the board on first layout (viewport still at defaults from fresh project load).
        if (mainViewModel.Viewport.X == 0 && mainViewModel.Viewport.Y == 0 && Math.Abs(mainViewModel.Viewport.Scale - 1) < 0.001f && width > 0 && height > 0)
        {
            float halfBoardW = mainViewModel.BoardWidth / 2f;
            float halfBoardH = mainViewModel.BoardHeight / 2f;

            var centeredViewport = new ViewportState
            {
                X = width / 2f - halfBoardW,
                Y = height / 2f - halfBoardH,
                Scale = 1f
            };
            mainViewModel.Viewport = centeredViewport;
        }

        UpdateDebugInfo();
    }

    /// <summary>
    /// Overload resolution picks this single-argument version over the optional-parameter one; it
    /// forwards with fineMode false.
    /// </summary>
    private Vector2 SnapToGrid(Vector2 worldPoint)
    {
        return SnapToGrid(worldPoint, false);
    }
        
    /// <summary>
    /// Rounds each coordinate to the nearest multiple of the grid size, or of half of it in
    /// fineMode, and returns the point unchanged when snapping is off. With the 25.4 default, X 35
    /// snaps to 25.4 normally and to 38.1 in fineMode. Math.Round defaults to banker's rounding, so
    /// exact midpoints go to the even multiple.
    /// </summary>
    private Vector2 SnapToGrid(Vector2 worldPoint, bool fineMode = false)
    {
        if (!IsGridSnapped)
            return worldPoint;
            
        var gridSize = ResolveGridSize();

        float snapSize = fineMode ? gridSize / 2f : gridSize;
        return new Vector2(
            (float)(Math.Round(worldPoint.X / snapSize) * snapSize),
            (float)(Math.Round(worldPoint.Y / snapSize) * snapSize)
        );
    }

    /// <summary>
    /// Empty or null ids are ignored; any other id is handed to
    /// MainViewModel.PlaceComponentCommand.
    /// </summary>
    public void StartPlacement(string footprintId)
    {
        if (string.IsNullOrEmpty(footprintId)) return;
        mainViewModel.PlaceComponentCommand.Execute(footprintId);
    }

    private float ResolveGridSize()
    {
        var gridSize = mainViewModel.ToolbarViewModel?.GridSize ?? 0f;
        return gridSize > 0f ? gridSize : DefaultGridSize;
    }

    /// <summary>
    /// Uses the pending footprint from placement mode and does nothing when none is pending.
    /// </summary>
    public void PlaceComponentAtPoint(Vector2 point)
    {
        if (mainViewModel.PendingFootprintId == null)
            return;

        PlaceComponentAtPoint(mainViewModel.PendingFootprintId, point);
    }

    /// <summary>
    /// Pushes an undo snapshot, then snaps the footprint's first pin to the grid. New parts have
    /// rotation 0, so the pin's local offset is used unrotated. The component is then added with a
    /// generated designator, placement mode is left and the new part is selected.
    /// </summary>
    public void PlaceComponentAtPoint(string footprintId, Vector2 point)
    {
        if (footprintId == null)
            return;

        mainViewModel.PushUndo();

        var footprint = GetFootprint(footprintId);

        if (footprint == null)
            return;

        var centeredPoint = point;

        if (footprint.Pins.Count > 0)
        {
            var firstPin = footprint.Pins[0];
            var rawPinWorld = point + firstPin.LocalPos;
            centeredPoint = SnapToGrid(rawPinWorld) - firstPin.LocalPos;
        }

        var newComponent = new PCBComponent
        {
            Id = Guid.NewGuid().ToString(),
            FootprintId = footprintId,
            Name = GenerateDesignator(footprintId),
            Position = centeredPoint,
            Rotation = 0,
            Width = (float)footprint.Size.Width,
            Height = (float)footprint.Size.Height,
            Color = "#2563eb"
        };
        
        mainViewModel.Components.Add(newComponent);
        
        // Cancel placement mode
        mainViewModel.CancelPlacementCommand.Execute(null);
        
        // Auto-select the newly placed component
        mainViewModel.SelectItemCommand.Execute(newComponent.Id);

        // Trigger debounced DRC — placements can fail the board-bounds check
        // (e.g. dropping a part past the outline).
        mainViewModel.TriggerDelayedDrc(2000);
    }

    /// <summary>
    /// Returns the footprint's trimmed ShortName, or REF, followed by the smallest counter from 1
    /// not already used as a component name, compared case-insensitively. With R1 and R3 present it
    /// returns R2. Each counter value rescans all components.
    /// </summary>
    private string GenerateDesignator(string footprintId)
    {
        // Use short prefix from component definition
        var footprint = GetFootprint(footprintId);
        var prefix = "REF";

        if (footprint != null && !string.IsNullOrWhiteSpace(footprint.ShortName))
        {
            prefix = footprint.ShortName.Trim();
        }

        var counter = 1;

        while (mainViewModel.Components.Any(c => c.Name != null && c.Name.Equals($"{prefix}{counter}", System.StringComparison.OrdinalIgnoreCase)))
        {
            counter++;
        }

        return $"{prefix}{counter}";
    }

    /// <summary>
    /// Click-to-click routing: a pin starts routing when none is in progress and completes it
    /// otherwise, and clicking anywhere else cancels.
    /// </summary>
    private void HandleSelect(Vector2 worldPoint)
    {
        var pinId = HitTestPinId(worldPoint);
        if (pinId != null)
        {
            if (mainViewModel.RoutingFromPinId == null)
            {
                mainViewModel.StartRoutingCommand.Execute(pinId);
            }
            else
            {
                mainViewModel.CompleteRoutingCommand.Execute(pinId);
            }
        }
        else
        {
            mainViewModel.CancelRoutingCommand.Execute(null);
        }
    }

    /// <summary>
    /// Selects whatever HitTest finds, pins first, or clears the selection on empty canvas.
    /// </summary>
    private void HandleAction(Vector2 worldPoint)
    {
        var hitId = HitTest(worldPoint);
        if (hitId != null)
        {
            mainViewModel.SelectItemCommand.Execute(hitId);
        }
        else
        {
            mainViewModel.ClearSelectionCommand.Execute(null);
        }
    }

    /// <summary>
    /// Priority is pin, then trace, then component body; the first non-null id wins.
    /// </summary>
    internal string? HitTest(Vector2 worldPoint)
    {
        // Return ID only if we hit something; null if empty canvas
        return HitTestPinId(worldPoint) ?? HitTestTraceId(worldPoint) ?? HitTestBodyId(worldPoint);
    }

    /// <summary>
    /// Same as HitTest but without pins, for taps outside routing mode.
    /// </summary>
    private string? HitTestTraceOrBodyId(Vector2 worldPoint)
    {
        return HitTestTraceId(worldPoint) ?? HitTestBodyId(worldPoint);
    }

    /// <summary>
    /// Walks Components from last to first, so items later in the collection win where outlines
    /// overlap. The point is moved into the component's frame by undoing its rotation, then tested
    /// against the footprint outline bounds. For junctions those bounds are widened by 18 units on
    /// each side. Components whose footprint is unknown are skipped.
    /// </summary>
    internal string? HitTestBodyId(Vector2 worldPoint)
    {
        foreach (var comp in mainViewModel.Components.Reverse())
        {
            var footprint = GetFootprint(comp.FootprintId);
            if (footprint == null)
                continue;

            var footprintMargin = footprint.IsJunction() ? 18f : 0f;
            // A stored width or height of zero or less falls back to the footprint's own size.
            var effectiveWidth = comp.Width > 0 ? comp.Width : (float)footprint.Size.Width;
            var effectiveHeight = comp.Height > 0 ? comp.Height : (float)footprint.Size.Height;
            var outlineBounds = PinRenderingHelper.CalculateFootprintBounds(footprint, effectiveWidth, effectiveHeight);

            var relativePoint = worldPoint - comp.Position;
            if (comp.Rotation != 0)
            {
                // The negative angle maps a world offset back into unrotated footprint space;
                // ApplyMarqueeSelection uses the positive angle for the opposite direction.
                var angleRad = -comp.Rotation * (MathF.PI / 180f);
                var cos = MathF.Cos(angleRad);
                var sin = MathF.Sin(angleRad);
                relativePoint = new ZenteVia.Domain.ValueObjects.Vector2(
                    relativePoint.X * cos - relativePoint.Y * sin,
                    relativePoint.X * sin + relativePoint.Y * cos
                );
            }

            if (relativePoint.X >= outlineBounds.Left - footprintMargin &&
                relativePoint.X <= outlineBounds.Right + footprintMargin &&
                relativePoint.Y >= outlineBounds.Top - footprintMargin &&
                relativePoint.Y <= outlineBounds.Bottom + footprintMargin)
            {
                return comp.Id;
            }
        }

        return null;
    }

    /// <summary>
    /// Also walks from last to first, so a later trace wins where wires cross.
    /// </summary>
    public string? HitTestTraceId(Vector2 worldPoint)
    {
        foreach (var trace in mainViewModel.Traces.Reverse())
        {
            if (IsPointNearTrace(trace, worldPoint))
            {
                return trace.Id;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first pin in AllPins order that lies within its radius, not the nearest one. The
    /// radius is the largest of 15, half the hole diameter plus 5, and half the largest pad
    /// dimension plus 3; a 40-unit pad gives 23. Pins without a global position are skipped.
    /// </summary>
    internal string? HitTestPinId(Vector2 worldPoint)
    {
        var hitRadius = PinHitRadius;

        foreach (var pin in mainViewModel.AllPins)
        {
            if (!pin.GlobalPos.HasValue)
                continue;

            var distance = Vector2.Distance(worldPoint, pin.GlobalPos.Value);

            var padRadius = System.Math.Max(pin.PadDiameter, System.Math.Max(pin.PadWidth, pin.PadHeight));
            var pinSpecificRadius = System.Math.Max(hitRadius, System.Math.Max(pin.HoleDiameter / 2.0 + 5.0, padRadius / 2.0 + 3.0));

            if (distance <= (float)pinSpecificRadius)
            {
                return pin.Id;
            }
        }

        return null;
    }

    /// <summary>
    /// Rebuilds the trace curve from its pins' current positions and stored control offsets through
    /// AutoSym, so a trace without both pins found cannot be hit. The tolerance is the larger of
    /// WireHitRadius and half the trace width plus 5, so an 8-wide trace gets 15.
    /// </summary>
    private bool IsPointNearTrace(Trace trace, Vector2 point)
    {
        Pin? fromPin = mainViewModel.AllPins.FirstOrDefault(p => string.Equals(p.Id, trace.FromPinId, System.StringComparison.OrdinalIgnoreCase));
        Pin? toPin = mainViewModel.AllPins.FirstOrDefault(p => string.Equals(p.Id, trace.ToPinId, System.StringComparison.OrdinalIgnoreCase));

        if (fromPin?.GlobalPos is not Vector2 fromPosValue || toPin?.GlobalPos is not Vector2 toPosValue)
            return false;

        var fromPos = fromPosValue;
        var toPos = toPosValue;
        var (c1, c2) = AutoSym(fromPos, toPos, trace);

        var radius = Math.Max(WireHitRadius, trace.Width / 2f + 5f);

        // Quick pre-check: if the point is outside the bounds of the curve's control polygon,
        // skip the expensive sample-based distance calc entirely.
        var minX = Math.Min(Math.Min(fromPos.X, toPos.X), Math.Min(c1.X, c2.X)) - radius;
        var maxX = Math.Max(Math.Max(fromPos.X, toPos.X), Math.Max(c1.X, c2.X)) + radius;
        var minY = Math.Min(Math.Min(fromPos.Y, toPos.Y), Math.Min(c1.Y, c2.Y)) - radius;
        var maxY = Math.Max(Math.Max(fromPos.Y, toPos.Y), Math.Max(c1.Y, c2.Y)) + radius;

        if (point.X < minX || point.X > maxX || point.Y < minY || point.Y > maxY)
            return false;

        // Sample the same cubic Bézier that is drawn for the wire.
        for (int i = 0; i <= 24; i++)
        {
            // The loop returns on the first sample within range; the two pin positions themselves
            // are included at t = 0 and t = 1.
            var t = i / 24f;
            var ptOnCurve = EvaluateBezier(t, fromPos, toPos, trace);
            var dist = Vector2.Distance(point, ptOnCurve);

            if (dist <= radius)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Projects p onto segment v–w and clamps the parameter to [0,1]. For p (5,5) and the segment
    /// (0,0)–(10,0): t = 50 / 100 = 0.5, the projection is (5,0) and the distance is 5. A
    /// zero-length segment returns the distance to v.
    /// </summary>
    private float PointDistanceToSegment(Vector2 p, Vector2 v, Vector2 w)
    {
        var l2 = Vector2.Distance(v, w);
        var l2Sq = l2 * l2;

        if (l2 == 0)
            return Vector2.Distance(p, v);

        var t = Math.Max(0, Math.Min(1, Vector2.Dot(p - v, w - v) / l2Sq));
        var projection = v + t * (w - v);

        return Vector2.Distance(p, projection);
    }

    /// <summary>
    /// Tests the control-point handles c1 and c2, not the pin ends, in collection order. A side is
    /// eligible when its trace is selected or its pin sits on a selected junction, so selecting a
    /// junction exposes the facing handles of every trace attached to it.
    /// </summary>
    internal (string TraceId, int EndpointIndex)? HitTestTraceEndpoint(Vector2 worldPoint)
    {
        // Check each trace's c1 and c2 control points — highest priority wire hit area
        foreach (var trace in mainViewModel.Traces)
        {
            var fromPin = mainViewModel.AllPins.FirstOrDefault(p => string.Equals(p.Id, trace.FromPinId, System.StringComparison.OrdinalIgnoreCase));
            var toPin = mainViewModel.AllPins.FirstOrDefault(p => string.Equals(p.Id, trace.ToPinId, System.StringComparison.OrdinalIgnoreCase));

            if (fromPin?.GlobalPos == null || toPin?.GlobalPos == null)
                continue;

            // Only allow dragging if the trace is selected or the endpoint sits on a selected junction
            bool fromSelected = mainViewModel.SelectedIds.Contains(trace.Id) || IsPinAnchored(fromPin);
            bool toSelected = mainViewModel.SelectedIds.Contains(trace.Id) || IsPinAnchored(toPin);

            if (!fromSelected && !toSelected)
                continue;

            var fromPos = fromPin.GlobalPos.Value;
            var toPos = toPin.GlobalPos.Value;
            var (c1, c2) = AutoSym(fromPos, toPos, trace);

            float radius = WireAnchorRadius;

            // endpointIndex: 1 = control point on the from-pin side (c1)
            //                2 = control point on the to-pin side (c2)
            if (fromSelected && Vector2.Distance(worldPoint, c1) <= radius)
                return (trace.Id, 1);

            if (toSelected && Vector2.Distance(worldPoint, c2) <= radius)
                return (trace.Id, 2);
        }
        return null;
    }

    private void SelectItem(string id)
    {
        mainViewModel.SelectItemCommand.Execute(id);
    }

    /// <summary>
    /// Finds the pin's owning component and asks whether it is a junction; an unknown pin id counts
    /// as not on a junction.
    /// </summary>
    private bool IsPinOnJunction(string pinId)
    {
        var pin = mainViewModel.AllPins.FirstOrDefault(p => string.Equals(p.Id, pinId, System.StringComparison.OrdinalIgnoreCase));
        if (pin == null)
            return false;

        return mainViewModel.Components.FirstOrDefault(c => string.Equals(c.Id, pin.ComponentId, System.StringComparison.OrdinalIgnoreCase)).IsJunction();
    }

    /// <summary>
    /// A trace endpoint is draggable when its pin belongs to a selected junction.
    /// </summary>
    private bool IsPinAnchored(Pin pin)
    {
        // The selection check comes first, so no scan of Components happens for pins on unselected
        // parts.
        if (!mainViewModel.SelectedIds.Contains(pin.ComponentId))
            return false;

        return mainViewModel.Components.FirstOrDefault(c => string.Equals(c.Id, pin.ComponentId, System.StringComparison.OrdinalIgnoreCase)).IsJunction();
    }

    /// <summary>
    /// Records undo, then adds a trace whose width 8 and color match the routing preview and whose
    /// id comes from the current Unix time in milliseconds. The new trace is selected, pins are
    /// rebuilt and DRC runs at once rather than delayed.
    /// </summary>
    private void CreateConnection(string fromPinId, string toPinId)
    {
        mainViewModel.PushUndo();

        var trace = new Trace
        {
            Id = $"trace-{DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()}",
            FromPinId = fromPinId,
            ToPinId = toPinId,
            Width = 8,
            Color = "#60a5fa"
        };

        mainViewModel.Traces.Add(trace);
        SelectItem(trace.Id);
        mainViewModel.UpdateAllPins();
        mainViewModel.RunDrcCommand.Execute(null);
        mainViewModel.StatusMessage = $"Connection created: {fromPinId} -> {toPinId}";
        OnPropertyChanged(nameof(Traces));
    }

    /// <summary>
    /// Stores the cursor's offset from the anchoring pin as C1Offset or C2Offset, so AutoSym puts
    /// that control point exactly under the cursor. With the from pin at (100,50) and the cursor at
    /// (130,70), C1Offset becomes (30,20). When the anchor is a constrained junction, the adjacent
    /// trace is updated in the same ReplaceTraces call.
    /// </summary>
    private void HandleTraceEndpointDrag(string? traceId, int endpointIndex, Vector2 worldPoint)
    {
        if (traceId == null)
            return;

        var trace = mainViewModel.Traces.FirstOrDefault(t => string.Equals(t.Id, traceId, System.StringComparison.OrdinalIgnoreCase));
        if (trace == null)
            return;

        var fromPin = mainViewModel.GetPin(trace.FromPinId);
        var toPin = mainViewModel.GetPin(trace.ToPinId);
        if (fromPin?.GlobalPos == null || toPin?.GlobalPos == null)
            return;

        var anchorPos = endpointIndex == 1 ? fromPin.GlobalPos.Value : toPin.GlobalPos.Value;
        var offset = worldPoint - anchorPos;

        var updatedTrace = endpointIndex == 1
            ? trace with { C1Offset = offset }
            : trace with { C2Offset = offset };

        var splitTrace = ComputeSplitTrace(updatedTrace, endpointIndex, offset);
        if (splitTrace.Item1 != null && splitTrace.Item2 != null)
        {
            mainViewModel.ReplaceTraces((trace, updatedTrace), (splitTrace.Item1, splitTrace.Item2));
        }
        else
        {
            mainViewModel.ReplaceTrace(trace, updatedTrace);
        }

        OnPropertyChanged(nameof(Traces));
    }

    /// <summary>
    /// Keeps the curve continuous through a junction. For any junction type other than Independent,
    /// the first other trace on the same junction pin gets its facing control offset pointed
    /// opposite the new one. Manhattan keeps the adjacent arm's length; other types mirror the new
    /// offset exactly. Returns the original and updated adjacent trace, or two nulls when there is
    /// nothing to adjust.
    /// </summary>
    private (Trace?, Trace?) ComputeSplitTrace(Trace trace, int endpointIndex, Vector2 newOffset)
    {
        var anchorId = endpointIndex == 1 ? trace.FromPinId : trace.ToPinId;
        var anchorPin = mainViewModel.GetPin(anchorId);
        var anchorComp = mainViewModel.GetComponent(anchorPin?.ComponentId);
        
        if (anchorComp == null || !anchorComp.IsJunction())
            return (null, null);
        if (anchorComp.JunctionType == JunctionType.Independent)
            return (null, null);

        // Only the first matching other trace is adjusted; further traces on the same pin keep
        // their offsets.
        var adjacentTrace = mainViewModel.Traces.FirstOrDefault(t =>
            !string.Equals(t.Id, trace.Id, System.StringComparison.OrdinalIgnoreCase) &&
            (string.Equals(t.FromPinId, anchorId, System.StringComparison.OrdinalIgnoreCase) || string.Equals(t.ToPinId, anchorId, System.StringComparison.OrdinalIgnoreCase)));
        if (adjacentTrace == null)
            return (null, null);

        bool isFromSide = string.Equals(adjacentTrace.FromPinId, anchorId, System.StringComparison.OrdinalIgnoreCase);
        // isFromSide picks which of the adjacent trace's two offsets faces the junction; a missing
        // offset counts as zero length.
        var adjacentOffset = isFromSide ? adjacentTrace.C1Offset ?? Vector2.Zero : adjacentTrace.C2Offset ?? Vector2.Zero;
        var reverseOffset = -newOffset;
        // Example: a new offset (30,40) has length 50, so with an adjacent offset of length 20 the
        // result is −(0.6,0.8) × 20 = (−12,−16). Offsets of length 0.1 or less skip this and keep
        // the plain mirror.
        if (anchorComp.JunctionType == JunctionType.Manhattan && newOffset.Length > 0.1f)
        {
            var adjacentLength = adjacentOffset.Length;
            reverseOffset = -(newOffset / newOffset.Length) * adjacentLength;
        }

        var updatedAdjacent = isFromSide
            ? adjacentTrace with { C1Offset = reverseOffset }
            : adjacentTrace with { C2Offset = reverseOffset };

        return (adjacentTrace, updatedAdjacent);
    }

    /// <summary>
    /// Splits one trace into two that meet at a new splitter component placed at the cursor. The
    /// to-trace keeps the old from pin and the from-trace keeps the old to pin, and each copies
    /// every other field of the original. Control offsets of 30 units along the old from→to
    /// direction give collinear tangents at the splitter. The drag state then becomes a Component
    /// drag of the splitter, so further moves in the same gesture move it instead of inserting
    /// again.
    /// </summary>
    private void InsertTraceSplitter(string traceId, Vector2 worldPoint)
    {
        var trace = mainViewModel.Traces.FirstOrDefault(t => string.Equals(t.Id, traceId, System.StringComparison.OrdinalIgnoreCase));
        if (trace == null)
            return;

        mainViewModel.PushUndo();

        var fromPin = mainViewModel.AllPins.FirstOrDefault(p => string.Equals(p.Id, trace.FromPinId, System.StringComparison.OrdinalIgnoreCase));
        var toPin = mainViewModel.AllPins.FirstOrDefault(p => string.Equals(p.Id, trace.ToPinId, System.StringComparison.OrdinalIgnoreCase));
        if (fromPin?.GlobalPos == null || toPin?.GlobalPos == null)
            return;

        var timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        // Splitter and trace ids share one millisecond timestamp; the new traces refer to the
        // splitter's pin by the splitter id plus -p1.
        var splitterId = $"comp-{timestamp}";
        var splitter = new PCBComponent
        {
            Id = splitterId,
            FootprintId = "splitter",
            Name = $"wire_splitter_{mainViewModel.Components.Count(c => c.IsJunction()) + 1}",
            Position = new Vector2(worldPoint.X, worldPoint.Y),
            Rotation = 0,
            JunctionType = JunctionType.Unconstrained
        };

        var splitterPinId = splitterId + "-p1";

        var direction = (toPin.GlobalPos.Value - fromPin.GlobalPos.Value).Normalized;
        var toSplitterOffset = direction.Length > 0 ? -direction * 30f : Vector2.Zero;
        var fromSplitterOffset = direction.Length > 0 ? direction * 30f : Vector2.Zero;

        var toSplitterTrace = trace with { Id = $"trace-{timestamp}:to", ToPinId = splitterPinId, C2Offset = toSplitterOffset };
        var fromSplitterTrace = trace with { Id = $"trace-{timestamp}:from", FromPinId = splitterPinId, C1Offset = fromSplitterOffset };

        mainViewModel.Components.Add(splitter);
        mainViewModel.Traces.Remove(trace);
        mainViewModel.Traces.Add(toSplitterTrace);
        mainViewModel.Traces.Add(fromSplitterTrace);
        mainViewModel.UpdateAllPins();
        SelectItem(splitterId);
        OnPropertyChanged(nameof(Components));
        OnPropertyChanged(nameof(Traces));

        dragState = new DragState(DragType.Component, worldPoint, splitterId, 0, Vector2.Zero, new Dictionary<string, Vector2> { [splitterId] = splitter.Position }, true);
    }

    /// <summary>
    /// Takes the cursor delta since pointer down and snaps the grabbed component's resulting
    /// position. The same snapped delta then goes to every component recorded at pointer down, so a
    /// group keeps its relative layout while the grabbed part is grid-aligned. Positions are
    /// computed from the initial ones rather than incremented, so rounding never accumulates over a
    /// drag.
    /// </summary>
    private void HandleComponentDrag(Vector2 worldPoint)
    {
        if (dragState?.InitialComponentPositions == null) return;

        var grabbedComp = mainViewModel.GetComponent(dragState.TargetId);
        if (grabbedComp == null) return;

        var delta = worldPoint - dragState.StartPoint;
        // Falls back to the current position if the grabbed component has no recorded start
        // position.
        var grabbedInitial = dragState.InitialComponentPositions.TryGetValue(grabbedComp.Id, out var grabbedStart)
            ? grabbedStart
            : grabbedComp.Position;
        bool isJunction = grabbedComp.IsJunction();

        // Snap the grabbed component, then move every dragged component by the same amount
        var snappedDelta = CalculateSnappedDragPosition(grabbedComp, grabbedInitial + delta, worldPoint, isJunction) - grabbedInitial;

        var changedIds = new List<string>();
        for (int i = 0; i < mainViewModel.Components.Count; i++)
        {
            var comp = mainViewModel.Components[i];
            if (dragState.InitialComponentPositions.TryGetValue(comp.Id, out var initial))
            {
                if (comp.Locked == true) continue;
                var newPos = initial + snappedDelta;
                if (comp.Position != newPos)
                {
                    // Setting by index makes the collection raise a replace notification for that
                    // item; components whose position is unchanged are left alone.
                    mainViewModel.Components[i] = comp with { Position = newPos };
                    changedIds.Add(comp.Id);
                }
            }
        }

        if (changedIds.Count > 0)
        {
            OnPropertyChanged(nameof(Components));
            mainViewModel.UpdatePinsForComponents(changedIds);
        }
    }

    /// <summary>
    /// Junctions snap their origin to half-grid steps. Other parts snap their first pin, rotated by
    /// the component's rotation, so the pin still lands on the grid. Parts with no pins snap their
    /// origin to the full grid.
    /// </summary>
    private Vector2 CalculateSnappedDragPosition(PCBComponent comp, Vector2 newPos, Vector2 worldPoint, bool isSplitter)
    {
        if (isSplitter)
            return SnapToGrid(newPos, true);

        var footprint = GetFootprint(comp.FootprintId);
        if (footprint?.Pins.Count > 0)
        {
            var rel = footprint.Pins[0].LocalPos.RotateDegrees(comp.Rotation);
            var rawPinWorld = newPos + rel;
            return SnapToGrid(rawPinWorld) - rel;
        }

        return SnapToGrid(newPos);
    }

    private void CommitTraceUpdate(Trace oldTrace, Trace newTrace)
    {
        if (mainViewModel.ReplaceTrace(oldTrace, newTrace))
        {
            OnPropertyChanged(nameof(Traces));
        }
    }

    /// <summary>
    /// Builds the two Bézier control points of a trace. A stored C1Offset or C2Offset places that
    /// point relative to its own pin. Otherwise each arm leaves its pin along the dominant axis
    /// with length max(0.45 × span, 30). From (0,0) to (100,20) the curve is horizontal with arms
    /// of 45, giving c1 = (45,0) and c2 = (55,20). Coincident pins count as horizontal in the +
    /// direction, so c1 = start + (30,0) and c2 = end − (30,0).
    /// </summary>
    private static (Vector2 c1, Vector2 c2) AutoSym(Vector2 start, Vector2 end, Trace? trace = null)
    {
        var dx = end.X - start.X;
        var dy = end.Y - start.Y;
        var isHorizontal = Math.Abs(dx) >= Math.Abs(dy);
        Vector2 c1;
        if (trace?.C1Offset is Vector2 c1Offset)
        {
            c1 = start + c1Offset;
        }
        else if (isHorizontal)
        {
            var arm = Math.Sign(dx) == 0 ? 1 : Math.Sign(dx);
            c1 = start + new Vector2(arm * Math.Max(Math.Abs(dx * 0.45f), 30f), 0);
        }
        else
        {
            var arm = Math.Sign(dy) == 0 ? 1 : Math.Sign(dy);
            c1 = start + new Vector2(0, arm * Math.Max(Math.Abs(dy * 0.45f), 30f));
        }

        Vector2 c2;
        if (trace?.C2Offset is Vector2 c2Offset)
        {
            c2 = end + c2Offset;
        }
        else if (isHorizontal)
        {
            var arm = Math.Sign(dx) == 0 ? 1 : Math.Sign(dx);
            c2 = end - new Vector2(arm * Math.Max(Math.Abs(dx * 0.45f), 30f), 0);
        }
        else
        {
            var arm = Math.Sign(dy) == 0 ? 1 : Math.Sign(dy);
            c2 = end - new Vector2(0, arm * Math.Max(Math.Abs(dy * 0.45f), 30f));
        }

        return (c1, c2);
    }

    /// <summary>
    /// Cubic Bernstein form (1−t)³·p0 + 3(1−t)²t·c1 + 3(1−t)t²·c2 + t³·p3, with the control points
    /// recomputed through AutoSym on each call; t = 0 gives p0 and t = 1 gives p3.
    /// </summary>
    private static Vector2 EvaluateBezier(float t, Vector2 p0, Vector2 p3, Trace? trace = null)
    {
        var (c1, c2) = AutoSym(p0, p3, trace);
        var omt = 1f - t;
        var t2 = t * t;
        var omt2 = omt * omt;
        var omt3 = omt2 * omt;
        var t3 = t2 * t;

        return p0 * omt3
             + c1 * (3f * omt2 * t)
             + c2 * (3f * omt * t2)
             + p3 * (t3);
    }

    /// <summary>
    /// Runs once per gesture, when the drag threshold is crossed. Only component drags push an undo
    /// snapshot here, and any open context menu is closed.
    /// </summary>
    private void NotifyDragStateChange()
    {
        if (dragState?.Type == DragType.Component)
        {
            mainViewModel.PushUndo();
        }

        ShowContextMenu = false;
    }

    /// <summary>
    /// Dispatches each move to the handler for the current gesture.
    /// </summary>
    private void UpdateDragState(Vector2 worldPoint)
    {
        if (dragState == null)
            return;

        switch (dragState.Type)
        {
            case DragType.Routing:
                UpdateRoutingPreview(worldPoint);
                break;
            case DragType.TraceEndpoint:
                HandleTraceEndpointDrag(dragState.TargetId, dragState.EndpointIndex, worldPoint);
                break;
            case DragType.WireWaypoint:
                // Dragging a wire far enough inserts a splitter at the cursor
                if (Vector2.Distance(dragState.StartPoint, worldPoint) > 10f && dragState.TargetId != null)
                {
                    InsertTraceSplitter(dragState.TargetId, worldPoint);
                }
                break;
            case DragType.Component:
                HandleComponentDrag(worldPoint);
                break;
            case DragType.BoardResize:
            {
                // The board's far corner follows the snapped cursor directly, with each side kept
                // at 20 units or more.
                var snappedCorner = SnapToGrid(worldPoint, false);
                mainViewModel.BoardWidth = Math.Max(20f, snappedCorner.X);
                mainViewModel.BoardHeight = Math.Max(20f, snappedCorner.Y);
                break;
            }
            case DragType.Marquee:
                // The selection is recomputed on every move, so it tracks the rectangle while the
                // drag is in progress.
                mainViewModel.Marquee = new MarqueeSelection
                {
                    Start = dragState.StartPoint,
                    End = worldPoint
                };
                OnPropertyChanged(nameof(Marquee));
                ApplyMarqueeSelection(mainViewModel.Marquee);
                break;
        }
    }

    /// <summary>
    /// Component drags notify component changes, rebuild all pins and schedule a delayed DRC;
    /// endpoint drags only schedule DRC. A pending marquee gets one final selection pass and is
    /// then cleared.
    /// </summary>
    private void ScheduleDragDrc(Vector2 worldPoint)
    {
        if (dragState?.Type == DragType.Component)
        {
            mainViewModel.NotifyComponentsChanged();
            mainViewModel.UpdateAllPins();
            mainViewModel.TriggerDelayedDrc(2000);
        }
        else if (dragState?.Type == DragType.TraceEndpoint)
        {
            mainViewModel.TriggerDelayedDrc(2000);
        }

        if (mainViewModel.Marquee != null)
        {
            ApplyMarqueeSelection(mainViewModel.Marquee);
            mainViewModel.Marquee = null;
        }
    }

    /// <summary>
    /// Normalizes the drag rectangle for any drag direction and selects every component whose
    /// axis-aligned world outline intersects it; rotated parts use the box around their four
    /// rotated corners. The selection set is replaced, not merged, and only component ids are
    /// added, so traces drop out of the selection.
    /// </summary>
    private void ApplyMarqueeSelection(MarqueeSelection marquee)
    {
        var rect = new Microsoft.Maui.Graphics.RectF(
            Math.Min(marquee.Start.X, marquee.End.X),
            Math.Min(marquee.Start.Y, marquee.End.Y),
            Math.Abs(marquee.End.X - marquee.Start.X),
            Math.Abs(marquee.End.Y - marquee.Start.Y)
        );

        var selectedIds = new HashSet<string>();

        foreach (var comp in mainViewModel.Components)
        {
            var footprint = GetFootprint(comp.FootprintId);
            if (footprint == null)
                continue;

            var effectiveWidth = comp.Width > 0 ? comp.Width : (float)footprint.Size.Width;
            var effectiveHeight = comp.Height > 0 ? comp.Height : (float)footprint.Size.Height;
            var bounds = PinRenderingHelper.CalculateFootprintBounds(footprint, effectiveWidth, effectiveHeight);

            float outlineLeft, outlineTop, outlineRight, outlineBottom;

            if (comp.Rotation != 0)
            {
                var angleRad = comp.Rotation * (MathF.PI / 180f);
                var cos = MathF.Cos(angleRad);
                var sin = MathF.Sin(angleRad);

                var corners = new[]
                {
                    new Vector2(bounds.Left, bounds.Top),
                    new Vector2(bounds.Right, bounds.Top),
                    new Vector2(bounds.Right, bounds.Bottom),
                    new Vector2(bounds.Left, bounds.Bottom)
                };

                // Starting from inverted extremes lets the first corner set all four bounds.
                outlineLeft = float.MaxValue;
                outlineRight = float.MinValue;
                outlineTop = float.MaxValue;
                outlineBottom = float.MinValue;

                foreach (var corner in corners)
                {
                    var worldX = comp.Position.X + (corner.X * cos - corner.Y * sin);
                    var worldY = comp.Position.Y + (corner.X * sin + corner.Y * cos);

                    outlineLeft = Math.Min(outlineLeft, worldX);
                    outlineRight = Math.Max(outlineRight, worldX);
                    outlineTop = Math.Min(outlineTop, worldY);
                    outlineBottom = Math.Max(outlineBottom, worldY);
                }
            }
            else
            {
                outlineLeft = comp.Position.X + bounds.Left;
                outlineRight = comp.Position.X + bounds.Right;
                outlineTop = comp.Position.Y + bounds.Top;
                outlineBottom = comp.Position.Y + bounds.Bottom;
            }

            // Zero-size outlines are widened to 0.1 so they can still intersect the marquee.
            var footprintRect = new Microsoft.Maui.Graphics.RectF(outlineLeft, outlineTop, Math.Max(0.1f, outlineRight - outlineLeft), Math.Max(0.1f, outlineBottom - outlineTop));

            if (rect.IntersectsWith(footprintRect))
            {
                selectedIds.Add(comp.Id);
            }
        }

        mainViewModel.SelectedIds = selectedIds;
        OnPropertyChanged(nameof(SelectedIds));
    }

    /// <summary>
    /// Updates hover ids and the tooltip without touching the status line, using the same order as
    /// the hover branch of HandlePointerMove.
    /// </summary>
    private void PerformHoverHitTests(Vector2 worldPoint)
    {
        // Pins take hover priority; component bodies are only tested when no pin is hit.
        var pinHoverId = HitTestPinId(worldPoint);
        var compHoverId = pinHoverId == null ? HitTestBodyId(worldPoint) : null;

        mainViewModel.HoveredPinId = pinHoverId;
        mainViewModel.HoveredCompId = compHoverId;
        UpdatePinTooltip();
    }

    /// <summary>
    /// Shows a tooltip for the hovered pin, or hides it when no pin is hovered or when the pin, its
    /// component or its position cannot be resolved. The screen position is world × Scale plus the
    /// viewport offset, lifted 50 units.
    /// </summary>
    private void UpdatePinTooltip()
    {
        var pinId = mainViewModel.HoveredPinId;
        if (pinId != null)
        {
            // Avoids rebuilding the same tooltip on every move over one pin.
            if (string.Equals(pinId, _prevHoveredPinId, System.StringComparison.OrdinalIgnoreCase) && ShowPinTooltip)
                return;

            var pin = mainViewModel.AllPins.FirstOrDefault(p => string.Equals(p.Id, pinId, System.StringComparison.OrdinalIgnoreCase));
            var component = mainViewModel.Components.FirstOrDefault(c => string.Equals(c.Id, pin?.ComponentId, System.StringComparison.OrdinalIgnoreCase));

            if (pin != null && component != null)
            {
                if (pin.GlobalPos.HasValue)
                {
                    var comp = GetFootprint(component.FootprintId);
                    string pinName;
                    // Junction pads show their JunctionType. Pins that share a name within the
                    // footprint get a 1-based suffix from their order among the same-named pins,
                    // so with three pins named GND the second shows as GND #2.
                    if (comp?.IsJunction() == true)
                    {
                        pinName = (component.JunctionType?.ToString() ?? "Junction") + " pad";
                    }
                    else
                    {
                        pinName = pin.Name;
                        int occurrence = 0;
                        int matchedIndex = -1;
                        for (int i = 0; i < (comp?.Pins.Count ?? 0); i++)
                        {
                            var p = comp!.Pins[i];
                            if (string.Equals(p.Name, pin.Name, System.StringComparison.OrdinalIgnoreCase))
                            {
                                if (string.Equals(p.Id, pin.Id, System.StringComparison.OrdinalIgnoreCase))
                                {
                                    matchedIndex = occurrence;
                                }
                                occurrence++;
                            }
                        }
                        if (occurrence > 1 && matchedIndex >= 0)
                        {
                            pinName = $"{pin.Name} #{matchedIndex + 1}";
                        }
                    }

                    HoveredPinName = pinName;
                    HoveredComponentName = component.Name;
                    TooltipPosition = new Vector2(
                        pin.GlobalPos.Value.X * mainViewModel.Viewport.Scale + mainViewModel.Viewport.X,
                        pin.GlobalPos.Value.Y * mainViewModel.Viewport.Scale + mainViewModel.Viewport.Y - 50
                    );
                    _prevHoveredPinId = pinId;
                    ShowPinTooltip = true;
                    return;
                }
            }
        }

        // Clearing the remembered pin as well makes the next hover over the same pin rebuild the
        // tooltip.
        if (_prevHoveredPinId != null || ShowPinTooltip)
        {
            _prevHoveredPinId = null;
            ShowPinTooltip = false;
        }
    }

    /// <summary>
    /// Shows the placement preview, sized to the footprint, only when a footprint is pending, a
    /// preview position exists and the footprint is found; otherwise it hides the preview.
    /// </summary>
    private void UpdateComponentPreview()
    {
        if (mainViewModel.PendingFootprintId != null && mainViewModel.PreviewPos.HasValue)
        {
            var footprint = GetFootprint(mainViewModel.PendingFootprintId!);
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

    /// <summary>
    /// The start pin is RoutingFromPinId, or else the drag's target pin. The free end snaps to any
    /// other pin under the cursor and otherwise follows the cursor. The preview trace uses the same
    /// width and color as CreateConnection, with an empty ToPinId when no target is hovered.
    /// </summary>
    private void UpdateRoutingPreview(Vector2 worldPoint)
    {
        var startPinId = mainViewModel.RoutingFromPinId ?? dragState?.TargetId;
        if (startPinId == null)
            return;

        var fromPin = mainViewModel.AllPins.FirstOrDefault(p => string.Equals(p.Id, startPinId, System.StringComparison.OrdinalIgnoreCase));
        if (fromPin?.GlobalPos == null)
            return;

        var targetPinId = HitTestPinId(worldPoint);
        Vector2 endPos;

        if (targetPinId != null && !string.Equals(targetPinId, startPinId, System.StringComparison.OrdinalIgnoreCase))
        {
            var toPin = mainViewModel.AllPins.FirstOrDefault(p => string.Equals(p.Id, targetPinId, System.StringComparison.OrdinalIgnoreCase));
            endPos = toPin?.GlobalPos ?? worldPoint;
        }
        else
        {
            endPos = worldPoint;
        }

        mainViewModel.RoutingPreview = new RoutingPreview
        {
            Start = fromPin.GlobalPos.Value,
            End = endPos,
            Trace = new Trace
            {
                Id = "preview",
                FromPinId = startPinId,
                ToPinId = targetPinId ?? "",
                Width = 8,
                Color = "#60a5fa"
            }
        };
        OnPropertyChanged(nameof(RoutingPreview));
    }

    /// <summary>
    /// Rebuilt only while ShowDebugInfo is on.
    /// </summary>
    private void UpdateDebugInfo()
    {
        if (!ShowDebugInfo) return;

        var debugInfo = new DebugInfo();
        debugInfo.ViewportInfo = $"Viewport: {mainViewModel.Viewport.X:F1}, {mainViewModel.Viewport.Y:F1} | Scale: {mainViewModel.Viewport.Scale:F2}";
        debugInfo.MousePosition = $"Mouse: {MousePosition.X:F1}, {MousePosition.Y:F1}";
        debugInfo.SelectionInfo = $"Selected: {mainViewModel.SelectedIds.Count} items";
        debugInfo.PerformanceInfo = $"Components: {mainViewModel.Components.Count} | Traces: {mainViewModel.Traces.Count}";
        DebugInfo = debugInfo;
    }

    private void DeleteSelected()
    {
        mainViewModel.DeleteSelectedCommand.Execute(null);
        ShowContextMenu = false;
    }

    private void DuplicateSelected()
    {
        mainViewModel.DuplicateSelectedCommand.Execute(null);
        ShowContextMenu = false;
    }

    private void ShowProperties()
    {
        ShowContextMenu = false;
    }

    /// <summary>
    /// Raises a Components change so views bound to it redraw, without modifying any data.
    /// </summary>
    public void Invalidate()
    {
        OnPropertyChanged(nameof(Components));
    }

    /// <summary>
    /// Gesture captured at pointer down. StartPoint is the pressed world point and TargetId the
    /// pin, trace or component involved. EndpointIndex is 1 or 2 for control-handle drags and 0
    /// otherwise. InitialComponentPositions holds the start position of every component a Component
    /// drag moves. IsNewSplitter is set only by InsertTraceSplitter.
    /// </summary>
    private sealed record DragState(
        DragType Type,
        Vector2 StartPoint,
        string? TargetId = null,
        int EndpointIndex = 0,
        Vector2 ClickOffset = default,
        Dictionary<string, Vector2>? InitialComponentPositions = null,
        bool IsNewSplitter = false);

    /// <summary>
    /// One value for each gesture HandlePointerDown can start; a WireWaypoint drag becomes a
    /// Component drag once a splitter is inserted.
    /// </summary>
    private enum DragType
    {
        Component,
        Routing,
        Marquee,
        TraceEndpoint,
        WireWaypoint,
        BoardResize
    }
}
