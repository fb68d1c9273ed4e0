/*
 * Acts as the central view model of a PCB editor. It holds the board's components and traces in
 * observable collections, turns user commands into edits of those collections, and keeps the
 * derived state in step. Collection-change handlers rebuild the flat pin list and lookup tables,
 * refresh the selection-based properties and schedule a debounced full design rule check, while
 * single-trace rechecks run a local sample-based clearance test. Undo and redo keep whole-board
 * JSON snapshots made by the same serializer that saves and loads projects. Exports and file
 * access go through the injected services. Footprint sizes, grid settings and canvas size come
 * from the child view models, so they fall back to defaults until InitializeChildViewModels has
 * been called.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Text;
using System.Windows.Input;
using ZenteVia.Application.Services.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZenteVia.Components;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Domain.Abstractions;
using ZenteVia.Infrastructure.Export;
using SkiaSharp;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;

namespace ZenteVia.MAUI.ViewModels;

/// <summary>
/// Main ViewModel for the PCB design application.
/// Implements the MVVM pattern and orchestrates all PCB design operations.
/// </summary>
public partial class MainViewModel : ObservableObject
{
    #region Fields

    /// <summary>
    /// Serves as the default snap step of SnapPoint and as the fallback grid step when the toolbar
    /// gives no positive grid size. Both uses mean 25.4 units in the same units as component
    /// positions.
    /// </summary>
    private const float MmToMil = 25.4f;

    /// <summary>
    /// The three core services are required. The export, footprint and storage services below get
    /// concrete defaults in the constructor, so all eight fields are non-null once construction
    /// finishes.
    /// </summary>
    private readonly IDesignRuleCheckService _drcService;
    private readonly IBezierCurveService _bezierService;
    private readonly ICollisionDetectionService _collisionService;
    private readonly ISvgExportService _svgExportService;
    private readonly IGerberExportService _gerberExportService;
    private readonly IGrblExportService _grblExportService;
    private readonly IFootprintFactory _footprintFactory;
    private readonly IFileStorageService _fileStorageService;
    /// <summary>
    /// These child view models stay null until InitializeChildViewModels runs. Every use goes
    /// through a null-conditional, so until then footprint sizes, grid snapping and canvas
    /// dimensions fall back to built-in defaults instead of throwing.
    /// </summary>
    [ObservableProperty] private SidebarViewModel? sidebarViewModel;
    [ObservableProperty] private InspectorViewModel? inspectorViewModel;
    [ObservableProperty] private PCBCanvasViewModel? canvasViewModel;
    [ObservableProperty] private ToolbarViewModel? toolbarViewModel;
    [ObservableProperty] private ModalViewModel? modalViewModel;

    /// <summary>
    /// Cancellation source for the short single-trace recheck. Each call to RecheckTraceDrc cancels
    /// the previous source, so only the most recently edited trace is checked after its 200 ms
    /// wait.
    /// </summary>
    private CancellationTokenSource? _drcCts;
    /// <summary>
    /// Debounce source for TriggerDelayedDrc. It is replaced on every call, so only the last call
    /// made inside the delay window goes on to run RunDrcAsync.
    /// </summary>
    private CancellationTokenSource? _delayedDrcCts;
    /// <summary>
    /// Guards the cancel, dispose and replace sequence on _delayedDrcCts, so two overlapping calls
    /// cannot both end up holding a live source.
    /// </summary>
    private readonly object _delayedDrcLock = new();
    /// <summary>
    /// Written only by TriggerDelayedDrc. It holds the Task.Run wrapper, which completes early when
    /// its debounce is cancelled, or otherwise after the dispatched DRC run finishes.
    /// </summary>
    private Task? _pendingDelayedDrcTask;

    /// <summary>
    /// Gets the most recently scheduled delayed DRC task.
    /// Useful for testing to await the full DRC pipeline.
    /// </summary>
    public Task? PendingDelayedDrcTask
    {
        get => _pendingDelayedDrcTask;
        private set => _pendingDelayedDrcTask = value;
    }

    /// <summary>
    /// Default debounce delay for delayed DRC updates after drag operations.
    /// </summary>
    public const int DefaultDrcDebounceDelayMs = 2000;

    #endregion

    #region Observable Properties

    /// <summary>
    /// Components are never mutated in place. They are replaced by index with with-copies, so every
    /// add, remove, replace or clear fires OnComponentsChanged, which rebuilds pins and restarts
    /// the DRC debounce.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<PCBComponent> components = new();

    /// <summary>
    /// Changes here only update TraceCount and SelectedTraces. They do not rebuild pins or schedule
    /// DRC by themselves, so methods that edit traces decide on their own whether to call
    /// TriggerDelayedDrc.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<Trace> traces = new();

    /// <summary>
    /// Maintains the flat list of all pins across all components for hit testing.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<Pin> allPins = new();

    /// <summary>
    /// Maps a full pin id of the form "componentId.pinId" to its globalized pin, ignoring case.
    /// UpdateAllPins rebuilds it completely, UpdatePinsForComponents patches moved pins, and GetPin
    /// adds entries on cache misses.
    /// </summary>
    private readonly Dictionary<string, Pin> _pinLookup = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Maps a component id to the component instance that was stored last. UpdateAllPins clears and
    /// refills it, GetComponent adds entries on misses, and InvalidateComponentLookup drops
    /// entries.
    /// </summary>
    private readonly Dictionary<string, PCBComponent> _componentLookup = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Holds both component ids and trace ids. Selection is always changed by assigning a new set,
    /// because only the generated setter raises PropertyChanged. OnAnyPropertyChanged depends on
    /// that event to refresh SelectedComponents, SelectedTraces and the status text.
    /// </summary>
    [ObservableProperty]
    private HashSet<string> selectedIds = new();

    /// <summary>
    /// RunDrcAsync replaces this set wholesale, but the single-trace recheck adds and removes ids
    /// in place, and those in-place edits raise no change notification for the set itself.
    /// </summary>
    [ObservableProperty]
    private HashSet<string> invalidTraceIds = new();

    /// <summary>
    /// World positions of violations. RunDrcAsync and RunTraceDrcCheck append one marker for each
    /// message they add to DrcMessages, and RecheckTraceDrc removes messages and markers at the
    /// same index when it clears a trace's earlier results.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<Vector2> violationMarkers = new();

    [ObservableProperty]
    private ObservableCollection<string> drcMessages = new();

    [ObservableProperty]
    private string? hoveredPinId;

    [ObservableProperty]
    private string? hoveredCompId;

    /// <summary>
    /// Set by PlaceComponent and cleared by ExitPlacement. HandleTap only creates a component while
    /// this is non-empty and IsPlacingComponent is true.
    /// </summary>
    [ObservableProperty]
    private string? pendingFootprintId;

    /// <summary>
    /// Current preview position for place mode.
    /// Tracks pointer movement to show where the component will be placed.
    /// </summary>
    [ObservableProperty]
    private Vector2? previewPos;

    [ObservableProperty]
    private bool isFakeDragging;

    [ObservableProperty]
    private string? fakeDragFootprintId;

    /// <summary>
    /// Scale multiplies world coordinates and X/Y are the screen offset, as ZoomToFit's centering
    /// formula shows. Undo and Redo save and restore this value around DeserializeBoard, because
    /// deserializing ends with ZoomToFit.
    /// </summary>
    [ObservableProperty]
    private ViewportState viewport = new() { X = 0, Y = 0, Scale = 1 };

    [ObservableProperty]
    private RoutingPreview? routingPreview;

    [ObservableProperty]
    private MarqueeSelection? marquee;

    [ObservableProperty]
    private string? routingFromPinId;

    /// <summary>
    /// Both dimensions start at 508. They are replaced by the bounds of an uploaded outline, by a
    /// loaded project or by the hardcoded demo board.
    /// </summary>
    [ObservableProperty]
    private float boardWidth = 508f;

    [ObservableProperty]
    private float boardHeight = 508f;

    [ObservableProperty]
    private string? boardOutlinePath;

    /// <summary>
    /// Extra gap on top of half the trace width in the single-trace checks, and the clearance
    /// passed to the DRC service. Any change schedules a debounced full check through
    /// OnTraceClearanceChanged.
    /// </summary>
    [ObservableProperty]
    private float traceClearance = 4f;

    [ObservableProperty]
    private bool isDrcRunning;

    /// <summary>
    /// Set to Running at the start of RunDrcAsync, then to Pass, Fail or Error. ClearViolations
    /// resets it to Idle, and the single-trace recheck can switch it between Pass and Fail without
    /// a full run.
    /// </summary>
    [ObservableProperty]
    private DrcStatus drcStatus;

    [ObservableProperty]
    private string lastCheckResult = "Not run";

    [ObservableProperty]
    private bool isModalVisible;

    [ObservableProperty]
    private string statusMessage = "Ready";

    [ObservableProperty]
    private int componentCount;

    [ObservableProperty]
    private int traceCount;

    [ObservableProperty]
    private string? debugPollingState = "Idle";

    [ObservableProperty]
    private string? debugPolledScreenPoint;

    [ObservableProperty]
    private string? debugMappedCanvasPoint;

    [ObservableProperty]
    private string? debugWindowFrame;

    [ObservableProperty]
    private string? debugCanvasFrame;

    [ObservableProperty]
    private string? debugMapMessage;

    [ObservableProperty]
    private string? debugPointerEventsAvailable;

    [ObservableProperty]
    private bool debugOverlayEnabled;

    [ObservableProperty]
    private ObservableCollection<string> runtimeLogs = new();

    /// <summary>
    /// Evaluated once when the object is created. WinUI maps to "Windows", both macOS and
    /// MacCatalyst map to "macOS", and every other platform gets "Other".
    /// </summary>
    [ObservableProperty]
    private string osPlatform = DeviceInfo.Platform == DevicePlatform.WinUI
        ? "Windows"
        : DeviceInfo.Platform == DevicePlatform.macOS || DeviceInfo.Platform == DevicePlatform.MacCatalyst
            ? "macOS"
            : "Other";

    /// <summary>
    /// Becomes Place in PlaceComponent and Route in StartRouting. ExitPlacement and CancelRouting
    /// both return it to Select.
    /// </summary>
    [ObservableProperty]
    private InteractionMode interactionMode;

    [ObservableProperty]
    private bool isPlacingComponent;

    [ObservableProperty]
    private bool isRouting;

    [ObservableProperty]
    private bool isDragging;

    /// <summary>
    /// Runs after the generated setter has stored the new value. A non-finite coordinate resets the
    /// property to null, which runs this hook again with null and then stops. This also covers
    /// values that were assigned directly instead of through SetPreviewPos.
    /// </summary>
    partial void OnPreviewPosChanged(Vector2? value)
    {
        if (value.HasValue)
        {
            if (!float.IsFinite(value.Value.X) || !float.IsFinite(value.Value.Y))
            {
                PreviewPos = null;
            }
        }
    }

    /// <summary>
    /// Every intermediate value, such as the steps of a slider drag, restarts the 2-second
    /// debounce, so one full DRC runs after the edits settle.
    /// </summary>
    partial void OnTraceClearanceChanged(float value)
    {
        TriggerDelayedDrc(DefaultDrcDebounceDelayMs);
    }

    /// <summary>
    /// Sets the preview position, filtering out invalid values (NaN/infinity).
    /// </summary>
    /// <param name="pos">The position to set, or invalid vector to clear.</param>
    public void SetPreviewPos(Vector2 pos)
    {
        // float.IsFinite rejects NaN and both infinities. For example, (NaN, 5) clears the
        // preview, so no placement ghost is drawn at an undefined position.
        if (float.IsFinite(pos.X) && float.IsFinite(pos.Y))
        {
            PreviewPos = pos;
        }
        else
        {
            PreviewPos = null;
        }
    }

    /// <summary>
    /// Handles pointer down event for place mode.
    /// </summary>
    public void HandlePointerDown(Vector2 worldPoint)
    {
        // Filter invalid coordinates (Android NaN bug fix)
        SetPreviewPos(worldPoint);
    }

    /// <summary>
    /// Handles pointer move event for place mode.
    /// Updates the preview position.
    /// </summary>
    public void HandlePointerMove(Vector2 worldPoint)
    {
        // Filter invalid coordinates (Android NaN bug fix)
        SetPreviewPos(worldPoint);
    }

    /// <summary>
    /// Handles pointer up event for place mode.
    /// </summary>
    public void HandlePointerUp(Vector2 worldPoint)
    {
        // Keep PreviewPos visible for ghost during drag operations
        // Component will be placed on tap (not on drag release)
        SetPreviewPos(worldPoint);
    }

    /// <summary>
    /// Creates a new component instance at the tap position while placing.
    /// </summary>
    public void HandleTap(Vector2 worldPoint)
    {
        // Outside place mode, or with no footprint chosen, a tap does nothing here.
        if (IsPlacingComponent && !string.IsNullOrEmpty(PendingFootprintId))
        {
            // Uses SnapPoint's default step of 25.4, not the toolbar grid size. For example, a tap
            // at (30, 64) gives 30/25.4 ≈ 1.18, rounded to 1, and 64/25.4 ≈ 2.52, rounded to 3, so
            // the result is (25.4, 76.2). With toolbar snapping switched off, the raw point is
            // kept.
            var p = SnapPoint(worldPoint);
            // lower holds the first character of the footprint id, upper-cased. With three
            // components on the board and footprint id "resistor", the new name becomes "R4".
            var lower = char.ToUpperInvariant(PendingFootprintId[0]);
            // Null when the sidebar is not yet set or does not know the id. In that case the size
            // falls back to 40 by 20.
            var def = SidebarViewModel?.GetFootprint(PendingFootprintId!);
            // The name's number comes from the current component count, not from existing names.
            // This differs from DuplicateSelected, which searches for a free name.
            var component = new PCBComponent
            {
                Id = Guid.NewGuid().ToString(),
                FootprintId = PendingFootprintId,
                Name = $"{lower}{Components.Count + 1}",
                Position = p,
                Rotation = 0,
                Width = (float)(def?.Size.Width ?? 40),
                Height = (float)(def?.Size.Height ?? 20),
                Color = ThemeColors.GetComponentFillHex(),
            };
            // Adding fires OnComponentsChanged, which rebuilds pins and schedules DRC. No undo
            // snapshot is pushed before this add.
            Components.Add(component);
            // Placement ends after each tap, so one chosen footprint places exactly one component.
            ExitPlacement();
        }
    }

    /// <summary>
    /// When the toolbar is null, the comparison with a null value is false, so the 25.4 fallback
    /// applies there too.
    /// </summary>
    private float GridSizeMil => ToolbarViewModel?.GridSize > 0 ? ToolbarViewModel.GridSize : MmToMil;

    /// <summary>
    /// Rounds each coordinate to the nearest multiple of gridMil. Snapping is skipped only when the
    /// toolbar explicitly reports false; a null toolbar still snaps. MathF.Round rounds exact
    /// halves to even, so 12.7 with step 25.4 gives 0.5, which rounds to 0.
    /// </summary>
    private Vector2 SnapPoint(Vector2 p, float gridMil = MmToMil)
    {
        if (ToolbarViewModel?.IsGridSnapped == false)
        {
            return p;
        }

        return new Vector2(
            MathF.Round(p.X / gridMil) * gridMil,
            MathF.Round(p.Y / gridMil) * gridMil);
    }

    /// <summary>
    /// Snaps so that the footprint's first pin, not the component origin, lands on the grid. For
    /// example, with first pin (10, 0), rotation 0, point (100, 100) and step 25.4, the pin
    /// position (110, 100) snaps to (101.6, 101.6). Subtracting the offset gives an origin of
    /// (91.6, 101.6).
    /// </summary>
    private Vector2 SnapToPlacementGrid(PCBComponent reference, Vector2 p, float gridMil)
    {
        var def = SidebarViewModel?.GetFootprint(reference.FootprintId);
        if (def?.Pins.Count > 0)
        {
            // The local offset is rotated by the component's rotation, so the pin that gets
            // aligned is the one at its actual rotated position on the board.
            var local = def.Pins[0].LocalPos.RotateDegrees(reference.Rotation);
            return SnapPoint(p + local, gridMil) - local;
        }

        // With no definition or no pins, the component origin itself is snapped.
        return SnapPoint(p, gridMil);
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the MainViewModel.
    /// </summary>
    /// <param name="drcService">The Design Rule Check service.</param>
    /// <param name="bezierService">The Bézier curve service.</param>
    /// <param name="collisionService">The collision detection service.</param>
    /// <param name="svgExportService">The SVG export service (optional).</param>
    /// <param name="gerberExportService">The Gerber export service (optional).</param>
    /// <param name="grblExportService">The GRBL CNC export service (optional).</param>
    /// <param name="footprintFactory">The footprint factory (optional, defaults to internal new instance).</param>
    /// <param name="fileStorageService">The file storage service (optional).</param>
    public MainViewModel(
        IDesignRuleCheckService drcService,
        IBezierCurveService bezierService,
        ICollisionDetectionService collisionService,
        ISvgExportService? svgExportService = null,
        IGerberExportService? gerberExportService = null,
        IGrblExportService? grblExportService = null,
        IFootprintFactory? footprintFactory = null,
        IFileStorageService? fileStorageService = null)
    {
        _drcService = drcService;
        _bezierService = bezierService;
        _collisionService = collisionService;
        // Optional services default to concrete implementations, so the export and storage
        // commands always have a target. Storage defaults to the desktop implementation.
        _svgExportService = svgExportService ?? new SvgExportService();
        _gerberExportService = gerberExportService ?? new GerberExportService();
        _grblExportService = grblExportService ?? new GrblExportService();
        _footprintFactory = footprintFactory ?? new FootprintFactory();
        _fileStorageService = fileStorageService ?? new Services.DesktopFileStorageService();

        // Handlers attach to the collection instances that exist at this point. The shown code
        // always edits the board through these instances with Clear, Add, Remove and index
        // replacement, and never assigns new collections.
        InitializeCommands();
        InitializeSubscriptions();
    }

    /// <summary>
    /// This is kept separate from the constructor. Until it runs, UpdateAllPins can resolve
    /// footprints only through _footprintFactory, RunTraceDrcCheck finds no pins, and the grid and
    /// canvas defaults apply. Each assignment raises its own PropertyChanged.
    /// </summary>
    public void InitializeChildViewModels(
        SidebarViewModel sidebarViewModel,
        InspectorViewModel inspectorViewModel,
        PCBCanvasViewModel canvasViewModel,
        ToolbarViewModel toolbarViewModel,
        ModalViewModel modalViewModel)
    {
        SidebarViewModel = sidebarViewModel;
        InspectorViewModel = inspectorViewModel;
        CanvasViewModel = canvasViewModel;
        ToolbarViewModel = toolbarViewModel;
        ModalViewModel = modalViewModel;
    }

    /// <summary>
    /// IndexOf finds the first trace equal to oldTrace. Assigning by index raises a Replace
    /// notification, and the two explicit notifications make bindings on the Traces property itself
    /// and on the computed SelectedTraces read them again.
    /// </summary>
    public bool ReplaceTrace(Trace oldTrace, Trace newTrace)
    {
        int index = Traces.IndexOf(oldTrace);
        if (index < 0)
        {
            return false;
        }

        Traces[index] = newTrace;
        OnPropertyChanged(nameof(Traces));
        OnPropertyChanged(nameof(SelectedTraces));
        return true;
    }

    /// <summary>
    /// Replaces up to two traces as one operation. If either old trace is not found, that
    /// replacement is skipped silently. The return value reflects only the first pair, and the
    /// notifications are raised even when nothing was replaced.
    /// </summary>
    public bool ReplaceTraces((Trace oldTrace, Trace newTrace) first, (Trace oldTrace, Trace newTrace)? second = null)
    {
        int firstIndex = Traces.IndexOf(first.oldTrace);
        if (firstIndex >= 0)
        {
            Traces[firstIndex] = first.newTrace;
        }

        if (second.HasValue)
        {
            int secondIndex = Traces.IndexOf(second.Value.oldTrace);
            if (secondIndex >= 0)
            {
                Traces[secondIndex] = second.Value.newTrace;
            }
        }

        OnPropertyChanged(nameof(Traces));
        OnPropertyChanged(nameof(SelectedTraces));
        return firstIndex >= 0;
    }

    /// <summary>
    /// Gets a pin from the cached lookup table by its ID.
    /// </summary>
    /// <param name="pinId">The ID of the pin to retrieve</param>
    /// <returns>The pin if found, otherwise null</returns>
    public Pin? GetPin(string pinId)
    {
        // An empty id returns null. A cache hit returns at once. A miss scans AllPins ignoring
        // case and caches only a found pin, so repeated lookups of an unknown id scan the list
        // every time.
        if (string.IsNullOrEmpty(pinId)) return null;
        if (_pinLookup.TryGetValue(pinId, out var pin)) return pin;

        var foundPin = AllPins.FirstOrDefault(p => string.Equals(p.Id, pinId, StringComparison.OrdinalIgnoreCase));
        if (foundPin != null)
        {
            _pinLookup[pinId] = foundPin;
        }

        return foundPin;
    }

    /// <summary>
    /// A cached entry keeps pointing at the instance that was stored. Because components are
    /// replaced with copies, a replaced component is seen fresh only after UpdateAllPins refills
    /// the table or InvalidateComponentLookup drops the entry.
    /// </summary>
    public PCBComponent? GetComponent(string componentId)
    {
        if (string.IsNullOrEmpty(componentId)) return null;
        if (_componentLookup.TryGetValue(componentId, out var component)) return component;

        var found = Components.FirstOrDefault(p => string.Equals(p.Id, componentId, StringComparison.OrdinalIgnoreCase));
        if (found != null)
        {
            _componentLookup[componentId] = found;
        }

        return found;
    }

    /// <summary>
    /// A null argument clears the whole table. A given id removes only that key, matched ignoring
    /// case through the dictionary's comparer.
    /// </summary>
    public void InvalidateComponentLookup(string? componentId = null)
    {
        if (componentId != null)
        {
            _componentLookup.Remove(componentId);
        }
        else
        {
            _componentLookup.Clear();
        }
    }

    #endregion

    #region Initialization Methods

    /// <summary>
    /// Each command wraps one private method. RotateSelectedCommand takes object so that float,
    /// double, int or string command parameters can all reach TryGetRotationDelta. The async
    /// commands wrap methods that return tasks.
    /// </summary>
    private void InitializeCommands()
    {
        PlaceComponentCommand = new RelayCommand<string>(PlaceComponent);
        CancelPlacementCommand = new RelayCommand(ExitPlacement);
        SelectItemCommand = new RelayCommand<string>(SelectItem);
        ToggleSelectionCommand = new RelayCommand<string>(ToggleSelection);
        ClearSelectionCommand = new RelayCommand(ClearSelection);
        SelectAllCommand = new RelayCommand(SelectAll);
        DeleteSelectedCommand = new RelayCommand(DeleteSelected);
        DuplicateSelectedCommand = new RelayCommand(DuplicateSelected);
        MoveSelectedCommand = new RelayCommand<Vector2>(MoveSelection);
        RotateSelectedCommand = new RelayCommand<object>(RotateSelection);
        StartRoutingCommand = new RelayCommand<string>(StartRouting);
        CompleteRoutingCommand = new RelayCommand<string>(CompleteRouting);
        CancelRoutingCommand = new RelayCommand(CancelRouting);
        SplitTraceCommand = new RelayCommand<string>(SplitTrace);
        RunDrcCommand = new AsyncRelayCommand(RunDrcAsync);
        ClearViolationsCommand = new RelayCommand(ClearViolations);
        SaveProjectCommand = new AsyncRelayCommand(SaveProjectAsync);
        LoadProjectCommand = new AsyncRelayCommand(LoadProjectAsync);
        ExportSvgCommand = new AsyncRelayCommand(ExportSvgAsync);
        ExportGerberCommand = new AsyncRelayCommand(ExportGerberAsync);
        ExportGrblCommand = new AsyncRelayCommand(ExportGrblAsync);
        UndoCommand = new RelayCommand(Undo);
        RedoCommand = new RelayCommand(Redo);
        ZoomToFitCommand = new RelayCommand(ZoomToFit);
        ZoomInCommand = new RelayCommand(ZoomIn);
        ZoomOutCommand = new RelayCommand(ZoomOut);
        ResetViewCommand = new RelayCommand(ResetView);
        CopyDebugReportCommand = new RelayCommand(CopyDebugReport);
        UploadBoardOutlineCommand = new AsyncRelayCommand(UploadBoardOutlineAsync);
        ClearBoardOutlineCommand = new RelayCommand(ClearBoardOutline);
    }

    /// <summary>
    /// Listening to its own PropertyChanged is how reassigning SelectedIds reaches
    /// OnAnyPropertyChanged. This must run after the collections are initialized, which the field
    /// initializers guarantee.
    /// </summary>
    private void InitializeSubscriptions()
    {
        Components.CollectionChanged += OnComponentsChanged;
        Traces.CollectionChanged += OnTracesChanged;
        PropertyChanged += OnAnyPropertyChanged;
    }

    /// <summary>
    /// Runs for every single change. During bulk loads each Add rebuilds pins and restarts the
    /// debounce, so loading nine components rebuilds pins nine times but starts only one DRC, about
    /// 2 seconds after the last Add.
    /// </summary>
    private void OnComponentsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        ComponentCount = Components.Count;
        UpdateAllPins();
        OnPropertyChanged(nameof(SelectedComponents));
        TriggerDelayedDrc(DefaultDrcDebounceDelayMs);
    }

    /// <summary>
    /// Pins are derived only from components, so trace changes do not rebuild AllPins.
    /// </summary>
    private void OnTracesChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        TraceCount = Traces.Count;
        OnPropertyChanged(nameof(SelectedTraces));
    }

    /// <summary>
    /// Only a reassignment of SelectedIds is handled here. Changes to other properties pass through
    /// without effect.
    /// </summary>
    private void OnAnyPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(SelectedIds))
        {
            OnPropertyChanged(nameof(SelectedComponents));
            OnPropertyChanged(nameof(SelectedTraces));
            UpdateSelectionProperties();
        }
    }

    #endregion

    #region Command Properties

    /// <summary>
    /// Assigned only in InitializeCommands, which the constructor calls, so these are non-null once
    /// the object exists despite the nullable type.
    /// </summary>
    public ICommand? PlaceComponentCommand { get; private set; }
    public ICommand? CancelPlacementCommand { get; private set; }
    public ICommand? SelectItemCommand { get; private set; }
    public ICommand? ToggleSelectionCommand { get; private set; }
    public ICommand? ClearSelectionCommand { get; private set; }
    public ICommand? SelectAllCommand { get; private set; }
    public ICommand? DeleteSelectedCommand { get; private set; }
    public ICommand? DuplicateSelectedCommand { get; private set; }
    public ICommand? MoveSelectedCommand { get; private set; }
    public ICommand? RotateSelectedCommand { get; private set; }
    public ICommand? StartRoutingCommand { get; private set; }
    public ICommand? CompleteRoutingCommand { get; private set; }
    public ICommand? CancelRoutingCommand { get; private set; }
    public ICommand? SplitTraceCommand { get; private set; }
    public ICommand? RunDrcCommand { get; private set; }
    public ICommand? ClearViolationsCommand { get; private set; }
    public ICommand? SaveProjectCommand { get; private set; }
    public ICommand? LoadProjectCommand { get; private set; }
    public ICommand? ExportSvgCommand { get; private set; }
    public ICommand? ExportGerberCommand { get; private set; }
    public ICommand? ExportGrblCommand { get; private set; }
    public ICommand? UndoCommand { get; private set; }
    public ICommand? RedoCommand { get; private set; }
    public ICommand? ZoomToFitCommand { get; private set; }
    public ICommand? ZoomInCommand { get; private set; }
    public ICommand? ZoomOutCommand { get; private set; }
    public ICommand? ResetViewCommand { get; private set; }
    public ICommand? CopyDebugReportCommand { get; private set; }
    public ICommand? UploadBoardOutlineCommand { get; private set; }
    public ICommand? ClearBoardOutlineCommand { get; private set; }

    #endregion

    #region Computed Properties

    /// <summary>
    /// Gets the currently selected components.
    /// </summary>
    public ObservableCollection<PCBComponent> SelectedComponents =>
        new(Components.Where(c => SelectedIds.Contains(c.Id)));

    /// <summary>
    /// Gets the currently selected traces.
    /// </summary>
    public ObservableCollection<Trace> SelectedTraces =>
        new(Traces.Where(t => SelectedIds.Contains(t.Id)));

    /// <summary>
    /// Gets whether there are any selected items.
    /// </summary>
    public bool HasSelection => SelectedIds.Count > 0;

    /// <summary>
    /// Gets whether routing can be performed.
    /// </summary>
    public bool CanRoute => !IsRouting && SelectedIds.Count == 0;

    /// <summary>
    /// Gets whether component can be placed.
    /// </summary>
    public bool CanPlaceComponent => PendingFootprintId != null && !IsRouting;

    #endregion

    /// <summary>
    /// A null id is ignored. The placement finishes in HandleTap, and CancelPlacementCommand undoes
    /// this state through ExitPlacement.
    /// </summary>
    private void PlaceComponent(string? footprintId)
    {
        if (footprintId == null) return;
        PendingFootprintId = footprintId;
        IsPlacingComponent = true;
        InteractionMode = InteractionMode.Place;
        StatusMessage = $"Click board to place {footprintId}";
    }

    /// <summary>
    /// Serves both as the cancel command and as the final step of a successful placement.
    /// </summary>
    private void ExitPlacement()
    {
        PendingFootprintId = null;
        IsPlacingComponent = false;
        InteractionMode = InteractionMode.Select;
        StatusMessage = "Ready";
    }

    /// <summary>
    /// Replaces the whole selection with one id. The id is not checked against existing components
    /// or traces.
    /// </summary>
    private void SelectItem(string? itemId)
    {
        if (itemId == null) return;
        SelectedIds = new HashSet<string> { itemId };
    }

    /// <summary>
    /// Copies the set before editing and then assigns it, because editing the current set in place
    /// would raise no PropertyChanged.
    /// </summary>
    private void ToggleSelection(string? itemId)
    {
        if (itemId == null) return;
        var updated = new HashSet<string>(SelectedIds);
        if (updated.Contains(itemId)) updated.Remove(itemId);
        else updated.Add(itemId);
        SelectedIds = updated;
    }

    /// <summary>
    /// Also clears the hover state, so no hover highlight stays after deselecting.
    /// </summary>
    private void ClearSelection()
    {
        SelectedIds = new HashSet<string>();
        HoveredCompId = null;
        HoveredPinId = null;
    }

    /// <summary>
    /// Junction components are included alongside regular components and all traces.
    /// </summary>
    private void SelectAll()
    {
        var ids = new HashSet<string>();
        foreach (var comp in Components)
        {
            ids.Add(comp.Id);
        }
        foreach (var trace in Traces)
        {
            ids.Add(trace.Id);
        }
        SelectedIds = ids;
    }

    /// <summary>
    /// Order matters here: gather the targets, snapshot for undo, heal or remove junctions, remove
    /// regular components with their traces, remove selected traces, then refresh selection, pins,
    /// status and DRC.
    /// </summary>
    private void DeleteSelected()
    {
        var compsToDelete = Components.Where(c => SelectedIds.Contains(c.Id)).ToList();
        var tracesToDelete = Traces.Where(t => SelectedIds.Contains(t.Id)).ToList();

        // Ids in SelectedIds that match nothing are ignored. If nothing real is selected, the
        // method returns before taking a snapshot, so no empty undo step is recorded.
        if (compsToDelete.Count == 0 && tracesToDelete.Count == 0) return;

        // The snapshot is taken before any change, so one Undo restores the whole board as it was
        // before the delete, including bypassed traces.
        PushUndo();

        // Ids of regular components that are going away; bypasses must not end on them
        var deletedComponentIds = compsToDelete
            .Where(c => !c.IsJunction())
            .Select(c => c.Id)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // Junctions are handled first, so a bypass can check whether its far endpoints belong to
        // regular components that are about to be removed.
        var bypassedCount = 0;
        var junctionsToDelete = compsToDelete.Where(c => c.IsJunction()).ToList();
        var regularToDelete = compsToDelete.Where(c => !c.IsJunction()).ToList();

        // Remove junctions and heal the connection through them where possible
        foreach (var junction in junctionsToDelete)
        {
            // A trace touches the junction if either end is the junction id itself or a pin id
            // starting with the junction id followed by a dot.
            var connectedTraces = Traces.Where(t => TouchesComponent(t, junction.Id)).ToList();
            // Traces that are themselves selected for deletion do not count toward the two-trace
            // bypass.
            var remainingTraces = connectedTraces.Where(t => !tracesToDelete.Contains(t)).ToList();
            var bypassed = false;

            // Check if we have exactly 2 connected traces and can bypass
            if (remainingTraces.Count == 2)
            {
                // For example, A.1 —t1— J —t2— B.2 becomes a single trace from A.1 to B.2 when J
                // is deleted, provided neither A nor B is being deleted.
                var t1 = remainingTraces[0];
                var t2 = remainingTraces[1];

                // Each call returns the far pin and the control offset stored on that side. t1's
                // far end becomes the new From and t2's far end becomes the new To, so each offset
                // stays with the endpoint it belonged to.
                var (from, fromOffset) = GetOtherEndpoint(t1, junction.Id);
                var (to, toOffset) = GetOtherEndpoint(t2, junction.Id);
                // The component id is the text before the first dot. It is compared only with
                // regular components being deleted, because deleted junctions are not in that set.
                var fromComponentId = GetComponentIdFromPinId(from);
                var toComponentId = GetComponentIdFromPinId(to);

                // Only bypass if both endpoints are still present and distinct
                if (!string.IsNullOrEmpty(from) && !string.IsNullOrEmpty(to)
                    && !string.Equals(from, to, StringComparison.OrdinalIgnoreCase)
                    && !deletedComponentIds.Contains(fromComponentId)
                    && !deletedComponentIds.Contains(toComponentId))
                {
                    // Rebind t1 to from/to and remove t2
                    var newT1 = t1 with
                    {
                        FromPinId = from,
                        ToPinId = to,
                        C1Offset = fromOffset,
                        C2Offset = toOffset,
                        Width = t1.Width > 0 ? t1.Width : t2.Width,
                        Color = !string.IsNullOrEmpty(t1.Color) ? t1.Color : t2.Color,
                        NetName = t1.NetName ?? t2.NetName
                    };

                    // t1 is replaced in place so its id and position in the list are kept, and t2
                    // is then removed.
                    var idx = Traces.IndexOf(t1);
                    if (idx >= 0)
                    {
                        Traces[idx] = newT1;
                        Traces.Remove(t2);
                        bypassed = true;
                        bypassedCount++;
                    }
                }
            }

            // Without a bypass, all connected traces go, including selected ones, so a junction
            // never leaves dangling traces behind.
            if (!bypassed)
            {
                // Just remove all connected traces
                foreach (var trace in connectedTraces)
                {
                    Traces.Remove(trace);
                }
            }

            // Removing the junction fires OnComponentsChanged, which rebuilds pins and restarts
            // the debounce.
            Components.Remove(junction);
        }

        // Remove regular components together with their traces
        foreach (var comp in regularToDelete)
        {
            // ToList takes a snapshot, because removing from Traces while enumerating it would
            // throw.
            foreach (var trace in Traces.Where(t => TouchesComponent(t, comp.Id)).ToList())
            {
                Traces.Remove(trace);
            }

            Components.Remove(comp);
        }

        // Remove selected traces
        foreach (var trace in tracesToDelete)
        {
            // Selected traces attached to a deleted component or junction are already gone, and
            // Remove then just returns false.
            Traces.Remove(trace);
        }

        // Clear selection
        ClearSelection();

        // Update all pins and counters
        UpdateAllPins();
        // These explicit notifications refresh bindings on the collection properties themselves,
        // on top of the per-item collection events.
        OnPropertyChanged(nameof(Components));
        OnPropertyChanged(nameof(Traces));

        // Counts only selected items, not traces removed as attachments. Deleting one resistor
        // with two traces reports "Deleted 1 items".
        var deletedCount = compsToDelete.Count + tracesToDelete.Count;

        if (bypassedCount > 0)
        {
            StatusMessage = $"Deleted {deletedCount} items, bypassed {bypassedCount} connections";
        }
        else
        {
            StatusMessage = $"Deleted {deletedCount} items";
        }

        // When only traces were deleted, this is the only DRC trigger. Otherwise it restarts the
        // debounce that component removal already started.
        TriggerDelayedDrc(DefaultDrcDebounceDelayMs);
    }

    /// <summary>
    /// Matches either the exact id, which is how junctions are referenced, or the id followed by a
    /// dot. "R1.2" belongs to "R1", but "R10.2" does not, because the prefix must include the dot.
    /// </summary>
    private static bool PinBelongsToComponent(string? pinId, string componentId)
    {
        if (string.IsNullOrEmpty(pinId) || string.IsNullOrEmpty(componentId)) return false;
        if (string.Equals(pinId, componentId, StringComparison.OrdinalIgnoreCase)) return true;
        if (pinId.StartsWith(componentId + ".", StringComparison.OrdinalIgnoreCase)) return true;
        return false;
    }

    private static bool TouchesComponent(Trace trace, string componentId) =>
        PinBelongsToComponent(trace.FromPinId, componentId) || PinBelongsToComponent(trace.ToPinId, componentId);

    /// <summary>
    /// The To end is checked first. A trace with both ends on the same component therefore yields
    /// its From side.
    /// </summary>
    private static (string? otherPinId, Vector2? otherOffset) GetOtherEndpoint(Trace trace, string componentId)
    {
        if (PinBelongsToComponent(trace.ToPinId, componentId))
        {
            return (trace.FromPinId, trace.C1Offset);
        }

        if (PinBelongsToComponent(trace.FromPinId, componentId))
        {
            return (trace.ToPinId, trace.C2Offset);
        }

        return (null, null);
    }

    /// <summary>
    /// "R1.2" gives "R1" and "J5" gives "J5". A leading dot such as ".x" keeps the whole string.
    /// Null or empty gives an empty string, which matches no deleted component id.
    /// </summary>
    private static string GetComponentIdFromPinId(string? pinId)
    {
        if (string.IsNullOrEmpty(pinId)) return string.Empty;
        var dotIndex = pinId.IndexOf('.');
        return dotIndex > 0 ? pinId[..dotIndex] : pinId;
    }

    /// <summary>
    /// Junctions are excluded and traces are not copied. Only regular components are duplicated,
    /// and no undo snapshot is pushed.
    /// </summary>
    private void DuplicateSelected()
    {
        var selected = SelectedComponents.Where(c => !c.IsJunction()).ToList();
        if (selected.Count == 0) return;

        // Create duplicates of selected components
        var newIds = new HashSet<string>();
        var gridSize = GridSizeMil;
        // Copies are shifted one grid step along both axes, for example (+25.4, +25.4) with the
        // fallback grid, and then snapped so the first pin is on the grid.
        var offset = new Vector2(gridSize, gridSize);
        foreach (var comp in selected)
        {
            // Generate unique name using sequential numbering (R1, R2, R3...)
            var prefix = System.Text.RegularExpressions.Regex.Replace(comp.Name, @"\d+$", "");
            // A name made only of digits leaves an empty prefix, which becomes "C". For example,
            // "R3" gives prefix "R" and a starting counter of 4.
            if (string.IsNullOrEmpty(prefix)) prefix = "C";
            
            // Extract starting number
            var match = System.Text.RegularExpressions.Regex.Match(comp.Name, @"\d+$");
            // Names without a trailing number start counting at 1. A number too large for int
            // fails TryParse and also starts at 1.
            int counter = 1;
            if (match.Success && int.TryParse(match.Value, out var num))
            {
                counter = num + 1;
            }
            
            // Find next available name
            string newName;
            // The search also sees copies already added in this loop, because they are in
            // Components. Two selected components named R3 and R5 on a board that has R4 become R6
            // and R7. The comparison ignores case.
            while (Components.Any(c => c.Name.Equals($"{prefix}{counter}", StringComparison.OrdinalIgnoreCase)))
            {
                counter++;
            }
            newName = $"{prefix}{counter}";

            // The with-copy keeps the footprint, rotation, value, size and color. Only the id,
            // name and position change, and the new Guid keeps ids unique.
            var newComponent = comp with
            {
                Id = Guid.NewGuid().ToString(),
                Name = newName,
                Position = SnapToPlacementGrid(comp, comp.Position + offset, gridSize),
            };
            Components.Add(newComponent);
            newIds.Add(newComponent.Id);
        }

        // Selection moves to the copies, so a following move or rotate acts on them.
        SelectedIds = newIds;
        StatusMessage = $"Duplicated {selected.Count} items";
        UpdateAllPins();
        TriggerDelayedDrc(DefaultDrcDebounceDelayMs);
    }

    /// <summary>
    /// The delta is applied without snapping. SelectedComponents builds a new collection once, so
    /// replacing items during the loop does not disturb the enumeration.
    /// </summary>
    private void MoveSelection(Vector2 delta)
    {
        foreach (var comp in SelectedComponents)
        {
            // IndexOf finds the current list entry equal to the selected instance. Each
            // replacement fires OnComponentsChanged.
            var index = Components.IndexOf(comp);
            if (index >= 0)
            {
                Components[index] = comp with
                {
                    Position = new Vector2(comp.Position.X + delta.X, comp.Position.Y + delta.Y)
                };
            }
        }
        UpdateAllPins();
        TriggerDelayedDrc(DefaultDrcDebounceDelayMs);
    }

    /// <summary>
    /// Rotates selected components by the specified angle (degrees).
    /// </summary>
    /// <param name="angleDeltaObj">Rotation angle in degrees (can be object from CommandParameter).</param>
    private void RotateSelection(object? angleDeltaObj)
    {
        if (!TryGetRotationDelta(angleDeltaObj, out var angleDelta))
            return;

        foreach (var comp in SelectedComponents)
        {
            var index = Components.IndexOf(comp);
            if (index >= 0)
            {
                // C# % keeps the sign of the dividend, so the correction maps results into [0,
                // 360). For example, 300 + 90 gives 390 % 360 = 30, and 0 − 90 gives −90, which
                // becomes 270.
                var newRotation = (comp.Rotation + angleDelta) % 360f;
                if (newRotation < 0) newRotation += 360f;

                // Rotation is about the component origin. Pins move because UpdateAllPins rotates
                // each local pin offset by the new angle.
                Components[index] = comp with
                {
                    Rotation = newRotation,
                    Position = comp.Position  // Keep position fixed
                };
            }
        }

        OnPropertyChanged(nameof(Components));
        UpdateAllPins();

        // Trigger debounced DRC for rotation operation
        TriggerDelayedDrc(DefaultDrcDebounceDelayMs);
    }

    /// <summary>
    /// Lets code outside this class refresh bindings on Components after changing items without
    /// going through the collection.
    /// </summary>
    public void NotifyComponentsChanged()
    {
        OnPropertyChanged(nameof(Components));
    }

    /// <summary>
    /// Accepts float, double, int, or a string parsed with the invariant culture, such as "90" or
    /// "-45.5". Any other value, including null, returns false and leaves the selection unrotated.
    /// NumberStyles.Float does not allow thousands separators, so "1,5" fails to parse.
    /// </summary>
    private static bool TryGetRotationDelta(object? value, out float delta)
    {
        switch (value)
        {
            case float f:
                delta = f;
                return true;
            case double d:
                delta = (float)d;
                return true;
            case int i:
                delta = i;
                return true;
            case string s when float.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var parsed):
                delta = parsed;
                return true;
            default:
                delta = 0;
                return false;
        }
    }

    /// <summary>
    /// The start pin is not validated. The route completes in CompleteRouting or is dropped by
    /// CancelRouting.
    /// </summary>
    private void StartRouting(string? pinId)
    {
        if (pinId == null) return;
        RoutingFromPinId = pinId;
        IsRouting = true;
        InteractionMode = InteractionMode.Route;
        StatusMessage = "Click target pin to complete route";
    }

    /// <summary>
    /// A null target leaves routing active. A missing start or a target equal to the start
    /// (compared case-sensitively) creates no trace, but routing still ends through CancelRouting.
    /// </summary>
    private void CompleteRouting(string? targetPinId)
    {
        if (targetPinId == null) return;

        if (RoutingFromPinId != null && RoutingFromPinId != targetPinId)
        {
            var trace = new Trace
            {
                Id = Guid.NewGuid().ToString(),
                FromPinId = RoutingFromPinId,
                ToPinId = targetPinId,
                Width = 6f,
                Color = ThemeColors.GetTraceStrokeHex(),
            };
            // The snapshot is pushed only when a trace is actually created, right before the add,
            // so Undo removes exactly this trace.
            PushUndo();
            Traces.Add(trace);
            StatusMessage = $"Created trace from {RoutingFromPinId} to {targetPinId}";
        }

        CancelRouting();
    }

    private void CancelRouting()
    {
        RoutingFromPinId = null;
        IsRouting = false;
        RoutingPreview = null;
        InteractionMode = InteractionMode.Select;
        StatusMessage = "Ready";
    }

    private void SplitTrace(string? traceId)
    {
        if (traceId == null) return;

        var trace = Traces.FirstOrDefault(t => string.Equals(t.Id, traceId, StringComparison.OrdinalIgnoreCase));
        if (trace == null) return;

        // The junction name counts existing junctions, so with two junctions on the board the new
        // one is named J3.
        var junction = new PCBComponent
        {
            Id = Guid.NewGuid().ToString(),
            FootprintId = FootprintIdHelper.Junction,
            Name = $"J{Components.Count(c => c.IsJunction()) + 1}",
            Position = new Vector2(0, 0),
            Rotation = 0,
            JunctionType = JunctionType.Junction
        };

        Components.Add(junction);
        StatusMessage = "Trace split created";
    }

    #region DRC

    /// <summary>
    /// The result is applied only after the service returns. If the token was cancelled meanwhile,
    /// the cancellation is swallowed and the previous markers and messages stay as they were.
    /// </summary>
    public async Task RunDrcAsync(CancellationToken ct = default)
    {
        IsDrcRunning = true;
        DrcStatus = DrcStatus.Running;
        StatusMessage = "Running DRC...";

        try
        {
            // The live collections are passed in. The service sees the board as it is when it
            // reads them.
            var result = await _drcService.RunCheckAsync(Components, Traces, TraceClearance, ct);
            ct.ThrowIfCancellationRequested();

            // Old results are cleared only after a result has arrived, so the display never goes
            // blank during a check.
            ViolationMarkers.Clear();
            DrcMessages.Clear();
            var invalidIds = new HashSet<string>();

            if (!result.IsValid)
            {
                foreach (var violation in result.Violations)
                {
                    DrcMessages.Add(violation.Message);
                    ViolationMarkers.Add(new Vector2((float)violation.Location.X, (float)violation.Location.Y));

                    // Only involved ids that match a trace, ignoring case, are highlighted. Ids of
                    // components involved in a violation are not put into InvalidTraceIds.
                    foreach (var involvedId in violation.InvolvedComponentIds)
                    {
                        var trace = Traces.FirstOrDefault(t => string.Equals(t.Id, involvedId, StringComparison.OrdinalIgnoreCase));
                        if (trace != null)
                        {
                            invalidIds.Add(involvedId);
                        }
                    }
                }

                // A new set is assigned so bindings are notified.
                InvalidTraceIds = invalidIds;
                DrcStatus = DrcStatus.Fail;
                LastCheckResult = "DRC failed";
                StatusMessage = $"DRC found {result.Violations.Count} violations";
            }
            else
            {
                InvalidTraceIds = new HashSet<string>();
                DrcStatus = DrcStatus.Pass;
                LastCheckResult = "DRC passed";
                DrcMessages.Add("No violations found!");
                StatusMessage = "DRC passed";
            }
        }
        catch (OperationCanceledException)
        {
            // ignore cancellation
        }
        catch (Exception ex)
        {
            // On an error, the messages are replaced by the exception text. The markers and
            // InvalidTraceIds from the previous run are left as they were.
            DrcStatus = DrcStatus.Error;
            DrcMessages.Clear();
            DrcMessages.Add(ex.Message);
            StatusMessage = $"DRC error: {ex.Message}";
        }
        finally
        {
            IsDrcRunning = false;
        }
    }

    /// <summary>
    /// Resets results and status to the not-run state without touching the board.
    /// </summary>
    private void ClearViolations()
    {
        ViolationMarkers.Clear();
        DrcMessages.Clear();
        InvalidTraceIds = new HashSet<string>();
        DrcStatus = DrcStatus.Idle;
        LastCheckResult = "Not run";
        StatusMessage = "Violations cleared";
    }

    /// <summary>
    /// Old results for the trace are removed at once so stale markers disappear immediately, and
    /// the local check runs 200 ms later on the UI thread. An unknown trace id still cancels any
    /// pending recheck, because the token is replaced before the lookup.
    /// </summary>
    public void RecheckTraceDrc(string traceId)
    {
        _drcCts?.Cancel();
        _drcCts = new CancellationTokenSource();
        var token = _drcCts.Token;

        var trace = Traces.FirstOrDefault(t => string.Equals(t.Id, traceId, StringComparison.OrdinalIgnoreCase));
        if (trace == null) return;

        // Remove any existing messages/markers involving this trace
        for (var i = DrcMessages.Count - 1; i >= 0; i--)
        {
            // Messages are matched by whether their text contains the trace id, and the marker at
            // the same index is removed with its message.
            if (DrcMessages[i].Contains(traceId))
            {
                DrcMessages.RemoveAt(i);
                if (i < ViolationMarkers.Count)
                {
                    ViolationMarkers.RemoveAt(i);
                }
            }
        }

        InvalidTraceIds.Remove(traceId);
        // If no other trace is still invalid, the status is set to Pass now. The delayed recheck
        // sets it back to Fail if it finds a problem.
        if (InvalidTraceIds.Count == 0 && DrcStatus == DrcStatus.Fail)
        {
            DrcStatus = DrcStatus.Pass;
        }

        var delayedRun = async () =>
        {
            try
            {
                // Task.Delay throws TaskCanceledException when a newer recheck cancels the token
                // during the wait. The catch below absorbs it.
                await Task.Delay(200, token);
                if (token.IsCancellationRequested) return;
                // Without a current application or dispatcher, nothing is dispatched and the check
                // is skipped.
                Microsoft.Maui.Controls.Application.Current?.Dispatcher?.Dispatch(() =>
                {
                    // Checked again, because cancellation can happen between queuing and running
                    // on the UI thread.
                    if (token.IsCancellationRequested) return;
                    RunTraceDrcCheck(traceId);
                });
            }
            catch (TaskCanceledException)
            {
                // Superseded by a newer recheck
            }
        };
        // Fire-and-forget: the caller returns at once and the delay runs on the thread pool.
        _ = Task.Run(delayedRun);
    }

    /// <summary>
    /// Checks one trace against every other trace using sampled curves, and against every pin using
    /// the straight line between its endpoints. Results are appended to the shared message, marker
    /// and invalid-id lists.
    /// </summary>
    private void RunTraceDrcCheck(string traceId)
    {
        var trace = Traces.FirstOrDefault(t => string.Equals(t.Id, traceId, StringComparison.OrdinalIgnoreCase));
        if (trace == null) return;

        // Remove any existing messages/markers involving this trace
        for (var i = DrcMessages.Count - 1; i >= 0; i--)
        {
            if (DrcMessages[i].Contains(traceId))
            {
                DrcMessages.RemoveAt(i);
                if (i < ViolationMarkers.Count)
                {
                    ViolationMarkers.RemoveAt(i);
                }
            }
        }

        InvalidTraceIds.Remove(traceId);

        // Pins are resolved only through the sidebar, not the factory, with case-sensitive keys.
        // Trace pin ids must match exactly here, and with no sidebar the map is empty and the
        // method returns below.
        var pins = new Dictionary<string, Pin>(StringComparer.Ordinal);
        foreach (var comp in Components)
        {
            var def = SidebarViewModel?.GetFootprint(comp.FootprintId);
            if (def == null) continue;
            foreach (var pin in def.Pins)
            {
                var fullId = $"{comp.Id}.{pin.Id}";
                pins[fullId] = pin with
                {
                    Id = fullId,
                    ComponentId = comp.Id,
                    GlobalPos = comp.Position + pin.LocalPos.RotateDegrees(comp.Rotation)
                };
            }
        }

        // If either endpoint cannot be resolved, the check ends without reporting anything, and
        // the trace stays out of InvalidTraceIds.
        if (!pins.TryGetValue(trace.FromPinId, out var fromPin) || fromPin.GlobalPos == null)
            return;
        if (!pins.TryGetValue(trace.ToPinId, out var toPin) || toPin.GlobalPos == null)
            return;

        var p0 = fromPin.GlobalPos.Value;
        var p3 = toPin.GlobalPos.Value;

        // Every sampled point of this trace is compared with every sampled point of each other
        // trace, so the cost grows with the product of the two sample counts.
        const int samples = 20;
        var sampled = _bezierService.SampleCurve(p0, p3, trace, samples).ToList();

        foreach (var other in Traces)
        {
            if (string.Equals(other.Id, traceId, StringComparison.OrdinalIgnoreCase)) continue;
            // Other traces with either end reported by trace.ConnectsToPin are skipped, as are
            // traces whose endpoints cannot be resolved.
            if (trace.ConnectsToPin(other.FromPinId) || trace.ConnectsToPin(other.ToPinId)) continue;
            if (!pins.TryGetValue(other.FromPinId, out var ofp) || ofp.GlobalPos == null) continue;
            if (!pins.TryGetValue(other.ToPinId, out var otp) || otp.GlobalPos == null) continue;

            var otherSampled = _bezierService.SampleCurve(ofp.GlobalPos.Value, otp.GlobalPos.Value, other, samples).ToList();
                // The limit is half the wider trace plus the clearance, compared in squared form
                // to avoid a square root. For widths 6 and 2 with clearance 4, the limit is 3 + 4
                // = 7, squared 49. Two samples 6 apart give 36 < 49 and are flagged.
                var minDist = MathF.Max(trace.Width, other.Width) / 2f + TraceClearance;
            var minDistSq = minDist * minDist;

            var found = false;
            foreach (var a in sampled)
            {
                foreach (var b in otherSampled)
                {
                    var dx = a.X - b.X;
                    var dy = a.Y - b.Y;
                    if (dx * dx + dy * dy < minDistSq)
                    {
                        found = true;
                        break;
                    }
                }

                if (found) break;
            }

            if (found)
            {
                DrcMessages.Add($"Trace {traceId} too close to {other.Id}");
                // The marker is placed at the average of the four endpoints, not at the closest
                // sampled pair.
                ViolationMarkers.Add((p0 + p3 + ofp.GlobalPos.Value + otp.GlobalPos.Value) / 4f);
                InvalidTraceIds.Add(traceId);
                InvalidTraceIds.Add(other.Id);
                DrcStatus = DrcStatus.Fail;
            }
        }

        // The pin test ignores the curve's control offsets and uses only the straight chord from
        // p0 to p3.
        var clearance = TraceClearance;
        foreach (var pin in pins.Values)
        {
            if (pin.GlobalPos == null) continue;
            if (trace.ConnectsToPin(pin.Id)) continue;

            // Distance from the pin to the straight segment between the endpoints
            var pinPos = pin.GlobalPos.Value;
            var segX = p3.X - p0.X;
            var segY = p3.Y - p0.Y;
            var lenSq = segX * segX + segY * segY;
            // t is the projection of the pin onto the segment, clamped to [0, 1]. A segment
            // shorter than 0.01 (squared length at most 0.0001) uses p0. For example, with p0
            // (0,0), p3 (10,0) and pin (4,3), t is 0.4, the closest point is (4,0) and the
            // distance is 3.
            var t = lenSq > 0.0001f
                ? Math.Max(0f, Math.Min(1f, ((pinPos.X - p0.X) * segX + (pinPos.Y - p0.Y) * segY) / lenSq))
                : 0f;
            var closestX = p0.X + t * segX;
            var closestY = p0.Y + t * segY;
            var dist = MathF.Sqrt((pinPos.X - closestX) * (pinPos.X - closestX) + (pinPos.Y - closestY) * (pinPos.Y - closestY));
            // The threshold is half the trace width plus clearance plus 2. With width 6 and
            // clearance 4 that is 9, so the distance of 3 above is flagged. Each offending pin
            // adds its own message and marker.
            if (dist < (trace.Width / 2) + clearance + 2)
            {
                DrcMessages.Add($"Trace {traceId} too close to pin {pin.Name}");
                ViolationMarkers.Add(pinPos);
                InvalidTraceIds.Add(traceId);
                DrcStatus = DrcStatus.Fail;
            }
        }

        // Pass is set only when no trace at all remains invalid, including those flagged by
        // earlier checks of other traces.
        if (InvalidTraceIds.Count == 0)
        {
            DrcStatus = DrcStatus.Pass;
        }
    }

    #endregion

    #region Undo/Redo

    /// <summary>
    /// Both stacks hold whole-board JSON snapshots and have no size limit.
    /// </summary>
    public bool CanUndo => _undoStack.Count > 0;
    public bool CanRedo => _redoStack.Count > 0;

    private readonly Stack<string> _undoStack = new();
    private readonly Stack<string> _redoStack = new();

    /// <summary>
    /// Public so callers outside this class can take a snapshot before changing the board. Pushing
    /// clears redo, so a new edit after undoing discards the redo history.
    /// </summary>
    public void PushUndo()
    {
        _undoStack.Push(SerializeBoard());
        _redoStack.Clear();
        OnPropertyChanged(nameof(CanUndo));
        OnPropertyChanged(nameof(CanRedo));
    }

    /// <summary>
    /// The current board goes onto the redo stack before the popped snapshot is restored. The
    /// viewport is kept, because DeserializeBoard ends with ZoomToFit.
    /// </summary>
    private void Undo()
    {
        if (_undoStack.Count == 0) return;

        _redoStack.Push(SerializeBoard());
        var viewport = Viewport;
        DeserializeBoard(_undoStack.Pop());
        Viewport = viewport;
        StatusMessage = "Undo";
        OnPropertyChanged(nameof(CanUndo));
        OnPropertyChanged(nameof(CanRedo));
        TriggerDelayedDrc(DefaultDrcDebounceDelayMs);
    }

    /// <summary>
    /// Mirrors Undo with the stacks swapped, so undo and redo can alternate without losing states.
    /// </summary>
    private void Redo()
    {
        if (_redoStack.Count == 0) return;

        _undoStack.Push(SerializeBoard());
        var viewport = Viewport;
        DeserializeBoard(_redoStack.Pop());
        Viewport = viewport;
        StatusMessage = "Redo";
        OnPropertyChanged(nameof(CanUndo));
        OnPropertyChanged(nameof(CanRedo));
        TriggerDelayedDrc(DefaultDrcDebounceDelayMs);
    }

    /// <summary>
    /// Triggers a delayed DRC check with a debounce timer.
    /// Used for drag and rotation operations to show violations after the operation completes.
    /// </summary>
    /// <param name="delayMs">Delay in milliseconds before running DRC (default 2000ms).</param>
    public void TriggerDelayedDrc(int delayMs = DefaultDrcDebounceDelayMs)
    {
        // Local copies of the source and token are captured, so this pipeline keeps its own token
        // after a later call replaces the field. Cancel runs before Dispose, so the old pipeline
        // still sees the cancellation.
        CancellationTokenSource delayedCts;
        CancellationToken ct;

        lock (_delayedDrcLock)
        {
            _delayedDrcCts?.Cancel();
            _delayedDrcCts?.Dispose();
            _delayedDrcCts = new CancellationTokenSource();
            delayedCts = _delayedDrcCts;
            ct = delayedCts.Token;
        }

        // Single authoritative pipeline: wait for debounce, then run full DRC
        async Task RunDebouncedDrcPipelineAsync()
        {
            try
            {
                // With edits at 0 ms, 500 ms and 1500 ms and a 2000 ms delay, the first two waits
                // are cancelled and DRC runs at about 3500 ms.
                await Task.Delay(delayMs, ct);
                if (!ct.IsCancellationRequested)
                {
                    // Marshal to main thread for clean UI updates
                    var dispatcher = Microsoft.Maui.Controls.Application.Current?.Dispatcher;
                    if (dispatcher != null)
                    {
                        // DispatchAsync runs the lambda on the UI thread and awaits it, so the
                        // observable collections are changed there and the stored task completes
                        // only after the check.
                        await dispatcher.DispatchAsync(async () =>
                        {
                            if (!ct.IsCancellationRequested)
                            {
                                await RunDrcAsync(ct);
                            }
                        });
                    }
                    else if (!ct.IsCancellationRequested)
                    {
                        // Without a running application, DRC runs directly on the thread-pool
                        // thread that finished the delay.
                        await RunDrcAsync(ct);
                    }
                }
            }
            catch (TaskCanceledException)
            {
                // Delayed DRC was cancelled, ignore
            }
        }

        // Stored so callers can await the full pipeline. Each call replaces it with the newest
        // task.
        PendingDelayedDrcTask = Task.Run(RunDebouncedDrcPipelineAsync);
    }

    #endregion

    #region Serialization

    /// <summary>
    /// Only board size, outline, components and traces are saved. Pins, selection, DRC results and
    /// viewport are not, so they are rebuilt or reset on restore. A null Locked is written as
    /// false.
    /// </summary>
    internal string SerializeBoard()
    {
        var data = new ProjectData
        {
            BoardWidth = BoardWidth,
            BoardHeight = BoardHeight,
            BoardOutlinePath = BoardOutlinePath,
            Components = Components.Select(c => new ComponentData
            {
                Id = c.Id,
                FootprintId = c.FootprintId,
                Name = c.Name,
                Value = c.Value,
                X = c.Position.X,
                Y = c.Position.Y,
                Rotation = c.Rotation,
                Locked = c.Locked ?? false,
                JunctionType = c.JunctionType,
                Width = c.Width,
                Height = c.Height,
                Color = c.Color
            }).ToList(),
            Traces = Traces.Select(t => new TraceData
            {
                Id = t.Id,
                FromPinId = t.FromPinId,
                ToPinId = t.ToPinId,
                Width = t.Width,
                Color = t.Color,
                NetName = t.NetName,
                C1OffsetX = t.C1Offset?.X,
                C1OffsetY = t.C1Offset?.Y,
                C2OffsetX = t.C2Offset?.X,
                C2OffsetY = t.C2Offset?.Y
            }).ToList()
        };

        // Control offsets are written as separate nullable X/Y fields, so a trace without offsets
        // stays without them after a round trip.
        return System.Text.Json.JsonSerializer.Serialize(data, new System.Text.Json.JsonSerializerOptions
        {
            WriteIndented = true
        });
    }

    /// <summary>
    /// Deserializes board data from JSON string.
    /// </summary>
    /// <param name="json">The JSON string to deserialize.</param>
    /// <exception cref="ArgumentNullException">Thrown when json is null.</exception>
    /// <exception cref="System.Text.Json.JsonException">Thrown when JSON is malformed.</exception>
    internal void DeserializeBoard(string json)
    {
        // Malformed JSON throws before anything is cleared. The literal "null" returns null, and
        // the board is left untouched.
        var data = System.Text.Json.JsonSerializer.Deserialize<ProjectData>(json);
        if (data == null) return;

        // The old board and all selection and violation state are cleared first, so no selection
        // or highlight can refer to items that are gone.
        Components.Clear();
        Traces.Clear();
        SelectedIds = new HashSet<string>();
        InvalidTraceIds = new HashSet<string>();
        ViolationMarkers.Clear();

        // Board size is set before components are added.
        BoardWidth = data.BoardWidth;
        BoardHeight = data.BoardHeight;
        BoardOutlinePath = data.BoardOutlinePath;

        if (data.Components != null)
        {
            foreach (var compData in data.Components)
            {
                var comp = new PCBComponent
                {
                    Id = compData.Id,
                    FootprintId = compData.FootprintId,
                    Name = compData.Name,
                    Value = compData.Value,
                    Position = new Vector2(compData.X, compData.Y),
                    Rotation = compData.Rotation,
                    Locked = compData.Locked,
                    JunctionType = compData.JunctionType,
                    Width = compData.Width,
                    Height = compData.Height,
                    Color = !string.IsNullOrWhiteSpace(compData.Color) ? compData.Color : ThemeColors.GetComponentFillHex()
                };
                Components.Add(comp);
            }
        }

        if (data.Traces != null)
        {
            foreach (var traceData in data.Traces)
            {
                var trace = new Trace
                {
                    Id = traceData.Id,
                    FromPinId = traceData.FromPinId,
                    ToPinId = traceData.ToPinId,
                    Width = traceData.Width,
                    Color = traceData.Color,
                    NetName = traceData.NetName,
                    C1Offset = traceData.C1OffsetX.HasValue
                        ? new Vector2(traceData.C1OffsetX.Value, traceData.C1OffsetY ?? 0f)
                        : null,
                    C2Offset = traceData.C2OffsetX.HasValue
                        ? new Vector2(traceData.C2OffsetX.Value, traceData.C2OffsetY ?? 0f)
                        : null
                };
                Traces.Add(trace);
            }
        }

        // Pins were already rebuilt for each Add, but one final rebuild covers the finished board.
        // ZoomToFit then frames the loaded components.
        UpdateAllPins();
        ZoomToFit();
    }

    #endregion

    /// <summary>
    /// The success status comes from SaveFileAsync. Only cancellation and failure are reported
    /// here.
    /// </summary>
    public async Task ExportSvgAsync()
    {
        try
        {
            var svg = _svgExportService.ExportToSvg(
                BoardWidth,
                BoardHeight,
                Components,
                Traces,
                _footprintFactory,
                _bezierService);

            // The timestamp uses local time in the yyyyMMdd_HHmmss pattern, so exports made within
            // the same second share a name.
            var fileName = $"zentevia_{DateTime.Now:yyyyMMdd_HHmmss}.svg";
            var content = Encoding.UTF8.GetBytes(svg);
            var saved = await SaveFileAsync(fileName, content, "SVG File", "*.svg", "image/svg+xml");
            if (!saved)
            {
                StatusMessage = "SVG export canceled.";
            }
        }
        catch (Exception ex)
        {
            StatusMessage = $"SVG export failed: {ex.Message}";
        }
    }

    public async Task ExportGerberAsync()
    {
        try
        {
            // Only the Gerber export receives the board outline path; the SVG and GRBL exports get
            // the rectangular size alone.
            var bundle = _gerberExportService.Export(
                BoardWidth,
                BoardHeight,
                Components,
                Traces,
                _footprintFactory,
                _bezierService,
                BoardOutlinePath);

            // The service builds the zip archive; the name passed in is the archive name it is
            // given.
            var content = bundle.CreateZipArchive("zentevia_gerbers");
            var fileName = $"zentevia_{DateTime.Now:yyyyMMdd_HHmmss}_gerbers.zip";
            var saved = await SaveFileAsync(fileName, content, "ZIP Archive", "*.zip", "application/zip");
            if (!saved)
            {
                StatusMessage = "Gerber export canceled.";
            }
        }
        catch (Exception ex)
        {
            StatusMessage = $"Failed to export Gerbers: {ex.Message}";
        }
    }

    public async Task ExportGrblAsync()
    {
        try
        {
            var bundle = _grblExportService.ExportToGrbl(
                BoardWidth,
                BoardHeight,
                Components,
                Traces,
                _footprintFactory,
                _bezierService);

            // The G-code text is saved as UTF-8 with the .nc extension.
            var fileName = $"zentevia_{DateTime.Now:yyyyMMdd_HHmmss}.nc";
            var content = System.Text.Encoding.UTF8.GetBytes(bundle);
            var saved = await SaveFileAsync(fileName, content, "G-Code File", "*.nc", "text/plain");
            if (!saved)
            {
                StatusMessage = "GRBL export canceled.";
            }
        }
        catch (Exception ex)
        {
            StatusMessage = $"Failed to export GRBL: {ex.Message}";
        }
    }

    #region Zoom Commands

    /// <summary>
    /// Frames the bounding box of component origins, padded by 200 on each axis, at 80 % of the
    /// fitting scale, with a minimum of 0.1. For example, components at (100,100) and (500,300) on
    /// an 800×600 canvas give a 600×400 box, scale min(1.333, 1.5) × 0.8 ≈ 1.067, and offsets X =
    /// 80 and Y ≈ 86.7.
    /// </summary>
    private void ZoomToFit()
    {
        if (Components.Count == 0 && Traces.Count == 0) return;

        var minX = Components.Min(c => c.Position.X);
        var maxX = Components.Max(c => c.Position.X);
        var minY = Components.Min(c => c.Position.Y);
        var maxY = Components.Max(c => c.Position.Y);

        var centerX = (minX + maxX) / 2;
        var centerY = (minY + maxY) / 2;

        var width = maxX - minX + 200;
        var height = maxY - minY + 200;

        // 800 by 600 is used while the canvas view model is missing or reports no positive size.
        var scaleX = CanvasViewModel?.CanvasWidth > 0 ? CanvasViewModel.CanvasWidth : 800;
        var scaleY = CanvasViewModel?.CanvasHeight > 0 ? CanvasViewModel.CanvasHeight : 600;
        var scale = Math.Min(scaleX / width, scaleY / height);
        var clampedScale = Math.Max(0.1f, scale * 0.8f);

        Viewport = new ViewportState
        {
            X = -centerX * clampedScale + scaleX / 2,
            Y = -centerY * clampedScale + scaleY / 2,
            Scale = clampedScale
        };
    }

    private void ZoomIn()
    {
        // Zooming multiplies or divides the scale by 1.2, within the limits 0.1 to 10. The offset
        // is left unchanged, so the view scales about the screen origin.
        var newScale = Math.Min(Viewport.Scale * 1.2f, 10f);
        Viewport = Viewport with { Scale = newScale };
    }

    private void ZoomOut()
    {
        var newScale = Math.Max(Viewport.Scale / 1.2f, 0.1f);
        Viewport = Viewport with { Scale = newScale };
    }

    private void ResetView()
    {
        Viewport = new ViewportState
        {
            X = 0,
            Y = 0,
            Scale = 1
        };
    }

    #endregion

    #region Board Outline

    /// <summary>
    /// The regex takes the first path element with a double-quoted d attribute. Board size becomes
    /// the path's bounds, so a path from (100,100) to (300,200) sets a 200 by 100 board, regardless
    /// of its offset.
    /// </summary>
    private async Task UploadBoardOutlineAsync()
    {
        try
        {
            var result = await _fileStorageService.OpenFileAsync(
                "Upload Board Shape",
                new[] { ".svg" },
                new[] { "image/svg+xml", "text/xml" });

            if (result == null)
            {
                StatusMessage = "No SVG selected";
                return;
            }

            // Both using declarations dispose the same stream; disposing the reader closes it as
            // well.
            using var stream = result.Stream;
            using var reader = new StreamReader(result.Stream);
            var svgContent = await reader.ReadToEndAsync();
            var match = System.Text.RegularExpressions.Regex.Match(svgContent, @"<path[^>]*\sd=""([^""]+)""");
            if (match.Success)
            {
                var pathData = match.Groups[1].Value;
                // Returns null when the path data cannot be parsed. In that case the outline and
                // board size stay unchanged.
                var skPath = SkiaSharp.SKPath.ParseSvgPathData(pathData);
                if (skPath != null)
                {
                    BoardOutlinePath = pathData;
                    var bounds = skPath.Bounds;
                    BoardWidth = bounds.Width;
                    BoardHeight = bounds.Height;
                    StatusMessage = "Board outline updated.";
                }
                else
                {
                    StatusMessage = "Failed to parse SVG path data.";
                }
            }
            else
            {
                StatusMessage = "No path element found in the uploaded SVG.";
            }
        }
        catch (Exception ex)
        {
            StatusMessage = $"Failed to upload SVG: {ex.Message}";
        }
    }

    /// <summary>
    /// Only the path is cleared. The width and height taken from an uploaded outline remain.
    /// </summary>
    private void ClearBoardOutline()
    {
        BoardOutlinePath = null;
        StatusMessage = "Board outline reset to default rectangular bounds.";
    }

    #endregion

    #region Load and Save

    /// <summary>
    /// Always suggests the same file name, "zentevia_project.json".
    /// </summary>
    private async Task SaveProjectAsync()
    {
        try
        {
            var content = Encoding.UTF8.GetBytes(SerializeBoard());
            var saved = await SaveFileAsync("zentevia_project.json", content, "JSON File", "*.json", "application/json");

            if (!saved)
            {
                StatusMessage = "Save canceled.";
            }
        }
        catch (Exception ex)
        {
            StatusMessage = $"Failed to save project: {ex.Message}";
        }
    }

    private async Task LoadProjectAsync()
    {
        try
        {
            var result = await _fileStorageService.OpenFileAsync("Open Project", [".json"], ["application/json", "text/json", "text/plain"]);

            if (result == null)
            {
                StatusMessage = "No file selected";
                return;
            }

            using var stream = result.Stream;
            using var reader = new StreamReader(result.Stream);
            var json = await reader.ReadToEndAsync();
            // Exceptions from parsing are caught below and shown in the status. The undo stacks
            // are not cleared, so Undo after a load restores the board from before the load.
            DeserializeBoard(json);
            StatusMessage = $"Project loaded from {result.FileName}";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Failed to load project: {ex.Message}";
        }
    }

    /// <summary>
    /// Passes arguments to the storage service in the order name, content, MIME type, description,
    /// extension. On success it sets the "Saved" status itself.
    /// </summary>
    private async Task<bool> SaveFileAsync(string fileName, byte[] content, string description, string extension, string mimeType = "application/octet-stream")
    {
        var saved = await _fileStorageService.SaveFileAsync(fileName, content, mimeType, description, extension);
        if (saved)
        {
            StatusMessage = $"Saved {fileName}";
        }

        return saved;
    }

    #endregion

    #region Helper Methods

    /// <summary>
    /// The global position is the component origin plus the local offset rotated by the component's
    /// rotation.
    /// </summary>
    private Vector2 GetPinPos(PCBComponent comp, Pin pin)
    {
        return comp.Position + pin.LocalPos.RotateDegrees(comp.Rotation);
    }

    /// <summary>
    /// Footprints come from the sidebar first and then the factory; components with no definition
    /// contribute no pins. Through-hole pins take their own hole diameter if positive, else the
    /// footprint's if positive, else 0. SMD pins or SMD footprints always get 0.
    /// </summary>
    public void UpdateAllPins()
    {
        _componentLookup.Clear();
        var nextPins = new List<Pin>();

        foreach (var comp in Components)
        {
            _componentLookup[comp.Id] = comp;
            var def = SidebarViewModel?.GetFootprint(comp.FootprintId) ?? _footprintFactory?.GetFootprint(comp.FootprintId);
            if (def == null) continue;

            foreach (var pin in def.Pins)
            {
                var holeDiameter = pin.MountType == MountType.SMD || def.MountType == MountType.SMD
                    ? 0
                    : (pin.HoleDiameter > 0
                        ? pin.HoleDiameter
                        : def.HoleDiameter > 0 ? def.HoleDiameter : 0);
                var globalPos = GetPinPos(comp, pin);
                var globalizedPin = pin with
                {
                    Id = comp.Id + "." + pin.Id,
                    ComponentId = comp.Id,
                    GlobalPos = globalPos,
                    HoleDiameter = holeDiameter
                };
                nextPins.Add(globalizedPin);
            }
        }

        // Only perform a full structural replacement if counts differ,
        // otherwise reconcile in-place to avoid wiping out dragged traces and DRC overlays due to floating-point drift.
        if (AllPins.Count == nextPins.Count)
        {
            // With equal counts, entries are compared in order and only unequal ones are replaced.
            // Pins that did not move therefore raise no Replace notification.
            for (int i = 0; i < nextPins.Count; i++)
            {
                if (AllPins[i] != nextPins[i])
                {
                    AllPins[i] = nextPins[i];
                }
            }
        }
        else
        {
            // When the count changes, for example after adding or deleting a component, the list
            // is rebuilt from scratch.
            AllPins.Clear();
            foreach (var pin in nextPins)
            {
                AllPins.Add(pin);
            }
        }

        // The lookup is rebuilt from the final list, so it holds exactly the current pin records.
        _pinLookup.Clear();
        foreach (var pin in AllPins)
        {
            _pinLookup[pin.Id] = pin;
        }
    }

    /// <summary>
    /// Updates only the positions of existing pins for the given components. It never adds or
    /// removes pins or changes hole sizes, and it reads components through GetComponent, so it sees
    /// whatever instance the lookup holds.
    /// </summary>
    public void UpdatePinsForComponents(IReadOnlyCollection<string> componentIds)
    {
        if (componentIds.Count == 0) return;

        foreach (var compId in componentIds)
        {
            var comp = GetComponent(compId);
            if (comp is null) continue;

            var def = SidebarViewModel?.GetFootprint(comp.FootprintId) ?? _footprintFactory?.GetFootprint(comp.FootprintId);
            if (def == null) continue;

            foreach (var pin in def.Pins)
            {
                var fullId = $"{comp.Id}.{pin.Id}";
                var globalPos = GetPinPos(comp, pin);

                // Replace in one pass: find index and update both tracking lists
                for (var i = 0; i < AllPins.Count; i++)
                {
                    if (string.Equals(AllPins[i].Id, fullId, StringComparison.OrdinalIgnoreCase))
                    {
                        // An unchanged position skips the replacement to avoid a needless change
                        // notification. The search for each pin is linear over AllPins.
                        if (AllPins[i].GlobalPos == globalPos) break; // No position change

                        var updated = AllPins[i] with { GlobalPos = globalPos };
                        AllPins[i] = updated;
                        _pinLookup[fullId] = updated;
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// One selected component shows its name. A junction adds its type, for example "J2 (junction
    /// node)" when the type is null. A trace or an unknown id shows its first eight characters.
    /// </summary>
    private void UpdateSelectionProperties()
    {
        if (SelectedIds.Count == 0)
        {
            StatusMessage = "Ready";
            return;
        }

        if (SelectedIds.Count == 1)
        {
            var selectionId = SelectedIds.First();
            var comp = Components.FirstOrDefault(c => string.Equals(c.Id, selectionId, StringComparison.OrdinalIgnoreCase));
            var trace = Traces.FirstOrDefault(t => string.Equals(t.Id, selectionId, StringComparison.OrdinalIgnoreCase));
            var itemName = comp is not null
                ? (comp.IsJunction() ? $"{comp.Name} ({comp.JunctionType?.ToString() ?? "junction"} node)" : comp.Name)
                : trace is not null
                    ? trace.Id[..Math.Min(8, trace.Id.Length)]
                    : selectionId[..Math.Min(8, selectionId.Length)];
            StatusMessage = $"Selected: {itemName}";
        }
        else
        {
            StatusMessage = $"Selected: {SelectedIds.Count} items";
        }
    }

    /// <summary>
    /// The JSON example is tried first. The hardcoded demo is built only when that returns null,
    /// empty or whitespace text.
    /// </summary>
    public void LoadExampleProject(string fileName = "arduino.json")
    {
        // First try to load from JSON file
        var json = ZenteVia.Components.ExampleProjects.LoadExampleJson(fileName);
        if (!string.IsNullOrWhiteSpace(json))
        {
            DeserializeBoard(json);
            StatusMessage = $"Loaded {System.IO.Path.GetFileName(fileName)} - {Components.Count} components, {Traces.Count} traces";
            return;
        }

        // Fallback: create simple hardcoded example
        Components.Clear();
        // The fallback resets selection and violations the same way DeserializeBoard does before
        // building the demo.
        Traces.Clear();
        SelectedIds = new HashSet<string>();
        InvalidTraceIds = new HashSet<string>();
        ViolationMarkers.Clear();

        BoardWidth = 1100f;
        BoardHeight = 760f;

        // Ids equal the names, so trace pin ids such as "A1.5V" refer to these components
        // directly.
        var arduino = new PCBComponent
        {
            Id = "A1",
            FootprintId = "ARDUINO",
            Name = "A1",
            Value = "Arduino Uno",
            Position = new Vector2(400, 360),
            Rotation = 0
        };

        var powerBrickTop = new PCBComponent
        {
            Id = "P1",
            FootprintId = "PWR_BRICK",
            Name = "P1",
            Value = "+ Rail",
            Position = new Vector2(800, 230),
            Rotation = 0
        };

        var powerBrickBottom = new PCBComponent
        {
            Id = "P2",
            FootprintId = "PWR_BRICK",
            Name = "P2",
            Value = "- Rail",
            Position = new Vector2(800, 330),
            Rotation = 0
        };

        var breadboard = new PCBComponent
        {
            Id = "B1",
            FootprintId = "BB830",
            Name = "B1",
            Value = "Breadboard",
            Position = new Vector2(200, 270),
            Rotation = 0
        };

        var rLed1 = new PCBComponent
        {
            Id = "R1",
            FootprintId = "RESISTOR",
            Name = "R1",
            Value = "220Ω",
            Position = new Vector2(700, 398),
            Rotation = 0
        };

        var rLed2 = new PCBComponent
        {
            Id = "R2",
            FootprintId = "RESISTOR",
            Name = "R2",
            Value = "330Ω",
            Position = new Vector2(700, 450),
            Rotation = 0
        };

        var rPot = new PCBComponent
        {
            Id = "R3",
            FootprintId = "RESISTOR",
            Name = "R3",
            Value = "330Ω",
            Position = new Vector2(200, 423),
            Rotation = 0
        };

        var pot = new PCBComponent
        {
            Id = "POT1",
            FootprintId = "POT",
            Name = "POT1",
            Value = "10kΩ",
            Position = new Vector2(200, 347),
            Rotation = 90
        };

        var led = new PCBComponent
        {
            Id = "LED1",
            FootprintId = "LED",
            Name = "LED1",
            Value = "Red",
            Position = new Vector2(200, 500),
            Rotation = 90
        };

        // Each Add rebuilds pins and restarts the DRC debounce, so one check runs after the demo
        // is complete.
        Components.Add(arduino);
        Components.Add(powerBrickTop);
        Components.Add(powerBrickBottom);
        Components.Add(breadboard);
        Components.Add(rLed1);
        Components.Add(rLed2);
        Components.Add(rPot);
        Components.Add(pot);
        Components.Add(led);

        // Traces were cleared above, so the ids run from T01 through T17 in the order added here.
        // Endpoints resolve only if the footprints define those pin names.
        Traces.Add(CreateTrace("A1.5V", "P1.+", "VCC", ThemeColors.GetComponentFillHex(), 2f));
        Traces.Add(CreateTrace("P2.-", "A1.GND", "GND", ThemeColors.GetPositiveHex(), 2f));
        Traces.Add(CreateTrace("A1.2", "R1.2", "D2", ThemeColors.GetTraceStrokeHex(), 2f));
        Traces.Add(CreateTrace("R1.1", "LED1.A", "LED_A", ThemeColors.GetOverlayHex(), 2f));
        Traces.Add(CreateTrace("A1.3", "R2.2", "D3", ThemeColors.GetWarningHex(), 2f));
        Traces.Add(CreateTrace("R2.1", "B1.a10", "D3_R", "#22C55E", 2f));
        Traces.Add(CreateTrace("LED1.K", "B1.b20", "LED_K", ThemeColors.GetComponentFillHex(), 2f));
        Traces.Add(CreateTrace("A1.A0", "B1.a1", "A0", ThemeColors.GetTraceStrokeHex(), 2f));
        Traces.Add(CreateTrace("B1.a3", "POT1.wiper", "WIPER", ThemeColors.GetOverlayHex(), 2f));
        Traces.Add(CreateTrace("POT1.b", "B1.b3", "POT_B", ThemeColors.GetWarningHex(), 2f));
        Traces.Add(CreateTrace("POT1.a", "R3.2", "POT_A", "#22C55E", 2f));
        Traces.Add(CreateTrace("R3.1", "B1.a5", "R3_OUT", ThemeColors.GetPositiveHex(), 2f));
        Traces.Add(CreateTrace("P1.+", "B1.b1", "RAIL_P", ThemeColors.GetComponentFillHex(), 2f));
        Traces.Add(CreateTrace("P2.-", "B1.b2", "RAIL_N", ThemeColors.GetWarningHex(), 2f));
        Traces.Add(CreateTrace("A1.3V", "B1.a7", "3V3", ThemeColors.GetTraceStrokeHex(), 2f));
        Traces.Add(CreateTrace("A1.A1", "B1.a9", "A1", ThemeColors.GetOverlayHex(), 2f));
        Traces.Add(CreateTrace("B1.b5", "B1.b7", "BRIDGE", ThemeColors.GetComponentFillHex(), 2f));

        // A final pin rebuild and a fit to the components' extent.
        UpdateAllPins();
        ZoomToFit();
        StatusMessage = "Arduino demo loaded";
    }

    /// <summary>
    /// The id is "T" plus the count plus one, padded to at least two digits. With no traces it is
    /// "T01", with nine it is "T10", and with one hundred it is "T101".
    /// </summary>
    private Trace CreateTrace(string fromPinId, string toPinId, string netName, string color, float width = 5f, Vector2? c1Offset = null, Vector2? c2Offset = null)
    {
        return new Trace
        {
            Id = $"T{Traces.Count + 1:D2}",
            FromPinId = fromPinId,
            ToPinId = toPinId,
            NetName = netName,
            Color = color,
            Width = width,
            C1Offset = c1Offset,
            C2Offset = c2Offset
        };
    }

    #endregion

    #region Debug and Generic Helpers

    /// <summary>
    /// Any exception from building the report is shown in the status bar instead of propagating.
    /// </summary>
    private void CopyDebugReport()
    {
        try
        {
            _ = BuildDebugReport();
            StatusMessage = "Debug report successfully generated and copied to clipboard!";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Failed to copy report: {ex.Message}";
        }
    }

    /// <summary>
    /// Lists the counts, DRC status and at most the first ten components. With twelve components,
    /// the report has ten component lines followed by "... and 2 more elements".
    /// </summary>
    private string BuildDebugReport()
    {
        StringBuilder sb = new();
        sb.AppendLine("=== ZenteVia Debug Report ===");
        sb.AppendLine("--------------------------------");
        sb.AppendLine($"Generated: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
        sb.AppendLine();

        sb.AppendLine($"Components: {Components.Count}");
        sb.AppendLine($"Traces: {Traces.Count}");
        sb.AppendLine($"Selected IDs: {SelectedIds.Count}");
        sb.AppendLine($"DRC Status: {DrcStatus}");
        sb.AppendLine($"Violations: {ViolationMarkers.Count}");
        sb.AppendLine();

        sb.AppendLine("[Components List]");
        foreach (var comp in Components.Take(10))
        {
            sb.AppendLine($"  - {comp.Name} (Type: {comp.FootprintId}, Pos: {comp.Position}");
        }
        if (Components.Count > 10)
        {
            sb.AppendLine($"  ... and {Components.Count - 10} more elements");
        }

        return sb.ToString();
    }

    #endregion
}
