using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ZenteVia.Application.Services.Interfaces;
using ZenteVia.Components;
using ZenteVia.Domain.Abstractions;
using ZenteVia.Presentation.History;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Presentation.Actions.Export;
using ZenteVia.Presentation.Actions.Zoom;
using ZenteVia.Presentation.Services;
using ZenteVia.Infrastructure.Export;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ZenteVia.ComponentEditor.Interfaces;

namespace ZenteVia.Presentation.ViewModels;

/// <summary>
/// Main ViewModel coordinating all UI logic and services.
/// </summary>
public partial class MainViewModel : ViewModelBase, IComponentEditorHost
{
    #region Observable Collections

    // Fast pin lookup cache - O(1) instead of O(Pins) per lookup. Use this for repeated pin lookups (e.g., collision detection)
    private readonly Dictionary<string, Pin> _pinLookup = new(StringComparer.OrdinalIgnoreCase);

    // Fast component lookup cache - O(1) instead of O(Components) per lookup. Use this for repeated component lookups by ID.
    private readonly Dictionary<string, PCBComponent> _componentLookup = new(StringComparer.OrdinalIgnoreCase);

    [ObservableProperty]
    private string _statusMessage = "Ready";

    [ObservableProperty]
    private string _debugPollingState = "OFF";

    [ObservableProperty]
    private ObservableCollection<string> _runtimeLogs = new();

    [ObservableProperty]
    private string _osPlatform = "💻";

    #endregion

    #region Undo/Redo History

    /// <summary>
    /// At most 50 undo states are kept. Each state is stored as a string.
    /// </summary>
    private readonly IUndoRedoManager<string> _history = new UndoRedoManager<string>(maxCapacity: 50);
    /// <summary>
    /// Guards access to the delayed design-rule check state from more than one thread.
    /// </summary>
    private readonly object _delayedDrcLock = new();

    #endregion

    #region Constructor

    public MainViewModel(
        IDesignRuleCheckService drcService,
        IBezierCurveService bezierService,
        ICollisionDetectionService collisionService,
        ISvgExportService? svgExportService = null,
        IGerberExportService? gerberExportService = null,
        IGrblExportService? grblExportService = null,
        IFootprintFactory? footprintFactory = null,
        IFileStorageService? fileStorageService = null,
        IMessenger? messenger = null,
        IExportActionRegistry? exportActionRegistry = null,
        IZoomActionRegistry? zoomActionRegistry = null,
        IAngleParameterParser? angleParameterParser = null,
        IConfirmationDialogService? confirmationDialogService = null,
        IDispatcherService? dispatcherService = null) : base(messenger, dispatcherService)
    {
        _drcService = drcService;
        _bezierService = bezierService;
        _collisionService = collisionService;
        // Optional services fall back to local defaults or shared Instance singletons. Registries
        // and parsers passed as null are therefore shared across every MainViewModel.
        _svgExportService = svgExportService ?? new SvgExportService();
        _gerberExportService = gerberExportService ?? new GerberExportService();
        _grblExportService = grblExportService ?? new GrblExportService();
        _footprintFactory = footprintFactory ?? new FootprintFactory();
        // Without an injected store, projects are kept in memory only.
        _fileStorageService = fileStorageService ?? new InMemoryFileStorageService();
        _exportActionRegistry = exportActionRegistry ?? ExportActionRegistry.Instance;
        _zoomActionRegistry = zoomActionRegistry ?? ZoomActionRegistry.Instance;
        _angleParameterParser = angleParameterParser ?? AngleParameterParser.Instance;
        _confirmationDialogService = confirmationDialogService ?? new DefaultConfirmationDialogService();
        
        // Commands must exist before SetupEventHandlers runs and before the first snapshot is
        // taken.
        InitializeCommands();
        SetupEventHandlers();
        // Set initial snapshot after initialization so we track unsaved changes
        _lastSavedSnapshot = SerializeProject();
    }

    #endregion

    #region Initialization

    public void InitializeChildViewModels(
        SidebarViewModel sidebarViewModel,
        InspectorViewModel inspectorViewModel,
        PCBCanvasViewModel canvasViewModel,
        ToolbarViewModel toolbarViewModel,
        ModalViewModel modalViewModel,
        IPlatformInfoService? platformInfoService = null,
        IDispatcherService? dispatcherService = null)
    {
        // The child view models are assigned only here, not in the constructor, so this must run
        // before they are used.
        SidebarViewModel = sidebarViewModel;
        InspectorViewModel = inspectorViewModel;
        CanvasViewModel = canvasViewModel;
        ToolbarViewModel = toolbarViewModel;
        ModalViewModel = modalViewModel;

        // A dispatcher given here replaces the one given to the base constructor. Passing null
        // keeps the earlier one.
        if (dispatcherService != null)
        {
            UseDispatcher(dispatcherService);
        }

        if (platformInfoService != null)
        {
            OsPlatform = platformInfoService.PlatformIcon;
        }

        // Runs last, so the modal reads the already assigned child view models, dispatcher and
        // platform icon.
        modalViewModel?.SyncFromMainViewModel(this);
    }

