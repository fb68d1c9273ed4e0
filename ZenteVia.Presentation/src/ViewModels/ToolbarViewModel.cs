/*
 * Mirrors editor state into observable toolbar properties and turns toolbar button commands into
 * request messages on the shared messenger. State arrives through the two Receive handlers, or is
 * copied once from the main view model by the second constructor. After each editor-state update,
 * the enablement of the guarded commands is re-evaluated. Zoom is shown as a percentage in which a
 * viewport scale of 10 equals 100 percent. The grid toggles flip local state and then broadcast
 * the complete grid settings.
 */
using System.Windows.Input;
using ZenteVia.Domain.Common;
using ZenteVia.Presentation.Messages;
using ZenteVia.Presentation.Models;
using ZenteVia.Presentation.Services;
using ZenteVia.Presentation.Tools;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;

namespace ZenteVia.Presentation.ViewModels;

/// <summary>
/// ViewModel for the toolbar.
/// Handles main editing commands with command binding.
/// </summary>
public partial class ToolbarViewModel : ViewModelBase,
    IRecipient<EditorStateChangedMessage>,
    IRecipient<GridSettingsChangedMessage>
{
    /// <summary>
    /// May be null. In that case ShowComponentEditor opens no window but still posts its status
    /// message.
    /// </summary>
    private readonly IComponentEditorWindowService? _componentEditorWindowService;
    /// <summary>
    /// Turns interaction modes from incoming messages into the display names shown in CurrentTool.
    /// </summary>
    private readonly IToolModeRegistry _toolModeRegistry;

    [ObservableProperty]
    private bool _canUndo;

    [ObservableProperty]
    private bool _canRedo;

    [ObservableProperty]
    private bool _canCopy;

    [ObservableProperty]
    private bool _canPaste;

    [ObservableProperty]
    private bool _canDelete;

    [ObservableProperty]
    private bool _isGridVisible = true;

    [ObservableProperty]
    private bool _isGridSnapped = true;

    [ObservableProperty]
    private float _gridSize = 2.54f;

    /// <summary>
    /// Same default that the registry returns for a mode it has no descriptor for.
    /// </summary>
    [ObservableProperty]
    private string _currentTool = "Select";

    /// <summary>
    /// Holds a percentage, not a raw scale. Every setter derives it as scale / 10 * 100.
    /// </summary>
    [ObservableProperty]
    private float _zoomLevel = 100f;

    /// <summary>
    /// Copied from the editor's placing-component state whenever the editor state is set or
    /// received.
    /// </summary>
    [ObservableProperty]
    private bool _isPlacementActive;

    /// <summary>
    /// Initializes a new instance of the <see cref="ToolbarViewModel"/> class.
    /// </summary>
    [ActivatorUtilitiesConstructor]
    public ToolbarViewModel(IComponentEditorWindowService? componentEditorWindowService = null, IMessenger? messenger = null, IToolModeRegistry? toolModeRegistry = null)
        : base(messenger)
    {
        _componentEditorWindowService = componentEditorWindowService;
        // Without an injected registry, this falls back to the shared registry, which discovers
        // descriptors itself.
        _toolModeRegistry = toolModeRegistry ?? ToolModeRegistry.Instance;
        // Commands must exist before RegisterAll. A message arriving earlier would reach
        // NotifyCommandStatesChanged while the commands are still null.
        InitializeCommands();

        // Register for messages
        Messenger.RegisterAll(this);
    }

    /// <summary>
    /// Initializes a new instance of the ToolbarViewModel with a reference to the main view model.
    /// This allows the toolbar to propagate its zoom level changes to the main canvas.
    /// </summary>
    /// <param name="mainViewModel">The main view model.</param>
    /// <param name="componentEditorWindowService">Optional service used to open the component editor window.</param>
    /// <param name="messenger">The messenger used to coordinate toolbar actions.</param>
    /// <param name="toolModeRegistry">The registry used to map interaction modes to tool names.</param>
    public ToolbarViewModel(MainViewModel mainViewModel, IComponentEditorWindowService? componentEditorWindowService, IMessenger? messenger = null, IToolModeRegistry? toolModeRegistry = null)
        : this(componentEditorWindowService, messenger ?? mainViewModel.Messenger, toolModeRegistry)
    {
        // Gives the main view model a back-reference to this toolbar instance.
        mainViewModel.ToolbarViewModel = this;

        // Initialize toolbar state from the main view model
        CanCopy = mainViewModel.HasSelection;
        // CanDelete follows the selection and also gates Cut and RotateSelected.
        CanDelete = mainViewModel.HasSelection;
        CanUndo = mainViewModel.CanUndo;
        CanRedo = mainViewModel.CanRedo;
        IsPlacementActive = mainViewModel.IsPlacingComponent;
        // For example, a scale of 25 gives 25 / 10 * 100 = 250 percent, and a scale of 10 gives
        // 100 percent.
        ZoomLevel = (mainViewModel.Viewport.Scale / 10f) * 100f;
        // A mode with no registered descriptor shows as "Select".
        CurrentTool = _toolModeRegistry.GetToolName(mainViewModel.InteractionMode);

        // The property setters above do not re-query command CanExecute, so the bound buttons are
        // refreshed explicitly here.
        NotifyCommandStatesChanged();
    }

    private void InitializeCommands()
    {
        // Each CanExecute lambda reads its property when the UI asks. A property change only
        // reaches the UI after NotifyCanExecuteChanged is raised.
        UndoCommand = new RelayCommand(Undo, () => CanUndo);
        RedoCommand = new RelayCommand(Redo, () => CanRedo);
        CopyCommand = new RelayCommand(Copy, () => CanCopy);
        PasteCommand = new RelayCommand(Paste, () => CanPaste);
        // Cut is guarded by CanDelete rather than CanCopy. Both follow the selection, so they are
        // always equal after an update.
        CutCommand = new RelayCommand(Cut, () => CanDelete);
        DeleteCommand = new RelayCommand(Delete, () => CanDelete);
        SelectToolCommand = new RelayCommand(SelectTool);
        RouteToolCommand = new RelayCommand(RouteTool);
        PanToolCommand = new RelayCommand(PanTool);
        ZoomInCommand = new RelayCommand(ZoomIn);
        ZoomOutCommand = new RelayCommand(ZoomOut);
        ZoomToFitCommand = new RelayCommand(ZoomToFit);
        ZoomToActualCommand = new RelayCommand(ZoomToActual);
        // Reset and actual-size share one handler and send the same Actual zoom request.
        ResetZoomCommand = new RelayCommand(ZoomToActual);
        RotateSelectedCommand = new RelayCommand(RotateSelected, () => CanDelete);
        ToggleGridCommand = new RelayCommand(ToggleGrid);
        ToggleSnapCommand = new RelayCommand(ToggleSnap);
        // This is an AsyncRelayCommand, not a RelayCommand. That is why it has no place in the
        // cast-based refresh below.
        RunDrcCommand = new AsyncRelayCommand(RunDrcAsync);
        ShowDrcReportCommand = new RelayCommand(ShowDrcReport);
        ShowShortcutsCommand = new RelayCommand(ShowShortcuts);
        ShowSettingsCommand = new RelayCommand(ShowSettings);
        ShowInfoCommand = new RelayCommand(ShowInfo);
        ShowComponentEditorCommand = new RelayCommand(ShowComponentEditor);
    }

    // Undo/Redo Commands
    public ICommand UndoCommand { get; private set; } = null!;
    public ICommand RedoCommand { get; private set; } = null!;

    // Edit Commands
    public ICommand CopyCommand { get; private set; } = null!;
    public ICommand PasteCommand { get; private set; } = null!;
    public ICommand CutCommand { get; private set; } = null!;
    public ICommand DeleteCommand { get; private set; } = null!;

    // Tool Commands
    public ICommand SelectToolCommand { get; private set; } = null!;
    public ICommand RouteToolCommand { get; private set; } = null!;
    public ICommand PanToolCommand { get; private set; } = null!;

    // View/Zoom Commands
    public ICommand ZoomInCommand { get; private set; } = null!;
    public ICommand ZoomOutCommand { get; private set; } = null!;
    public ICommand ZoomToFitCommand { get; private set; } = null!;
    public ICommand ZoomToActualCommand { get; private set; } = null!;
    public ICommand ResetZoomCommand { get; private set; } = null!;

    // Transform Commands
    public ICommand RotateSelectedCommand { get; private set; } = null!;

    // Grid/Snap Commands
    public ICommand ToggleGridCommand { get; private set; } = null!;
    public ICommand ToggleSnapCommand { get; private set; } = null!;

    // DRC Commands
    public ICommand RunDrcCommand { get; private set; } = null!;
    public ICommand ShowDrcReportCommand { get; private set; } = null!;

    // Help Commands
    public ICommand ShowShortcutsCommand { get; private set; } = null!;
    public ICommand ShowSettingsCommand { get; private set; } = null!;
    public ICommand ShowInfoCommand { get; private set; } = null!;
    public ICommand ShowComponentEditorCommand { get; private set; } = null!;

    // Message handlers
    public void Receive(EditorStateChangedMessage message)
    {
        CanUndo = message.CanUndo;
        CanRedo = message.CanRedo;
        // CanPaste is not touched here. It depends only on whether this toolbar has performed a
        // copy.
        CanCopy = message.HasSelection;
        CanDelete = message.HasSelection;
        IsPlacementActive = message.IsPlacingComponent;
        // Same percentage conversion as the constructor. A scale of 5 shows as 50 percent.
        ZoomLevel = (message.ZoomScale / 10f) * 100f;
        CurrentTool = _toolModeRegistry.GetToolName(message.Mode);
        NotifyCommandStatesChanged();
    }

    /// <summary>
    /// Also receives the broadcasts that ToggleGrid and ToggleSnap send. The values then already
    /// match, so the reassignments change nothing.
    /// </summary>
    public void Receive(GridSettingsChangedMessage message)
    {
        GridSize = message.GridSize;
        IsGridVisible = message.IsGridVisible;
        IsGridSnapped = message.IsGridSnapped;
    }

    /// <summary>
    /// Each cast assumes the command was built as a RelayCommand in InitializeCommands. Building it
    /// as any other type would make this throw.
    /// </summary>
    private void NotifyCommandStatesChanged()
    {
        ((RelayCommand)UndoCommand).NotifyCanExecuteChanged();
        ((RelayCommand)RedoCommand).NotifyCanExecuteChanged();
        ((RelayCommand)CopyCommand).NotifyCanExecuteChanged();
        ((RelayCommand)PasteCommand).NotifyCanExecuteChanged();
        ((RelayCommand)CutCommand).NotifyCanExecuteChanged();
        ((RelayCommand)DeleteCommand).NotifyCanExecuteChanged();
        ((RelayCommand)RotateSelectedCommand).NotifyCanExecuteChanged();
    }

    // Command handlers
    private void Undo()
    {
        Messenger.Send(new RequestUndoMessage());
    }

    private void Redo()
    {
        Messenger.Send(new RequestRedoMessage());
    }

    private void Copy()
    {
        Messenger.Send(new RequestCopyMessage());
        // Paste stays enabled from the first copy onward. Nothing in this class sets it back to
        // false.
        CanPaste = true;
        ((RelayCommand)PasteCommand).NotifyCanExecuteChanged();
    }

    private void Paste()
    {
        Messenger.Send(new RequestPasteMessage());
    }

    private void Cut()
    {
        // Copy runs first, so the copy request is sent while the selection still exists. The
        // delete request follows it on the same messenger.
        Copy();
        Delete();
    }

    private void Delete()
    {
        Messenger.Send(new RequestDeleteSelectedMessage());
    }

    private void SelectTool()
    {
        // The name is set right away for immediate feedback. The next EditorStateChangedMessage
        // replaces it with the registry's name for the actual mode.
        CurrentTool = "Select";
        Messenger.Send(new RequestSetToolMessage(InteractionMode.Select));
    }

    private void RouteTool()
    {
        CurrentTool = "Route";
        Messenger.Send(new RequestSetToolMessage(InteractionMode.Route));
    }

    private void PanTool()
    {
        CurrentTool = "Pan";
        Messenger.Send(new RequestSetToolMessage(InteractionMode.Pan));
    }

    private void ZoomIn()
    {
        Messenger.Send(new RequestZoomMessage(ZoomAction.In));
    }

    private void ZoomOut()
    {
        Messenger.Send(new RequestZoomMessage(ZoomAction.Out));
    }

    private void ZoomToFit()
    {
        Messenger.Send(new RequestZoomMessage(ZoomAction.Fit));
    }

    private void ZoomToActual()
    {
        Messenger.Send(new RequestZoomMessage(ZoomAction.Actual));
    }

    private void RotateSelected()
    {
        // Each invocation requests a fixed 90-degree rotation of the selection.
        Messenger.Send(new RequestRotateSelectedMessage(90f));
    }

    private void ToggleGrid()
    {
        IsGridVisible = !IsGridVisible;
        // Sends the full current triple of size, visibility and snap, not just the changed flag.
        Messenger.Send(new GridSettingsChangedMessage(GridSize, IsGridVisible, IsGridSnapped));
    }

    private void ToggleSnap()
    {
        IsGridSnapped = !IsGridSnapped;
        Messenger.Send(new GridSettingsChangedMessage(GridSize, IsGridVisible, IsGridSnapped));
    }

    /// <summary>
    /// Finishes synchronously. It requests a check run, then asks for the report modal, and returns
    /// a completed task.
    /// </summary>
    private System.Threading.Tasks.Task RunDrcAsync()
    {
        // Request a DRC run
        Messenger.Send(new RequestRunDrcMessage());
        // Show the DRC dialog
        Messenger.Send(new RequestShowModalMessage(ModalType.DrcReport));
        return System.Threading.Tasks.Task.CompletedTask;
    }

    private void ShowDrcReport()
    {
        Messenger.Send(new RequestShowModalMessage(ModalType.DrcReport));
    }

    private void ShowShortcuts()
    {
        Messenger.Send(new RequestShowModalMessage(ModalType.KeyboardShortcuts));
    }

    private void ShowSettings()
    {
        Messenger.Send(new RequestShowModalMessage(ModalType.Settings));
    }

    private void ShowInfo()
    {
        Messenger.Send(new RequestShowModalMessage(ModalType.About));
    }

    private void ShowComponentEditor()
    {
        // Skipped when no window service was supplied. The status message is sent either way.
        _componentEditorWindowService?.OpenEditorWindow();
        Messenger.Send(new StatusMessageUpdateMessage("Component editor opened"));
    }

    /// <summary>
    /// Updates the toolbar zoom level display.
    /// </summary>
    /// <param name="scale">The zoom scale.</param>
    public void SetZoomLevel(float scale)
    {
        // Updates the local display with the same formula, then asks the canvas to adopt the raw
        // scale. A scale of 20 shows as 200 percent.
        ZoomLevel = scale / 10f * 100f;
        Messenger.Send(new RequestSetZoomLevelMessage(scale));
    }
}
