/*
 * Backs the application's modal dialogs: it tracks which inline overlay is showing, opens other
 * dialogs through optional popup and editor window services, and mirrors board, grid and
 * design-rule-check state for binding. Property setters write a local copy and send request
 * messages over the messenger, and the Receive handlers apply incoming settings and check results
 * on the dispatcher and raise change notifications. The constructor builds commands by reflection,
 * fills the shortcut list and registers for messages before it pulls initial values from a
 * MainViewModel. Show methods first clear every visibility flag so that at most one overlay flag
 * is left set.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using ZenteVia.Presentation.Modals;
using ZenteVia.Presentation.Messages;
using ZenteVia.Presentation.Models;
using ZenteVia.Presentation.Services;
using ZenteVia.Presentation.Modals.Commands;
using ZenteVia.Domain.Common;
using Microsoft.Extensions.DependencyInjection;

namespace ZenteVia.Presentation.ViewModels;

public partial class ModalViewModel : ViewModelBase, IRecipient<DrcStatusChangedMessage>, IRecipient<BoardSettingsChangedMessage>, IRecipient<GridSettingsChangedMessage>, IRecipient<RequestShowModalMessage>
{
    /// <summary>
    /// Every service here may be null; each use goes through a null-conditional call, so a missing
    /// service turns that action into a no-op apart from closing the overlay.
    /// </summary>
    private readonly IComponentEditorWindowService? _componentEditorWindowService;
    private readonly IPopupWindowService? _popupWindowService;
    private readonly IPlatformInfoService? _platformInfo;
    private readonly IServiceProvider? _services;
    /// <summary>
    /// Never null after construction, because the constructor falls back to the service provider
    /// and then to ModalRegistry.Instance.
    /// </summary>
    private readonly IModalRegistry _modalRegistry;
    /// <summary>
    /// Not initialized here, so it stays null until a sync, a setter or a
    /// BoardSettingsChangedMessage supplies a value; HasBoardOutlinePath treats null as having no
    /// outline.
    /// </summary>
    private string _boardOutlinePath;
    private DrcStatus _drcStatus;
    private bool _isDrcRunning;

    /// <summary>
    /// Each visibility flag below also raises change notifications for HasAnyModalVisible and
    /// IsVisible, because those are computed and have no backing field of their own.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAnyModalVisible), nameof(IsVisible))]
    private bool _isComponentLibraryVisible;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAnyModalVisible), nameof(IsVisible))]
    private bool _isKeyboardShortcutsVisible;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAnyModalVisible), nameof(IsVisible))]
    private bool _isSettingsVisible;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAnyModalVisible), nameof(IsVisible))]
    private bool _isExportDialogVisible;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAnyModalVisible), nameof(IsVisible))]
    private bool _isAboutDialogVisible;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAnyModalVisible), nameof(IsVisible))]
    private bool _isDrcReportVisible;

    /// <summary>
    /// True while any one of the six overlay flags is set; it is false after CloseAllModals.
    /// </summary>
    public bool HasAnyModalVisible => IsComponentLibraryVisible
        || IsKeyboardShortcutsVisible
        || IsSettingsVisible
        || IsExportDialogVisible
        || IsAboutDialogVisible
        || IsDrcReportVisible;

    public bool IsVisible => HasAnyModalVisible;

    [ObservableProperty]
    private string _modalTitle = "";

    [ObservableProperty]
    private object? _modalContent;

    [ObservableProperty]
    private double _modalWidth = 520;

    [ObservableProperty]
    private double _modalHeight = 520;

    /// <summary>
    /// Local copies of board and grid settings; the public setters send messages so other view
    /// models can apply each change, and the Receive handlers update these copies from outside.
    /// </summary>
    private float _traceClearance = ZenteVia.Domain.Constants.PcbDefaults.MinClearanceMm;
    private float _boardWidth = ZenteVia.Domain.Constants.PcbDefaults.DefaultBoardWidthMm;
    private float _boardHeight = ZenteVia.Domain.Constants.PcbDefaults.DefaultBoardHeightMm;
    private float _gridSize = 2.54f;
    private bool _isGridVisible = true;
    private bool _isGridSnapped = true;
    private readonly ObservableCollection<string> _drcMessages = new();

    public ObservableCollection<KeyboardShortcut> KeyboardShortcuts { get; } = new();

    /// <summary>
    /// Passes null for the platform info service, so platform properties fall back to the
    /// OperatingSystem checks.
    /// </summary>
    public ModalViewModel(
        IComponentEditorWindowService? componentEditorWindowService,
        IPopupWindowService? popupWindowService,
        IServiceProvider? services,
        IMessenger? messenger = null)
        : this(componentEditorWindowService, popupWindowService, null, services, messenger)
    {
    }

    /// <summary>
    /// Marked as the constructor for ActivatorUtilities to use; the dispatcher falls back to one
    /// resolved from the service provider when none is passed.
    /// </summary>
    [ActivatorUtilitiesConstructor]
    public ModalViewModel(
        IComponentEditorWindowService? componentEditorWindowService = null,
        IPopupWindowService? popupWindowService = null,
        IPlatformInfoService? platformInfo = null,
        IServiceProvider? services = null,
        IMessenger? messenger = null,
        IModalRegistry? modalRegistry = null,
        IDispatcherService? dispatcher = null)
        : base(messenger, dispatcher ?? services?.GetService<IDispatcherService>())
    {
        _componentEditorWindowService = componentEditorWindowService;
        _popupWindowService = popupWindowService;
        _platformInfo = platformInfo;
        _services = services;
        _modalRegistry = modalRegistry
            ?? services?.GetService<IModalRegistry>()
            ?? ModalRegistry.Instance;

        // Commands must exist before the messenger is registered, because a
        // RequestShowModalMessage can arrive as soon as registration is done and its handler may
        // use them.
        InitializeCommands();
        InitializeKeyboardShortcuts();

        // Register messenger
        Messenger.RegisterAll(this);

        // Pull state from MainViewModel if it was registered
        if (services != null)
        {
            // The MainViewModel is looked up optionally; if it is absent, the board and grid
            // values keep their PcbDefaults and built-in defaults.
            var mainViewModel = services.GetService<MainViewModel>();
            if (mainViewModel != null)
            {
                SyncFromMainViewModel(mainViewModel);
            }
        }
    }

    /// <summary>
    /// Reuses the main view model's messenger and dispatcher when none is passed, and links itself
    /// back through mainViewModel.ModalViewModel before copying its state.
    /// </summary>
    public ModalViewModel(
        MainViewModel mainViewModel,
        IComponentEditorWindowService? componentEditorWindowService,
        IPopupWindowService? popupWindowService,
        IServiceProvider? services,
        IMessenger? messenger = null)
        : this(componentEditorWindowService, popupWindowService, null, services, messenger ?? mainViewModel.Messenger, null, mainViewModel.Dispatcher)
    {
        mainViewModel.ModalViewModel = this;
        SyncFromMainViewModel(mainViewModel);
    }

    /// <summary>
    /// Copies values straight into backing fields so no request messages are sent back, then raises
    /// notifications for every dependent property, including the text and summary forms. Grid
    /// values are copied only when the toolbar view model exists.
    /// </summary>
    public void SyncFromMainViewModel(MainViewModel mainViewModel)
    {
        _boardWidth = mainViewModel.BoardWidth;
        _boardHeight = mainViewModel.BoardHeight;
        _traceClearance = mainViewModel.TraceClearance;
        _boardOutlinePath = mainViewModel.BoardOutlinePath;
        if (mainViewModel.ToolbarViewModel != null)
        {
            _gridSize = mainViewModel.ToolbarViewModel.GridSize;
            _isGridVisible = mainViewModel.ToolbarViewModel.IsGridVisible;
            _isGridSnapped = mainViewModel.ToolbarViewModel.IsGridSnapped;
        }
        OnPropertyChanged(nameof(BoardWidth));
        OnPropertyChanged(nameof(BoardWidthText));
        OnPropertyChanged(nameof(BoardHeight));
        OnPropertyChanged(nameof(BoardHeightText));
        OnPropertyChanged(nameof(TraceClearance));
        OnPropertyChanged(nameof(BoardOutlinePath));
        OnPropertyChanged(nameof(HasBoardOutlinePath));
        OnPropertyChanged(nameof(GridSize));
        OnPropertyChanged(nameof(IsGridVisible));
        OnPropertyChanged(nameof(IsGridSnapped));
        OnPropertyChanged(nameof(BoardElementSummary));
    }

    /// <summary>
    /// Shared rule for the float setters: a change smaller than 0.001 is ignored, so 0.2 to 0.2005
    /// sends nothing, while 0.2 to 0.25 sends the message and notifies.
    /// </summary>
    public float TraceClearance
    {
        get => _traceClearance;
        set
        {
            if (Math.Abs(_traceClearance - value) >= 0.001f)
            {
                _traceClearance = value;
                // Notify MainViewModel
                Messenger.Send(new RequestUpdateBoardSettingsMessage(BoardWidth, BoardHeight, value));
                OnPropertyChanged(nameof(TraceClearance));
            }
        }
    }

    public float BoardWidth
    {
        get => _boardWidth;
        set
        {
            if (Math.Abs(_boardWidth - value) >= 0.001f)
            {
                _boardWidth = value;
                // Notify MainViewModel
                Messenger.Send(new RequestUpdateBoardSettingsMessage(value, BoardHeight, TraceClearance));
                OnPropertyChanged(nameof(BoardWidth));
                OnPropertyChanged(nameof(BoardWidthText));
                OnPropertyChanged(nameof(BoardElementSummary));
            }
        }
    }

    /// <summary>
    /// Text form for an editable field; the getter prints at most two decimals with the invariant
    /// culture, so 100 shows as "100" and 12.5 as "12.5".
    /// </summary>
    public string BoardWidthText
    {
        get => _boardWidth.ToString("0.##", CultureInfo.InvariantCulture);
        set
        {
            // Blank input is dropped, and the existing width stays.
            if (string.IsNullOrWhiteSpace(value))
            {
                return;
            }

            // A comma is turned into a point before parsing with the invariant culture, so "12,5"
            // becomes 12.5. Input that does not parse, and zero or negative values, leave the
            // width unchanged.
            if (float.TryParse(
                    value.Trim().Replace(',', '.'),
                    NumberStyles.Float,
                    CultureInfo.InvariantCulture,
                    out var parsedWidth) && parsedWidth > 0)
            {
                // Goes through the BoardWidth setter so the 0.001 threshold and the update message
                // both apply.
                BoardWidth = parsedWidth;
            }
        }
    }

    public float BoardHeight
    {
        get => _boardHeight;
        set
        {
            if (Math.Abs(_boardHeight - value) >= 0.001f)
            {
                _boardHeight = value;
                // Notify MainViewModel
                Messenger.Send(new RequestUpdateBoardSettingsMessage(BoardWidth, value, TraceClearance));
                OnPropertyChanged(nameof(BoardHeight));
                OnPropertyChanged(nameof(BoardHeightText));
                OnPropertyChanged(nameof(BoardElementSummary));
            }
        }
    }

    /// <summary>
    /// Follows the same parsing and formatting rules as BoardWidthText, applied to the height.
    /// </summary>
    public string BoardHeightText
    {
        get => _boardHeight.ToString("0.##", CultureInfo.InvariantCulture);
        set
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return;
            }

            if (float.TryParse(
                    value.Trim().Replace(',', '.'),
                    NumberStyles.Float,
                    CultureInfo.InvariantCulture,
                    out var parsedHeight) && parsedHeight > 0)
            {
                BoardHeight = parsedHeight;
            }
        }
    }

    /// <summary>
    /// Unlike the numeric setters, this has no equality check and sends no message; each assignment
    /// raises both notifications.
    /// </summary>
    public string BoardOutlinePath
    {
        get => _boardOutlinePath;
        set
        {
            _boardOutlinePath = value;
            OnPropertyChanged(nameof(BoardOutlinePath));
            OnPropertyChanged(nameof(HasBoardOutlinePath));
        }
    }

    public bool HasBoardOutlinePath => !string.IsNullOrEmpty(BoardOutlinePath);

    /// <summary>
    /// Grid setters send GridSettingsChangedMessage with the full grid state: the changed value
    /// plus the two current ones.
    /// </summary>
    public float GridSize
    {
        get => _gridSize;
        set
        {
            if (Math.Abs(_gridSize - value) >= 0.001f)
            {
                _gridSize = value;
                // Notify MainViewModel
                Messenger.Send(new GridSettingsChangedMessage(value, IsGridVisible, IsGridSnapped));
                OnPropertyChanged(nameof(GridSize));
            }
        }
    }

    public bool IsGridVisible
    {
        get => _isGridVisible;
        set
        {
            if (_isGridVisible != value)
            {
                _isGridVisible = value;
                Messenger.Send(new GridSettingsChangedMessage(GridSize, value, IsGridSnapped));
                OnPropertyChanged(nameof(IsGridVisible));
            }
        }
    }

    public bool IsGridSnapped
    {
        get => _isGridSnapped;
        set
        {
            if (_isGridSnapped != value)
            {
                _isGridSnapped = value;
                Messenger.Send(new GridSettingsChangedMessage(GridSize, IsGridVisible, value));
                OnPropertyChanged(nameof(IsGridSnapped));
            }
        }
    }

    /// <summary>
    /// Each read builds a new collection; the values run from 0.635 to 25.4 as multiples of 0.635,
    /// and the 2.54 default is one of them.
    /// </summary>
    public ObservableCollection<float> GridSizeOptions => new() { 0.635f, 1.27f, 2.54f, 5.08f, 25.4f };

    public DrcStatus DrcStatus => _drcStatus;

    public ObservableCollection<string> DrcMessages => _drcMessages;

    /// <summary>
    /// While a check is running this shows "Running" whatever the last status was; otherwise it
    /// shows the status enum name.
    /// </summary>
    public string DrcSummary => _isDrcRunning ? "Running" : DrcStatus.ToString();

    /// <summary>
    /// A Pass status shows the no-violations text regardless of messages; otherwise the count is
    /// pluralized, so 1 gives "1 message" and 3 gives "3 messages".
    /// </summary>
    public string DrcIssueSummary =>
        DrcStatus == DrcStatus.Pass
            ? "No violations found."
            : DrcMessages.Count == 1 ? "1 message" : $"{DrcMessages.Count} messages";

    public string BoardElementSummary => $"{BoardWidth} x {BoardHeight} mm";

    public string DrcFooterText => "Checks run against current component positions, trace geometry, pin references, and clearance rules.";

    public string AppVersionText => "Version " + (_platformInfo?.AppVersion ?? "1.0.0");

    /// <summary>
    /// Static descriptive rows for the check report; a new collection is built on each read.
    /// </summary>
    public ObservableCollection<DrcCheckItem> DrcChecks =>
        new()
        {
            new DrcCheckItem("Component clearance", "Flags overlapping or too-close component footprints."),
            new DrcCheckItem("Minimum trace width", "Requires traces to be at least 0.2 mm wide."),
            new DrcCheckItem("Missing pin references", "Finds traces connected to pins that no longer exist."),
            new DrcCheckItem("Trace crossings", "Detects crossing traces that do not share an endpoint pin."),
            new DrcCheckItem("Trace-to-trace clearance", "Samples curved traces and checks spacing against the clearance rule."),
            new DrcCheckItem("Trace-to-component clearance", "Keeps traces away from unrelated component bodies."),
            new DrcCheckItem("Trace-to-pin clearance", "Keeps traces away from unrelated pins and pads.")
        };

    // Platform info properties using injected service
    public string PlatformIcon => _platformInfo?.PlatformIcon ?? (OperatingSystem.IsMacOS() || OperatingSystem.IsMacCatalyst() || OperatingSystem.IsIOS() ? "🍏" : "⚡");
    /// <summary>
    /// Each platform property prefers the injected service and falls back to OperatingSystem checks
    /// or fixed values when no service was given.
    /// </summary>
    public string OsVersionDisplay => _platformInfo?.OsVersionDescription ?? (OperatingSystem.IsMacOS() || OperatingSystem.IsMacCatalyst() ? "macOS" : "System");
    public string KeyboardStatusDisplay => _platformInfo?.KeyboardStatusDescription ?? "Keyboard Active";
    /// <summary>
    /// The null-coalescing operator binds more loosely than ||, so the whole OS check is the
    /// fallback when the service is absent.
    /// </summary>
    public bool IsApplePlatform => _platformInfo?.IsApplePlatform ?? OperatingSystem.IsMacOS() || OperatingSystem.IsMacCatalyst() || OperatingSystem.IsIOS();
    public bool IsTablet => _platformInfo?.IsTablet ?? false;
    public bool IsHardwareKeyboardAttached => _platformInfo?.IsHardwareKeyboardAttached ?? true;

    /// <summary>
    /// Rebuilds the list in place so bound views keep the same collection instance; the key labels
    /// depend on IsApplePlatform.
    /// </summary>
    public void InitializeKeyboardShortcuts()
    {
        KeyboardShortcuts.Clear();
        foreach (var shortcut in KeyTokenParser.CreateShortcutsList(IsApplePlatform))
        {
            KeyboardShortcuts.Add(shortcut);
        }
    }

    /// <summary>
    /// Each discovered IModalActionCommand builds an ICommand bound to this view model. The
    /// ICommand is then assigned to the public property whose name matches CommandName. A command
    /// whose name matches no writable property is discarded, and a property that no command names
    /// stays null.
    /// </summary>
    private void InitializeCommands()
    {
        var commandInstances = TypeDiscovery.CreateInstances<IModalActionCommand>(typeof(ModalViewModel).Assembly);
        
        foreach (var commandInstance in commandInstances)
        {
            var icommand = commandInstance.CreateCommand(this);
            
            // Set the property on this view model that the command belongs to
            var prop = this.GetType().GetProperty(commandInstance.CommandName);
            if (prop != null && prop.CanWrite)
            {
                // Reflection can call the private setters below, because PropertyInfo.SetValue
                // invokes non-public set accessors.
                prop.SetValue(this, icommand);
            }
        }
    }

    public ICommand ExportSvgCommand { get; private set; }
    public ICommand ExportGerberCommand { get; private set; }
    public ICommand ExportGrblCommand { get; private set; }
    public ICommand UploadBoardOutlineCommand { get; private set; }
    public ICommand ClearBoardOutlineCommand { get; private set; }
    public ICommand CloseModalCommand { get; private set; }
    
    public ICommand RunDrcCommand { get; private set; }
    public ICommand ClearViolationsCommand { get; private set; }
    public ICommand ShowComponentEditorCommand { get; private set; }
    
    /// <summary>
    /// Routes the request through the registry; the handler chosen for the message type decides
    /// which Show method runs on this instance.
    /// </summary>
    public void Receive(RequestShowModalMessage message)
    {
        var handler = _modalRegistry.GetHandler(message.Type);
        handler.Show(this);
    }
    
    /// <summary>
    /// The overlay is closed before the export request is sent. The task completes right away,
    /// because the export itself is done by whichever recipient handles the message.
    /// </summary>
    internal Task ExportSvgAsync()
    {
        CloseModal();
        Messenger.Send(new RequestExportMessage(ExportFormat.Svg));
        return Task.CompletedTask;
    }

    /// <summary>
    /// The overlay stays open here, unlike the export actions, so the outline path can be seen
    /// updating when BoardSettingsChangedMessage arrives.
    /// </summary>
    internal Task UploadBoardOutlineAsync()
    {
        Messenger.Send(new RequestUploadBoardOutlineMessage());
        return Task.CompletedTask;
    }

    internal void ClearBoardOutline()
    {
        Messenger.Send(new RequestClearBoardOutlineMessage());
    }

    internal Task ExportGerberAsync()
    {
        CloseModal();
        Messenger.Send(new RequestExportMessage(ExportFormat.Gerber));
        return Task.CompletedTask;
    }
    
    internal Task ExportGrblAsync()
    {
        CloseModal();
        Messenger.Send(new RequestExportMessage(ExportFormat.Grbl));
        return Task.CompletedTask;
    }

    /// <summary>
    /// On every platform except Windows the library overlay is skipped and the component editor
    /// window opens instead.
    /// </summary>
    public void ShowComponentLibrary()
    {
        if (!OperatingSystem.IsWindows())
        {
            ShowComponentEditor();
            return;
        }

        CloseAllModals();
        IsComponentLibraryVisible = true;
        ModalTitle = "Component Library";
        ModalWidth = 560;
        ModalHeight = 520;
    }

    /// <summary>
    /// Shortcuts are rebuilt first so labels match the current platform. With a popup service the
    /// popup is used and any inline overlay is cleared; without one the inline overlay opens at 520
    /// by 620.
    /// </summary>
    public void ShowKeyboardShortcuts()
    {
        InitializeKeyboardShortcuts();
        if (_popupWindowService != null)
        {
            _popupWindowService.OpenModal(ModalType.KeyboardShortcuts);
            CloseModal();
            return;
        }

        CloseAllModals();
        IsKeyboardShortcutsVisible = true;
        ModalTitle = "Keyboard Shortcuts";
        ModalWidth = 520;
        ModalHeight = 620;
    }

    /// <summary>
    /// Settings, About and the check report open only as popups; without a popup service these
    /// calls just close any open overlay.
    /// </summary>
    public void ShowSettings()
    {
        _popupWindowService?.OpenModal(ModalType.Settings);
        CloseModal();
    }

    public void ShowExportDialog()
    {
        CloseAllModals();
        IsExportDialogVisible = true;
        ModalTitle = "Export Options";
        ModalWidth = 560;
        ModalHeight = 520;
    }

    public void ShowAboutDialog()
    {
        _popupWindowService?.OpenModal(ModalType.About);
        CloseModal();
    }

    public void ShowDrcReport()
    {
        _popupWindowService?.OpenModal(ModalType.DrcReport);
        CloseModal();
    }

    /// <summary>
    /// Passes null to the editor window service, then clears any inline overlay.
    /// </summary>
    public void ShowComponentEditor()
    {
        _componentEditorWindowService?.OpenEditorWindow(null);
        CloseModal();
    }

    /// <summary>
    /// Also clears the title; the width and height stay as the last Show set them.
    /// </summary>
    public void CloseModal()
    {
        CloseAllModals();
        ModalTitle = "";
        ModalContent = null;
    }

    /// <summary>
    /// Resets the content and all six flags but leaves title and size, so a Show method that calls
    /// this sets its own title and size afterward.
    /// </summary>
    private void CloseAllModals()
    {
        ModalContent = null;
        IsComponentLibraryVisible = false;
        IsKeyboardShortcutsVisible = false;
        IsSettingsVisible = false;
        IsExportDialogVisible = false;
        IsAboutDialogVisible = false;
        IsDrcReportVisible = false;
    }
    
    /// <summary>
    /// Sends the run request and refreshes the bindings at once; the new status and messages come
    /// later through DrcStatusChangedMessage.
    /// </summary>
    internal Task RunDrcAsync()
    {
        Messenger.Send(new RequestRunDrcMessage());
        RefreshDrcBindings();
        return Task.CompletedTask;
    }
    
    internal void ClearViolations()
    {
        Messenger.Send(new RequestClearViolationsMessage());
        RefreshDrcBindings();
    }

    /// <summary>
    /// The whole update runs inside the dispatcher call, so the bound collection and the
    /// notifications change together in that context.
    /// </summary>
    public void Receive(DrcStatusChangedMessage message)
    {
        Dispatcher.RunOnMainThread(() =>
        {
            _isDrcRunning = message.IsRunning;
            _drcStatus = message.Status;
            // The message list is replaced rather than merged; a null Messages list leaves it
            // empty.
            _drcMessages.Clear();
            if (message.Messages != null)
            {
                foreach (var msg in message.Messages)
                {
                    _drcMessages.Add(msg);
                }
            }
            RefreshDrcBindings();
        });
    }

    /// <summary>
    /// All four values are written first, then only the ones that differ by more than 0.001, or by
    /// ordinal string comparison for the path, raise notifications. If width and height both
    /// change, BoardElementSummary is raised twice.
    /// </summary>
    public void Receive(BoardSettingsChangedMessage message)
    {
        Dispatcher.RunOnMainThread(() =>
        {
            var previousBoardWidth = _boardWidth;
            var previousBoardHeight = _boardHeight;
            var previousTraceClearance = _traceClearance;
            var previousBoardOutlinePath = _boardOutlinePath;

            // Fields are written directly instead of through the setters, so applying an incoming
            // change sends no RequestUpdateBoardSettingsMessage back.
            _boardWidth = message.BoardWidth;
            _boardHeight = message.BoardHeight;
            _traceClearance = message.TraceClearance;
            _boardOutlinePath = message.BoardOutlinePath;

            if (Math.Abs(previousBoardWidth - message.BoardWidth) > 0.001f)
            {
                OnPropertyChanged(nameof(BoardWidth));
                OnPropertyChanged(nameof(BoardWidthText));
                OnPropertyChanged(nameof(BoardElementSummary));
            }

            if (Math.Abs(previousBoardHeight - message.BoardHeight) > 0.001f)
            {
                OnPropertyChanged(nameof(BoardHeight));
                OnPropertyChanged(nameof(BoardHeightText));
                OnPropertyChanged(nameof(BoardElementSummary));
            }

            if (Math.Abs(previousTraceClearance - message.TraceClearance) > 0.001f)
            {
                OnPropertyChanged(nameof(TraceClearance));
            }

            if (!string.Equals(previousBoardOutlinePath, message.BoardOutlinePath, StringComparison.Ordinal))
            {
                OnPropertyChanged(nameof(BoardOutlinePath));
                OnPropertyChanged(nameof(HasBoardOutlinePath));
            }
        });
    }

    /// <summary>
    /// The three fields are written without the setters, so a grid message, including one this view
    /// model sent itself, does not trigger another send. All three notifications are raised
    /// unconditionally.
    /// </summary>
    public void Receive(GridSettingsChangedMessage message)
    {
        Dispatcher.RunOnMainThread(() =>
        {
            _gridSize = message.GridSize;
            _isGridVisible = message.IsGridVisible;
            _isGridSnapped = message.IsGridSnapped;
            OnPropertyChanged(nameof(GridSize));
            OnPropertyChanged(nameof(IsGridVisible));
            OnPropertyChanged(nameof(IsGridSnapped));
        });
    }

    /// <summary>
    /// Covers every computed property that depends on the check state, and BoardElementSummary too,
    /// since the report shows it.
    /// </summary>
    private void RefreshDrcBindings()
    {
        OnPropertyChanged(nameof(DrcStatus));
        OnPropertyChanged(nameof(DrcMessages));
        OnPropertyChanged(nameof(DrcSummary));
        OnPropertyChanged(nameof(DrcIssueSummary));
        OnPropertyChanged(nameof(BoardElementSummary));
        OnPropertyChanged(nameof(DrcFooterText));
    }
}
