/*
 * Mirrors the main view model's state onto a toolbar and forwards most toolbar commands to
 * commands on MainViewModel. Grid visibility, grid snap, copy and paste flags are held here
 * instead. The constructor builds the commands, subscribes to MainViewModel.PropertyChanged, and
 * then runs UpdateState once for the initial sync. After that, changes to selection, interaction
 * mode, placement or viewport rerun UpdateState, while undo and redo flags are refreshed one at a
 * time. CanUndo and CanRedo stay false until MainViewModel raises a change for them.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using ZenteVia.Domain.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZenteVia.MAUI.Services;

namespace ZenteVia.MAUI.ViewModels;

/// <summary>
/// ViewModel for the editor toolbar.
/// Exposes commands for the main menu bar and glyph ribbon buttons.
/// </summary>
public partial class ToolbarViewModel : ObservableObject
{
    /// <summary>
    /// Source of all editor state and the target of the forwarded commands.
    /// </summary>
    private readonly MainViewModel _mainViewModel;
    /// <summary>
    /// Used only on Windows, to open the component editor as a separate window.
    /// </summary>
    private readonly IComponentEditorWindowService _componentEditorWindowService;

    // ── Visibility-state properties ────────────────────────────────────

    [ObservableProperty]
    private bool _canUndo;

    [ObservableProperty]
    private bool _canRedo;

    /// <summary>
    /// Set from HasSelection in UpdateState, and gates CopyCommand.
    /// </summary>
    [ObservableProperty]
    private bool _canCopy;

    [ObservableProperty]
    private bool _canPaste;

    /// <summary>
    /// Also set from HasSelection, and gates Cut, Delete and Rotate as well as Delete.
    /// </summary>
    [ObservableProperty]
    private bool _canDelete;

    /// <summary>
    /// Flipped only by ExecuteToggleGrid; nothing in this class copies it to MainViewModel.
    /// </summary>
    [ObservableProperty]
    private bool _isGridVisible = true;

    [ObservableProperty]
    private bool _isGridSnapped = true;

    /// <summary>
    /// Starts at the largest entry of GridSizeOptions; nothing in this class reads or changes it.
    /// </summary>
    [ObservableProperty]
    private float _gridSize = 25.4f;

    /// <summary>
    /// The toolkit generator turns this field into the CurrentTool property even though it has no
    /// leading underscore.
    /// </summary>
    [ObservableProperty]
    private string currentTool = "Select";

    /// <summary>
    /// A percentage derived from the viewport scale, so a scale of 1 shows as 100.
    /// </summary>
    [ObservableProperty]
    private float _zoomLevel = 100f;

    [ObservableProperty]
    private bool _isPlacementActive;

    // ── Commands ───────────────────────────────────────────────────────

    public ICommand UndoCommand { get; private set; } = null!;
    public ICommand RedoCommand { get; private set; } = null!;
    public ICommand CopyCommand { get; private set; } = null!;
    public ICommand PasteCommand { get; private set; } = null!;
    /// <summary>
    /// Cut has no flag of its own and shares CanDelete as its enable condition.
    /// </summary>
    public ICommand CutCommand { get; private set; } = null!;
    public ICommand DeleteCommand { get; private set; } = null!;
    public ICommand SelectToolCommand { get; private set; } = null!;
    public ICommand RouteToolCommand { get; private set; } = null!;
    public ICommand PanToolCommand { get; private set; } = null!;
    public ICommand ZoomInCommand { get; private set; } = null!;
    public ICommand ZoomOutCommand { get; private set; } = null!;
    public ICommand ZoomToFitCommand { get; private set; } = null!;
    public ICommand ZoomToActualCommand { get; private set; } = null!;
    public ICommand RotateSelectedCommand { get; private set; } = null!;
    public ICommand ToggleGridCommand { get; private set; } = null!;
    public ICommand ToggleSnapCommand { get; private set; } = null!;
    public ICommand RunDrcCommand { get; private set; } = null!;
    public ICommand ShowDrcReportCommand { get; private set; } = null!;
    public ICommand ShowShortcutsCommand { get; private set; } = null!;
    public ICommand ShowSettingsCommand { get; private set; } = null!;
    public ICommand ShowInfoCommand { get; private set; } = null!;
    public ICommand ShowComponentEditorCommand { get; private set; } = null!;

    // ── Constructor ────────────────────────────────────────────────────

    public ToolbarViewModel(
        MainViewModel mainViewModel,
        IComponentEditorWindowService componentEditorWindowService)
    {
        // Commands must exist before UpdateState runs, because UpdateState casts each command and
        // calls it. Running it first would throw a NullReferenceException.
        _mainViewModel = mainViewModel;
        _componentEditorWindowService = componentEditorWindowService;
        InitializeCommands();
        SubscribeToMainViewModel();
        UpdateState();
    }

    // ── Commands initialisation ────────────────────────────────────────

    private void InitializeCommands()
    {
        // Each CanExecute lambda reads its flag when it is queried, so the UI only re-checks after
        // NotifyCanExecuteChanged is raised.
        UndoCommand = new RelayCommand(ExecuteUndo, () => CanUndo);
        RedoCommand = new RelayCommand(ExecuteRedo, () => CanRedo);
        CopyCommand = new RelayCommand(ExecuteCopy, () => CanCopy);
        PasteCommand = new RelayCommand(ExecutePaste, () => CanPaste);
        CutCommand = new RelayCommand(ExecuteCut, () => CanDelete);
        DeleteCommand = new RelayCommand(ExecuteDelete, () => CanDelete);
        SelectToolCommand = new RelayCommand(ExecuteSelectTool);
        RouteToolCommand = new RelayCommand(ExecuteRouteTool);
        PanToolCommand = new RelayCommand(ExecutePanTool);
        ZoomInCommand = new RelayCommand(ExecuteZoomIn);
        ZoomOutCommand = new RelayCommand(ExecuteZoomOut);
        ZoomToFitCommand = new RelayCommand(ExecuteZoomToFit);
        ZoomToActualCommand = new RelayCommand(ExecuteZoomToActual);
        // Rotation needs a selection, so it reuses CanDelete.
        RotateSelectedCommand = new RelayCommand(ExecuteRotateSelected, () => CanDelete);
        ToggleGridCommand = new RelayCommand(ExecuteToggleGrid);
        ToggleSnapCommand = new RelayCommand(ExecuteToggleSnap);
        // If the main DRC command is async, it is awaited so the report opens only after the check
        // finishes. Otherwise it runs synchronously.
        RunDrcCommand = new AsyncRelayCommand(async () =>
        {
            if (_mainViewModel.RunDrcCommand is AsyncRelayCommand asyncRelay)
                await asyncRelay.ExecuteAsync(null);
            else
                _mainViewModel.RunDrcCommand.Execute(null);

            // Runs after the check, so the report reflects the latest DRC result.
            _mainViewModel.ModalViewModel.ShowDrcReport();
        });
        ShowDrcReportCommand = new RelayCommand(ExecuteShowDrcReport);
        ShowShortcutsCommand = new RelayCommand(ExecuteShowShortcuts);
        ShowSettingsCommand = new RelayCommand(ExecuteShowSettings);
        ShowInfoCommand = new RelayCommand(ExecuteShowInfo);
        ShowComponentEditorCommand = new RelayCommand(ExecuteShowComponentEditor);
    }

    // ── State subscription ─────────────────────────────────────────────

    private void SubscribeToMainViewModel()
    {
        _mainViewModel.PropertyChanged += OnMainViewModelPropertyChanged;
    }

    private void UpdateState()
    {
        CanCopy = _mainViewModel.HasSelection;
        CanDelete = _mainViewModel.HasSelection;
        // Any refresh, including a selection change, turns paste off again until the next copy.
        CanPaste = false;
        // Any mode outside the four listed falls back to showing "Select".
        CurrentTool = _mainViewModel.InteractionMode switch
        {
            InteractionMode.Select => "Select",
            InteractionMode.Route => "Route",
            InteractionMode.Pan => "Pan",
            InteractionMode.Place => "Place",
            _ => "Select",
        };
        IsPlacementActive = _mainViewModel.IsPlacingComponent;
        // Example: a viewport Scale of 1.5 gives a ZoomLevel of 150.
        ZoomLevel = _mainViewModel.Viewport.Scale * 100f;

        ((RelayCommand)UndoCommand).NotifyCanExecuteChanged();
        ((RelayCommand)RedoCommand).NotifyCanExecuteChanged();
        ((RelayCommand)CopyCommand).NotifyCanExecuteChanged();
        ((RelayCommand)PasteCommand).NotifyCanExecuteChanged();
        ((RelayCommand)CutCommand).NotifyCanExecuteChanged();
        ((RelayCommand)DeleteCommand).NotifyCanExecuteChanged();
        ((RelayCommand)RotateSelectedCommand).NotifyCanExecuteChanged();
    }

    // ── Command implementations ────────────────────────────────────────

    private void ExecuteUndo() => _mainViewModel.UndoCommand.Execute(null);

    private void ExecuteRedo() => _mainViewModel.RedoCommand.Execute(null);

    private void ExecuteCopy()
    {
        // Returns without touching CanPaste when nothing is selected.
        if (!_mainViewModel.HasSelection)
            return;
        // The message reports the number of selected ids at the time of the copy.
        _mainViewModel.StatusMessage = $"Copied {_mainViewModel.SelectedIds.Count} component(s)";
        // Paste stays enabled until the next UpdateState resets it.
        CanPaste = true;
        ((RelayCommand)PasteCommand).NotifyCanExecuteChanged();
    }

    private void ExecutePaste()
    {
        _mainViewModel.StatusMessage = "Paste not yet implemented - use drag-and-drop";
    }

    private void ExecuteCut()
    {
        // Exits before the copy and delete steps when nothing is selected.
        if (!_mainViewModel.HasSelection)
            return;

        // Copy runs before delete, so the status message counts the selection before it is
        // removed.
        ExecuteCopy();
        ExecuteDelete();
    }

    private void ExecuteDelete() => _mainViewModel.DeleteSelectedCommand.Execute(null);

    private void ExecuteSelectTool()
    {
        // The mode is set first, then any in-progress placement and routing are cancelled.
        _mainViewModel.InteractionMode = InteractionMode.Select;
        _mainViewModel.CancelPlacementCommand.Execute(null);
        _mainViewModel.CancelRoutingCommand.Execute(null);
        _mainViewModel.StatusMessage = "Select tool active";
    }

    private void ExecuteRouteTool()
    {
        // Route mode cancels only placement; an ongoing route is left as it is.
        _mainViewModel.InteractionMode = InteractionMode.Route;
        _mainViewModel.CancelPlacementCommand.Execute(null);
        _mainViewModel.StatusMessage = "Route mode active - click pins to connect";
    }

    private void ExecutePanTool()
    {
        // Panning clears both placement and routing, in the same way as the Select tool.
        _mainViewModel.InteractionMode = InteractionMode.Pan;
        _mainViewModel.CancelPlacementCommand.Execute(null);
        _mainViewModel.CancelRoutingCommand.Execute(null);
        _mainViewModel.StatusMessage = "Pan mode active";
    }

    private void ExecuteZoomIn() => _mainViewModel.ZoomInCommand.Execute(null);

    private void ExecuteZoomOut() => _mainViewModel.ZoomOutCommand.Execute(null);

    private void ExecuteZoomToFit() => _mainViewModel.ZoomToFitCommand.Execute(null);

    /// <summary>
    /// "Actual size" is implemented by MainViewModel's ResetViewCommand.
    /// </summary>
    private void ExecuteZoomToActual() => _mainViewModel.ResetViewCommand.Execute(null);

    /// <summary>
    /// Passes 90 as the command parameter, so each click rotates by that amount.
    /// </summary>
    private void ExecuteRotateSelected() => _mainViewModel.RotateSelectedCommand.Execute(90);

    private void ExecuteToggleGrid()
    {
        IsGridVisible = !IsGridVisible;
        // The message reflects the value just toggled.
        _mainViewModel.StatusMessage = IsGridVisible ? "Grid visible" : "Grid hidden";
    }

    private void ExecuteToggleSnap()
    {
        IsGridSnapped = !IsGridSnapped;
        _mainViewModel.StatusMessage = IsGridSnapped ? "Grid snap enabled" : "Grid snap disabled";
    }

    private void ExecuteShowDrcReport() => _mainViewModel.ModalViewModel.ShowDrcReport();

    private void ExecuteShowShortcuts() => _mainViewModel.ModalViewModel.ShowKeyboardShortcuts();

    private void ExecuteShowSettings() => _mainViewModel.ModalViewModel.ShowSettings();

    private void ExecuteShowInfo() => _mainViewModel.ModalViewModel.ShowAboutDialog();

    private void ExecuteShowComponentEditor()
    {
        // Off Windows, the editor opens as an in-app modal and the method returns early.
        if (!OperatingSystem.IsWindows())
        {
            _mainViewModel.ModalViewModel.ShowComponentEditor();
            _mainViewModel.StatusMessage = "Component editor opened";
            return;
        }

        // On Windows, the editor opens in its own window; null is passed as the argument.
        _componentEditorWindowService.OpenEditorWindow(null);
        _mainViewModel.StatusMessage = "Component editor window opened";
    }

    /// <summary>Allow external code to set zoom level (e.g., from zoom dropdown).</summary>
    public void SetZoomLevel(float percentage)
    {
        // Example: 150 gives a scale of 1.5. The value is not range-checked, so 0 gives a scale of
        // 0.
        var newScale = percentage / 100f;
        // The with expression builds a new viewport from the old one with only Scale replaced.
        var viewport = _mainViewModel.Viewport with { Scale = newScale };
        // Assigning a new viewport, rather than mutating the old one, lets MainViewModel raise a
        // Viewport change, which reruns UpdateState here.
        _mainViewModel.Viewport = viewport;
    }

    /// <summary>Get available grid size options.</summary>
    public ObservableCollection<float> GridSizeOptions =>
        [1.27f, 2.54f, 5.08f, 12.7f, 25.4f];

    /// <summary>Get available zoom presets.</summary>
    public ObservableCollection<float> ZoomPresets =>
        [25f, 50f, 75f, 100f, 150f, 200f, 400f, 800f];

    /// <summary>Event handler for main view model property changes — updates toolbar state.</summary>
    private void OnMainViewModelPropertyChanged(object? s, PropertyChangedEventArgs args)
    {
        // These four properties affect selection flags, tool name, placement or zoom, so they
        // trigger a full refresh.
        if (args.PropertyName == nameof(MainViewModel.SelectedIds) ||
            args.PropertyName == nameof(MainViewModel.InteractionMode) ||
            args.PropertyName == nameof(MainViewModel.IsPlacingComponent) ||
            args.PropertyName == nameof(MainViewModel.Viewport))
        {
            UpdateState();
            // Returns so the undo and redo checks below are skipped for these properties.
            return;
        }

        // Undo and redo availability is updated only here, not in UpdateState.
        if (args.PropertyName == nameof(MainViewModel.CanUndo))
        {
            CanUndo = _mainViewModel.CanUndo;
            ((RelayCommand)UndoCommand).NotifyCanExecuteChanged();
        }
        else if (args.PropertyName == nameof(MainViewModel.CanRedo))
        {
            // Copies the redo flag and re-queries RedoCommand so the button's enabled state
            // follows.
            CanRedo = _mainViewModel.CanRedo;
            ((RelayCommand)RedoCommand).NotifyCanExecuteChanged();
        }
    }
}