    #endregion

    #region Fast Pin/Component Lookup Methods

    /// <summary>
    /// Gets a pin by its ID using a cached dictionary for O(1) performance.
    /// This is much faster than linear search for large board layouts.
    /// </summary>
    public Pin? GetPin(string pinId)
    {
        // A null or empty id returns null without touching the cache.
        if (string.IsNullOrEmpty(pinId))
            return null;

        // Try cache first
        if (_pinLookup.TryGetValue(pinId, out var cachedPin))
            return cachedPin;

        // Cache miss - do linear search and cache result
        var pin = AllPins.FirstOrDefault(p => 
            string.Equals(p.Id, pinId, StringComparison.OrdinalIgnoreCase));
        
        // A miss is not cached, so the next lookup for that id repeats the linear scan.
        if (pin != null)
            _pinLookup[pinId] = pin;
        
        return pin;
    }

    /// <summary>
    /// Finds a component by its Id using a cached dictionary for O(1) performance.
    /// This is much faster than linear search for large board layouts.
    /// </summary>
    public PCBComponent? GetComponent(string componentId)
    {
        if (string.IsNullOrEmpty(componentId))
            return null;

        // Try cache first
        if (_componentLookup.TryGetValue(componentId, out var cached))
            return cached;

        // Cache miss - do linear search and cache result
        var comp = Components.FirstOrDefault(c => 
            string.Equals(c.Id, componentId, StringComparison.OrdinalIgnoreCase));
        
        // A miss is not cached, so the next lookup for that id repeats the linear scan.
        if (comp != null)
            _componentLookup[componentId] = comp;
        
        return comp;
    }

    /// <summary>
    /// Invalidates the component lookup cache. Call this when components are added/removed/modified.
    /// </summary>
    public void InvalidateComponentLookup(string? componentId = null)
    {
        if (componentId != null)
            _componentLookup.Remove(componentId);
        else
            _componentLookup.Clear(); // Invalidate all
    }

    #endregion

    #region Commands Setup

    private void InitializeCommands()
    {
        // Placement commands
        PlaceComponentCommand = new RelayCommand<string?>(PlaceComponent);
        CancelPlacementCommand = new RelayCommand(CancelPlacement);

        // Selection commands
        SelectItemCommand = new RelayCommand<string>(SelectItem);
        ToggleSelectionCommand = new RelayCommand<string>(ToggleSelection);
        ClearSelectionCommand = new RelayCommand(ClearSelection);
        SelectAllCommand = new RelayCommand(SelectAll);
        DeleteSelectedCommand = new RelayCommand(DeleteSelected);
        DuplicateSelectedCommand = new RelayCommand(DuplicateSelected);
        MoveSelectedCommand = new RelayCommand<Vector2>(MoveSelected);
        // The raw parameter is forwarded so RotateSelected can accept more than one parameter
        // shape.
        RotateSelectedCommand = new RelayCommand<object>(param => RotateSelected(param));

        // Routing commands
        StartRoutingCommand = new RelayCommand<string>(StartRouting);
        CompleteRoutingCommand = new RelayCommand<string>(CompleteRouting);
        CancelRoutingCommand = new RelayCommand(CancelRouting);

        // DRC commands (using proper async command pattern)
        RunDrcCommand = new AsyncRelayCommand(RunDrcAsync);
        ClearViolationsCommand = new RelayCommand(ClearViolations);

        // File commands (using proper async command pattern)
        SaveProjectCommand = new AsyncRelayCommand(SaveProjectAsync);
        LoadProjectCommand = new AsyncRelayCommand(LoadProjectAsync);
        // Always loads the fixed example file "arduino.json" after confirmation.
        LoadExampleCommand = new AsyncRelayCommand(() => LoadExampleProjectWithConfirmationAsync("arduino.json"));
        NewProjectCommand = new AsyncRelayCommand(NewProjectWithConfirmationAsync);

        // Export commands (using proper async command pattern)
        ExportSvgCommand = new AsyncRelayCommand(ExportSvgAsync);
        ExportGerberCommand = new AsyncRelayCommand(ExportGerberAsync);
        ExportGrblCommand = new AsyncRelayCommand(ExportGrblAsync);

        // Edit commands
        UndoCommand = new RelayCommand(Undo);
        RedoCommand = new RelayCommand(Redo);

        // View commands
        ZoomToFitCommand = new RelayCommand(ZoomToFit);
        ZoomInCommand = new RelayCommand(ZoomIn);
        ZoomOutCommand = new RelayCommand(ZoomOut);
        ResetViewCommand = new RelayCommand(ResetView);
        // ResetZoom and ResetView run the same action.
        ResetZoomCommand = new RelayCommand(ResetView);

        // Debug commands
        CopyDebugReportCommand = new RelayCommand(CopyDebugReport);

        // Floorplan commands
        UploadBoardOutlineCommand = new AsyncRelayCommand(UploadBoardOutlineAsync);
        ClearBoardOutlineCommand = new RelayCommand(ClearBoardOutline);
    }

    #endregion
}
