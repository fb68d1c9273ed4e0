/*
 * Backs the footprint editor screen. It holds the list of drawn shapes, the current selection, the
 * inspector fields and the grid and zoom settings, and turns commands and inspector edits into
 * changes to that list. Editing commands first push a shallow copy of the list onto the undo
 * history, then replace list elements with copies made by `with` instead of changing them in
 * place. Selection is kept in two places: SelectedShape is the primary shape that drives the
 * inspector, and SelectedShapes is the full set. The _isInspectorSyncing flag stops inspector
 * writes from flowing back into the shapes while the fields are being filled in. Geometry, shape
 * kinds, shortcuts and footprint building go through injected services, and Save validates the
 * component before handing a built definition to the footprint factory and messaging the rest of
 * the app.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using ZenteVia.Application.Services;
using ZenteVia.ComponentEditor.Interfaces;
using ZenteVia.ComponentEditor.Services;
using ZenteVia.Domain.Abstractions;
using ZenteVia.Domain.Models;
using ZenteVia.Domain.ValueObjects;
using ZenteVia.Presentation.Collections;
using ZenteVia.Presentation.Constants;
using ZenteVia.Presentation.Geometry;
using ZenteVia.Presentation.History;
using ZenteVia.Presentation.Localization;
using ZenteVia.Presentation.Messages;
using ZenteVia.Presentation.Models;
using ZenteVia.Presentation.Services;
using ZenteVia.Presentation.Shapes;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;

namespace ZenteVia.Presentation.ViewModels;

public class ComponentEditorViewModel : ObservableObject, IRecipient<GridSettingsChangedMessage>
{
    /// <summary>
    /// Raised by name through OnPropertyChanged after shape edits, undo, redo and loads, so
    /// listeners know the shape list as a whole has changed.
    /// </summary>
    private const string GeneratedFootprintPropertyName = "GeneratedFootprint";

    // ===== PRIVATE FIELDS - Canvas & Zoom =====
    private readonly IFootprintFactory _footprintFactory;
    /// <summary>
    /// Receives grid settings from elsewhere and broadcasts library changes and status text after a
    /// save. The constructor falls back to the host's messenger and then to the weak-reference
    /// default.
    /// </summary>
    private readonly IMessenger _messenger;
    /// <summary>
    /// May be null. UploadOutlineSvgAsync then only reports that no picker is available.
    /// </summary>
    private readonly ISvgFilePickerService? _svgPicker;
    private readonly IComponentEditorFootprintService _footprintService;
    private readonly IComponentEditorGeometryService _geometryService;
    private readonly IComponentEditorShapeRegistry _shapeRegistry;
    private readonly IComponentEditorShortcutService _shortcutService;
    /// <summary>
    /// Each entry is a shallow copy of Shapes taken by SaveUndoState. Entries stay meaningful
    /// because edits in this class swap in new shape instances rather than altering stored ones.
    /// </summary>
    private readonly IUndoRedoManager<List<ComponentEditorShape>> _history;
    /// <summary>
    /// Spacing used by SnapToGrid and as the diagonal step for duplicates. It is replaced by the
    /// host's initial size when that is positive, and by grid settings messages.
    /// </summary>
    private float _gridSize = 2.54f;
    private bool _isGridVisible = true;
    private bool _isGridSnapped = true;
    private bool _showOriginCrosshairs = true;
    /// <summary>
    /// This class never changes this itself. The zoom commands raise events instead.
    /// </summary>
    private float _zoomLevel = 100f;

    // Events for zoom control
    public event Action<float>? ZoomRequested;
    public event Action? ResetZoomRequested;
    public event Action? ZoomToFitRequested;
    /// <summary>
    /// Raised after a successful save and by the cancel command. Nothing is raised when validation
    /// or saving fails.
    /// </summary>
    public event Action? CloseRequested;
    
    // ===== PRIVATE FIELDS - Properties =====
    private string _componentName = string.Empty;
    /// <summary>
    /// Starts true so the Save button is enabled on a fresh editor. Save then forces a full check
    /// of the name.
    /// </summary>
    private bool _isComponentNameValid = true;
    private string? _componentNameError;
    private string? _outline = LibraryConstants.OutlineRectangle;
    private double _holeDiameter = 1;
    private double _padDiameter = 1;
    private double _width = 4;
    private double _height = 2;
    /// <summary>
    /// The canvas content. The constructor and ClearCanvas seed it with one body rectangle at the
    /// origin, sized from Width and Height.
    /// </summary>
    private FastObservableCollection<ComponentEditorShape> _shapes = new();
    private string? _statusMessage = LibraryConstants.StatusReady;
    /// <summary>
    /// Null for a new component. It is excluded from the duplicate-name check and passed to
    /// BuildDefinition, so a loaded component is saved under its own id.
    /// </summary>
    private string? _currentFootprintId;
    private ComponentEditorShape? _selectedShape;
    /// <summary>
    /// Set while inspector fields are being filled from a shape, or while several shapes are
    /// rewritten. The field handlers then return early instead of writing the same values back into
    /// shapes and pushing undo states.
    /// </summary>
    private bool _isInspectorSyncing;
    /// <summary>
    /// Together with _hasNameBeenEdited, this decides whether an empty name is excused or reported
    /// as missing.
    /// </summary>
    private bool _hasSaveBeenAttempted;
    private bool _hasNameBeenEdited;
    /// <summary>
    /// Pins returned by the footprint service on load that are kept outside Shapes. They are handed
    /// back to BuildDefinition on save.
    /// </summary>
    private IReadOnlyList<Pin> _hiddenSmdPins = Array.Empty<Pin>();
    private readonly ObservableCollection<ComponentEditorShortcut> _shortcuts = new();
    /// <summary>
    /// Fixed outline names offered for the Outline property. An SVG import sets Outline to
    /// OutlineCustom instead.
    /// </summary>
    private readonly ObservableCollection<string> _outlineOptions = new()
    {
        LibraryConstants.OutlineRectangle,
        LibraryConstants.OutlineCircle,
        LibraryConstants.OutlineCutCircle,
        LibraryConstants.OutlineRoundedRectangle,
        LibraryConstants.OutlineCutRectangle,
        LibraryConstants.OutlineCustomSvg
    };
    private readonly ObservableCollection<string> _toolOptions = new()
    {
        LibraryConstants.ToolNameThroughHolePin,
        LibraryConstants.ToolNameSmdPad,
        LibraryConstants.ToolNameBodyRect,
        LibraryConstants.ToolNameBodyCutCircle,
        LibraryConstants.ToolNameKeepout,
        LibraryConstants.ToolNameText,
        LibraryConstants.ToolNameBodyCutSquare,
        LibraryConstants.ToolNameCustomSvg
    };
    /// <summary>
    /// The three pad shapes offered by the inspector's pad-shape choice.
    /// </summary>
    private readonly List<PinShape> _availablePadShapes = new() { PinShape.Rect, PinShape.Circle, PinShape.RoundRect };
    private FastObservableCollection<ComponentEditorShape> _selectedShapes = new();
    /// <summary>
    /// Empty means no tool is active. SelectTool resets it to empty when the active tool is chosen
    /// again.
    /// </summary>
    private string? _selectedTool = string.Empty;
    private IReadOnlyList<ComponentEditorToolSection> _toolSections = Array.Empty<ComponentEditorToolSection>();
    private IReadOnlyList<ComponentEditorToolButton> _toolButtons = Array.Empty<ComponentEditorToolButton>();
    private string? _pinLabel = LibraryConstants.DefaultPinLabel;

    /// <summary>
    /// Convenience constructors all route to the full constructor. The host overload takes its
    /// messenger from the host and also passes the host on, so the host's initial grid size is
    /// applied.
    /// </summary>
    public ComponentEditorViewModel(IFootprintFactory footprintFactory)
        : this(footprintFactory, null, null, null, null, null, null, null)
    {
    }

    public ComponentEditorViewModel(IFootprintFactory footprintFactory, IMessenger? messenger)
        : this(footprintFactory, messenger, null, null, null, null, null, null)
    {
    }

    public ComponentEditorViewModel(IFootprintFactory footprintFactory, IComponentEditorHost? host)
        : this(footprintFactory, host?.Messenger, null, null, null, host, null, null)
    {
    }

    /// <summary>
    /// Marked so that dependency injection's ActivatorUtilities picks this overload. Each service
    /// left null falls back to a default instance, so only the footprint factory has to be
    /// supplied.
    /// </summary>
    [ActivatorUtilitiesConstructor]
    public ComponentEditorViewModel(
        IFootprintFactory footprintFactory,
        IMessenger? messenger = null,
        ISvgFilePickerService? svgPicker = null,
        IComponentEditorFootprintService? footprintService = null,
        IComponentEditorGeometryService? geometryService = null,
        IComponentEditorHost? host = null,
        IComponentEditorShapeRegistry? shapeRegistry = null,
        IComponentEditorShortcutService? shortcutService = null,
        IUndoRedoManager<List<ComponentEditorShape>>? history = null)
    {
        _footprintFactory = footprintFactory;
        // An explicit messenger wins, then the host's messenger, then the shared weak-reference
        // default.
        _messenger = messenger ?? host?.Messenger ?? WeakReferenceMessenger.Default;
        _svgPicker = svgPicker;
        _geometryService = geometryService ?? new ComponentEditorGeometryService();
        _shapeRegistry = shapeRegistry ?? ComponentEditorShapeRegistry.Instance;
        // The default footprint service is built on the same geometry service and shape registry
        // this instance uses, so building and editing share them.
        _footprintService = footprintService ?? new ComponentEditorFootprintService(_geometryService, _shapeRegistry, null, null);
        _shortcutService = shortcutService ?? ComponentEditorShortcutService.Instance;
        _history = history ?? new UndoRedoManager<List<ComponentEditorShape>>(50);
        // A host grid size of zero or less is ignored and the built-in default stays.
        if (host != null && host.InitialGridSize > 0f)
        {
            GridSize = host.InitialGridSize;
        }
        // With this Register overload the messenger calls the given delegate for each grid
        // settings message sent to this instance.
        _messenger.Register<GridSettingsChangedMessage>(this, OnGridSettingsChangedMessageHandler);

        // Commands are created before BuildToolLayout, which hands SelectToolCommand to every tool
        // button. Building the layout first would give the buttons a null command.
        SaveCommand = new RelayCommand(Save, CanSave);
        CancelCommand = new RelayCommand(Cancel);
        SelectToolCommand = new RelayCommand<string>(SelectTool);
        ClearCanvasCommand = new RelayCommand(ClearCanvas);
        // Availability of undo and redo comes from the history. SaveUndoState, Undo, Redo and
        // loading call NotifyCanExecuteChanged so the buttons follow it.
        UndoCommand = new RelayCommand(Undo, CanPerformUndo);
        RedoCommand = new RelayCommand(Redo, CanPerformRedo);
        // Same command instance as UndoCommand, exposed under a second name.
        UndoLastCommand = UndoCommand;
        DeleteSelectedShapeCommand = new RelayCommand(DeleteSelectedShape);
        DuplicateSelectedShapeCommand = new RelayCommand(DuplicateSelectedShape);
        // Takes an object parameter so bindings can pass a double, a float or nothing. See the
        // object overload of RotateSelectedShape for the dispatch.
        RotateSelectedShapeCommand = new RelayCommand<object?>(RotateSelectedShape);
        SetSelectedColorCommand = new RelayCommand<string?>(SetSelectedColor);
        UploadOutlineSvgCommand = new AsyncRelayCommand(UploadOutlineSvgAsync);
        ClearOutlineSvgCommand = new RelayCommand(ClearOutlineSvg);
        ZoomInCommand = new RelayCommand(ZoomIn);
        ZoomOutCommand = new RelayCommand(ZoomOut);
        ZoomToFitCommand = new RelayCommand(ZoomToFit);
        ResetZoomCommand = new RelayCommand(ResetZoom);
        ToggleGridCommand = new RelayCommand(ToggleGrid);
        ToggleSnapCommand = new RelayCommand(ToggleSnap);
        ToggleCrosshairsCommand = new RelayCommand(ToggleCrosshairs);
        ShowSettingsCommand = new RelayCommand(ToggleSettings);
        ShowShortcutsCommand = new RelayCommand(ToggleShortcuts);

        InitializeShortcuts();
        SetGridSizePresetCommand = new RelayCommand<object?>(SetGridSizePreset);

        BuildToolLayout();

        // The canvas starts with a body rectangle at the origin, 4 by 2 from the default Width and
        // Height, in the default body color with stroke width 0.2.
        Shapes.Add(ComponentEditorShape.BodyRect(0, 0, (float)Width, (float)Height, 0f, LibraryConstants.DefaultBodyColor, 0.2f));
    }

    /// <summary>
    /// Builds the toolbar: a fixed Select section first, then one section per registry section
    /// name. Sections are grouped case-insensitively, so "Body" and "body" share one section,
    /// headed by the upper-cased key. Groups appear in the order their first definition appears,
    /// and buttons within a group follow Order. Every button also goes into ToolButtons, which
    /// OnSelectedToolChanged walks to mark the active one.
    /// </summary>
    private void BuildToolLayout()
    {
        var buttons = new List<ComponentEditorToolButton>();
        var sections = new List<ComponentEditorToolSection>();

        var selectButton = new ComponentEditorToolButton(
            LibraryConstants.ToolNameSelect,
            LibraryConstants.ToolSectionSelect,
            LibraryConstants.ToolIconSelect,
            LibraryConstants.ToolTipSelect,
            SelectToolCommand);
        buttons.Add(selectButton);
        sections.Add(new ComponentEditorToolSection(LibraryConstants.ToolSectionSelect, new[] { selectButton }));

        var grouped = _shapeRegistry.ToolDefinitions
            .GroupBy(d => d.Section, StringComparer.OrdinalIgnoreCase);

        foreach (var group in grouped)
        {
            var groupButtons = group
                .OrderBy(d => d.Order)
                .Select(definition =>
                {
                    var button = new ComponentEditorToolButton(
                        definition.ToolName,
                        definition.Section,
                        definition.Icon,
                        definition.ToolTip,
                        SelectToolCommand);
                    buttons.Add(button);
                    return button;
                })
                .ToList();
            sections.Add(new ComponentEditorToolSection(group.Key.ToUpperInvariant(), groupButtons));
        }

        // The private setters raise no change notice. This method runs only from the constructor.
        ToolButtons = buttons;
        ToolSections = sections;
    }

    /// <summary>
    /// IRecipient implementation that copies the three grid settings from a message. It does the
    /// same work as OnGridSettingsChangedMessageHandler, the delegate the constructor registers.
    /// </summary>
    public void Receive(GridSettingsChangedMessage message)
    {
        // Update local grid settings when changed in other tabs
        GridSize = message.GridSize;
        IsGridVisible = message.IsGridVisible;
        IsGridSnapped = message.IsGridSnapped;
    }
    
    // ===== ZOOM & GRID COMMANDS =====
    public void ZoomIn() => ZoomRequested?.Invoke(ComponentEditorConstants.Viewport.KeyZoomInFactor);
    
    public void ZoomOut() => ZoomRequested?.Invoke(ComponentEditorConstants.Viewport.KeyZoomOutFactor);
    
    public void ResetZoom() => ResetZoomRequested?.Invoke();
    
    public void ZoomToFit() => ZoomToFitRequested?.Invoke();

    /// <summary>
    /// Maps a 1-based number to a fixed tool order: 1 picks the Select tool and 9 the last entry,
    /// and zero, negative or larger numbers do nothing. It goes through SelectTool, so giving the
    /// number of the tool that is already active turns that tool off.
    /// </summary>
    public void SelectToolByIndex(int index)
    {
        var toolNames = new[]
        {
            LibraryConstants.ToolNameSelect,
            LibraryConstants.ToolNameThroughHolePin,
            LibraryConstants.ToolNameSmdPad,
            LibraryConstants.ToolNameBodyRect,
            LibraryConstants.ToolNameBodyCircle,
            LibraryConstants.ToolNameBodyCutCircle,
            LibraryConstants.ToolNameKeepout,
            LibraryConstants.ToolNameText,
            LibraryConstants.ToolNameBodyCutSquare
        };
        if (index >= 1 && index <= toolNames.Length)
        {
            SelectTool(toolNames[index - 1]);
        }
    }
    
    /// <summary>
    /// Typed as IRelayCommand so property setters can call NotifyCanExecuteChanged when name or
    /// color validity changes.
    /// </summary>
    public IRelayCommand SaveCommand { get; }
    public ICommand CancelCommand { get; }
    public ICommand SelectToolCommand { get; }
    public ICommand ClearCanvasCommand { get; }
    public IRelayCommand UndoCommand { get; }
    public IRelayCommand RedoCommand { get; }
    public ICommand UndoLastCommand { get; }
    public ICommand DeleteSelectedShapeCommand { get; }
    public ICommand DuplicateSelectedShapeCommand { get; }
    public ICommand RotateSelectedShapeCommand { get; }
    public ICommand SetSelectedColorCommand { get; }
    public ICommand UploadOutlineSvgCommand { get; }
    public ICommand ClearOutlineSvgCommand { get; }
    public ICommand ZoomInCommand { get; }
    public ICommand ZoomOutCommand { get; }
    public ICommand ZoomToFitCommand { get; }
    public ICommand ResetZoomCommand { get; }
    public ICommand ToggleGridCommand { get; }
    public ICommand ToggleSnapCommand { get; }
    public ICommand ToggleCrosshairsCommand { get; }
    public ICommand ShowSettingsCommand { get; }
    public ICommand ShowShortcutsCommand { get; }
    public ICommand SetGridSizePresetCommand { get; }

    /// <summary>
    /// Filled by InitializeShortcuts from the shortcut service for the current platform.
    /// </summary>
    public ObservableCollection<ComponentEditorShortcut> Shortcuts => _shortcuts;

    /// <summary>
    /// macOS, Mac Catalyst and iOS all count as the Mac display. Every other platform gets the
    /// Windows display.
    /// </summary>
    public string PlatformDisplay => OperatingSystem.IsMacOS() || OperatingSystem.IsMacCatalyst() || OperatingSystem.IsIOS()
        ? LibraryConstants.PlatformMacDisplay
        : LibraryConstants.PlatformWindowsDisplay;

    // ===== CANVAS & ZOOM/GRID PROPERTIES =====

    public float GridSize
    {
        get => _gridSize;
        set => SetProperty(ref _gridSize, value);
    }

    public bool IsGridVisible
    {
        get => _isGridVisible;
        set => SetProperty(ref _isGridVisible, value);
    }

    public bool IsGridSnapped
    {
        get => _isGridSnapped;
        set => SetProperty(ref _isGridSnapped, value);
    }

    public bool ShowOriginCrosshairs
    {
        get => _showOriginCrosshairs;
        set => SetProperty(ref _showOriginCrosshairs, value);
    }

    public float ZoomLevel
    {
        get => _zoomLevel;
        set => SetProperty(ref _zoomLevel, value);
    }
    
    /// <summary>
    /// Pointer position written from outside for display. This class only stores it.
    /// </summary>
    private float _mousePositionX;
    public float MousePositionX
    {
        get => _mousePositionX;
        set => SetProperty(ref _mousePositionX, value);
    }
    
    private float _mousePositionY;
    public float MousePositionY
    {
        get => _mousePositionY;
        set => SetProperty(ref _mousePositionY, value);
    }
    
    private bool _isSettingsOpen;
    public bool IsSettingsOpen
    {
        get => _isSettingsOpen;
        set => SetProperty(ref _isSettingsOpen, value);
    }

    private bool _isShortcutsOpen;
    public bool IsShortcutsOpen
    {
        get => _isShortcutsOpen;
        set => SetProperty(ref _isShortcutsOpen, value);
    }

    /// <summary>
    /// Stored for others to read. This class never reads it.
    /// </summary>
    private bool _isShiftDown;
    public bool IsShiftDown
    {
        get => _isShiftDown;
        set => SetProperty(ref _isShiftDown, value);
    }

    /// <summary>
    /// Each real change marks the name as edited, revalidates it and refreshes SaveCommand.
    /// Assigning the same value again does none of this, which is why LoadFromDefinition also
    /// validates explicitly.
    /// </summary>
    public string ComponentName
    {
        get => _componentName;
        set
        {
            if (SetProperty(ref _componentName, value))
            {
                OnComponentNameChanged(value);
                SaveCommand.NotifyCanExecuteChanged();
            }
        }
    }

    public string? ComponentNameError
    {
        get => _componentNameError;
        set => SetProperty(ref _componentNameError, value);
    }

    // Returns true if the component name is valid, false if there are validation errors
    public bool ValidateComponentName(string? name, bool force = false)
    {
        // Before any user input or save attempt, don't show validation errors
        if (!force && !_hasNameBeenEdited && !_hasSaveBeenAttempted && string.IsNullOrEmpty(name))
        {
            // Only a null or empty name is excused, and only while it is untouched and unsaved.
            // Whitespace falls through to the required check. Save passes force, so a new editor
            // with an empty name fails there even without edits.
            IsComponentNameValid = true;
            ComponentNameError = null;
            return true;
        }
        
        if (string.IsNullOrWhiteSpace(name))
        {
            IsComponentNameValid = false;
            ComponentNameError = ComponentMessages.ComponentNameRequired;
            return false;
        }
        
        // Validation works on the trimmed name, so leading or trailing spaces never make a name
        // unique.
        var trimmed = name.Trim();
        
        // Check for duplicate component names
        var allComponents = _footprintFactory.GetAll();
        // The comparison is case-insensitive and skips the component being edited. Re-saving
        // "Resistor" under its own id passes, but typing " resistor " for a new component fails
        // when "Resistor" already exists. The factory list is read again on every call, so every
        // change to the name queries it.
        var isDuplicate = allComponents.Any(c => 
            c.Name.Equals(trimmed, StringComparison.OrdinalIgnoreCase) && 
            c.Id != _currentFootprintId); // Exclude current component from duplicate check
        
        if (isDuplicate)
        {
            IsComponentNameValid = false;
            ComponentNameError = ComponentMessages.ComponentNameAlreadyExistsPrefix + trimmed + ComponentMessages.ComponentNameAlreadyExistsSuffix;
            return false;
        }
        
        IsComponentNameValid = true;
        ComponentNameError = null;
        return true;
    }

    /// <summary>
    /// Feeds CanSave, so each change refreshes SaveCommand.
    /// </summary>
    public bool IsComponentNameValid
    {
        get => _isComponentNameValid;
        set
        {
            if (SetProperty(ref _isComponentNameValid, value))
            {
                SaveCommand.NotifyCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Chosen from OutlineOptions or set to OutlineCustom by an SVG import, and passed to
    /// BuildDefinition on save.
    /// </summary>
    public string? Outline
    {
        get => _outline;
        set => SetProperty(ref _outline, value);
    }

    /// <summary>
    /// Editor-wide value passed to BuildDefinition on save. The inspector's hole-diameter handler
    /// copies each accepted value here.
    /// </summary>
    public double HoleDiameter
    {
        get => _holeDiameter;
        set => SetProperty(ref _holeDiameter, value);
    }

    /// <summary>
    /// Updated from accepted inspector pad-diameter edits.
    /// </summary>
    public double PadDiameter
    {
        get => _padDiameter;
        set => SetProperty(ref _padDiameter, value);
    }

    /// <summary>
    /// Seeds the default body rectangle in the constructor, ClearCanvas and ClearOutlineSvg. It is
    /// overwritten by SVG import bounds and must be positive for Save to go ahead.
    /// </summary>
    public double Width
    {
        get => _width;
        set => SetProperty(ref _width, value);
    }

    public double Height
    {
        get => _height;
        set => SetProperty(ref _height, value);
    }

    /// <summary>
    /// The code here keeps one collection instance and clears and refills it, so bindings to it
    /// stay attached.
    /// </summary>
    public FastObservableCollection<ComponentEditorShape> Shapes
    {
        get => _shapes;
        set => SetProperty(ref _shapes, value);
    }

    public string? StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    /// <summary>
    /// Read by CanPerformUndo. Change notices go out through UndoCommand rather than through this
    /// property.
    /// </summary>
    public bool CanUndo => _history.CanUndo;

    public bool CanRedo => _history.CanRedo;

    /// <summary>
    /// Saves a snapshot onto the undo stack so the next mutation can be undone.
    /// </summary>
    public void SaveUndoState()
    {
        // Pushes a shallow copy, so later changes to the Shapes collection don't alter the stored
        // entry. Callers push before mutating, so undo returns to the state before the change.
        _history.Push(new List<ComponentEditorShape>(Shapes));
        // Raises change notices for the command properties as well as their CanExecute, so
        // bindings that read the commands themselves re-evaluate too.
        OnPropertyChanged(nameof(UndoCommand));
        OnPropertyChanged(nameof(RedoCommand));
        UndoCommand.NotifyCanExecuteChanged();
        RedoCommand.NotifyCanExecuteChanged();
    }

    public void Undo()
    {
        // Passes a copy of the current list with the request. A null result means there was
        // nothing to undo, and the canvas and selection are left as they were.
        var snapshot = _history.Undo(new List<ComponentEditorShape>(Shapes));
        if (snapshot is null) return;

        // Refills the existing collection instead of replacing it, so bindings to Shapes stay
        // attached.
        Shapes.Clear();
        foreach (var shape in snapshot)
            Shapes.Add(shape);

        // The restored list holds other shape instances, so the selection is dropped instead of
        // being left pointing at shapes that may no longer be on the canvas.
        SelectedShapes.Clear();
        SelectedShape = null;
        HasSelectedShape = false;
        SelectedShapeInfo = LibraryConstants.StatusShapeNone;
        StatusMessage = LibraryConstants.StatusUndone;
        OnPropertyChanged(GeneratedFootprintPropertyName);
        OnPropertyChanged(nameof(UndoCommand));
        OnPropertyChanged(nameof(RedoCommand));
        UndoCommand.NotifyCanExecuteChanged();
        RedoCommand.NotifyCanExecuteChanged();
    }

    public void Redo()
    {
        // Works like Undo in the other direction, with the same null check, refill and selection
        // reset.
        var snapshot = _history.Redo(new List<ComponentEditorShape>(Shapes));
        if (snapshot is null) return;

        Shapes.Clear();
        foreach (var shape in snapshot)
            Shapes.Add(shape);

        SelectedShapes.Clear();
        SelectedShape = null;
        HasSelectedShape = false;
        SelectedShapeInfo = LibraryConstants.StatusShapeNone;
        StatusMessage = LibraryConstants.StatusRedone;
        OnPropertyChanged(GeneratedFootprintPropertyName);
        OnPropertyChanged(nameof(UndoCommand));
        OnPropertyChanged(nameof(RedoCommand));
        UndoCommand.NotifyCanExecuteChanged();
        RedoCommand.NotifyCanExecuteChanged();
    }

    private void ClearCanvas()
    {
        // Pushes an undo state first so the cleared shapes can be restored. Then it leaves one
        // default body rectangle built from the current Width and Height, as the constructor does.
        SaveUndoState();
        Shapes.Clear();
        SelectedShapes.Clear();
        SelectedShape = null;
        HasSelectedShape = false;
        SelectedShapeInfo = LibraryConstants.StatusShapeNone;
        Shapes.Add(ComponentEditorShape.BodyRect(0, 0, (float)Width, (float)Height, 0f, LibraryConstants.DefaultBodyColor, 0.2f));
        StatusMessage = LibraryConstants.StatusCanvasCleared;
        OnPropertyChanged(GeneratedFootprintPropertyName);
    }

    /// <summary>
    /// Returns a copy: the multi-selection when it is not empty, otherwise the primary shape alone,
    /// otherwise an empty list. Callers loop over this copy while replacing items in
    /// SelectedShapes, which they could not do while enumerating SelectedShapes itself.
    /// </summary>
    private List<ComponentEditorShape> GetShapesToEdit()
    {
        return SelectedShapes.Count > 0
            ? SelectedShapes.ToList()
            : (SelectedShape != null ? new List<ComponentEditorShape> { SelectedShape } : new List<ComponentEditorShape>());
    }

    private void DeleteSelectedShape()
    {
        var shapesToDelete = GetShapesToEdit();
        // With nothing selected, the method returns before any undo state is pushed.
        if (shapesToDelete.Count == 0)
        {
            return;
        }

        SaveUndoState();
        foreach (var shape in shapesToDelete)
        {
            Shapes.Remove(shape);
        }

        SelectedShapes.Clear();
        SelectedShape = null;
        HasSelectedShape = false;
        SelectedShapeInfo = LibraryConstants.StatusShapeNone;
        // Deleting three shapes gives "3" followed by the plural suffix. A single shape uses the
        // single-shape message.
        StatusMessage = shapesToDelete.Count == 1
            ? LibraryConstants.StatusShapeDeleted
            : $"{shapesToDelete.Count}{LibraryConstants.StatusShapesDeletedSuffix}";
        OnPropertyChanged(GeneratedFootprintPropertyName);
    }

    private void DuplicateSelectedShape()
    {
        var shapesToDuplicate = GetShapesToEdit();
        if (shapesToDuplicate.Count == 0)
        {
            return;
        }

        SaveUndoState();
        // Copies are offset diagonally by one grid step, or by 1 when the grid size is zero or
        // negative. With a grid of 2.54, a shape at (1, 1) gets a copy at (3.54, 3.54).
        var offset = GridSize > 0f ? GridSize : 1f;
        var duplicates = new List<ComponentEditorShape>();
        foreach (var shape in shapesToDuplicate)
        {
            var label = shape.Label;
            // Pins and pads with a non-blank label take whatever IncrementPinLabel returns for
            // that label. Other kinds, and unlabeled pins, keep their label unchanged.
            if ((shape.Kind == ComponentEditorShapeKind.ThroughHolePin || shape.Kind == ComponentEditorShapeKind.SmdPad)
                && !string.IsNullOrWhiteSpace(shape.Label))
            {
                label = IncrementPinLabel(shape.Label);
            }

            var duplicate = shape with { X = shape.X + offset, Y = shape.Y + offset, Label = label };
            Shapes.Add(duplicate);
            duplicates.Add(duplicate);
        }

        // The copies become the new selection, with the last copy as the primary shape that drives
        // the inspector.
        SelectedShapes.Clear();
        foreach (var duplicate in duplicates)
        {
            SelectedShapes.Add(duplicate);
        }
        SelectedShape = duplicates.Last();
        HasSelectedShape = true;
        StatusMessage = duplicates.Count == 1
            ? LibraryConstants.StatusShapeDuplicated
            : $"{duplicates.Count}{LibraryConstants.StatusShapesDuplicatedSuffix}";
        OnPropertyChanged(GeneratedFootprintPropertyName);
    }

    private void Save()
    {
        try
        {
            // The attempt is recorded before validating, so from now on an empty name reports the
            // required error. Passing force has the same effect for this call.
            _hasSaveBeenAttempted = true;
            if (!ValidateComponentName(ComponentName, true))
            {
                // Strips a leading warning sign and spaces from the name error to reuse it as
                // status text. It falls back to a generic message when no error text is set.
                StatusMessage = ComponentNameError?.TrimStart('⚠', ' ') ?? LibraryConstants.StatusInvalidComponentName;
                return;
            }

            // Checks run in this order: name, inspector color, every shape color, then body size.
            // The first failure sets the status and stops the save.
            if (!IsSelectedShapeColorValid)
            {
                StatusMessage = LibraryConstants.StatusInvalidSelectedColor;
                return;
            }

            // Shapes with no color pass. Only a non-blank color that fails IsValidHexColor blocks
            // the save.
            if (Shapes.Any(s => !string.IsNullOrWhiteSpace(s.Color) && !IsValidHexColor(s.Color)))
            {
                StatusMessage = LibraryConstants.StatusInvalidShapeColors;
                return;
            }

            if (Width <= 0 || Height <= 0)
            {
                StatusMessage = LibraryConstants.StatusInvalidDimensions;
                return;
            }

            // The definition combines the editor-wide fields with the shapes and the pins held
            // back from the last load.
            var definition = _footprintService.BuildDefinition(ComponentName, _currentFootprintId, Outline, HoleDiameter, Width, Height, Shapes, _hiddenSmdPins);
            _footprintFactory.SaveComponent(definition);
            // The rest of the app learns of the save through the messenger: first a
            // library-changed message, then a status line naming the saved component and its
            // category.
            _messenger.Send(new ComponentLibraryChangedMessage());

            var savedMessage = $"{LibraryConstants.StatusComponentSavedPrefix}{definition.Name}{LibraryConstants.StatusComponentSavedCategory}{definition.Category}{LibraryConstants.StatusComponentSavedSuffix}";
            _messenger.Send(new StatusMessageUpdateMessage(savedMessage));
            StatusMessage = LibraryConstants.StatusComponentSaved;
            // Closing happens only after the factory call has returned without throwing.
            CloseRequested?.Invoke();
        }
        catch (Exception ex)
        {
            // Any exception from building or saving becomes status text, which is also broadcast.
            // The editor stays open.
            StatusMessage = LibraryConstants.StatusSaveFailedPrefix + ex.Message;
            _messenger.Send(new StatusMessageUpdateMessage(StatusMessage));
        }
    }

    private void Cancel()
    {
        CloseRequested?.Invoke();
    }

    public void LoadFootprint(string footprintId)
    {
        var definition = _footprintFactory.GetFootprint(footprintId);
        // An unknown id only sets a status message. The current shapes and fields stay as they
        // are.
        if (definition == null)
        {
            StatusMessage = LibraryConstants.StatusFootprintNotFoundPrefix + footprintId + LibraryConstants.StatusQuoteSuffix;
            return;
        }

        LoadFromDefinition(definition);
    }

    public void LoadFromDefinition(ComponentDefinition definition)
    {
        var result = _footprintService.LoadFromDefinition(definition);
        // The id is stored before the name is set, so the duplicate check excludes the component
        // being loaded.
        _currentFootprintId = result.FootprintId;
        // The edit flags are reset first. The ComponentName setter below marks the name as edited
        // again when the value differs, and the explicit validation call covers a name equal to
        // the current one, where the setter does nothing.
        _hasSaveBeenAttempted = false;
        _hasNameBeenEdited = false;
        ComponentName = result.Name;
        ValidateComponentName(result.Name);
        Outline = result.Outline;
        HoleDiameter = result.HoleDiameter;
        Width = result.Width;
        Height = result.Height;
        // Clearing the primary shape resets the inspector through OnSelectedShapeChanged before
        // the shapes are swapped.
        SelectedShape = null;
        _hiddenSmdPins = result.HiddenSmdPins;

        Shapes.Clear();
        foreach (var shape in result.Shapes)
            Shapes.Add(shape);

        // The next pin label comes from the footprint service's load result.
        PinLabel = result.NextPinLabel;
        StatusMessage = LibraryConstants.StatusFootprintLoadedPrefix + definition.Name + LibraryConstants.StatusQuoteSuffix;
        // History is cleared after loading, so undo cannot bring back shapes from before the load.
        // UndoCommand and RedoCommand are then refreshed to match.
        _history.Clear();
        OnPropertyChanged(nameof(HasCustomOutline));
        OnPropertyChanged(GeneratedFootprintPropertyName);
        OnPropertyChanged(nameof(UndoCommand));
        OnPropertyChanged(nameof(RedoCommand));
        UndoCommand.NotifyCanExecuteChanged();
        RedoCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Computed on each read, so code that adds or removes custom SVG paths raises this change by
    /// hand.
    /// </summary>
    public bool HasCustomOutline => Shapes.Any(s => s.Kind == ComponentEditorShapeKind.CustomSvgPath);

    public ObservableCollection<string> OutlineOptions => _outlineOptions;

    /// <summary>
    /// These body kinds are removed by an SVG import, and ClearOutlineSvg checks for them before
    /// adding a default rectangle.
    /// </summary>
    private static bool IsBodyShape(ComponentEditorShape shape)
    {
        return shape.Kind is ComponentEditorShapeKind.BodyRect or ComponentEditorShapeKind.BodyCircle or ComponentEditorShapeKind.BodyCutCircle;
    }

    private async Task UploadOutlineSvgAsync()
    {
        try
        {
            // Without a picker, the import only reports that it is unavailable.
            if (_svgPicker == null)
            {
                StatusMessage = LibraryConstants.StatusSvgPickerUnavailable;
                return;
            }

            var svgContent = await _svgPicker.PickSvgContentAsync();
            // A null or blank result ends the import without a status change.
            if (string.IsNullOrWhiteSpace(svgContent))
            {
                return;
            }

            // The board outline parser is tried first. When it succeeds with a normalized path,
            // its WidthMm and HeightMm become the outline size and the status shows them in the
            // SVG size format.
            var result = new BoardOutlineParser(null, null).Parse(svgContent);
            if (result.Success && !string.IsNullOrWhiteSpace(result.NormalizedSvgPath))
            {
                ReplaceOutlineWithSvgPath(result.NormalizedSvgPath, result.WidthMm, result.HeightMm);
                StatusMessage = LibraryConstants.StatusSvgImportedPrefix
                    + result.WidthMm.ToString(LibraryConstants.SvgSizeFormat)
                    + LibraryConstants.StatusSvgImportedSeparator
                    + result.HeightMm.ToString(LibraryConstants.SvgSizeFormat)
                    + LibraryConstants.StatusSvgImportedSuffix;
                return;
            }

            // Fallback when the parser fails: the first capture group of the path-data pattern is
            // taken as raw SVG path data. If the pattern finds nothing, the parser's own error is
            // shown when it has one.
            var match = Regex.Match(svgContent, LibraryConstants.SvgPathDataPattern);
            if (!match.Success)
            {
                StatusMessage = result.ErrorMessage ?? LibraryConstants.StatusSvgParseFailed;
                return;
            }

            var pathData = match.Groups[1].Value;
            // Skia parses the path data and returns null for data it cannot read. The path's
            // bounding box then supplies the outline width and height in the path's own units.
            var path = SKPath.ParseSvgPathData(pathData);
            if (path == null)
            {
                StatusMessage = LibraryConstants.StatusSvgPathInvalid;
                return;
            }

            var bounds = path.Bounds;
            ReplaceOutlineWithSvgPath(pathData, bounds.Width, bounds.Height);
            StatusMessage = LibraryConstants.StatusSvgImported;
        }
        catch (Exception ex)
        {
            // Exceptions from picking, parsing or replacing become status text instead of escaping
            // the async command.
            StatusMessage = LibraryConstants.StatusSvgImportFailedPrefix + ex.Message;
        }
    }

    /// <summary>
    /// One undo step covers the whole replacement. Every body shape and any earlier custom path is
    /// removed, and the new path is placed at the origin with the default body color as the primary
    /// selection. Width, Height and Outline are then set to match, so a later ClearOutlineSvg
    /// rebuilds a rectangle of the imported size.
    /// </summary>
    private void ReplaceOutlineWithSvgPath(string pathData, float width, float height)
    {
        SaveUndoState();
        // The matches are copied with ToList first, so removing from Shapes does not disturb the
        // enumeration.
        foreach (var shape in Shapes.Where(s => IsBodyShape(s) || s.Kind == ComponentEditorShapeKind.CustomSvgPath).ToList())
        {
            Shapes.Remove(shape);
        }

        var outlineShape = ComponentEditorShape.CustomSvgPath(pathData, 0f, 0f, width, height, LibraryConstants.DefaultBodyColor, 0.2f);
        Shapes.Add(outlineShape);
        SelectedShape = outlineShape;
        OnPropertyChanged(GeneratedFootprintPropertyName);
        Width = width;
        Height = height;
        Outline = LibraryConstants.OutlineCustom;
        OnPropertyChanged(nameof(HasCustomOutline));
    }

    private void ClearOutlineSvg()
    {
        SaveUndoState();
        // Only custom SVG paths are removed. Body shapes drawn alongside them stay.
        foreach (var shape in Shapes.Where(s => s.Kind == ComponentEditorShapeKind.CustomSvgPath).ToList())
        {
            Shapes.Remove(shape);
        }

        // A default rectangle is inserted at the front of the list only when no body shape
        // remains. It uses the current Width and Height, which after an import still hold the SVG
        // size.
        if (!Shapes.Any(IsBodyShape))
        {
            Shapes.Insert(0, ComponentEditorShape.BodyRect(0, 0, (float)Width, (float)Height, 0f, LibraryConstants.DefaultBodyColor, 0.2f));
        }

        Outline = LibraryConstants.OutlineRectangle;
        OnPropertyChanged(nameof(HasCustomOutline));
        StatusMessage = LibraryConstants.StatusOutlineCleared;
    }

    // ===== SELECTION & INSPECTOR PROPERTIES =====

    public ComponentEditorShape? SelectedShape
    {
        get => _selectedShape;
        set
        {
            // Only a change to a different value runs OnSelectedShapeChanged, and that method
            // returns early while syncing or dragging.
            if (SetProperty(ref _selectedShape, value, nameof(SelectedShape)))
            {
                OnSelectedShapeChanged(value);
            }
        }
    }

    /// <summary>
    /// Callers edit this collection in place. The class never assigns a new instance to it.
    /// </summary>
    public FastObservableCollection<ComponentEditorShape> SelectedShapes
    {
        get => _selectedShapes;
        set => SetProperty(ref _selectedShapes, value);
    }

    private bool _hasSelectedShape;
    public bool HasSelectedShape
    {
        get => _hasSelectedShape;
        set => SetProperty(ref _hasSelectedShape, value);
    }

    /// <summary>
    /// Held as text so a half-typed value can sit in the field. OnSelectedShapeXChanged applies it
    /// only once it parses.
    /// </summary>
    private string? _selectedShapeX = LibraryConstants.VectorDefaultValue;
    public string? SelectedShapeX
    {
        get => _selectedShapeX;
        set
        {
            if (SetProperty(ref _selectedShapeX, value))
            {
                OnSelectedShapeXChanged(value);
            }
        }
    }

    private string? _selectedShapeY = LibraryConstants.VectorDefaultValue;
    public string? SelectedShapeY
    {
        get => _selectedShapeY;
        set
        {
            if (SetProperty(ref _selectedShapeY, value))
            {
                OnSelectedShapeYChanged(value);
            }
        }
    }

    private string? _selectedShapeLabel = string.Empty;
    public string? SelectedShapeLabel
    {
        get => _selectedShapeLabel;
        set
        {
            if (SetProperty(ref _selectedShapeLabel, value))
            {
                OnSelectedShapeLabelChanged(value);
            }
        }
    }

    private float _selectedShapeRotation;
    public float SelectedShapeRotation
    {
        get => _selectedShapeRotation;
        set
        {
            if (SetProperty(ref _selectedShapeRotation, value))
            {
                OnSelectedShapeRotationChanged(value);
            }
        }
    }

    /// <summary>
    /// Mirrors the primary shape's color. A shape without a color shows the default body color
    /// here.
    /// </summary>
    private string? _selectedShapeColor = LibraryConstants.DefaultBodyColor;
    public string? SelectedShapeColor
    {
        get => _selectedShapeColor;
        set
        {
            if (SetProperty(ref _selectedShapeColor, value))
            {
                OnSelectedShapeColorChanged(value);
            }
        }
    }

    /// <summary>
    /// Feeds CanSave, so an invalid color typed into the inspector disables saving even though the
    /// bad value never reaches a shape.
    /// </summary>
    private bool _isSelectedShapeColorValid = true;
    public bool IsSelectedShapeColorValid
    {
        get => _isSelectedShapeColorValid;
        set
        {
            if (SetProperty(ref _isSelectedShapeColorValid, value))
            {
                SaveCommand.NotifyCanExecuteChanged();
            }
        }
    }

    private string? _selectedShapeColorError;
    public string? SelectedShapeColorError
    {
        get => _selectedShapeColorError;
        set => SetProperty(ref _selectedShapeColorError, value);
    }

    private string? _selectedShapeSizeError;
    public string? SelectedShapeSizeError
    {
        get => _selectedShapeSizeError;
        set => SetProperty(ref _selectedShapeSizeError, value);
    }

    /// <summary>
    /// Same 0.2 default that new body shapes and custom paths are created with.
    /// </summary>
    private float _selectedShapeStrokeWidth = 0.2f;
    public float SelectedShapeStrokeWidth
    {
        get => _selectedShapeStrokeWidth;
        set
        {
            if (SetProperty(ref _selectedShapeStrokeWidth, value))
            {
                OnSelectedShapeStrokeWidthChanged(value);
            }
        }
    }

    private bool _isSelectedShapeStrokeWidthApplicable;
    public bool IsSelectedShapeStrokeWidthApplicable
    {
        get => _isSelectedShapeStrokeWidthApplicable;
        set => SetProperty(ref _isSelectedShapeStrokeWidthApplicable, value);
    }

    /// <summary>
    /// Shown as 1 when the shape has no positive hole diameter.
    /// </summary>
    private double _selectedShapeHoleDiameter = 1;
    public double SelectedShapeHoleDiameter
    {
        get => _selectedShapeHoleDiameter;
        set
        {
            if (SetProperty(ref _selectedShapeHoleDiameter, value))
            {
                OnSelectedShapeHoleDiameterChanged(value);
            }
        }
    }

    private double _selectedShapePadDiameter = 1;
    public double SelectedShapePadDiameter
    {
        get => _selectedShapePadDiameter;
        set
        {
            if (SetProperty(ref _selectedShapePadDiameter, value))
            {
                OnSelectedShapePadDiameterChanged(value);
            }
        }
    }

    private bool _isSelectedShapeCircleOrHole;
    public bool IsSelectedShapeCircleOrHole
    {
        get => _isSelectedShapeCircleOrHole;
        set => SetProperty(ref _isSelectedShapeCircleOrHole, value);
    }

    /// <summary>
    /// Shows the primary shape's display name, the none status, or a count such as "3 items
    /// selected".
    /// </summary>
    private string? _selectedShapeInfo = LibraryConstants.StatusShapeNone;
    public string? SelectedShapeInfo
    {
        get => _selectedShapeInfo;
        set => SetProperty(ref _selectedShapeInfo, value);
    }

    private bool _isSelectedShapePin;
    public bool IsSelectedShapePin
    {
        get => _isSelectedShapePin;
        set => SetProperty(ref _isSelectedShapePin, value);
    }

    private bool _isSelectedShapeColorApplicable;
    public bool IsSelectedShapeColorApplicable
    {
        get => _isSelectedShapeColorApplicable;
        set => SetProperty(ref _isSelectedShapeColorApplicable, value);
    }

    private bool _isSelectedShapePadRoundedRectangle;
    public bool IsSelectedShapePadRoundedRectangle
    {
        get => _isSelectedShapePadRoundedRectangle;
        set => SetProperty(ref _isSelectedShapePadRoundedRectangle, value);
    }

    private bool _canEditLabel;
    public bool CanEditLabel
    {
        get => _canEditLabel;
        set => SetProperty(ref _canEditLabel, value);
    }

    private double _selectedShapeWidth;
    public double SelectedShapeWidth
    {
        get => _selectedShapeWidth;
        set
        {
            if (SetProperty(ref _selectedShapeWidth, value))
            {
                OnSelectedShapeWidthChanged(value);
            }
        }
    }

    private double _selectedShapeHeight;
    public double SelectedShapeHeight
    {
        get => _selectedShapeHeight;
        set
        {
            if (SetProperty(ref _selectedShapeHeight, value))
            {
                OnSelectedShapeHeightChanged(value);
            }
        }
    }

    private double _selectedShapeCornerRadius;
    public double SelectedShapeCornerRadius
    {
        get => _selectedShapeCornerRadius;
        set
        {
            if (SetProperty(ref _selectedShapeCornerRadius, value))
            {
                OnSelectedShapeCornerRadiusChanged(value);
            }
        }
    }

    /// <summary>
    /// Reset to Rect whenever nothing is selected.
    /// </summary>
    private PinShape _selectedShapePadShape = PinShape.Rect;
    public PinShape SelectedShapePadShape
    {
        get => _selectedShapePadShape;
        set
        {
            if (SetProperty(ref _selectedShapePadShape, value))
            {
                OnSelectedShapePadShapeChanged(value);
            }
        }
    }

    public List<PinShape> AvailablePadShapes => _availablePadShapes;

    /// <summary>
    /// Taken from the shape kind's handler in the registry.
    /// </summary>
    private bool _isSelectedShapeResizable;
    public bool IsSelectedShapeResizable
    {
        get => _isSelectedShapeResizable;
        set => SetProperty(ref _isSelectedShapeResizable, value);
    }

    /// <summary>
    /// Updates the selected shape while minimizing property change notifications during drag operations
    /// </summary>
    public void UpdateSelectedShapeLive(ComponentEditorShape updated)
    {
        // Whether or not a drag is running, a one-item selection is overwritten and an empty one
        // receives the shape. With two or more shapes selected, the set is left unchanged. During
        // a drag, Shapes and the inspector are not touched here.
        if (IsDragging)
        {
            // During drag: update only the shape field directly without notifying UI
            _selectedShape = updated;  // Direct field access for max performance
            
            // Update selection collection directly without notification overhead
            if (SelectedShapes.Count == 1)
            {
                SelectedShapes[0] = updated;  // Direct indexer access
            }
            else if (SelectedShapes.Count == 0)
            {
                SelectedShapes.Add(updated);
            }
            // Note: We do NOT call OnPropertyChanged() here - intentional for performance
        }
        else
        {
            // Not dragging: use normal property setter
            SelectedShape = updated;
            
            // Outside a drag, the SelectedShape setter runs first. OnSelectedShapeChanged may
            // already have replaced the set with just this shape before these checks.
            if (SelectedShapes.Count == 1)
            {
                SelectedShapes[0] = updated;
            }
            else if (SelectedShapes.Count == 0)
            {
                SelectedShapes.Add(updated);
            }
        }
    }

    /// <summary>
    /// Refreshes the selection inspector when a selected shape is updated
    /// </summary>
    public void RefreshSelectionInspector()
    {
        // Falls back to the first member of the set when there is no primary shape. The change is
        // raised even for an unchanged value, and the inspector is refilled directly because the
        // setter would skip an unchanged value.
        var shape = SelectedShape ?? (SelectedShapes.Count > 0 ? SelectedShapes[0] : null);
        
        // Notify subscribed properties that shape info has changed
        OnPropertyChanged(nameof(SelectedShape));
        
        // Refresh inspector fields from the shape
        OnSelectedShapeChanged(shape);
    }

    private void OnSelectedShapeChanged(ComponentEditorShape? value)
    {
        // Returning during a drag keeps per-move updates cheap. Returning while syncing stops the
        // recursion that setting SelectedShape inside the edit handlers would otherwise cause.
        if (_isInspectorSyncing || IsDragging)
        {
            return;
        }

        // Stays on for the whole fill-in, so each field setter's handler returns at once instead
        // of writing back into shapes or pushing undo states.
        _isInspectorSyncing = true;
        try
        {
            // SelectedShape is the primary shape, which drives the Properties panel.
            // SelectedShapes is the full selection set.
            if (value != null && !SelectedShapes.Contains(value))
            {
                // A primary shape that is not in the set replaces the whole set with itself. A
                // primary shape already in the set leaves a multi-selection intact.
                SelectedShapes.Clear();
                SelectedShapes.Add(value);
            }
            else if (value == null && SelectedShapes.Count <= 1)
            {
                // Clearing the primary shape empties a one-item set. A set of two or more
                // survives, and HasSelectedShape stays true for it.
                SelectedShapes.Clear();
            }
            HasSelectedShape = value != null || SelectedShapes.Count > 0;
            if (!_isSelectedShapeBlockingUpdates)
            {
                // Positions are formatted in the invariant culture, so the decimal separator is a
                // point whatever the system locale.
                SelectedShapeX = value != null ? value.X.ToString(LibraryConstants.FloatFormat, CultureInfo.InvariantCulture) : LibraryConstants.VectorDefaultValue;
                SelectedShapeY = value != null ? value.Y.ToString(LibraryConstants.FloatFormat, CultureInfo.InvariantCulture) : LibraryConstants.VectorDefaultValue;
            }
            SelectedShapeLabel = value?.Label ?? string.Empty;
            SelectedShapeRotation = value?.Rotation ?? 0f;
            // A shape without a color shows and validates the default body color, so the color
            // field reads as valid for it.
            var color = !string.IsNullOrWhiteSpace(value?.Color) ? value!.Color! : LibraryConstants.DefaultBodyColor;
            SelectedShapeColor = color;
            var colorTrimmed = color.Trim();
            var colorValid = IsValidHexColor(colorTrimmed);
            IsSelectedShapeColorValid = colorValid;
            SelectedShapeColorError = colorValid ? null : ComponentMessages.ColorMustBeValidHex;
            // A zero or negative stroke width shows as 0.2.
            SelectedShapeStrokeWidth = value is { StrokeWidth: > 0 } ? value.StrokeWidth : 0.2f;
            
            if (value != null)
            {
                // The kind's handler from the registry decides which inspector sections apply.
                // Color is hidden only for through-hole pins and SMD pads, and stroke width for
                // every kind whose handler reports a pin.
                var handler = _shapeRegistry.GetHandler(value.Kind);
                
                // Shape type flags
                IsSelectedShapeCircleOrHole = handler.IsCircleOrHole;
                IsSelectedShapeColorApplicable = value.Kind is not (ComponentEditorShapeKind.ThroughHolePin or ComponentEditorShapeKind.SmdPad);
                IsSelectedShapePin = handler.IsPin;
                IsSelectedShapePadRoundedRectangle = handler.IsPin && value.PadShape == PinShape.RoundRect;
                IsSelectedShapeStrokeWidthApplicable = !handler.IsPin;
                
                // Numeric properties
                SelectedShapeHoleDiameter = value.HoleDiameter > 0 ? value.HoleDiameter : 1;
                SelectedShapePadDiameter = value.PadDiameter > 0 ? value.PadDiameter : 1;
                SelectedShapeCornerRadius = value.PadCornerRadius;
                SelectedShapePadShape = value.PadShape;
                SelectedShapeWidth = Math.Round(value.Width, 2, MidpointRounding.AwayFromZero);
                SelectedShapeHeight = Math.Round(value.Height, 2, MidpointRounding.AwayFromZero);
                IsSelectedShapeResizable = handler.IsResizable;
                CanEditLabel = handler.CanEditLabel;
            }
            else
            {
                IsSelectedShapeCircleOrHole = false;
                IsSelectedShapeColorApplicable = false;
                IsSelectedShapePin = false;
                IsSelectedShapePadRoundedRectangle = false;
                IsSelectedShapeStrokeWidthApplicable = false;
                SelectedShapeHoleDiameter = 1;
                SelectedShapePadDiameter = 1;
                SelectedShapeCornerRadius = 0;
                SelectedShapePadShape = PinShape.Rect;
                SelectedShapeWidth = 0;
                SelectedShapeHeight = 0;
                IsSelectedShapeResizable = false;
                CanEditLabel = false;
            }

            // With three shapes selected the info reads "3 items selected". With one or none, it
            // shows the primary shape's display name or the none status.
            SelectedShapeInfo = SelectedShapes.Count <= 1 
                ? value?.FullDisplayName ?? LibraryConstants.StatusShapeNone 
                : $"{SelectedShapes.Count} items selected";
            // display validation messages
            if (value != null && value.Kind == ComponentEditorShapeKind.ThroughHolePin && value.PadDiameter <= value.HoleDiameter)
            {
                // A through-hole pin whose pad is not larger than its hole, for example pad 1.0
                // with hole 1.0, shows the size warning. Save does not check this warning.
                SelectedShapeSizeError = LibraryConstants.StatusPinValidationError;
            }
            else
            {
                SelectedShapeSizeError = null;
            }
        }
        finally
        {
            // Reset in finally, so an exception while filling fields does not leave every edit
            // handler disabled.
            _isInspectorSyncing = false;
        }
    }

    /// <summary>
    /// Replaces the selection with the given shapes and drives the inspector from the first one.
    /// </summary>
    public void SetMultiSelection(IEnumerable<ComponentEditorShape> shapes)
    {
        // Syncing is on before SelectedShape is set, so the setter's OnSelectedShapeChanged
        // returns at once. The fields below are therefore filled here by hand, following the same
        // rules.
        _isInspectorSyncing = true;
        try
        {
            // The given shapes are copied into the existing collection. An empty sequence clears
            // the selection and resets every inspector field.
            SelectedShapes.Clear();
            foreach (var shape in shapes)
                SelectedShapes.Add(shape);

            // Drive the inspector from the first shape in the group
            SelectedShape = SelectedShapes.FirstOrDefault();
            HasSelectedShape = SelectedShapes.Count > 0;
            SelectedShapeInfo = SelectedShapes.Count > 1
                ? $"{SelectedShapes.Count} items selected"
                : (SelectedShapes.Count == 1 ? SelectedShapes[0].FullDisplayName : LibraryConstants.StatusShapeNone);

            // Sync individual inspector fields exactly as OnSelectedShapeChanged does
            var s = SelectedShape;
            if (!_isSelectedShapeBlockingUpdates)
            {
                SelectedShapeX = s != null ? s.X.ToString(LibraryConstants.FloatFormat, CultureInfo.InvariantCulture) : LibraryConstants.VectorDefaultValue;
                SelectedShapeY = s != null ? s.Y.ToString(LibraryConstants.FloatFormat, CultureInfo.InvariantCulture) : LibraryConstants.VectorDefaultValue;
            }
            SelectedShapeLabel = s?.Label ?? string.Empty;
            SelectedShapeRotation = s?.Rotation ?? 0f;
            var color = !string.IsNullOrWhiteSpace(s?.Color) ? s!.Color! : LibraryConstants.DefaultBodyColor;
            SelectedShapeColor = color;
            var colorOk = IsValidHexColor(color.Trim());
            IsSelectedShapeColorValid = colorOk;
            SelectedShapeColorError = colorOk ? null : ComponentMessages.ColorMustBeValidHex;
            SelectedShapeStrokeWidth = s is { StrokeWidth: > 0 } ? s.StrokeWidth : 0.2f;

            if (s != null)
            {
                var handler = _shapeRegistry.GetHandler(s.Kind);
                IsSelectedShapeCircleOrHole = handler.IsCircleOrHole;
                IsSelectedShapeColorApplicable = s.Kind is not (ComponentEditorShapeKind.ThroughHolePin or ComponentEditorShapeKind.SmdPad);
                IsSelectedShapePin = handler.IsPin;
                IsSelectedShapePadRoundedRectangle = handler.IsPin && s.PadShape == PinShape.RoundRect;
                IsSelectedShapeStrokeWidthApplicable = !handler.IsPin;
                SelectedShapeHoleDiameter = s.HoleDiameter > 0 ? s.HoleDiameter : 1;
                SelectedShapePadDiameter = s.PadDiameter > 0 ? s.PadDiameter : 1;
                SelectedShapeCornerRadius = s.PadCornerRadius;
                SelectedShapePadShape = s.PadShape;
                SelectedShapeWidth = Math.Round(s.Width, 2, MidpointRounding.AwayFromZero);
                SelectedShapeHeight = Math.Round(s.Height, 2, MidpointRounding.AwayFromZero);
                IsSelectedShapeResizable = handler.IsResizable;
                CanEditLabel = handler.CanEditLabel;
            }
            else
            {
                IsSelectedShapeCircleOrHole = false;
                IsSelectedShapeColorApplicable = false;
                IsSelectedShapePin = false;
                IsSelectedShapePadRoundedRectangle = false;
                IsSelectedShapeStrokeWidthApplicable = false;
                SelectedShapeHoleDiameter = 1;
                SelectedShapePadDiameter = 1;
                SelectedShapeCornerRadius = 0;
                SelectedShapePadShape = PinShape.Rect;
                SelectedShapeWidth = 0;
                SelectedShapeHeight = 0;
                IsSelectedShapeResizable = false;
                CanEditLabel = false;
            }
        }
        finally
        {
            _isInspectorSyncing = false;
        }
    }

    /// <summary>
    /// Accepts a comma or a point as the decimal separator by turning commas into points before an
    /// invariant parse. Both "1,5" and "1.5" give 1.5, while "1,234.5" becomes "1.234.5" and fails.
    /// Null or blank text fails with result 0.
    /// </summary>
    private static bool TryParseFloat(string? value, out float result)
    {
        result = 0f;
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        return float.TryParse(value.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out result);
    }

    /// <summary>
    /// Swaps the primary shape for its edited copy in both Shapes and the selection set. If the
    /// primary shape is not found in Shapes, nothing changes and no notification is raised.
    /// </summary>
    private void ApplySelectedShapeDefinition(ComponentEditorShape updated)
    {
        var index = Shapes.IndexOf(SelectedShape);
        if (index >= 0)
        {
            // Syncing stops the SelectedShape setter from refilling the inspector, which would
            // overwrite the field the user is editing.
            _isInspectorSyncing = true;
            try
            {
                Shapes[index] = updated;
                // Keep SelectedShapes in sync
                var selIdx = SelectedShapes.IndexOf(SelectedShape);
                if (selIdx >= 0) SelectedShapes[selIdx] = updated;
                SelectedShape = updated;
                SelectedShapeInfo = SelectedShapes.Count <= 1
                    ? updated.FullDisplayName
                    : $"{SelectedShapes.Count} items selected";
                
                // Refresh size validation after the change
                if (updated.Kind == ComponentEditorShapeKind.ThroughHolePin && updated.PadDiameter <= updated.HoleDiameter)
                {
                    SelectedShapeSizeError = LibraryConstants.StatusPinValidationError;
                }
                else
                {
                    SelectedShapeSizeError = null;
                }
            }
            finally
            {
                _isInspectorSyncing = false;
            }
            // Raised after the finally block, so listeners see the finished state with syncing
            // already off.
            OnPropertyChanged(GeneratedFootprintPropertyName);
        }
    }

    private void RotateSelectedShape(double angleDegrees = 90)
    {
        // Uses the multi-selection when there is one, otherwise the primary shape. With neither,
        // nothing is pushed to undo.
        var shapesToRotate = GetShapesToEdit();
        
        if (shapesToRotate.Count == 0)
        {
            return;
        }

        SaveUndoState();

        _isInspectorSyncing = true;
        try
        {
            foreach (var shape in shapesToRotate)
            {
                // Adds the angle and wraps the result into 0 to 360. C# % keeps the sign of the
                // left operand, so negatives are shifted up: 300 + 90 gives 30, and 45 − 90 gives
                // −45, then 315.
                var rotated = (float)((shape.Rotation + angleDegrees) % 360.0);
                if (rotated < 0) rotated += 360;
                
                var replacement = shape with { Rotation = rotated };
                var index = Shapes.IndexOf(shape);
                if (index >= 0)
                {
                    Shapes[index] = replacement;
                }
                // Keep SelectedShapes in sync with replacement
                var selIdx = SelectedShapes.IndexOf(shape);
                if (selIdx >= 0)
                {
                    SelectedShapes[selIdx] = replacement;
                }
                
                // Update SelectedShape if this was the primary selection
                if (SelectedShape == shape)
                {
                    // The rotation field is set directly because syncing stops the SelectedShape
                    // setter from refreshing the inspector.
                    SelectedShape = replacement;
                    SelectedShapeRotation = rotated;
                }
            }
        }
        finally
        {
            _isInspectorSyncing = false;
        }

        // One shape gets the single message. Three give "3 shapes rotated".
        StatusMessage = shapesToRotate.Count == 1 ? LibraryConstants.StatusShapeRotated : $"{shapesToRotate.Count} shapes rotated";
        OnPropertyChanged(GeneratedFootprintPropertyName);
    }

    private void SetSelectedColor(string? color)
    {
        // Blank color text is ignored, and the method returns before any undo state is pushed.
        if (string.IsNullOrWhiteSpace(color))
        {
            return;
        }

        var shapesToColor = GetShapesToEdit();
        
        if (shapesToColor.Count == 0)
        {
            return;
        }

        SaveUndoState();

        _isInspectorSyncing = true;
        try
        {
            foreach (var shape in shapesToColor)
            {
                var replacement = shape with { Color = color };
                var index = Shapes.IndexOf(shape);
                if (index >= 0)
                {
                    Shapes[index] = replacement;
                }
                // Keep SelectedShapes in sync
                var selIdx = SelectedShapes.IndexOf(shape);
                if (selIdx >= 0)
                {
                    SelectedShapes[selIdx] = replacement;
                }
                
                // Update SelectedShape if this was the primary selection
                if (SelectedShape == shape)
                {
                    SelectedShape = replacement;
                }
            }
            // Setting the inspector field still runs OnSelectedShapeColorChanged, which validates
            // the color and sets the status. Only its write-back to shapes is skipped, because
            // syncing is on.
            SelectedShapeColor = color;
        }
        finally
        {
            _isInspectorSyncing = false;
        }
        
        OnPropertyChanged(GeneratedFootprintPropertyName);
    }

    /// <summary>
    /// Static helpers for callers without an instance. Each call creates its own geometry service
    /// instead of using the injected one.
    /// </summary>
    public static SKRect GetShapeBounds(ComponentEditorShape shape)
    {
        var geometryService = new ZenteVia.Presentation.Geometry.ComponentEditorGeometryService();
        return geometryService.GetShapeBounds(shape);
    }

    public static bool IsShapeSelectedByBox(ComponentEditorShape shape, SKRect box, bool requireFullContainment = false)
    {
        var geometryService = new ZenteVia.Presentation.Geometry.ComponentEditorGeometryService();
        return geometryService.IsShapeSelectedByBox(shape, box, requireFullContainment);
    }

    public static List<ComponentEditorShape> FindShapesInBox(IEnumerable<ComponentEditorShape> shapes, SKRect box)
    {
        var geometryService = new ZenteVia.Presentation.Geometry.ComponentEditorGeometryService();
        return geometryService.FindShapesInBox(shapes, box);
    }

    /// <summary>
    /// Two checks apply: the trimmed text must match the hex pattern, then Skia must parse it, with
    /// ColorPrefix added when the text does not already start with '#'. Null, empty or blank text
    /// is invalid.
    /// </summary>
    public static bool IsValidHexColor(string? color)
    {
        if (string.IsNullOrWhiteSpace(color))
        {
            return false;
        }

        var value = color.Trim();
        if (!HexColorRegex.IsMatch(value))
        {
            return false;
        }

        return SKColor.TryParse(value.StartsWith('#') ? value : LibraryConstants.ColorPrefix + value, out _);
    }

    /// <summary>
    /// A change updates the toolbar highlight and, for drawing tools, clears the selection through
    /// OnSelectedToolChanged.
    /// </summary>
    public string? SelectedTool
    {
        get => _selectedTool;
        set
        {
            if (SetProperty(ref _selectedTool, value))
            {
                OnSelectedToolChanged(value);
            }
        }
    }

    /// <summary>
    /// Set only by BuildToolLayout. The setter raises no change notice.
    /// </summary>
    public IReadOnlyList<ComponentEditorToolSection> ToolSections
    {
        get => _toolSections;
        private set => _toolSections = value;
    }

    public IReadOnlyList<ComponentEditorToolButton> ToolButtons
    {
        get => _toolButtons;
        private set => _toolButtons = value;
    }

    /// <summary>
    /// Loading sets this to the footprint service's next label.
    /// </summary>
    public string? PinLabel
    {
        get => _pinLabel;
        set => SetProperty(ref _pinLabel, value);
    }

    public ObservableCollection<string> ToolOptions => _toolOptions;

    /// <summary>
    /// Delegates to the footprint service. DuplicateSelectedShape uses it to relabel copied pins
    /// and pads.
    /// </summary>
    public string IncrementPinLabel(string? current)
    {
        return _footprintService.IncrementPinLabel(current);
    }

    /// <summary>
    /// A blank tool means there is nothing to place. The point is snapped when snapping is on, and
    /// the registry looks up a handler by tool name. An undo state is pushed and the handler is
    /// given this view model only when a handler exists, so a tool without one leaves no empty undo
    /// step.
    /// </summary>
    public void PlaceShape(Vector2 worldPoint)
    {
        if (string.IsNullOrWhiteSpace(SelectedTool))
        {
            return;
        }

        var snapped = SnapToGrid(worldPoint);
        var handler = _shapeRegistry.FindByToolName(SelectedTool);
        if (handler != null)
        {
            SaveUndoState();
            handler.PlaceShape(this, snapped);
            OnPropertyChanged(GeneratedFootprintPropertyName);
        }
    }

    private void SelectTool(string? toolName)
    {
        // Choosing the active tool again, or passing nothing, clears the tool. Two clicks on the
        // same tool button therefore leave no tool selected, with the cancelled status shown.
        if (string.IsNullOrWhiteSpace(toolName) || SelectedTool == toolName)
        {
            SelectedTool = string.Empty;
            StatusMessage = LibraryConstants.StatusToolCancelled;
            return;
        }

        SelectedTool = toolName;
        // The Select tool is matched case-insensitively. Every other tool gets a prompt naming it.
        StatusMessage = string.Equals(toolName, LibraryConstants.ToolNameSelect, StringComparison.OrdinalIgnoreCase)
            ? LibraryConstants.StatusSelectModeActive
            : $"{toolName} selected. Click on the canvas to draw.";
    }

    private Vector2 SnapToGrid(Vector2 point)
    {
        // With snapping off, the point passes through unchanged. Otherwise the geometry service
        // snaps it to GridSize.
        return IsGridSnapped ? _geometryService.Snap(point, GridSize) : point;
    }

    private bool _isDragging;

    public bool IsDragging
    {
        get => _isDragging;
        set
        {
            if (SetProperty(ref _isDragging, value))
            {
                OnIsDraggingChanged(value);
            }
        }
    }

    /// <summary>
    /// While dragging, both collections are told to hold back their change notifications. When the
    /// drag ends the flags are lifted and a SelectedShape change is raised, so bindings pick up the
    /// shape written straight into the field during the drag. The inspector fields are not refilled
    /// here; RefreshSelectionInspector does that.
    /// </summary>
    private void OnIsDraggingChanged(bool value)
    {
        Shapes.SuppressNotifications = value;
        SelectedShapes.SuppressNotifications = value;
        if (!value)
        {
            OnPropertyChanged(nameof(SelectedShape));
        }
    }

    private void OnComponentNameChanged(string value)
    {
        // Any change to the name counts as an edit from now on, so an emptied field shows the
        // required error instead of being excused.
        _hasNameBeenEdited = true;
        ValidateComponentName(value);
    }

    private void OnSelectedShapeLabelChanged(string? value)
    {
        // Only the primary shape's label changes, even when several shapes are selected.
        if (_isInspectorSyncing || SelectedShape is null)
        {
            return;
        }

        ApplySelectedShapeDefinition(SelectedShape with { Label = value });
    }

    private void OnSelectedShapeStrokeWidthChanged(float value)
    {
        if (_isInspectorSyncing)
        {
            return;
        }

        // With several shapes selected, every one gets the same stroke width whatever its kind.
        // With one, only the primary shape changes.
        SaveUndoState();
        if (SelectedShapes.Count > 1)
        {
            _isInspectorSyncing = true;
            try
            {
                for (var i = 0; i < SelectedShapes.Count; i++)
                {
                    var s = SelectedShapes[i];
                    var updated = s with { StrokeWidth = value };
                    var idx = Shapes.IndexOf(s);
                    if (idx >= 0) Shapes[idx] = updated;
                    SelectedShapes[i] = updated;
                    if (SelectedShape == s) SelectedShape = updated;
                }
            }
            finally { _isInspectorSyncing = false; }
            OnPropertyChanged(GeneratedFootprintPropertyName);
        }
        else
        {
            if (SelectedShape is null) return;
            ApplySelectedShapeDefinition(SelectedShape with { StrokeWidth = value });
        }
    }

    // Set while a position edit is applied, so the X/Y fields are neither rewritten nor re-entered.
    private bool _isSelectedShapeBlockingUpdates;

    private void OnSelectedShapeXChanged(string? value)
    {
        if (_isInspectorSyncing || _isSelectedShapeBlockingUpdates) return;

        // Text that does not parse is left in the field and ignored.
        if (!TryParseFloat(value, out var newX)) return;

        // With a multi-selection, the typed value is the primary shape's new X and the others move
        // by the same amount. With the primary at 2 and another shape at 5, typing 3 gives a delta
        // of 1, so they end at 3 and 6.
        if (SelectedShapes.Count > 1 && SelectedShape != null)
        {
            var delta = newX - SelectedShape.X;
            // Changes under 0.0001 count as no change, so a reformatted identical value pushes no
            // undo state.
            if (Math.Abs(delta) < 0.0001f) return;

            SaveUndoState();
            // Both flags are set: syncing stops the SelectedShape setter from refilling the
            // inspector, and blocking stops the X and Y handlers from reacting.
            _isSelectedShapeBlockingUpdates = true;
            _isInspectorSyncing = true;
            try
            {
                for (var i = 0; i < SelectedShapes.Count; i++)
                {
                    var s = SelectedShapes[i];
                    var updated = s with { X = s.X + delta };
                    var idx = Shapes.IndexOf(s);
                    if (idx >= 0) Shapes[idx] = updated;
                    SelectedShapes[i] = updated;
                    if (SelectedShape == s) SelectedShape = updated;
                }
            }
            finally
            {
                _isInspectorSyncing = false;
                _isSelectedShapeBlockingUpdates = false;
            }

            OnPropertyChanged(GeneratedFootprintPropertyName);
        }
        else
        {
            if (SelectedShape == null) return;
            if (Math.Abs(newX - SelectedShape.X) < 0.0001f) return;

            SaveUndoState();
            _isSelectedShapeBlockingUpdates = true;
            try
            {
                ApplySelectedShapeDefinition(SelectedShape with { X = newX });
            }
            finally
            {
                _isSelectedShapeBlockingUpdates = false;
            }
        }
    }

    private void OnSelectedShapeYChanged(string? value)
    {
        // Follows the same rules as the X handler along the Y axis: multi-selections move by the
        // primary shape's delta, tiny changes are ignored, and the typed text is kept.
        if (_isInspectorSyncing || _isSelectedShapeBlockingUpdates) return;

        if (!TryParseFloat(value, out var newY)) return;

        if (SelectedShapes.Count > 1 && SelectedShape != null)
        {
            var delta = newY - SelectedShape.Y;
            if (Math.Abs(delta) < 0.0001f) return;

            SaveUndoState();
            _isSelectedShapeBlockingUpdates = true;
            _isInspectorSyncing = true;
            try
            {
                for (var i = 0; i < SelectedShapes.Count; i++)
                {
                    var s = SelectedShapes[i];
                    var updated = s with { Y = s.Y + delta };
                    var idx = Shapes.IndexOf(s);
                    if (idx >= 0) Shapes[idx] = updated;
                    SelectedShapes[i] = updated;
                    if (SelectedShape == s) SelectedShape = updated;
                }
            }
            finally
            {
                _isInspectorSyncing = false;
                _isSelectedShapeBlockingUpdates = false;
            }

            OnPropertyChanged(GeneratedFootprintPropertyName);
        }
        else
        {
            if (SelectedShape == null) return;
            if (Math.Abs(newY - SelectedShape.Y) < 0.0001f) return;

            SaveUndoState();
            _isSelectedShapeBlockingUpdates = true;
            try
            {
                ApplySelectedShapeDefinition(SelectedShape with { Y = newY });
            }
            finally
            {
                _isSelectedShapeBlockingUpdates = false;
            }
        }
    }

    private void OnSelectedShapeRotationChanged(float value)
    {
        if (_isInspectorSyncing)
        {
            return;
        }
        // Unlike the X and Y handlers, every selected shape gets the same absolute rotation. The
        // value is not wrapped into 0 to 360 here, as RotateSelectedShape does.
        SaveUndoState();
        if (SelectedShapes.Count > 1)
        {
            _isInspectorSyncing = true;
            try
            {
                for (var i = 0; i < SelectedShapes.Count; i++)
                {
                    var s = SelectedShapes[i];
                    var updated = s with { Rotation = value };
                    var idx = Shapes.IndexOf(s);
                    if (idx >= 0) Shapes[idx] = updated;
                    SelectedShapes[i] = updated;
                    if (SelectedShape == s) SelectedShape = updated;
                }
            }
            finally { _isInspectorSyncing = false; }
            OnPropertyChanged(GeneratedFootprintPropertyName);
        }
        else
        {
            if (SelectedShape == null) return;
            ApplySelectedShapeDefinition(SelectedShape with { Rotation = value });
        }
    }

    private void OnSelectedShapeColorChanged(string? value)
    {
        // Validation and the status message run before the syncing check, so they also happen when
        // the inspector fills the field from a shape. An invalid or half-typed color stops here
        // and never reaches the shapes.
        var isValid = IsValidHexColor(value);
        IsSelectedShapeColorValid = isValid;
        SelectedShapeColorError = isValid ? null : ComponentMessages.ColorMustBeValidHex;

        if (!isValid)
        {
            StatusMessage = ComponentMessages.SelectedShapeColorMustBeComplete;
            return;
        }

        StatusMessage = LibraryConstants.StatusColorUpdated;

        if (_isInspectorSyncing)
        {
            return;
        }

        // Reached only for a valid color outside syncing. With several shapes selected, every one
        // is recolored, pins and pads included.
        SaveUndoState();
        if (SelectedShapes.Count > 1)
        {
            _isInspectorSyncing = true;
            try
            {
                for (var i = 0; i < SelectedShapes.Count; i++)
                {
                    var s = SelectedShapes[i];
                    var updated = s with { Color = value };
                    var idx = Shapes.IndexOf(s);
                    if (idx >= 0) Shapes[idx] = updated;
                    SelectedShapes[i] = updated;
                    if (SelectedShape == s) SelectedShape = updated;
                }
            }
            finally { _isInspectorSyncing = false; }
            OnPropertyChanged(GeneratedFootprintPropertyName);
            return;
        }
        if (SelectedShape == null) return;
        ApplySelectedShapeDefinition(SelectedShape with { Color = value });
    }

    private static bool IsCircularShape(ComponentEditorShape shape)
    {
        return shape.Kind is ComponentEditorShapeKind.BodyCircle or ComponentEditorShapeKind.BodyCutCircle;
    }

    /// <summary>
    /// Circular bodies become a circle of the hole size. Other shapes widen to at least the hole
    /// plus 0.8, and through-hole pins take that width as their height too. A 1.6-wide pin given a
    /// 1.0 hole becomes 1.8 by 1.8; given a 0.6 hole, it stays 1.6 by 1.6. Other kinds keep their
    /// height.
    /// </summary>
    private static ComponentEditorShape WithHoleDiameter(ComponentEditorShape shape, float hole)
    {
        var isCircle = IsCircularShape(shape);
        var width = isCircle ? hole : Math.Max(shape.Width, hole + 0.8f);
        var height = isCircle ? hole : shape.Kind == ComponentEditorShapeKind.ThroughHolePin ? width : shape.Height;
        return shape with { HoleDiameter = hole, Width = width, Height = height };
    }

    /// <summary>
    /// Circular bodies and through-hole pins become a pad-sized square box. Other shapes only grow,
    /// so an SMD pad of 2 by 1 given pad 1.5 becomes 2 by 1.5.
    /// </summary>
    private static ComponentEditorShape WithPadDiameter(ComponentEditorShape shape, float pad)
    {
        var isCircle = IsCircularShape(shape);
        var isThroughHole = shape.Kind == ComponentEditorShapeKind.ThroughHolePin;
        var width = isCircle || isThroughHole ? pad : Math.Max(shape.Width, pad);
        var height = isCircle || isThroughHole ? pad : Math.Max(shape.Height, pad);
        return shape with { PadDiameter = pad, Width = width, Height = height };
    }

    private void OnSelectedShapeHoleDiameterChanged(double value)
    {
        // Non-positive values are ignored. Each accepted value is copied to the editor-wide
        // HoleDiameter used on save. Only circular bodies and through-hole pins change, and in a
        // multi-selection the other shapes are skipped.
        if (_isInspectorSyncing || value <= 0) return;

        var hole = (float)value;
        HoleDiameter = value;
        SaveUndoState();
        if (SelectedShapes.Count > 1)
        {
            _isInspectorSyncing = true;
            try
            {
                for (var i = 0; i < SelectedShapes.Count; i++)
                {
                    var s = SelectedShapes[i];
                    if (!IsCircularShape(s) && s.Kind != ComponentEditorShapeKind.ThroughHolePin) continue;
                    var updated = WithHoleDiameter(s, hole);
                    var idx = Shapes.IndexOf(s);
                    if (idx >= 0) Shapes[idx] = updated;
                    SelectedShapes[i] = updated;
                    if (SelectedShape == s) SelectedShape = updated;
                }
            }
            finally { _isInspectorSyncing = false; }
            OnPropertyChanged(GeneratedFootprintPropertyName);
            return;
        }

        if (SelectedShape == null) return;
        if (!IsCircularShape(SelectedShape) && SelectedShape.Kind != ComponentEditorShapeKind.ThroughHolePin) return;
        ApplySelectedShapeDefinition(WithHoleDiameter(SelectedShape, hole));
    }

    private void OnSelectedShapePadDiameterChanged(double value)
    {
        // Follows the same pattern as the hole handler for circular bodies, through-hole pins and
        // SMD pads. Each accepted value is copied to the editor-wide PadDiameter.
        if (_isInspectorSyncing || value <= 0) return;

        var pad = (float)value;
        PadDiameter = value;
        SaveUndoState();
        if (SelectedShapes.Count > 1)
        {
            _isInspectorSyncing = true;
            try
            {
                for (var i = 0; i < SelectedShapes.Count; i++)
                {
                    var s = SelectedShapes[i];
                    if (!IsCircularShape(s) && s.Kind is not (ComponentEditorShapeKind.ThroughHolePin or ComponentEditorShapeKind.SmdPad)) continue;
                    var updated = WithPadDiameter(s, pad);
                    var idx = Shapes.IndexOf(s);
                    if (idx >= 0) Shapes[idx] = updated;
                    SelectedShapes[i] = updated;
                    if (SelectedShape == s) SelectedShape = updated;
                }
            }
            finally { _isInspectorSyncing = false; }
            OnPropertyChanged(GeneratedFootprintPropertyName);
            return;
        }

        if (SelectedShape == null) return;
        if (!IsCircularShape(SelectedShape) && SelectedShape.Kind is not (ComponentEditorShapeKind.ThroughHolePin or ComponentEditorShapeKind.SmdPad)) return;
        ApplySelectedShapeDefinition(WithPadDiameter(SelectedShape, pad));
    }

    private void OnSelectedShapeWidthChanged(double value)
    {
        // Only the primary shape is resized, even with several shapes selected. Non-positive
        // values and changes under 0.001 are ignored.
        if (_isInspectorSyncing || value <= 0 || SelectedShape == null) return;

        var width = (float)value;
        if (Math.Abs(SelectedShape.Width - width) < 0.001f) return;

        SaveUndoState();
        ApplySelectedShapeDefinition(SelectedShape with { Width = width });
    }

    private void OnSelectedShapeHeightChanged(double value)
    {
        // Follows the same rules as the width handler, applied to Height.
        if (_isInspectorSyncing || value <= 0 || SelectedShape == null) return;

        var height = (float)value;
        if (Math.Abs(SelectedShape.Height - height) < 0.001f) return;

        SaveUndoState();
        ApplySelectedShapeDefinition(SelectedShape with { Height = height });
    }

    private void OnSelectedShapeCornerRadiusChanged(double value)
    {
        // Zero is allowed here, unlike width and height. Only negative values are ignored.
        if (_isInspectorSyncing || value < 0 || SelectedShape == null) return;

        var radius = (float)value;
        if (Math.Abs(SelectedShape.PadCornerRadius - radius) < 0.001f) return;

        SaveUndoState();
        ApplySelectedShapeDefinition(SelectedShape with { PadCornerRadius = radius });
    }

    private void OnSelectedShapePadShapeChanged(PinShape value)
    {
        // Update visibility immediately so Corner Radius slider validates in real-time
        IsSelectedShapePadRoundedRectangle = SelectedShape != null && _shapeRegistry.GetHandler(SelectedShape.Kind).IsPin && value == PinShape.RoundRect;
        
        // The shape itself changes only outside inspector syncing, with an undo state pushed
        // first.
        if (_isInspectorSyncing || SelectedShape == null)
        {
            return;
        }

        SaveUndoState();
        ApplySelectedShapeDefinition(SelectedShape with { PadShape = value });
    }

    private void OnSelectedToolChanged(string? value)
    {
        // Toggle active visual state on toolbar buttons
        if (ToolButtons != null)
        {
            // Matching is case-insensitive, so each button whose name equals the tool ignoring
            // case is marked active. An empty tool leaves no button active.
            foreach (var btn in ToolButtons)
            {
                btn.IsActive = string.Equals(btn.ToolName, value, StringComparison.OrdinalIgnoreCase);
            }
        }
        // Clear selection when a tool other than selection or board size is chosen
        if (!string.IsNullOrWhiteSpace(value) &&
            !string.Equals(value, LibraryConstants.ToolNameBoardSize, StringComparison.OrdinalIgnoreCase) &&
            !string.Equals(value, LibraryConstants.ToolNameSelect, StringComparison.OrdinalIgnoreCase))
        {
            // The set is cleared before the primary shape, so OnSelectedShapeChanged sees an empty
            // set and resets the inspector.
            SelectedShapes.Clear();
            SelectedShape = null;
        }
    }

    /// <summary>
    /// Compiled once for the type and shared by every instance and by the static IsValidHexColor.
    /// </summary>
    private static readonly Regex HexColorRegex = new Regex(LibraryConstants.HexColorPattern, RegexOptions.Compiled);

    /// <summary>
    /// The delegate the constructor registers with the messenger. It copies the same three settings
    /// that Receive does.
    /// </summary>
    private void OnGridSettingsChangedMessageHandler(object recipient, GridSettingsChangedMessage message)
    {
        GridSize = message.GridSize;
        IsGridVisible = message.IsGridVisible;
        IsGridSnapped = message.IsGridSnapped;
    }

    private bool CanSave()
    {
        // Only the two validity flags gate the button. Bad dimensions and bad colors on unselected
        // shapes are caught inside Save instead.
        return IsSelectedShapeColorValid && IsComponentNameValid;
    }

    private bool CanPerformUndo()
    {
        return CanUndo;
    }

    private bool CanPerformRedo()
    {
        return CanRedo;
    }

    private void RotateSelectedShape(object? parameter)
    {
        // A boxed double or float is used as the angle. Anything else, including null, an int or a
        // string, rotates by 90.
        var angle = parameter switch
        {
            double d => d,
            float f => f,
            _ => 90.0
        };
        RotateSelectedShape(angle);
    }

    private void ToggleGrid()
    {
        // The toggles only flip local flags. Nothing in this class sends a grid settings message
        // for them.
        IsGridVisible = !IsGridVisible;
    }

    private void ToggleSnap()
    {
        IsGridSnapped = !IsGridSnapped;
    }

    private void ToggleCrosshairs()
    {
        ShowOriginCrosshairs = !ShowOriginCrosshairs;
    }

    private void ToggleSettings()
    {
        IsSettingsOpen = !IsSettingsOpen;
    }

    private void ToggleShortcuts()
    {
        IsShortcutsOpen = !IsShortcutsOpen;
    }

    public void InitializeShortcuts()
    {
        // Clears before filling, so calling it again replaces the list instead of doubling it. The
        // platform check matches PlatformDisplay.
        _shortcuts.Clear();
        
        var isApple = OperatingSystem.IsMacOS() || OperatingSystem.IsMacCatalyst() || OperatingSystem.IsIOS();
        var shortcuts = _shortcutService.GetShortcuts(isApple);

        foreach (var shortcut in shortcuts)
            _shortcuts.Add(shortcut);
    }

    private void SetGridSizePreset(object? parameter)
    {
        // Accepts a float, a double, or text in invariant format such as "1.27". Text such as
        // "1,27" fails under NumberStyles.Float and leaves the grid size unchanged, as does any
        // other parameter type.
        if (parameter is float floatSize)
        {
            GridSize = floatSize;
            return;
        }
        if (parameter is double dblSize)
        {
            GridSize = (float)dblSize;
            return;
        }
        if (parameter is string strSize && float.TryParse(strSize, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed))
        {
            GridSize = parsed;
        }
    }

}
